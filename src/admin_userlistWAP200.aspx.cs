/*
 * Lists novel volumes for review, optionally narrowed to one book and to a name keyword, with
 * paging. Page_Load checks for manager level 00 and then calls showclass only for "class" or
 * unknown actions. showclass builds a SQL condition, obtains the total either from a getTotal
 * value carried in the links or by counting, computes the page offset, and builds the paging
 * links. On an unfiltered first page it also writes the count back to the book. gocheck and
 * gocheckall set ischeck for one volume or for the whole site, then list again.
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
    public partial class admin_userlistWAP200:PageWap
    {
        private string InstanceName = PubConstant.GetAppString("InstanceName");
        public string action = "";
        public string linkURL = "";
        public string linkTOP = "";
        public string condition = "";
        public string ERROR = "";
        public List<wap_novel_volume_Model> listVo = null;
        public StringBuilder strhtml = new StringBuilder();
        public long kk = 1;
        /// <summary>
        /// Zero-based offset of the first row on the current page, set in showclass.
        /// </summary>
        public long index = 0;
        public long total = 0;
        public long pageSize = 10;
        public long CurrentPage = 1;
        public string key = "";
        public string bookid = "";
        public string tositeid = "";
        protected void Page_Load(object sender, EventArgs e)
        {
            action = base.GetRequestValue("action");
            //主页面，
            base.IsCheckManagerLvl("|00|", classVo.adminusername, base.GetUrlQueryString());
            // The godel, gocheck and gocheckall branches call nothing, so listVo stays null for
            // those actions.
            switch (action)
            {
                case "class":showclass();break;
                case "godel":  break;
                case "gocheck": break;
                case "gocheckall": break;
                default:
                    showclass();
                    break;
            }
        }
        public void showclass()
        {
            key = base.GetRequestValue("key");
            bookid = base.GetRequestValue("bookid").Trim();
            // A non-numeric bookid falls back to "0", which lists volumes of all books.
            if (!WapTool.IsNumeric(bookid)) bookid = "0";
            wap_novel_Model vo = new wap_novel_Model();
            if (bookid != "0")
            {
                wap_novel_BLL bookBll = new wap_novel_BLL(InstanceName);
                vo = bookBll.GetModel(long.Parse(bookid));
                if (vo != null)
                {
                    classVo.classname = vo.book_title;
                }
            }
            tositeid = base.GetRequestValue("tositeid");
            if (!WapTool.IsNumeric(tositeid)) tositeid = "0";
            // Any numeric tositeid other than 0 restricts rows to the current siteid. Only whether
            // it is zero matters, not its value.
            if (tositeid != "0")
            {
                condition = " siteid=" + siteid;
            }
            else
            {
                condition = " 1=1 ";
            }

            if (bookid == "0")
            {
                // With no book selected, the heading becomes an all-volumes title followed by the
                // keyword.
                classVo.classid = 0;
                classVo.position = "left";
                classVo.classname = "审核 所有分卷:" + key;
                classVo.siteimg = "NetImages/no.gif";
            }
            else
            {
                classVo.classname = "审核 " + classVo.classname + "分卷:" + key;
                condition += " and   bookid=" + bookid + " ";
            }
            if (key.Trim() != "")
            {
                // Single quotes are doubled so the keyword stays inside the SQL literal. For
                // example, O'Neil becomes '%O''Neil%'.
                condition += " and volumename like '%" + key.Replace("'", "''") + "%' ";
            }
            try
            {
                pageSize = Convert.ToInt32(siteVo.MaxPerPage_Default);
                wap_novel_volume_BLL userBll = new wap_novel_volume_BLL(InstanceName);
                // A getTotal carried in page links reuses the earlier count and skips
                // GetListCount. A non-numeric getTotal makes long.Parse throw into the catch.
                if (base.GetRequestValue("getTotal") != "")
                {
                    total = long.Parse(base.GetRequestValue("getTotal"));
                }
                else
                {
                    total = userBll.GetListCount(condition); //计算记录总数
                }
                if (base.GetRequestValue("page") != "")
                {
                    CurrentPage = long.Parse(base.GetRequestValue("page"));
                }
                //总页数
                CurrentPage = WapTool.CheckCurrpage(total, pageSize, CurrentPage);
                //索引起始值
                index = pageSize * (CurrentPage - 1);
                ///得到要输出的内容信息
                linkURL = http_start + "novel/admin_userlistWAP200.aspx?" 
                    + "action=class&amp;"
                    + "siteid=" + siteid 
                    + "&amp;classid=" + classid
                    + "&amp;bookid=" + bookid
                    + "&amp;key=" + HttpUtility.UrlEncode(key)
                    + "&amp;tositeid=" + tositeid
                    + "&amp;getTotal=" + total + "";
                // linkURL first serves as the base address for both link builders and is then
                // overwritten with the rendered page links.
                linkTOP = WapTool.GetPageLinkShowTOP(ver, lang, total, pageSize, CurrentPage, linkURL);
                linkURL = WapTool.GetPageLink(ver, lang, total, pageSize, CurrentPage, linkURL);
                if (CurrentPage == 1)
                {
                    // The book's volumenum is refreshed only on a fresh first page for one book
                    // with no keyword. It receives the count under the current condition; for
                    // example, 23 matching volumes for book 7 writes volumenum=23.
                    if (bookid != "0" && key.Trim() == "" && base.GetRequestValue("getTotal") == "")
                    {
                        MainBll.UpdateSQL("update wap_novel set volumenum=" + total + " where id=" + bookid);
                    }
                }
                // Fetches pageSize rows for CurrentPage under the same condition used for the
                // count, keyed on volumeid.
                listVo = userBll.GetListVo(pageSize, CurrentPage, condition, "*", "volumeid", total, 1);
            }
            catch (Exception err)
            {
                // Any parse or database error ends up in ERROR, and listVo stays null.
                ERROR = err.ToString();
            }
        }

        //审核
        public void gocheck()
        {
            //验证管理员权限
            base.CheckManagerLvl("01", "", base.GetUrlQueryString());
            //判断是否有审核权限
            if (userVo.managerlvl != "00")
            {
                // Managers other than 00 are stopped when the site requires outside review. The
                // tip links back with the action swapped to class.
                if (siteVo.isCheckSite == 1)
                {
                    base.ShowTipInfo("超级审核员设置您网站内容需要审核，请联系超级审核员审核！", base.GetUrlQueryString().Replace("gocheck", "class"));
                    return;
                }
            }
            string id = base.GetRequestValue("id");
            string state = base.GetRequestValue("state");
            //更改数据库
            try
            {
                // Both values are parsed to long before being placed in SQL, so non-numeric input
                // throws into the catch. The siteid clause limits the change to this site.
                MainBll.UpdateSQL("update wap_novel_volume set ischeck=" + long.Parse(state) + "  where id=" + long.Parse(id) + " and siteid=" + siteid);
            }
            catch (Exception err)
            {
                ERROR = WapTool.ErrorToString(err.ToString());
            }
            //显示
            showclass();
        }

        public void gocheckall()
        {
            //验证管理员权限
            base.CheckManagerLvl("01", "", base.GetUrlQueryString());
            //判断是否有审核权限
            if (userVo.managerlvl != "00")
            {
                // Same review-permission gate as gocheck, returning to the list action.
                if (siteVo.isCheckSite == 1)
                {
                    base.ShowTipInfo("超级审核员设置您网站内容需要审核，请联系超级审核员审核！", base.GetUrlQueryString().Replace("gocheckall", "class"));
                    return;
                }
            }
            string state = base.GetRequestValue("state");
            //更改数据库
            try
            {
                // Sets every volume of this site whose ischeck differs from state. For example,
                // state=1 changes rows with ischeck 0 or 2 to 1.
                MainBll.UpdateSQL("update wap_novel_volume set ischeck=" + long.Parse(state) + "  where ischeck <>" + long.Parse(state) + " and siteid=" + siteid);
            }
            catch (Exception err)
            {
                // The list is still rebuilt after a failure, so ERROR shows alongside it.
                ERROR = WapTool.ErrorToString(err.ToString());
            }
            //显示
            showclass();
        }
    }
}
