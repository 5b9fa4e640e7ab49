/*
 * Lets managers list novel sections, filter them by book id, check state and title, page through
 * them with AspNetPager1 and sort by a column and direction kept in ViewState. Bulk commands
 * arrive as a CommandType query value plus a comma-separated id list in hidHangBiaoShis. Page_Load
 * dispatches these commands to helpers that delete, approve, unapprove, save ranks or redirect.
 * Delete, approve, unapprove and rank-save rebind the grid when ids are given. The search button
 * builds a fresh filter and runs its own query, while sorting, paging and the go button call
 * bindData, which rebuilds the filter from the form controls.
 */
using System;
using System.Data.SqlClient;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using Wuqi.Webdiyer;
using BralaRia.ClassManager;
using BralaRia.ClassManager.BLL;
using BralaRia.WebSite.ExUtility;
using System.Data;

namespace BralaRia.WebSite.novel
{
    public class userlist003 : BasePage
    {
        /// <summary>
        /// Database instance name used for the BLLs and for the connection string of the raw SQL
        /// updates.
        /// </summary>
        private string InstanceName = BralaRia.ClassManager.PubConstant.GetAppString("InstanceName");
        /// <summary>
        /// Command name from the query string; it is lowercased before the switch.
        /// </summary>
        public string strCommandType = "";
        public string strCommandResult = "";
        public string strHangBiaoShi = "";
        public string domain = "";
        public string loadpagetime = "";
        public string classid = "";
        /// <summary>
        /// Empty at the start of every request; bt_DoSearch_Click fills it, and bindData builds it
        /// only while it is still empty.
        /// </summary>
        public string strWhere = "";
        public string bookid = "";
        protected System.Web.UI.HtmlControls.HtmlForm form1;
        protected System.Web.UI.WebControls.DropDownList DropDownList1;
        protected System.Web.UI.WebControls.TextBox TextBox1;
        protected System.Web.UI.WebControls.TextBox TextBox4;
        protected System.Web.UI.WebControls.TextBox TextBox5;
        protected System.Web.UI.WebControls.Button bt_DoSearch;
        protected System.Web.UI.WebControls.DataGrid DataGrid1;
        protected Wuqi.Webdiyer.AspNetPager AspNetPager1;
        protected System.Web.UI.WebControls.TextBox tb_page;
        protected System.Web.UI.WebControls.TextBox tb_pagecount;
        protected System.Web.UI.WebControls.Button bt_go;
        protected void Page_Load(object sender, EventArgs e)
        {
            classid = GetRequestValue("classid");
            bookid = GetRequestValue("bookid");
            // TextBox4 is prefilled from the query only on first load, so user edits survive
            // postbacks.
            if (!this.Page.IsPostBack)
                TextBox4.Text = bookid;

            // Start time for loadpagetime.
            System.DateTime s = System.DateTime.Now;
            //用户权限检查开始
            base.CheckManagerLvl("00");
            //用户权限检查结束
            if (!this.Page.IsPostBack)
            {
                // The grid is bound here only on first load; postbacks bind through the event
                // handlers or commands.
                bindData();
            }
            strCommandType = GetRequestValue("CommandType");
            // Commands run on every request, postbacks included; edit, myitem and unknown values
            // do nothing.
            switch (strCommandType.ToLower())
            {              
                case "edit":
                    strCommandResult = "";
                    break;
                case "reback":
                    strCommandResult = ReBack();
                    break;
                case "myitem":
                    break;
                case "check":
                    strCommandResult = CheckRecords();//审核
                    break;
                case "uncheck":
                    strCommandResult = UnCheckRecords();//取消审核
                    break;
                case "del":
                    strCommandResult = DelRecords();//删除
                    break;
                case "saverank":
                    strCommandResult = SaveRank();//排序
                    break;
                default:
                    break;
            }
            domain = base.Domain;

            System.DateTime e1 = System.DateTime.Now;
            //calculate the span           
            System.TimeSpan span = e1 - s;
            // Elapsed page-load time in milliseconds.
            loadpagetime = span.TotalMilliseconds.ToString();
        }

