/*
 * Shows a paged WAP list of novel sections for review and changes their ischeck values on request.
 * Page_Load checks the manager level and routes the action query value. gocheck and gocheckall
 * update sections through MainBll.UpdateSQL and then call showclass, which builds the listing.
 * showclass builds the filter from bookid, tositeid and key, sets the classVo heading, and loads
 * the total, page links and one page of sections into public fields for the markup.
 */
using BralaRia.ClassManager;
using BralaRia.ClassManager.BLL;
using BralaRia.ClassManager.Model;
using BralaRia.ClassManager.Tool;
using System;
using System.Collections.Generic;
using System.Text;

namespace BralaRia.WebSite.novel
{
    public partial class admin_userlistWAP300 : PageWap
    {
        #region 变量和参数
        private String InstanceName = PubConstant.GetAppString("InstanceName");
        public string action = "";
        public string linkURL = "";//标签分页样式
        public string linkTOP = "";//标签分页样式
        public string condition = "";
        public string ERROR = "";

        public string key = "";
        public string bookid = "";
        public string tositeid = "";
        public List<wap_novel_sections_Model> listVo = null;
        public StringBuilder strhtml = new StringBuilder();
        public long kk = 1;
        /// <summary>
        /// Offset of the first row on the current page, set in showclass.
        /// </summary>
        public long index = 0;
        public long total = 0;//总记录数
        public long pageSize = 10;//每页显示记录
        public long CurrentPage = 1;//当前页

