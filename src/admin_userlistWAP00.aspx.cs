/*
 * Novel moderation list. The default and "class" actions build a SQL condition from site, class
 * and a title keyword, then fetch a page of matching books. gocheck sets ischeck for one book and
 * gocheckall for many; both then call showclass to render the list again. Paging values and link
 * HTML are kept in public fields for the page markup.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Text;
using BralaRia.ClassManager;
using BralaRia.ClassManager.Model;
using BralaRia.ClassManager.BLL;
using BralaRia.ClassManager.Tool;

namespace BralaRia.WebSite.novel
{
    public class admin_userlistWAP00 : PageWap
    {
        //首先要得到配置文件中数据库连接实例的名称
        private string InstanceName = PubConstant.GetAppString("InstanceName");
        public string action = "";
        public string linkURL = "";
        public string linkTOP = "";
        /// <summary>
        /// condition starts as " 1=1 " so each filter can be appended with " and ...".
        /// </summary>
        public string condition = " 1=1 ";
        public string ERROR = "";
        public string key = "";
        public string tositeid ="";
        
        public List<wap_novel_Model> listVo = null;
        public StringBuilder strhtml = new StringBuilder();
        public long kk = 1;
        public long index = 0;
        public long total = 0;
        public long pageSize = 10;
        public long CurrentPage = 1;
        protected void Page_Load(object sender, EventArgs e)
        {
            action = GetRequestValue("action");
            //验证后台管理员权限
            IsCheckManagerLvl("|00|", classVo.adminusername, GetUrlQueryString());
            switch (action)
            {
                case "class":
                    showclass();
                    break;
                case "godel":
                    // godel does nothing on this page.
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
            tositeid = GetRequestValue("tositeid");
            if(WapTool.IsNumeric(tositeid)!=true)
                tositeid = "0";
            // A nonzero numeric tositeid replaces the whole condition with a filter on the current
            // site id.
            if (tositeid != "0")
            {
                condition = " siteid=" + siteid;
            }
            // classid "0" means all classes; classVo is then overwritten only to set the heading
            // and image shown.
            if (classid == "0")
            {
                classVo.classid = 0;
                classVo.position = "left";
                classVo.classname = "审核 所有小说内容:"+key;
                classVo.siteimg = "NetImages/no.gif";
            }
            else
            {
                //得到类别信息
                classVo.classname = "审核 "+classVo.classname+":" + key;
                condition += " and book_classid=" + classid + " ";
            }
            if (key.Trim() != "")
            {
                // The keyword is matched with LIKE on both sides, with single quotes doubled.
                condition = condition + " and book_title like '%" + key.Replace("'", "''") + "%' ";
            }
            try
            {
                pageSize = Convert.ToInt32(siteVo.MaxPerPage_Default);

                //得到分类列表
                wap_novel_BLL VoBLL = new wap_novel_BLL(InstanceName);
                //返回条件页面总数
                if (GetRequestValue("getTotal") != "")
                {
                    total = long.Parse(GetRequestValue("getTotal"));
                }
                else
                {
                    total = VoBLL.GetListCount(condition);
                }
                if (GetRequestValue("page") != "")
                {
                    CurrentPage = long.Parse(GetRequestValue("page"));
                }
                CurrentPage = WapTool.CheckCurrpage(total, pageSize, CurrentPage);
                // index is the zero-based offset of the page's first row; for example, pageSize 10
                // and CurrentPage 3 give 20.
                index = pageSize * (CurrentPage - 1);
                linkURL = http_start + "novel/admin_userlistWAP00.aspx?action=class&amp;siteid=" + siteid + "&amp;classid=" + classid + "&amp;key=" + HttpUtility.UrlEncode(key) + "&amp;tositeid=" + tositeid + "&amp;getTotal=" + total;

                linkTOP = WapTool.GetPageLinkShowTOP(ver, lang, total, pageSize, CurrentPage, linkURL);
                linkURL = WapTool.GetPageLink(ver, lang, total, pageSize, CurrentPage, linkURL);
                //把此内容总数更新进去
                if (CurrentPage == 1 && key.Trim() == "" && GetRequestValue("getTotal") == "")
                {
                    if (classVo.total != total)
                    {
                        WapTool.setTotal(siteid, classid, total);
                    }
                }
                //得到查询结果的内容
                listVo = VoBLL.GetListVo(pageSize, CurrentPage, condition, "*", "id", total, 1);
            }
            catch (Exception err)
            {
                ERROR = err.ToString();
            }
        }
        public void gocheck()
        {
            //验证后台管理员权限
            CheckManagerLvl("01", "", GetUrlQueryString());
            // Managers other than "00" are stopped when the site requires its content to be
            // checked, and are sent back to the class view.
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
                // Non-numeric state or id throws inside the try. ERROR gets the text, and the list
                // is still rendered.
                MainBll.UpdateSQL("update wap_novel set ischeck=" + long.Parse(state) + "  where id=" + long.Parse(id));
            }
            catch (Exception err)
            {
                ERROR = WapTool.ErrorToString(err.ToString());
            }
            showclass();
        }
        public void gocheckall()
        {
            //验证后台管理员权限
            CheckManagerLvl("01", "", GetUrlQueryString());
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
                // Every book whose ischeck differs from state is set to it; this statement has no
                // site or class filter.
                MainBll.UpdateSQL("update wap_novel set ischeck=" + long.Parse(state) + "  where ischeck <>" + long.Parse(state));
            }
            catch (Exception err)
            {
                ERROR = WapTool.ErrorToString(err.ToString());
            }
            showclass();
        }

    }
}