        /// <summary>
        /// Turns any text into a number string so it can go into a SQL clause: "42" stays "42",
        /// while "4x" or "" becomes "0".
        /// </summary>
        private string ToNumberText(string value)
        {
            long number;
            return long.TryParse(value, out number) ? number.ToString() : "0";
        }

        private void bindData()
        {
            classid = GetRequestValue("classid");
            if (!Page.IsPostBack) TextBox4.Text = bookid;
            // On a normal request strWhere is empty here, so the filter comes from the current
            // control values.
            if (strWhere == "")
            {
                strWhere = " 1=1 ";


                if (TextBox1.Text.Trim() != "")
                {
                    // TextBox1 and TextBox4 each add their own bookid clause, and the two are
                    // joined with AND.
                    strWhere += " and bookid = " + ToNumberText(TextBox1.Text.Trim());
                }

                if (DropDownList1.SelectedValue.Trim() != "")
                {

                    strWhere += " and ischeck = " + ToNumberText(DropDownList1.SelectedValue.Trim());
                }
                if (TextBox4.Text.Trim() != "")
                {
                    strWhere += " and bookid = " + ToNumberText(TextBox4.Text.Trim());
                }
                if (TextBox5.Text.Trim() != "")
                {
                    // The title text goes through ToHtm and has its single quotes doubled before
                    // being placed inside the LIKE pattern.
                    strWhere += " and sectiontitle like '%" + ToHtm(TextBox5.Text.Trim()).Replace("'", "''") + "%'";
                }
            }

            // Default order is sectionid with OrderType "1"; the direction is written to ViewState
            // so DataGrid1_SortCommand can read it later.
            string orderby_s = "sectionid";
            string ob_px = "1";
            if (this.ViewState["OrderColunmName"] != null && this.ViewState["OrderColunmName"].ToString() != "")
            {
                orderby_s = this.ViewState["OrderColunmName"].ToString();
            }
            if (this.ViewState["OrderType"] != null && this.ViewState["OrderType"].ToString() != "")
            {
                ob_px = this.ViewState["OrderType"].ToString();
            }
            else
            {
                this.ViewState["OrderType"] = ob_px;
            }

            if (KL_VERSION == "3")
            {
                // The CheckFunction call receives the current page index and only runs when
                // KL_VERSION is "3".
                base.CheckFunction("nov", AspNetPager1.CurrentPageIndex);
            }
            BralaRia.ClassManager.BLL.wap_novel_sections_BLL GuestVerifyBLL = new BralaRia.ClassManager.BLL.wap_novel_sections_BLL(InstanceName);
            // The total is counted first so the pager knows the record count before the page of
            // rows is fetched.
            long totalCount = GuestVerifyBLL.GetListCount(strWhere);

            AspNetPager1.RecordCount = Convert.ToInt32(totalCount);
            AspNetPager1.PageSize = Convert.ToInt32(PageSize);

            // GetList takes page size, page index, filter, order column, the total count and the
            // direction as an integer.
            DataGrid1.DataSource = GuestVerifyBLL.GetList(AspNetPager1.PageSize, AspNetPager1.CurrentPageIndex, strWhere, "", orderby_s, totalCount, Convert.ToInt32(ob_px));
            DataGrid1.DataBind();

            // These text boxes mirror the pager so bt_go_Click starts from the current values.
            tb_pagecount.Text = AspNetPager1.PageSize.ToString();
            tb_page.Text = AspNetPager1.CurrentPageIndex.ToString();
        }
        //删除章节
        private string DelRecords()
        {
            string re = "";
            BralaRia.ClassManager.BLL.wap_novel_sections_BLL GuestVerifyBLL = new BralaRia.ClassManager.BLL.wap_novel_sections_BLL(InstanceName);
            string strHangBiaoShis = GetRequestValue("hidHangBiaoShis");
            if (strHangBiaoShis != "")
            {
                // Ids come as a comma-separated list, e.g. "3,8".
                string[] strHBSs = strHangBiaoShis.Split(',');
                if (strHBSs != null && strHBSs.Length > 0)
                {
                    try
                    {

                        for (int i = 0; i < strHBSs.Length; i++)
                        {
                            // Each section is loaded to compare its site with the current site,
                            // and sections from other sites are skipped.
                            BralaRia.ClassManager.Model.wap_novel_sections_Model vo = GuestVerifyBLL.GetModel(long.Parse(strHBSs[i].ToString()));
                            if (vo.Siteid.ToString() != SiteId.ToString())
                            {
                                continue;
                            }
                            // The stored text file is removed before the row, with ContentURL
                            // mapped relative to this page.
                            string urlpath = Server.MapPath(vo.ContentURL);
                            if (System.IO.File.Exists(urlpath))
                            {
                                System.IO.File.Delete(urlpath);
                            }
                            // A parse error or failure on one id jumps to the catch and skips the
                            // remaining ids; sections handled before it stay deleted.
                            GuestVerifyBLL.Delete(System.Convert.ToInt64(strHBSs[i].ToString()));
                        }

                    }
                    catch (Exception ex)
                    {
                        re = ex.Message;
                    }
                    finally
                    {
                    }

                    // Shows the success text or the error message, then rebinds so the grid drops
                    // the deleted rows.
                    MessageBox.Show(this, re == "" ? "删除成功！" : re);
                    bindData();

                }
            }
            return re;

        }

