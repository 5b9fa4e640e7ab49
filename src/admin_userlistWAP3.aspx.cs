/*
 * Admin list of novel sections with keyword search, paging and review-state changes. Page_Load
 * checks the manager level and dispatches on action. "class" or any unknown action lists sections.
 * "gocheck" sets ischeck on one section, and "gocheckall" sets it on every section of the site not
 * already in that state; both then list again through showclass. showclass builds the SQL
 * condition from bookid and key, counts rows or reuses a passed total, clamps the page and fills
 * listVo and the page links.
 */
using System;
using System.Collections.Generic;
using System.Text;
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
    public partial class admin_userlistWAP3 : PageWap
    {
        private string InstanceName = PubConstant.GetAppString("InstanceName");
        public string action = "", linkURL = "", linkTOP = "";
        public List<wap_novel_sections_Model> listVo = null;
        public string condition = "";
        public StringBuilder strhtml = new StringBuilder();
        public long kk = 1;
        /// <summary>
        /// Row offset of the current page's first item, computed in showclass.
        /// </summary>
        public long index = 0;
        public string ERROR = "";
        public string key = "", bookid = "";
        /// <summary>
        /// Defaults only; showclass replaces pageSize with the site setting and CurrentPage with
        /// the clamped request value.
        /// </summary>
        public long total = 0, pageSize = 10, CurrentPage = 1;
        protected void Page_Load(object sender, EventArgs e)
        {
            action = GetRequestValue("action");
            IsCheckManagerLvl("|00|01|03|", classVo.adminusername, GetUrlQueryString());
            switch (action)
            {
                case "class":
                    showclass();
                    break;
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
        public void showclass()
        {
            key = GetRequestValue("key");
            bookid = GetRequestValue("bookid").Trim();
            if (!WapTool.IsNumeric(bookid)) bookid = "0";

            wap_novel_Model tbk = new wap_novel_Model();
            // With a valid bookid, the book title replaces classVo.classname so the heading names
            // the book.
            if (bookid != "0")
            {
                wap_novel_BLL blls = new wap_novel_BLL(InstanceName);
                tbk = blls.GetModel(long.Parse(bookid));
                if (tbk != null)
                {
                    classVo.classname = tbk.book_title;
                }
            }
            if (bookid == "0")
            {
                // bookid "0" lists every section of the site and resets the class fields used by
                // the heading.
                this.condition = " siteid=" + siteid;
                classVo.classid = 0;
                classVo.position = "left";
                classVo.classname = "管理 所有章节:" + key;
                classVo.siteimg = "NetImages/no.gif";
            }
            else
            {
                classVo.classname = "管理 " + classVo.classname + "章节:" + key;
                this.condition = " siteid=" + siteid + " and   bookid=" + bookid + " ";
            }
            if (key.Trim() != "")
            {
                // Adds a LIKE match on the section title with single quotes doubled, e.g. key
                // "a'b" becomes '%a''b%'.
                this.condition = this.condition + " and sectiontitle like '%" + key.Replace("'", "''") + "%' ";
            }

            try
            {
                pageSize = Convert.ToInt32(siteVo.MaxPerPage_Default);
                wap_novel_sections_BLL bll = new wap_novel_sections_BLL(InstanceName);
                // Page links carry getTotal, so later pages reuse the first count instead of
                // counting again.
                if (GetRequestValue("getTotal") != "")
                {
                    total = long.Parse(GetRequestValue("getTotal"));
                }
                else
                {
                    total = bll.GetListCount(this.condition);
                }
                if (GetRequestValue("page") != "")
                {
                    CurrentPage = long.Parse(GetRequestValue("page"));
                }
                // CheckCurrpage clamps the requested page against total and pageSize. Example:
                // pageSize 10 and page 3 give index 20.
                CurrentPage = WapTool.CheckCurrpage(total, pageSize, CurrentPage);
                this.index = pageSize * (CurrentPage - 1);

                linkURL = http_start + "novel/admin_userlistWAP3.aspx?action=class&amp;siteid=" + siteid + "&amp;classid=" + classid + "&amp;bookid=" + bookid + "&amp;key=" + HttpUtility.UrlEncode(key) + "&amp;getTotal=" + total + "";
                linkTOP = WapTool.GetPageLinkShowTOP(ver, lang, total, pageSize, CurrentPage, linkURL);
                linkURL = WapTool.GetPageLink(ver, lang, total, pageSize, CurrentPage, linkURL);
                // Only an unfiltered, freshly counted first page of one book writes the count back
                // to its sectionsNum.
                if (CurrentPage == 1)
                {
                    if (bookid != "0" && key.Trim() == "" && GetRequestValue("getTotal") == "")
                    {
                        MainBll.UpdateSQL("update wap_novel set sectionsNum=" + total + " where id=" + bookid);
                    }
                }
                // Fetches the current page of sections matching the condition, ordered by
                // sectionid, passing the known total.
                listVo = bll.GetListVo(pageSize, CurrentPage, this.condition, "*", "sectionid", total, 1);


            }
            catch (Exception exp)
            {
                ERROR = exp.ToString();
            }
        }
        public void gocheck()
        {
            // Non-00 managers are then blocked while the site requires super-admin review. The tip
            // links back with the action switched to "class".
            CheckManagerLvl("01", "", GetUrlQueryString());
            if (userVo.managerlvl != "00")
            {
                if (siteVo.isCheckSite == 1)
                {
                    ShowTipInfo("超级管理员设置您网站内容需要审核，请联系超级管理员审核！", GetUrlQueryString().Replace("gocheck", "class"));
                    return;
                }
            }

            string id = GetRequestValue("id");
            string state = GetRequestValue("state");
            try
            {
                // state and id are parsed here; a non-numeric value throws, is caught into ERROR,
                // and the list is still shown.
                MainBll.UpdateSQL("update wap_novel_sections set ischeck=" + long.Parse(state) + "  where sectionid=" + long.Parse(id) + " and siteid=" + siteid + "");
            }
            catch (Exception exp)
            {

                ERROR = WapTool.ErrorToString(exp.ToString());
            }
            showclass();
        }
        public void gocheckall()
        {
            CheckManagerLvl("01", "", GetUrlQueryString());
            if (userVo.managerlvl != "00")
            {
                if (siteVo.isCheckSite == 1)
                {
                    ShowTipInfo("超级管理员设置您网站内容需要审核，请联系超级管理员审核！", GetUrlQueryString().Replace("gocheckall", "class"));
                    return;
                }
            }

            string state = GetRequestValue("state");

            try
            {
                // Only rows whose state differs are touched, e.g. state 0 sets every section of
                // this site with another ischeck value to 0.
                MainBll.UpdateSQL("update wap_novel_sections set ischeck=" + long.Parse(state) + "  where ischeck <>" + long.Parse(state) + " and siteid=" + siteid + "");
            }
            catch (Exception exp)
            {

                ERROR = WapTool.ErrorToString(exp.ToString());
            }
            showclass();
        }

    }
}
