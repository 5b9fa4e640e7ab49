/*
 * Lists novel volumes for the site, either all of them or those of one book, with an optional name
 * filter and paging. Page_Load checks the manager level, then showclass builds the SQL condition,
 * the total count, the page links and the current page of volumes. The actions godel, gocheck and
 * gocheckall return without listing. gocheck and gocheckall set the ischeck flag of one or all of
 * the site's volumes and then redisplay the list through showclass.
 */
using System;
using System.Collections.Generic;
using System.Web;


namespace BralaRia.WebSite.novel {
    public partial class admin_userlistWAP2 : PageWap {
        string InstanceName = BralaRia.ClassManager.PubConstant.GetAppString("InstanceName");

        public string action = "";
     
        public string linkURL = "";
        public string linkTOP = "";
        public string condition = "";

        public string ERROR = "";
        public string key = "";//名称
        public string bookid = "";//书本ID
        
        public List<BralaRia.ClassManager.Model.wap_novel_volume_Model> listVo =null;
        public System.Text.StringBuilder strhtml = new System.Text.StringBuilder();
        public long kk = 1;
        public long index = 0;
        public long total = 0;
        public long pageSize = 10;
        public long CurrentPage = 1;

        protected void Page_Load(object sender, System.EventArgs e) {
            action = this.GetRequestValue("action");//操作
            IsCheckManagerLvl("|00|01|03|",classVo.adminusername, GetUrlQueryString());
            switch (action) {
                // The action class and any unknown action both list; the three names below return
                // with nothing loaded.
                case "class":	    showclass();return;
                case "godel":	    return;
                case "gocheck":	    return;
                case "gocheckall":	return;
            }
            showclass();
        }

        /// <summary>
        /// 显示列表栏目。
        /// </summary>
        public void showclass() {
            key = this.GetRequestValue("key");//名称
            bookid = this.GetRequestValue("bookid").Trim();//书本ID

            // A non-numeric bookid becomes "0", meaning all volumes of the site.
            if (BralaRia.ClassManager.Tool.WapTool.IsNumeric(bookid) == false) bookid = "0";
            BralaRia.ClassManager.Model.wap_novel_Model vomodel = new BralaRia.ClassManager.Model.wap_novel_Model();
            #region 书本信息
            if (bookid != "0")
            {
                BralaRia.ClassManager.BLL.wap_novel_BLL bkBll = new BralaRia.ClassManager.BLL.wap_novel_BLL(InstanceName);
                vomodel = bkBll.GetModel(long.Parse(bookid));
                if (vomodel != null)
                {
                    // The book title replaces the class name so the heading built below names that
                    // book.
                    classVo.classname = vomodel.book_title;
                }
            }
            #endregion

            BralaRia.ClassManager.BLL.wap_novel_volume_BLL bll = new BralaRia.ClassManager.BLL.wap_novel_volume_BLL(InstanceName);
            #region  条件
            if (bookid == "0")
            {
                condition = " siteid=" + siteid;
                // With no book, the heading is reset to a site-wide view.
                classVo.classid = 0;
                classVo.position = "left";
                classVo.classname = "管理 所有分卷:"+key;
                classVo.siteimg = "NetImages/no.gif";
            }
            else
            {
                classVo.classname = "管理 " + classVo.classname + "分卷:" + key;
                condition = " siteid=" + siteid + " and   bookid=" + bookid+" ";
            }

            #region 名称
            if (key.Trim() != "")
            {
                // The key is matched anywhere in volumename, with single quotes doubled.
                condition = condition + " and volumename like '%" + key.Replace("'", "''") + "%' ";
            }
            #endregion
            #endregion
            #region 列表
            try
            {
                this.pageSize = Convert.ToInt32(siteVo.MaxPerPage_Default);
                #region 得到总记录数

                if (this.GetRequestValue("getTotal") != "")
                {
                    // A getTotal carried in the page links skips recounting; a non-numeric value
                    // throws and ends in ERROR.
                    this.total = long.Parse(this.GetRequestValue("getTotal"));
                }
                else
                {
                    this.total = bll.GetListCount(condition);
                }
                if (this.GetRequestValue("page") != "")
                {
                    CurrentPage = long.Parse(this.GetRequestValue("page"));
                }
                // CheckCurrpage adjusts the requested page against total and pageSize.
                CurrentPage = BralaRia.ClassManager.Tool.WapTool.CheckCurrpage(this.total, this.pageSize, this.CurrentPage);//当前页数
                // Example: pageSize 10 on page 3 gives index 20.
                this.index = pageSize * (this.CurrentPage - 1);//立刻计算查询记录位置

                #endregion
                #region 生成页码
                // The link base carries the total as getTotal so later pages reuse it.
                this.linkURL = http_start + "novel/admin_userlistWAP2.aspx?action=class&amp;siteid=" + siteid + "&amp;classid=" + classid + "&amp;bookid=" + bookid + "&amp;key=" + HttpUtility.UrlEncode(key) + "&amp;getTotal=" + this.total + "";
                this.linkTOP = BralaRia.ClassManager.Tool.WapTool.GetPageLinkShowTOP(ver, lang, this.total, this.pageSize, this.CurrentPage, this.linkURL);//顶部无页码
                this.linkURL = BralaRia.ClassManager.Tool.WapTool.GetPageLink(ver, lang, this.total, this.pageSize, this.CurrentPage, this.linkURL);
                #endregion

                if (CurrentPage == 1) {
                    // Only a fresh count for one book with no key filter is written back as the
                    // book's volumenum, so filtered or carried totals never overwrite it.
                    if (bookid != "0" && key.Trim() == "" && this.GetRequestValue("getTotal") == "")
                    {
                        MainBll.UpdateSQL("update wap_novel set volumenum=" + total + " where id=" + bookid);
                    }
                }
                // Fetches one page of volumes ordered by volumeid, passing the total already
                // worked out.
                this.listVo = bll.GetListVo(pageSize, this.CurrentPage, condition, "*", "volumeid", total, 1);
            }
            catch (Exception e)
            {
                ERROR = e.ToString();
            }
            #endregion

        }