        //排序，保存排序号
        private string SaveRank()
        {
            string re = "";
         
            string strHangBiaoShis = GetRequestValue("hidHangBiaoShis");
            if (strHangBiaoShis != "")
            {
                string[] strHBSs = strHangBiaoShis.Split(',');
                 
                // Ranks are matched to ids by position: ids "3,8" with ranks "10,20" set section 3
                // to 10 and section 8 to 20; fewer ranks than ids throws, which the catch reports.
                string[] myranks = GetRequestValue("myrank").Split(',');

                if (strHBSs != null && strHBSs.Length > 0)
                {
                    SqlConnection conn1 = null;
                    try
                    {
                        // One connection serves all the updates and is closed in finally even
                        // after an error.
                        conn1 = new SqlConnection(BralaRia.ClassManager.PubConstant.GetConnectionString(InstanceName));
                        conn1.Open();
                        for (int i = 0; i < strHBSs.Length; i++)
                        {
                            // The siteid condition leaves sections of other sites unchanged.
                            SqlCommand myCommand = new SqlCommand("update wap_novel_sections set rank=" + long.Parse(myranks[i]) + " where siteid=" + SiteId + " and sectionid=" + long.Parse(strHBSs[i].ToString()), conn1);
                            myCommand.ExecuteNonQuery();
                        }
                    }
                    catch (Exception ex)
                    {
                        re = ex.Message;
                    }
                    finally
                    {
                        if (conn1 != null) conn1.Close();
                    }
                    MessageBox.Show(this, re == "" ? "更新成功！" : re);
                    bindData();

                }
            }
            return re;
        }

