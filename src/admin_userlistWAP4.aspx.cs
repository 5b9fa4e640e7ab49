/*
 * Lists a site's novel comments for managers, optionally narrowed to one book and a content
 * keyword, and lets them set the ischeck state of one comment or of all comments in the site.
 * Page_Load dispatches on action. gocheck and gocheckall run their update and then call showclass,
 * so every path except godel ends with the paged list rebuilt. showclass builds the SQL condition,
 * works out the total and the current page, builds the paging links and fills listVo. Its failures
 * land in ERROR rather than escaping.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Web;

using BralaRia.ClassManager.Tool;
using BralaRia.ClassManager.Model;
using BralaRia.ClassManager.BLL;
using BralaRia.ClassManager.ExUtility;
using BralaRia.ClassManager;
using System.Data.SqlClient;
namespace BralaRia.WebSite.novel
{
    /// <summary>
    /// 列表。
    /// </summary>
    public class admin_userlistWAP4 : PageWap
    {
        public string action = "";

        #region 局部变量

        public string linkURL = "";
        public string linkTOP = "";
        public string condition = "";
        public string ERROR = "";
        public string key = "";
        public string bookid = "";

        public System.Collections.Generic.List<wap_novel_comments_Model> listVo = null;

        public StringBuilder strhtml = new StringBuilder();

        public long kk = 1;
        public long index = 0;

        #region 分页变量
        public long total = 0;
        public long pageSize = 10;
        public long CurrentPage = 1;
        #endregion

        #endregion

        #region Page_Load
        private string InstanceName = PubConstant.GetAppString("InstanceName");
        protected void Page_Load(object sender, System.EventArgs e)
        {
            action = GetRequestValue("action");
            IsCheckManagerLvl("|00|01|03|", classVo.adminusername, GetUrlQueryString());
          
            switch (action)
            {
                case "class":
                    showclass();
                    break;
                // godel does nothing on this page, so listVo stays null and no list is built.
                case "godel":
                    break;
                case "gocheck":
                    gocheck();
                    break;
                case "gocheckall":
                    gocheckall();
                    break;
                default:
                    showclass();
                    break;
            }
        }
        #endregion

        #region showclass
        public void showclass()
        {         
            key = GetRequestValue("key");
            bookid =GetRequestValue("bookid").Trim();
            // A non-numeric bookid becomes "0", which selects the all-books listing below.
            if (!WapTool.IsNumeric(bookid)) bookid = "0";
           wap_novel_Model bookVo=new wap_novel_Model();
            if (bookid != "0")
            {
                wap_novel_BLL classBLL = new wap_novel_BLL(InstanceName);
                bookVo = classBLL.GetModel(long.Parse(bookid));
                if (bookVo != null)
                {
                    // The book title is placed in classVo.classname so the else branch below can
                    // prefix it with the management label.
                    classVo.classname = bookVo.book_title;
                }
            }
            if (bookid == "0")
            {
                condition = " siteid=" + siteid;
                classVo.classid = 0;
                classVo.position = "left";

                classVo.classname = "管理 所有回复:" + key;
                classVo.siteimg = "NetImages/no.gif";
            }
            else
            {
                classVo.classname = "管理 " + classVo.classname + "回复:" + key;
                condition = " siteid=" + siteid + " and   bookid=" + bookid + " ";
            }
            if (key.Trim() != "")
            {
                // Single quotes in the keyword are doubled before it goes into the LIKE pattern,
                // so a keyword such as it's is matched as literal text.
                condition = condition + " and book_content like '%" + key.Replace("'", "''") + "%' ";
            }

            try
            {
                pageSize = Convert.ToInt32(siteVo.MaxPerPage_Default);

                wap_novel_comments_BLL listBll = new wap_novel_comments_BLL(InstanceName);

                // linkURL below carries getTotal on every paging link. When it is present, that
                // earlier count is reused and later pages skip the count query.
                if (GetRequestValue("getTotal") != "")
                {
                    total = long.Parse(GetRequestValue("getTotal"));
                }
                else
                {
                    total = listBll.GetListCount(condition);
                }


                //当前页码
                if (GetRequestValue("page") != "")
                {
                    CurrentPage = long.Parse(GetRequestValue("page"));
                }
                // CheckCurrpage brings the requested page in line with total and pageSize. index
                // is then the zero-based offset of the page's first row, e.g. page 3 with pageSize
                // 10 gives 20.
                CurrentPage = WapTool.CheckCurrpage(total, pageSize, CurrentPage);
                index = pageSize * (CurrentPage - 1);

                linkURL = http_start + "novel/admin_userlistWAP4.aspx?action=class&amp;siteid=" + siteid + "&amp;classid=" + classid + "&amp;bookid=" + bookid + "&amp;key=" + HttpUtility.UrlEncode(key) + "&amp;getTotal=" + total;
   
                linkTOP = WapTool.GetPageLinkShowTOP(ver, lang, total, pageSize, CurrentPage, linkURL);
                linkURL = WapTool.GetPageLink(ver, lang, total, pageSize, CurrentPage, linkURL);

                //由于删除，需要重从计算书评的数量
                if (CurrentPage == 1)
                {
                    // The book's book_re is overwritten only when the count was freshly taken for
                    // the whole book: first page, a specific book, no keyword filter (which would
                    // shrink the count) and no cached getTotal.
                    if (bookid != "0" && key.Trim() == "" && GetRequestValue("getTotal") == "")
                    {
                        MainBll.UpdateSQL("update wap_novel set book_re=" + total + " where id=" + bookid);
                    }
                }
                listVo = listBll.GetListVo(pageSize, CurrentPage, condition, "*", "id", total, 1);


            }
            catch (Exception ex)
            {
                ERROR = ex.ToString();
            }

        }

        /// <summary>
        /// gocheck
        /// </summary>
        public void gocheck()
        {
            // Users whose managerlvl is not 00 are stopped when the site has isCheckSite set to 1.
            // The return keeps the update from running.
            CheckManagerLvl("01", "", GetUrlQueryString());
            if (userVo.managerlvl != "00")
            {
                if (siteVo.isCheckSite == 1)
                {
                    // The tip's back link swaps gocheck for class in the current query string, so
                    // action=gocheck becomes action=class.
                    ShowTipInfo("超级管理员设置您网站内容需要审核，请联系超级管理员审核！", GetUrlQueryString().Replace("gocheck", "class"));
                    return;
                }
            }
            string id = GetRequestValue("id");
            string state = GetRequestValue("state");
            try
            {
                // Both state and id pass through long.Parse, so a non-numeric value throws into
                // the catch. ERROR is then set and the list is still shown.
                MainBll.UpdateSQL("update wap_novel_comments set ischeck=" + long.Parse(state) + "  where id=" + long.Parse(id) + " and siteid=" + siteid);
            }
            catch (Exception ex) { ERROR = WapTool.ErrorToString(ex.ToString()); };
            showclass();
        }

        /// <summary>
        /// gocheckall
        /// </summary>
        public void gocheckall()
        {

            CheckManagerLvl("01", "", GetUrlQueryString());
            if (userVo.managerlvl != "00")
            {
                if (siteVo.isCheckSite == 1)
                {
                    // The whole word gocheckall is replaced here. Replacing only gocheck would
                    // leave action=classall.
                    ShowTipInfo("超级管理员设置您网站内容需要审核，请联系超级管理员审核！", GetUrlQueryString().Replace("gocheckall", "class"));
                    return;
                }
            }
            string state = GetRequestValue("state");
            try
            {
                // Every comment in the site whose ischeck differs from state is set to state, so a
                // second call with the same state changes no rows.
                MainBll.UpdateSQL("update wap_novel_comments set ischeck=" + long.Parse(state) + "  where ischeck <>" + long.Parse(state) + " and siteid=" + siteid);
            }
            catch (Exception ex) { ERROR = WapTool.ErrorToString(ex.ToString()); };
            showclass();
        }

        #endregion
    }
}
