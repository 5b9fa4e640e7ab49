/*
 * Lists novel comments for review and changes their ischeck flag. Page_Load picks a branch from
 * the action value. gocheck and gocheckall first write the new flag and then call showclass,
 * unless the site-check rule stops them early. showclass rebuilds the filtered, paged list into
 * listVo and builds the paging links. Its results reach the page through public fields: condition,
 * total, CurrentPage, linkURL, linkTOP, listVo and ERROR.
 */
using System;
using System.Text;
using System.Collections.Generic;
using System.Web;
using BralaRia.ClassManager;
using BralaRia.ClassManager.BLL;
using BralaRia.ClassManager.Model;
using BralaRia.ClassManager.Tool;
namespace BralaRia.WebSite.novel
{
    public class admin_userlistWAP400 : PageWap
    {
        private string InstanceName = PubConstant.GetAppString("InstanceName");
        public string action = "";
        public string linkURL = "";
        public string linkTOP = "";
        public StringBuilder strhtml = new StringBuilder();
        public string condition = "";
        public string ERROR = "";
        public List<wap_novel_comments_Model> listVo=null;
        public long kk = 1;
        /// <summary>
        /// Row offset of the first record on the current page, computed in showclass from pageSize
        /// and CurrentPage.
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
            action = GetRequestValue("action");

            IsCheckManagerLvl("|00|01|03|", classVo.adminusername, GetUrlQueryString());
          