        protected void bt_DoSearch_Click(object sender, EventArgs e)
        {
            // Unlike bindData, the search always resets the filter and rebuilds it from the
            // controls.
            strWhere = " 1=1 ";


            if (TextBox1.Text.Trim() != "")
            {
                strWhere += " and bookid = " + ToNumberText(TextBox1.Text.Trim());
            }

            if (DropDownList1.SelectedValue.Trim() != "")
            {

                strWhere += " and ischeck = " + ToNumberText(DropDownList1.SelectedValue.Trim());
            }
            // A book box holding "0" counts as no book filter here, and classid is cleared.
            if (TextBox4.Text.Trim() != "" && TextBox4.Text.Trim() !="0")
            {
                bookid = TextBox4.Text.Trim();
                strWhere += " and bookid = " + ToNumberText(TextBox4.Text.Trim());
            }
            else {
                classid = "";
            }
            if (TextBox5.Text.Trim() != "")
            {
                strWhere += " and sectiontitle like '%" + ToHtm(TextBox5.Text.Trim()).Replace("'", "''") + "%'";
            }
            // Same sort resolution as bindData, including the write of the default direction.
            string orderby_s = "sectionid";
            string ob_px = "1";
            if (this.ViewState["OrderColunmName"] != null && this.ViewState["OrderColunmName"].ToString() != "")
            {
                orderby_s = this.ViewState["OrderColunmName"].ToString();
            }
            if (this.ViewState["OrderType"] != null && this.ViewState["OrderType"].ToString() != "")
            {
                ob_px = this.ViewState["OrderType"].ToString();
            }
            else
            {
                this.ViewState["OrderType"] = ob_px;
            }
            try
            {
                BralaRia.ClassManager.BLL.wap_novel_sections_BLL GuestVerifyBLL = new BralaRia.ClassManager.BLL.wap_novel_sections_BLL(InstanceName);
                long totalCount = GuestVerifyBLL.GetListCount(strWhere);

                AspNetPager1.RecordCount = Convert.ToInt32(totalCount.ToString());
                AspNetPager1.PageSize = Convert.ToInt32(PageSize);

                DataGrid1.DataSource = GuestVerifyBLL.GetList(AspNetPager1.PageSize, AspNetPager1.CurrentPageIndex, strWhere, "", orderby_s, totalCount, Convert.ToInt32(ob_px));
                DataGrid1.DataBind();
              


            }
            catch (Exception ex)
            {
                // Errors are shown as a message, and the pager text boxes below are still updated.
                MessageBox.Show(this, ex.ToString());
            }
            tb_pagecount.Text = AspNetPager1.PageSize.ToString();
            tb_page.Text = AspNetPager1.CurrentPageIndex.ToString();
        }

        protected void DataGrid1_SortCommand(object source, DataGridSortCommandEventArgs e)
        {
            // Clicking the current sort column flips OrderType between "0" and "1", while a new
            // column keeps the current direction: with rank and "1", clicking rank gives "0", then
            // clicking sectionid keeps "0".
            if (this.ViewState["OrderColunmName"] != null && this.ViewState["OrderColunmName"].ToString() != "")
            {
                if (this.ViewState["OrderColunmName"].ToString() == e.SortExpression)
                {
                    if (this.ViewState["OrderType"].ToString() == "0")
                    {
                        this.ViewState["OrderType"] = "1";
                    }
                    else
                    {
                        this.ViewState["OrderType"] = "0";
                    }
                }
            }
            this.ViewState["OrderColunmName"] = e.SortExpression;
            bindData();
        }
        /// <summary>
        /// 处理页码更改的事件 
        /// </summary>
        /// <param name="src"></param>
        /// <param name="e"></param>
        protected void AspNetPager1_PageChanged(object src, PageChangedEventArgs e)
        {
            //这个非常 重要，AspNetPager1.CurrentPageIndex = e.NewPageIndex赋值之后，AspNetPager1内部构造分页导航时，使用最新的CurrentPageIndex来构造  
            AspNetPager1.CurrentPageIndex = e.NewPageIndex;

            // Keeps the go-to boxes in step with the pager.
            tb_page.Text = e.NewPageIndex.ToString();
            tb_pagecount.Text = AspNetPager1.PageSize.ToString();
            bindData();

        }

        protected void bt_New_Click(object sender, EventArgs e)
        {
            // Redirects to addUser.aspx with an empty book_id.
            Response.Redirect("addUser.aspx?book_id=");
        }


