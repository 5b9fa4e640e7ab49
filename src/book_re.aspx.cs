/*
 * Shows reader comments for a book, or for one section of it, and accepts new ones. Page_Load
 * parses id, bookid and lpage, loads the book and the optional section, and builds the heading
 * from their titles. It then either lists comments or adds one. showclass pages through comments
 * with ischeck 0 for this site and book. add validates the text, requires login unless anonymous
 * posting is enabled twice over, saves the comment, bumps the comment counters and logs the visit.
 * It then calls showclass so the list follows the result.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Text;
using BralaRia.ClassManager.Model;
using BralaRia.ClassManager.Tool;
using BralaRia.ClassManager.BLL;
using BralaRia.ClassManager;
namespace BralaRia.WebSite.novel
{
    public partial class Book_Re : PageWap
    {
        private string InstanceName = PubConstant.GetAppString("InstanceName");
        public string KL_CheckIPTime = PubConstant.GetAppString("KL_CheckIPTime");
        /// <summary>
        /// This setting must be "1" for the class-level anonymous switch in add to have any effect.
        /// </summary>
        public string KL_NOVRE_Anonymous_Open = PubConstant.GetAppString("KL_NOVRE_Anonymous_Open");
        public string action = "";
        public string linkURL = "";
        public string condition = "";
        public string ERROR = "";
        public string INFO = "";

        public string id = "0";
        public string bookid = "0";
        public string lpage = "";
        public List<wap_novel_comments_Model> listVo = null;
        public StringBuilder strhtml = new StringBuilder();
        public wap_novel_Model bookVo = new wap_novel_Model();
        public wap_novel_sections_Model sectionVo = null;
        public long kk = 1;
        public long index = 0;
        public long total = 0;
        public long pageSize = 10;
        public long CurrentPage = 1;
        protected void Page_Load(object sender, EventArgs e)
        {
            action = base.GetRequestValue("action");


            // 获取当前页参数
            id = base.GetRequestValue("id");
            bookid = base.GetRequestValue("bookid");
            lpage = base.GetRequestValue("lpage");
            // Non-numeric values become "0" so long.Parse cannot throw. An id of 0 means the whole
            // book rather than a section.
            if (!WapTool.IsNumeric(id)) id = "0";
            if (!WapTool.IsNumeric(bookid)) bookid = "0";
            wap_novel_BLL bookBll = new wap_novel_BLL(InstanceName);
            bookVo = bookBll.GetModel(long.Parse(bookid));
            if (bookVo == null)
            {
                base.ShowTipInfo("书本不存在", "novel/book_list.aspx?siteid=" + siteid + "&amp;classid=" + classid);

            }

            //配置二级栏目
            classVo.classname = bookVo.book_title;
            // For a section, the heading becomes the section title, a dot, then the book title,
            // e.g. "Chapter 3.My Book".
            if (id != "0")
            {
                wap_novel_sections_BLL sectionBll = new wap_novel_sections_BLL(InstanceName);
                sectionVo = sectionBll.GetModel(long.Parse(id));
                if (sectionVo == null)
                {
                    string tempUrl = "novel/book_listsect.aspx?siteid=" + siteid + "&amp;classid=" + classid + "&amp;bookid=" + bookid + "&amp;page=" + lpage;
                    base.ShowTipInfo("已删除！或不存在！", tempUrl);

                }
                //配置二级栏目
                classVo.classname = sectionVo.SectionTitle + "." + classVo.classname;

            }
            
            
            switch (action)
            {
                case "class": showclass(); break;
                case "add": add(); break;
                default:
                    showclass();
                    break;
            }
        }

        public void showclass()
        {

            // Only comments with ischeck 0 are listed, limited to this site and book, and also to
            // the section when id is set.
            condition = " siteid=" + siteid + " and ischeck=0 and bookid=" + bookid ;
            if (id != "0")
            {
                condition += " and sectionid=" + id;
            }
            try
            {
                // A class ismodel of 1 or more overrides the site's default page size.
                if (classVo.ismodel < 1)
                {
                    pageSize = Convert.ToInt32(siteVo.MaxPerPage_Default);
                }
                else
                {
                    pageSize = Convert.ToInt32(classVo.ismodel);
                }

                wap_novel_comments_BLL userBll = new wap_novel_comments_BLL(InstanceName);
                

                // A getTotal of "" or "0" forces a fresh count, so a book with no comments is
                // recounted on every page.
                if (base.GetRequestValue("getTotal") != "" && base.GetRequestValue("getTotal") != "0")
                    total = Convert.ToInt32(base.GetRequestValue("getTotal"));
                else
                    total = userBll.GetListCount(condition);

                if (base.GetRequestValue("page") != "")
                {
                    CurrentPage = long.Parse(base.GetRequestValue("page"));
                }
                //总页数
                CurrentPage = WapTool.CheckCurrpage(total, pageSize, CurrentPage);
                //索引起始值
                index = pageSize * (CurrentPage - 1);
                ///得到要输出的内容信息
                linkURL = http_start + "novel/book_re.aspx?" 
                    + "action=class&amp;"
                    + "siteid=" + siteid 
                    + "&amp;classid=" + classid
                    + "&amp;bookid=" + bookid
                    + "&amp;id=" + id
                    + "&amp;lpage=" + lpage
                    + "&amp;getTotal=" + total + "";
                // The extra argument is the value at position 5 of classVo.smallimg, passed to the
                // link builder.
                linkURL = WapTool.GetPageLink(ver, lang, Convert.ToInt32(total), pageSize, CurrentPage, linkURL, WapTool.getArryString(classVo.smallimg, '|', 5));
                

                // Fetches pageSize rows for CurrentPage under the same condition as the count,
                // keyed on id.
                listVo = userBll.GetListVo(pageSize, CurrentPage, condition, "*", "id", total, 1);
                

            }
            catch (Exception err)
            {
                ERROR = err.ToString();
            }
        }

        public void add()
        {
            string tempContent = base.GetRequestValue("content");
            string backurl = base.GetRequestValue("backurl");
            // Anonymous posting needs both this class value (position 0 of smallimg) and the app
            // setting to be "1". In any other case IsLogin is called first.
            string isCheckin = WapTool.getArryString(classVo.smallimg, '|', 0);
            if (KL_NOVRE_Anonymous_Open != "1") isCheckin = "0";
            if (!("1".Equals(isCheckin)))
            {
                base.IsLogin(userid, "novel/book_view.aspx?siteid=" + siteid + "&classid=" + classid + "&bookid=" + bookid + "&id=" + id);
                
            }
            if (tempContent.Trim() == "")
            {
                INFO = "NULL";
            }
            else if (!(tempContent.IndexOf("$(") < 0))
            {
                // Any content containing "$(" is rejected as ERR_FORMAT before anything is saved.
                INFO = "ERR_FORMAT";
            }
            else if (tempContent.Equals(Session["content"]))
            {
                // The text equals this session's last accepted comment, so it is reported as a
                // repeat.
                INFO = "REPEAT";
            }
            else if (base.isCheckIPTime(long.Parse(KL_CheckIPTime)))
            {
                // A true result from isCheckIPTime with the KL_CheckIPTime interval means posting
                // again too soon. long.Parse throws if that setting is not numeric.
                INFO = "WAITING";
            }
            else
            {
                //新生记录
                wap_novel_comments_Model infoVo = new wap_novel_comments_Model();
                infoVo.siteid = siteVo.siteid;
                infoVo.bookId = long.Parse(bookid);
                // A sectionId of 0 marks a comment on the whole book.
                infoVo.sectionId = long.Parse(id);
                infoVo.userid = userVo.userid;
                infoVo.nickname = userVo.nickname;
                infoVo.book_content = tempContent;
                infoVo.book_top = 0;
                
                infoVo.addtime = DateTime.Now;
                // The new comment takes the site's isCheck value. Because showclass lists only
                // ischeck 0, a nonzero value keeps it out of this list.
                infoVo.ischeck = siteVo.isCheck;
                //添加
                wap_novel_comments_BLL infoBll = new wap_novel_comments_BLL(InstanceName);
                infoBll.Add(infoVo);
                INFO = "OK";
                // The text is stored only after a successful Add, so the next identical post in
                // this session reports REPEAT.
                Session["content"] = tempContent;
                //修改条数统计
                MainBll.UpdateSQL("update wap_novel set book_re=book_re+1 where siteid=" + siteid + " and id=" + bookid);
                if (id != "0")
                {
                    MainBll.UpdateSQL("update wap_novel_sections set book_re=book_re+1 where siteid=" + siteid + " and sectionid=" + id);
                }
            }
            
            // This runs whatever INFO is. The text is cut to 10 characters plus "..." for the
            // visit log, so a 25-character comment logs its first 10.
            if (tempContent.Length>10)
            {
                tempContent = tempContent.Substring(0, 10) + "...";
            }
            base.VisiteCount("发表评论:<a href=\"" + http_start + "novel/book_view.aspx?siteid=" + siteid + "&amp;classid=" + classid + "&amp;bookid=" + bookid + "&amp;id=" + id + "&amp;sid=" + "[sid]" + "\">"+tempContent+"</a>");
            // Rebuilds the list after adding so the page shows INFO with the current comments.
            showclass();
        }
    }
}
