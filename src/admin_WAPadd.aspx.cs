/*
 * Handles the admin form that adds or edits a novel record. Page_Load checks the manager level and
 * loads the book when id is numeric (edit mode); otherwise it keeps a fresh model (add mode). It
 * also loads this site's novel classes for the class picker. On action "gomod" it fills the model
 * from request fields, validates it and updates or adds it. The outcome goes to INFO ("NULL",
 * "REPEAT", "UPOK", "ADDOK") or to ERROR for the page markup.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using BralaRia.ClassManager;
using BralaRia.ClassManager.Model;
using BralaRia.ClassManager.BLL;
using BralaRia.ClassManager.Tool;

namespace BralaRia.WebSite.novel
{
    public partial class admin_WAPadd : PageWap
    {
        private string InstanceName = PubConstant.GetAppString("InstanceName");
        public string KL_CheckIPTime = PubConstant.GetAppString("KL_CheckIPTime");

        public List<class_Model> classList = new List<class_Model>();
        public string action = "";
        public string page = "";
        public string INFO = "", ERROR = "";
        public string id = "";
        public string dostate = "添加";
        public string showimg = "";
        public string needCheckTitle = "";
        public wap_novel_Model vo = new wap_novel_Model();
        protected void Page_Load(object sender, EventArgs e)
        {
            // Lets manager levels 00, 01 and 03, or the class's named admin, use this page.
            IsCheckManagerLvl("|00|01|03|", classVo.adminusername, GetUrlQueryString());
            action = GetRequestValue("action");
            showimg = GetRequestValue("showimg");
            wap_novel_BLL bll = new wap_novel_BLL(InstanceName);
            // The field at index 4 of classVo.smallimg; when it is "1", the repeated-title check
            // below is skipped.
            needCheckTitle = WapTool.getArryString(classVo.smallimg, '|', 4);
            id = GetRequestValue("id");
            // Only a numeric id switches to edit mode; any other value keeps the blank model and
            // adds a new book.
            if (WapTool.IsNumeric(id))
            {                
                dostate = "修改";
                vo = bll.GetModel(long.Parse(id));
                if (vo == null)
                {
                    ShowTipInfo("不存在此书本！", "");
                }
            }
            // A non-empty showimg replaces the image on the loaded or blank model before the form
            // shows it.
            if (showimg != "")
            {
                vo.book_img = showimg;
            }
            class_BLL bll2 = new class_BLL(InstanceName);
            // Lists this site's classes whose path is "novel/index.aspx"; toclassid on submit
            // picks one of them.
            classList = bll2.GetFromPathList(long.Parse(siteid), "novel/index.aspx");
            if (action == "gomod")
            {
                vo.siteid = siteVo.siteid;
                vo.book_classid = long.Parse(GetRequestValue("toclassid"));
                vo.book_title = GetRequestValue("book_title");
                // Title and author are cut to 50 and 20 characters, e.g. a 60-character title
                // keeps its first 50.
                if (vo.book_title.Length > 50) vo.book_title = vo.book_title.Substring(0, 50);
                vo.book_author = GetRequestValue("book_author");
                if (vo.book_author.Length > 20) vo.book_author = vo.book_author.Substring(0, 20);
                vo.book_img = GetRequestValue("book_img");
                vo.book_info = GetRequestValue("book_info");
                vo.Protagonists = GetRequestValue("Protagonists");
                vo.Process = GetRequestValue("Process");
                vo.Nature = GetRequestValue("Nature");
                vo.Authorized = GetRequestValue("Authorized");
                // These counters are parsed before the try block below, so each posted value must
                // be numeric.
                vo.book_click = long.Parse(GetRequestValue("book_click"));
                vo.book_re = long.Parse(GetRequestValue("book_re"));
                vo.MonthClick = long.Parse(GetRequestValue("MonthClick"));
                vo.WeekClick = long.Parse(GetRequestValue("WeekClick"));
                vo.DayClick = long.Parse(GetRequestValue("DayClick"));
                vo.FlowerClick = long.Parse(GetRequestValue("FlowerClick"));
                vo.EggClick = long.Parse(GetRequestValue("EggClick"));
                vo.FirstIssue = long.Parse(GetRequestValue("FirstIssue"));
                vo.Star = GetRequestValue("Star");
                vo.Oper_userid = userVo.userid;
                vo.Oper_time = DateTime.Now;
                vo.LastUpdateTime = DateTime.Now;
                vo.LastClickTime = DateTime.Now;
                // Takes the site's review flag. With 1 the book is stored as pending, and
                // Share.aspx then reports it as under review.
                vo.ischeck = siteVo.isCheck;
                try
                {
                    // Blank title or description is rejected before the duplicate check or any
                    // save.
                    if (vo.book_title.Trim() == "" || vo.book_info.Trim() == "")
                    {
                        INFO = "NULL";
                    }
                    else if (!needCheckTitle.Equals("1") && vo.book_title.Equals(Session["content"]))
                    {
                        INFO = "REPEAT";
                    }
                    else
                    {
                        // Stored before saving, so a submit that then fails still counts as the
                        // last title for the repeat check.
                        Session["content"] = vo.book_title; //解决提交成功并重复提交
                        if (WapTool.IsNumeric(id))
                        {
                            bll.Update(vo);
                            INFO = "UPOK";
                        }
                        else
                        {
                            bll.Add(vo);
                            INFO = "ADDOK";
                        }
                    }
                }
                catch (Exception eee)
                {
                    ERROR = WapTool.ErrorToString(eee.ToString());
                }
            }
        }
    }
}