        /// <summary>
        /// 审核。
        /// </summary>
        public void gocheck()
        {
            CheckManagerLvl("01","", GetUrlQueryString());

            // Managers other than 00 are stopped when siteVo.isCheckSite is 1, with a link back to
            // the list.
            if (userVo.managerlvl != "00")
            {
                if (siteVo.isCheckSite == 1)
                {
                    ShowTipInfo("超级管理员设置您网站内容需要审核，请联系超级管理员审核！", GetUrlQueryString().Replace("gocheck", "class"));
                    return;
                }
            }
            #region 取得ERP的编号
            string id = this.GetRequestValue("id");//更新ID
            string state = this.GetRequestValue("state");//更新状态
            #endregion

            #region 更新状态
            try
            {
                // Both id and state must parse as numbers; the update is limited to this site.
                MainBll.UpdateSQL("update wap_novel_volume set ischeck=" + long.Parse(state) + "  where id=" + long.Parse(id) + " and siteid=" + siteid);
            }
            catch (Exception e)
            {
                ERROR = BralaRia.ClassManager.Tool.WapTool.ErrorToString(e.ToString());
            }
            #endregion

            showclass();
        }

        /// <summary>
        /// 全部审核。
        /// </summary>
        public void gocheckall()
        {
            CheckManagerLvl("01","", GetUrlQueryString());
            if (userVo.managerlvl != "00")
            {
                if (siteVo.isCheckSite == 1)
                {
                    ShowTipInfo("超级管理员设置您网站内容需要审核，请联系超级管理员审核！", GetUrlQueryString().Replace("gocheckall", "class"));
                    return;
                }
            }
            #region 取得ERP的编号
            string state = this.GetRequestValue("state");//更新状态
            #endregion

            #region 更新状态
            try
            {
                // Sets every volume of the site whose ischeck differs from state.
                MainBll.UpdateSQL("update wap_novel_volume set ischeck=" + long.Parse(state) + "  where ischeck <>" + long.Parse(state) + " and siteid=" + siteid);
            }
            catch (Exception e)
            {
                ERROR = BralaRia.ClassManager.Tool.WapTool.ErrorToString(e.ToString());
            }
            #endregion

            showclass();
        }
        
 
    }

}