        #endregion
        protected void Page_Load(object sender, EventArgs e)
        {//1.获取用户行动参数
            action = GetRequestValue("action");

            //3.检测用户组参数
            IsCheckManagerLvl("|00|", classVo.adminusername, GetUrlQueryString());

            //2.根据用户行动执行操作
            switch (action)
            {
                case "class"://文字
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
        {//2.查询分页数据
            key = GetRequestValue("key");
            bookid = GetRequestValue("bookid").Trim();
            if (!WapTool.IsNumeric(bookid)) bookid = "0";
            tositeid = GetRequestValue("tositeid");
            if (!WapTool.IsNumeric(tositeid)) tositeid = "0";
            // Any non-zero numeric tositeid restricts the list to this request's siteid, and
            // tositeid itself is otherwise only carried in the page links. With 0 or a non-numeric
            // value, sections of every site are listed.
            if (tositeid != "0")
            {
                condition = " siteid=" + siteid;
            }
            else
            {
                condition = " 1=1 ";
            }
            wap_novel_Model model = new wap_novel_Model();
            if (bookid != "0")
            {
                wap_novel_BLL bll = new wap_novel_BLL(InstanceName);
                model = bll.GetModel(long.Parse(bookid));
                // The book title becomes the heading only if the book is found; a missing book
                // leaves classVo.classname as it was.
                if (model != null)
                {
                    classVo.classname = model.book_title;
                }
            }

            // bookid 0 means no book filter and a generic heading covering all sections.
            if (bookid == "0")
            {
                classVo.classid = 0;
                classVo.position = "left";
                classVo.classname = "审核 所有章节:" + key;
                classVo.siteimg = "NetImages/no.gif";
            }
            else
            {
                classVo.classname = "审核 " + classVo.classname + "章节:" + key;
                condition += "  and   bookid=" + bookid + " ";

            }

            if (key.Trim() != "")
            {
                // Single quotes in the key are doubled before it goes into the like clause; for
                // example O'Neil becomes O''Neil.
                condition = condition + " and sectiontitle like '%" + key.Replace("'", "''") + "%' ";
            }
            try
            {
                pageSize = Convert.ToInt32(siteVo.MaxPerPage_Default);//本站的WAP每页显示条数，保存在配置参数库中/ 禁止修改
                wap_novel_sections_BLL logic = new wap_novel_sections_BLL(InstanceName);
                // A getTotal value taken from the page links skips the count query; if it is not a
                // number, long.Parse throws and the text lands in ERROR.
                if (GetRequestValue("getTotal") != "")
                {
                    total = long.Parse(GetRequestValue("getTotal"));
                }
                else
                {
                    total = logic.GetListCount(condition);// 查询总记录数
                }
                if (GetRequestValue("page") != "")
                {
                    CurrentPage = long.Parse(GetRequestValue("page"));
                }
                CurrentPage = WapTool.CheckCurrpage(total, pageSize, CurrentPage);//当前页数
                // For example, pageSize 10 and CurrentPage 3 give index 20.
                index = pageSize * (CurrentPage - 1);//当前记录，主要用于继续
                // getTotal=total is carried in the links so that later pages reuse this count.
                linkURL = http_start + "novel/admin_userlistWAP300.aspx?action=class&amp;siteid=" + siteid + "&amp;classid=" + classid + "&amp;bookid=" + bookid + "&amp;key=" + System.Web.HttpUtility.UrlEncode(key) + "&amp;tositeid=" + tositeid + "&amp;getTotal=" + total;
                // linkTOP has to be built from the base URL before linkURL is overwritten with the
                // bottom links on the next line.
                linkTOP = WapTool.GetPageLinkShowTOP(ver, lang, total, pageSize, CurrentPage, linkURL);//WAP标准分页样式上
                linkURL = WapTool.GetPageLink(ver, lang, total, pageSize, CurrentPage, linkURL);//WAP标准分页样式下
                listVo = logic.GetListVo(pageSize, CurrentPage, condition, "*",
                   "volumeid", total, 1);//根据导航返回数据
            }
            catch (Exception ex)
            {
                ERROR = ex.ToString();
            }
        }



        #region 引导跳转的方法
        /// <summary>
        /// 审核 - 
        /// </summary>
        public void gocheck()
        {
            // A manager below level 00 on a site whose isCheckSite is 1 gets a tip linking back to
            // the list, with action=gocheck turned into action=class, and nothing is updated.
            CheckManagerLvl("01", "", GetUrlQueryString());
            if (userVo.managerlvl != "00")
            {
                if (siteVo.isCheckSite == 1)
                {
                    ShowTipInfo("超级审核员设置您网站内容需要审核，请联系超级审核员审核！", GetUrlQueryString().Replace("gocheck", "class"));
                    return;
                }
            }
            // id and state are parsed as long inside the try, so a missing or non-numeric value
            // puts the error text in ERROR, and the list is still shown afterwards.
            string id = GetRequestValue("id");
            string state = GetRequestValue("state");
            try
            {
                //更改指定参数
                MainBll.UpdateSQL("update wap_novel_sections set ischeck=" + long.Parse(state) + "  where sectionid=" + long.Parse(id));
            }
            catch (Exception ex)
            {
                ERROR = WapTool.ErrorToString(ex.ToString());
            }
            showclass();
        }
        /// <summary>
        /// 审核全部 - 
        /// </summary>
        public void gocheckall()
        {
            CheckManagerLvl("01", "", GetUrlQueryString());
            if (userVo.managerlvl != "00")
            {
                if (siteVo.isCheckSite == 1)
                {
                    // Replacing gocheckall itself turns action=gocheckall into action=class for
                    // the back link.
                    ShowTipInfo("超级审核员设置您网站内容需要审核，请联系超级审核员审核！", GetUrlQueryString().Replace("gocheckall", "class"));
                    return;
                }
            }
            // The update has no site or book condition: every section whose ischeck differs from
            // state is set to state.
            string state = GetRequestValue("state");
            try
            {
                //更改指定参数
                MainBll.UpdateSQL("update wap_novel_sections set ischeck=" + long.Parse(state) + "  where ischeck <>" + long.Parse(state));
            }
            catch (Exception ex)
            {
                ERROR = WapTool.ErrorToString(ex.ToString());
            }
            showclass();
        }
        #endregion 
    }
}
