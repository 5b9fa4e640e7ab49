/*
 * Adds a reader comment to a novel or edits an existing one, for manager levels 00, 01 and 03.
 * Page_Load loads the book named by bookid and, when id is numeric, the comment to edit, which
 * also switches dostate to the edit label. On gomod it rejects empty text and, unless the column
 * setting turns the check off, text identical to the last one this session saved. It then updates
 * or inserts and reports the outcome through INFO or ERROR.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using BralaRia.WebSite;
using BralaRia.ClassManager.BLL;
using BralaRia.ClassManager.Model;
using BralaRia.ClassManager.Tool;
using System.Collections.Generic;
using BralaRia.WebSite.novel;
using BralaRia.WebSite.ExUtility;

namespace BralaRia.WebSite.novel
{
    public class admin_WAPadd4 : PageWap
    {
        private String InstanceName = BralaRia.ClassManager.PubConstant.GetAppString("InstanceName");

        public String KL_CheckIPTime = BralaRia.ClassManager.PubConstant.GetAppString("KL_CheckIPTime");
        public List<class_Model> classList = new List<class_Model>();

        public String action = "";

        public String page = "";
        public String INFO = "";
        public String ERROR = "";

        public String bookid = "";
        public String book_content = "";

        public String id = "";
        /// <summary>
        /// Label shown on the page; it becomes the edit wording once a numeric id selects an
        /// existing comment.
        /// </summary>
        public String dostate = "添加";
        public wap_novel_comments_Model vo = new wap_novel_comments_Model();
        public wap_novel_Model bookVo = new wap_novel_Model();
        protected void Page_Load(object sender, EventArgs e)
        {

            IsCheckManagerLvl("|00|01|03|", classVo.adminusername, GetUrlQueryString());
            action = GetRequestValue("action");

            wap_novel_BLL book = new wap_novel_BLL(InstanceName);

            bookid = GetRequestValue("bookid");
            if (WapTool.IsNumeric(bookid))
            {
                bookVo = book.GetModel(long.Parse(bookid));
                if (bookVo == null)
                {
                    bookVo = new wap_novel_Model();
                    // A placeholder model with a not-found title keeps the page renderable when
                    // bookid names no record.
                    bookVo.book_title = "不存在书本！";
                }
            }


            id = GetRequestValue("id");

            wap_novel_comments_BLL bll = new wap_novel_comments_BLL(InstanceName);
            if (WapTool.IsNumeric(id))
            {
                dostate = "修改";
                vo = bll.GetModel(long.Parse(id));

                // Editing is refused when the comment does not exist or belongs to another site.
                if (vo == null || vo.siteid.ToString() != siteid)
                {
                    ShowTipInfo("无效回复内容ID", "");
                }


            }






            if (action == "gomod")
            {

                vo.book_content = GetRequestValue("book_content");
                // Field 4 of the column settings saved by ClassConfigAll; the value "1" disables
                // the repeat check below.
                String sm = WapTool.getArryString(classVo.smallimg, '|', 4);
                try
                {

                    if (vo.book_content.Trim() == "")
                    {
                        INFO = "NULL";
                    }
                    else if (sm != "1" && vo.book_content.Equals(Session["content"]))
                    {
                        INFO = "REPEAT";
                    }
                    else
                    {
                        // The text is stored before saving, so a repeat of it is caught next time
                        // even if the save below throws.
                        Session["content"] = vo.book_content;

                        if (WapTool.IsNumeric(id))
                        {

                            bll.Update(vo);
                            INFO = "UPOK";
                        }
                        else
                        {
                            // Only new comments get their site, book and author filled in; an edit
                            // keeps the values loaded from the database.
                            vo.siteid = siteVo.siteid; vo.bookId = bookVo.id;
                            vo.userid = userVo.userid; vo.nickname = userVo.nickname;
                            bll.Add(vo);
                            INFO = "ADDOK";
                        }

                    }



                }
                catch (Exception ex)
                {
                    ERROR = WapTool.ErrorToString(ex.ToString());
                }


                if (INFO == "WAITING")
                {
                    VisiteCount("添加了书本!");
                }


            }
        }


    }
}