            switch (action)
            {
                case "class":
                    showclass();
                    break;
                // godel does nothing here: nothing is deleted and showclass is not called, so
                // listVo stays null.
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
        /// <summary>
        /// 显示指定ID的信息
        /// </summary>
        public void showclass()
        {

            key = GetRequestValue("key");
            bookid = GetRequestValue("bookid").Trim();
            // A book id that is not numeric is treated as "0", which means all comments of the
            // site.
            if (!WapTool.IsNumeric(bookid))
            {
                bookid = "0";
            }

            tositeid = GetRequestValue("tositeid");
            if (!WapTool.IsNumeric(tositeid))
            {
                tositeid = "0";
            }
            wap_novel_Model a = new wap_novel_Model();
            if (bookid!="0")
            {
                wap_novel_BLL BLL = new wap_novel_BLL(InstanceName);
                a = BLL.GetModel(long.Parse(bookid));
                if (a!=null)
                {
                    classVo.classname = a.book_title;
                }

            }
            if (tositeid!="0")
            {
                condition = " siteid=" + siteid + "";
            }
            else
            {
                condition = " 1=1 ";
            }
            // The bookid branch decides the final filter. With no book, the siteid filter replaces
            // whatever the tositeid test chose, so tositeid only matters when a book is given.
            // Example: bookid=5 and tositeid=0 give " 1=1 and bookid=5", while bookid=0 gives "
            // siteid=" plus the current site.
            if (bookid == "0")
            {
                condition = " siteid=" + siteid + "";
                classVo.classid =0;
                classVo.position = "left";
                classVo.classname = "审核 所有回复:" + key;
                classVo.siteimg = "NetImages/no.gif";
            }
            else
            {
                classVo.classname ="审核 " + classVo.classname + "回复:" + key;
                condition = condition + "  and   bookid=" + bookid + " ";
            }


            if (key.Trim() != "")
            {
                // Single quotes in the key are doubled so the text stays inside the LIKE string
                // literal.
                condition = condition + " and book_content like '%" + key.Replace("'", "''") + "%' ";
            }

            try
            {
                pageSize = Convert.ToInt32(siteVo.MaxPerPage_Default);

                    wap_novel_comments_BLL bll = new wap_novel_comments_BLL(InstanceName);



                    //总记录数 

                    if (GetRequestValue("getTotal") != "")
                    {
                        // A getTotal value carried in the paging links reuses the count from an
                        // earlier request instead of counting again.
                        total = Int64.Parse(GetRequestValue("getTotal"));
                    }
                    else
                    {
                        total = bll.GetListCount(condition);
                    }


                    if (GetRequestValue("page") != "")
                    {
                        CurrentPage = Int64.Parse(GetRequestValue("page"));
                    }



                    CurrentPage = WapTool.CheckCurrpage(total, pageSize, CurrentPage);
                    // Offset of the page's first row: with pageSize 10 and page 3 it is 20.
                    index = pageSize * (CurrentPage - 1);
                    // The link keeps getTotal=total so later pages skip the count. The same URL
                    // feeds both the top link bar and the full link bar, and linkURL is then
                    // overwritten with the full bar.
                    linkURL = http_start + "novel/admin_userlistWAP400.aspx?action=class&amp;siteid=" + siteid + "&amp;classid=" + classid + "&amp;bookid=" + bookid + "&amp;key=" + HttpUtility.UrlEncode(key) + "&amp;getTotal=" + total;

                    linkTOP = WapTool.GetPageLinkShowTOP(ver, lang, total, pageSize, CurrentPage, linkURL);

                    linkURL = WapTool.GetPageLink(ver, lang, total, pageSize, CurrentPage, linkURL);

                    if (CurrentPage == 1)
                    {
                        // book_re on the novel is refreshed with the count only on page 1 of a
                        // book view with no keyword that computed its own count. Keyword searches
                        // and later pages therefore never write it.
                        if (bookid != "0" && key.Trim() == "" && GetRequestValue("getTotal") == "")
                        {
                            MainBll.UpdateSQL("update wap_novel set book_re=" + total + " where id=" + bookid);
                        }
                    }
                    

                    listVo = bll.GetListVo(pageSize, CurrentPage, condition, "*", "id", total, 1);


            }
            catch (Exception e)
            {
                ERROR = e.ToString();
            }

        }
        /// <summary>
        /// 设置审核状态
        /// </summary>
        public void gocheck()
        {
            this.CheckManagerLvl("01", "", GetUrlQueryString());
            // Managers whose level is not 00, on a site with isCheckSite=1, get a tip and return
            // before any update or list rebuild. The tip links back with gocheck replaced by
            // class.
            if (userVo.managerlvl != "00")
            {
                if (siteVo.isCheckSite == 1)
                {
                    ShowTipInfo("超级审核员设置您网站内容需要审核，请联系超级审核员审核！", GetUrlQueryString().Replace("gocheck", "class"));
                    return;
                }
            }
            string id = GetRequestValue("id");
            string state = GetRequestValue("state");
            try
            {
                // The siteid term limits the update to the current site. A non-numeric id or state
                // throws, the error text goes to ERROR, and the list is still rebuilt.
                MainBll.UpdateSQL("update wap_novel_comments set ischeck=" + long.Parse(state) + "  where id=" + long.Parse(id) + " and siteid=" + siteid);
            }
            catch (Exception e)
            {
                ERROR = WapTool.ErrorToString(e.ToString());
            }
            this.showclass();

        }

        /// <summary>
        /// 设置审核状态[ALL]
        /// </summary>
        public void gocheckall()
        {
            this.CheckManagerLvl("01", "", GetUrlQueryString());
            if (userVo.managerlvl != "00")
            {
                if (siteVo.isCheckSite == 1)
                {
                    ShowTipInfo("超级审核员设置您网站内容需要审核，请联系超级审核员审核！", GetUrlQueryString().Replace("gocheckall", "class"));
                    return;
                }
            }

            string state = GetRequestValue("state");
            try
            {

                // Sets every comment of the site whose flag differs from state; rows that already
                // carry it are not touched.
                MainBll.UpdateSQL("update wap_novel_comments set ischeck=" + long.Parse(state) + "  where ischeck <>" + long.Parse(state) + " and siteid=" + siteid);


            }
            catch (Exception e)
            {
                ERROR = WapTool.ErrorToString(e.ToString());
            }
            this.showclass();
        }
    }
}