        protected void bt_go_Click(object sender, EventArgs e)
        {
            int value;
            // Both boxes must parse as integers before anything is applied.
            if (!int.TryParse(tb_page.Text.Trim(), out value))
            {

                MessageBox.Show(this,  "请在转到处输入数值！");
                return;

            }
            if (!int.TryParse(tb_pagecount.Text.Trim(), out value))
            {

                MessageBox.Show(this,  "请在页数处输入数值！");
                return;

            }
            if (tb_pagecount.Text.Trim() != "")
            {
                if (AspNetPager1.PageSize != Convert.ToInt32(tb_pagecount.Text.Trim()))
                {
                    // The new size is also stored in PageSize so later binds and searches use it.
                    AspNetPager1.PageSize = Convert.ToInt32(tb_pagecount.Text.Trim());
                    PageSize = AspNetPager1.PageSize.ToString();
                }
            }
            if (tb_page.Text.Trim() != "")
            {
                // Jumps to the typed page before rebinding.
                AspNetPager1.CurrentPageIndex = Convert.ToInt32(tb_page.Text.Trim());
            }
            bindData();

        }
        /// <summary>
        /// 审核章节
        /// </summary>
        private string CheckRecords()
        {
            // Approval requires this level check, and when IsCheckSite is "1" only managers at
            // level "00" may continue.
            CheckManagerLvl("01");
            if (ManagerLvl != "00")
            {
                if (IsCheckSite == "1")
                {
                   MessageBox.Show(this,  "超级管理员设置您网站内容需要审核，请联系超级管理员审核！");
                    return "";
                }
            }

            string re = "";
            string strHangBiaoShis = GetRequestValue("hidHangBiaoShis");
            if (strHangBiaoShis != "")
            {
                string[] strHBSs = strHangBiaoShis.Split(',');
                if (strHBSs != null && strHBSs.Length > 0)
                {
                    SqlConnection conn1 = null;
                    try
                    {
                        conn1 = new SqlConnection(BralaRia.ClassManager.PubConstant.GetConnectionString(InstanceName));
                        conn1.Open();
                        for (int i = 0; i < strHBSs.Length; i++)
                        {
                            // Approving writes ischeck=0 (unapproving writes 1), which the ischeck
                            // filter in bindData and the search relies on.
                            SqlCommand myCommand = new SqlCommand("update wap_novel_sections set ischeck=0 where sectionid=" + long.Parse(strHBSs[i].ToString()) +" and siteid="+ SiteId, conn1);
                            myCommand.ExecuteNonQuery();
                        }
                    }
                    catch (Exception ex)
                    {
                        re = ex.Message;
                    }
                    finally
                    {
                        if (conn1 != null) conn1.Close();
                    }
                }
                // Rebinds after the updates; an error is returned as strCommandResult without a
                // message box.
                bindData();
            }
            return re;

        }
        /// <summary>
        /// 取消审核章节
        /// </summary>
        private string UnCheckRecords()
        {
            // Same rights gate as CheckRecords.
            CheckManagerLvl("01");
            if (ManagerLvl != "00")
            {
                if (IsCheckSite == "1")
                {
                   MessageBox.Show(this,  "超级管理员设置您网站内容需要审核，请联系超级管理员审核！");
                    return "";
                }
            }


            string re = "";
            string strHangBiaoShis = GetRequestValue("hidHangBiaoShis");
            if (strHangBiaoShis != "")
            {
                string[] strHBSs = strHangBiaoShis.Split(',');
                if (strHBSs != null && strHBSs.Length > 0)
                {
                    SqlConnection conn1 = null;
                    try
                    {
                        conn1 = new SqlConnection(BralaRia.ClassManager.PubConstant.GetConnectionString(InstanceName));
                        conn1.Open();
                        for (int i = 0; i < strHBSs.Length; i++)
                        {
                            // Unapproving writes ischeck=1, restricted to the current site.
                            SqlCommand myCommand = new SqlCommand("update wap_novel_sections set ischeck=1 where sectionid=" + long.Parse(strHBSs[i].ToString()) + " and siteid=" + SiteId, conn1);
                            myCommand.ExecuteNonQuery();
                        }
                    }
                    catch (Exception ex)
                    {
                        re = ex.Message;
                    }
                    finally
                    {
                        if (conn1 != null) conn1.Close();
                    }
                }
                bindData();
            }
            return re;

        }

        /// <summary>
        /// Sends the raw id list to admin_guestlist.aspx, and any exception becomes the returned
        /// message.
        /// </summary>
        private string ReBack()
        {
            string re = "";
            try
            {
                string strID = GetRequestValue("hidHangBiaoShis");
                if (strID != "")
                {
                    Response.Redirect("admin_guestlist.aspx?id=" + strID);
                }
            }
            catch (Exception ex)
            {
                re = ex.Message;
            }
            return re;
        }
    }
}
