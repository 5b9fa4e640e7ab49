/*
 * Back-office list of a site's novels with filtering, sorting, paging and batch commands.
 * Page_Load checks manager level 03, and only on the first request fills the class drop-down and
 * binds the grid. It then runs the batch command named by CommandType against the comma-separated
 * record ids posted in hidHangBiaoShis. Every path that changes data ends by rebinding. bindData
 * rebuilds the filter from the controls and reads the sort column and direction from ViewState, so
 * sorting and paging carry across postbacks. Batch results appear in a message box, and error text
 * is kept in strCommandResult.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using BralaRia.ClassManager.BLL;
using BralaRia.ClassManager.Model;
using BralaRia.ClassManager.Tool;
using BralaRia.WebSite.ExUtility;
using Wuqi.Webdiyer;
using System.Web.SessionState;

namespace BralaRia.WebSite.novel
{
    public class userlist : BasePage
    {
        /// <summary>
        /// Controls declared by the markup: DropDownList1 filters on ischeck, TextBox4 on class id
        /// and TextBox5 on title, and DropDownList2 holds the target column for moving records.
        /// </summary>
        protected HtmlForm form1;
        protected DropDownList DropDownList1;
        protected TextBox TextBox4;
        protected TextBox TextBox5;
        protected Button bt_DoSearch;
        protected DropDownList DropDownList2;
        protected DataGrid DataGrid1;
        protected AspNetPager AspNetPager1;
        protected TextBox tb_page;
        protected TextBox tb_pagecount;
        protected Button bt_go;

        private String InstanceName = BralaRia.ClassManager.PubConstant.GetAppString("InstanceName");
        public string strCommandType = "";
        /// <summary>
        /// Error text of the last batch command; it is empty when the command succeeded or no
        /// command ran.
        /// </summary>
        public string strCommandResult = "";
        public string strHangBiaoShi = "";
        public string domain = "";
        /// <summary>
        /// Milliseconds spent in Page_Load, kept for display.
        /// </summary>
        public string loadpagetime = "";
        public string classid = "";

        //用户输入的有效查询条件
        public string strWhere = "";
        protected void Page_Load(object sender, EventArgs e)
        {
            DateTime s_time = DateTime.Now;

            CheckManagerLvl("03");
            // Postbacks skip binding here because the control event handlers run after Page_Load
            // and bind the grid themselves.
            if (!Page.IsPostBack)
            {

                LoadTree();
                bindData();



            }
            classid = GetRequestValue("classid");
            strCommandType = GetRequestValue("CommandType");

            // Commands are read from the request on every load, postback or not. "edit" only
            // clears the result, and unknown names do nothing.
            switch (strCommandType.ToLower())
            {
                case "edit":

                    strCommandResult = "";
                    break;
                case "reback":
                    strCommandResult = ReBack();
                    break;
                case "myitem":
                    strCommandResult = TranMyRecords();
                    break;
                case "check":
                    strCommandResult = CheckRecords();
                    break;
                case "uncheck":
                    strCommandResult = UnCheckRecords();
                    break;
                case "del":
                    strCommandResult = DelRecords();
                    break;

            }
            domain = this.Domain;
            DateTime e_time = DateTime.Now;
            TimeSpan useTime = e_time - s_time;
            loadpagetime = useTime.TotalMilliseconds.ToString();
        }

        #region 自定义数据方法集合
        /// <summary>
        /// Fills the grid for the current page. strWhere starts empty on each request, so it is
        /// rebuilt here from the filter controls. Example: ischeck 1, class 12 and title ab give "
        /// siteid=5 and ischeck = 1 and book_classid = 12 and book_title like '%ab%'" for site 5.
        /// </summary>
        private void bindData()
        {

            classid = GetRequestValue("classid");
            // The class box is reset to the classid from the request before filtering, so a class
            // id typed into the box only applies through the search button.
            TextBox4.Text = classid;
            if (strWhere == "")
            {
                strWhere = " siteid=" + SiteId;
                if (DropDownList1.SelectedValue.Trim() != "")
                {
                    strWhere = strWhere + " and ischeck = " + ToHtm(DropDownList1.SelectedValue.Trim());
                }

                // A class id of 0 or non-numeric text means no class filter.
                if (TextBox4.Text.Trim() != "" && TextBox4.Text.Trim() != "0" && WapTool.IsNumeric(TextBox4.Text.Trim()))
                {
                    strWhere = strWhere + " and book_classid = " + ToHtm(TextBox4.Text.Trim());
                }
                if (TextBox5.Text.Trim() != "")
                {
                    // Single quotes are doubled to keep the title text inside the LIKE literal.
                    strWhere = strWhere + " and book_title like '%" + ToHtm(TextBox5.Text.Trim()).Replace("'", "''") + "%'";
                }

            }

            // The defaults are order by id with direction "1". The default direction is written to
            // ViewState so the sort handler can toggle it later.
            string strOrder = "id";
            string strSort = "1";
            if (ViewState["OrderColunmName"] != null && ViewState["OrderColunmName"].ToString() != "")
            {
                strOrder = ViewState["OrderColunmName"].ToString();
            }
            if (ViewState["OrderType"] != null && ViewState["OrderType"].ToString() != "")
            {
                strSort = ViewState["OrderType"].ToString();
            }
            else
            {
                ViewState["OrderType"] = strSort;
            }
            if (KL_VERSION == "3")
            {
                CheckFunction("nov", AspNetPager1.CurrentPageIndex);
            }
            wap_novel_BLL bll = new wap_novel_BLL(InstanceName);
            // The total count feeds both the pager and GetList; for the pager it is converted to
            // int.
            long pagecount = bll.GetListCount(strWhere);
            AspNetPager1.RecordCount = Convert.ToInt32(pagecount);
            AspNetPager1.PageSize = Convert.ToInt32(PageSize);
            DataGrid1.DataSource = bll.GetList(AspNetPager1.PageSize, AspNetPager1.CurrentPageIndex, strWhere, "", strOrder, pagecount, Convert.ToInt32(strSort));
            DataGrid1.DataBind();
            // The text boxes mirror the pager, so bt_go_Click starts from the current size and
            // page.
            tb_pagecount.Text = AspNetPager1.PageSize.ToString();
            tb_page.Text = AspNetPager1.CurrentPageIndex.ToString();
        }

        /// <summary>
        /// Fills DropDownList2 with this site's classes whose type path is novel/index.aspx. Each
        /// item is shown as classid_classname, so class 12 named News appears as 12_News, and the
        /// class id is its value. If there is no such class, one placeholder item with an empty
        /// value is added.
        /// </summary>
        private void LoadTree()
        {

            sys_wap_all_type_BLL sys_type_bll = new sys_wap_all_type_BLL(InstanceName);
            DataSet ds = sys_type_bll.GetListBySQL("select b.classid,b.classname,Cast(b.classid as nvarchar(32))+'_'+b.classname as link from [systype] a,[class] b where a.typeid=b.typeid  and b.userid='" + SiteId.Replace("'", "''") + "' and a.typepath='novel/index.aspx'");

            if (ds.Tables[0].Rows.Count > 0)
            {
                this.DropDownList2.DataSource = ds.Tables[0];
                this.DropDownList2.DataTextField = ds.Tables[0].Columns["link"].ToString();
                this.DropDownList2.DataValueField = ds.Tables[0].Columns["classid"].ToString();
                this.DropDownList2.DataBind();
            }
            else
            {
                this.DropDownList2.Items.Insert(0, new ListItem("还没有我的栏目", ""));
                this.DropDownList2.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// 删除记录
        /// </summary>
        private string DelRecords()
        {
            // Deletes each selected book with its sections, volumes and comments. Err holds the
            // error message; it is returned and shown in a message box, or a success note is shown
            // instead.
            string Err = "";
            //需要批量处理的hangbiaoshi
            wap_novel_BLL bll = new wap_novel_BLL(InstanceName);
            //处理提交的批量数据，形成要批量处理的hangbiaoshi,
            string CurrentSelectedHangBiaoShis = GetRequestValue("hidHangBiaoShis");
            if (CurrentSelectedHangBiaoShis != "")
            {
                string[] arr = CurrentSelectedHangBiaoShis.Split(',');
                if (arr != null && arr.Length > 0)
                {
                    SqlConnection conn = null;
                    try
                    {
                        for (int i = 0; i < arr.Length; i++)
                        {
                            // An id from another site ends the response at once, so that book and
                            // all later ids are left untouched.
                            wap_novel_Model vo = bll.GetModel(long.Parse(arr[i].ToString()));
                            if (vo.siteid.ToString() != SiteId)
                                Response.End();
                            // The book row is deleted first, then its sections, volumes and
                            // comments by the same book id, over a new connection opened for each
                            // id.
                            bll.Delete(Convert.ToInt64(arr[i].ToString()));
                            //顺便删除目录信息
                            conn = new SqlConnection(BralaRia.ClassManager.PubConstant.GetConnectionString(InstanceName));
                            SqlCommand mycomm = new SqlCommand("delete from wap_novel_sections where bookid=@bookid;delete from wap_novel_volume where bookid=@bookid;delete from wap_novel_comments where bookid=@bookid", conn);
                            mycomm.Parameters.AddWithValue("@bookid", Convert.ToInt64(arr[i].ToString()));
                            conn.Open();
                            mycomm.ExecuteNonQuery();
                            conn.Close();

                        }
                    }

                    catch (Exception ex)
                    {
                        // A failure, such as a non-numeric id making long.Parse throw, stops the
                        // loop; books already processed stay deleted.
                        Err = ex.Message;
                    }
                    finally
                    {
                        // Closes the connection that stays open when an exception comes between
                        // Open and Close.
                        if (conn != null) conn.Close();
                    }

                    MessageBox.Show(this, Err == "" ? "删除成功！" : Err);
                    bindData();
                }
            }

            return Err;
        }

        /// <summary>
        /// Sends the selected ids to admin_guestlist.aspx as one comma-separated id parameter; no
        /// data is changed here.
        /// </summary>
        private string ReBack()
        {
            string Err = "";

            try
            {
                string CurrentSelectedHangBiaoShis = GetRequestValue("hidHangBiaoShis");
                if (CurrentSelectedHangBiaoShis != "")
                {
                    Response.Redirect("admin_guestlist.aspx?id=" + CurrentSelectedHangBiaoShis);
                }
            }

            catch (Exception ex)
            {
                Err = ex.Message;
            }

            return Err;
        }

        /// <summary>
        /// Moves the selected books into the column chosen in DropDownList2, limited to rows of
        /// this site.
        /// </summary>
        private string TranMyRecords()
        {
            string Err = "";
            string info = "";
            int count = 0;


            string CurrentSelectedHangBiaoShis = GetRequestValue("hidHangBiaoShis");
            if (CurrentSelectedHangBiaoShis != "")
            {
                string[] arr = CurrentSelectedHangBiaoShis.Split(',');
                // One connection serves all updates; it is opened before the loop and closed after
                // it.
                SqlConnection conn = new SqlConnection(BralaRia.ClassManager.PubConstant.GetConnectionString(InstanceName));
                conn.Open();
                if (arr != null && arr.Length > 0)
                {
                    for (int i = 0; i < arr.Length; i++)
                    {
                        try
                        {

                            SqlCommand mycomm = new SqlCommand("update wap_novel set book_classid=@book_classid where siteid = @siteid and id=@id", conn);
                            mycomm.Parameters.AddWithValue("@book_classid", DropDownList2.SelectedItem.Value.ToString());
                            mycomm.Parameters.AddWithValue("@siteid", SiteId);
                            mycomm.Parameters.AddWithValue("@id", arr[i].ToString());

                            // count adds up the affected rows, and the message reports the
                            // remaining ids as the second figure. Example: 5 ids with 3 matching
                            // rows of this site give 3 and 2.
                            count = count + mycomm.ExecuteNonQuery();
                            info = "成功转移：" + count.ToString() + "条记录,已存在" + Convert.ToString(arr.Length - count) + "条！";
                        }
                        catch (Exception ex)
                        {
                            // The first failure stops the loop; info keeps the totals from the
                            // last successful update.
                            Err = ex.Message;
                            break;
                        }
                    }

                }
                else
                {
                    if (info == "")
                    {
                        info = "没有更新到数据！";
                    }
                }
                conn.Close();
            }
            // The grid is rebound even when no ids were posted.
            bindData();
            if (info != "")
            {
                MessageBox.Show(this, info);
            }

            return Err;
        }

        #endregion
        #region 自定义控件事件
        /// <summary>
        /// Builds the same filter as bindData but takes the class id from TextBox4 as typed and
        /// stores it in classid. It then binds the grid itself instead of calling bindData.
        /// </summary>
        protected void bt_DoSearch_Click(object sender, EventArgs e)
        {
            strWhere = " siteid=" + SiteId;
            if (DropDownList1.SelectedValue.Trim() != "")
            {
                strWhere = strWhere + " and ischeck = " + ToHtm(DropDownList1.SelectedValue.Trim());
            }

            if (TextBox4.Text.Trim() != "" && TextBox4.Text.Trim() != "0" && WapTool.IsNumeric(TextBox4.Text.Trim()))
            {
                classid = TextBox4.Text.Trim();
                strWhere = strWhere + " and book_classid = " + ToHtm(TextBox4.Text.Trim());
            }
            else
            {
                classid = "";
            }
            if (TextBox5.Text.Trim() != "")
            {
                strWhere = strWhere + " and book_title like '%" + ToHtm(TextBox5.Text.Trim()).Replace("'", "''") + "%'";
            }

            string strOrder = "id";
            string strSort = "1";
            if (ViewState["OrderColunmName"] != null && ViewState["OrderColunmName"].ToString() != "")
            {
                strOrder = ViewState["OrderColunmName"].ToString();
            }
            if (ViewState["OrderType"] != null && ViewState["OrderType"].ToString() != "")
            {
                strSort = ViewState["OrderType"].ToString();
            }
            else
            {
                ViewState["OrderType"] = strSort;
            }
            // Errors from counting or listing are shown in a message box instead of failing the
            // page.
            try
            {
                wap_novel_BLL bll = new wap_novel_BLL(InstanceName);
                long pagecount = bll.GetListCount(strWhere);
                AspNetPager1.RecordCount = Convert.ToInt32(pagecount.ToString());
                AspNetPager1.PageSize = Convert.ToInt32(PageSize);
                DataGrid1.DataSource = bll.GetList(AspNetPager1.PageSize, AspNetPager1.CurrentPageIndex, strWhere, "", strOrder, pagecount, Convert.ToInt32(strSort));
                DataGrid1.DataBind();
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, ex.ToString());
            }
            tb_pagecount.Text = AspNetPager1.PageSize.ToString();
            tb_page.Text = AspNetPager1.CurrentPageIndex.ToString();
        }
        /// <summary>
        /// Clicking the current sort column flips OrderType between "0" and "1", while clicking
        /// another column keeps the direction. Example: sorted by id with "1", a click on id gives
        /// "0", and a click on another column then keeps "0".
        /// </summary>
        protected void DataGrid1_SortCommand(object source, DataGridSortCommandEventArgs e)
        {
            if (ViewState["OrderColunmName"] != null && ViewState["OrderColunmName"].ToString() != "")
            {
                if (ViewState["OrderColunmName"].ToString() == e.SortExpression)
                {
                    if (ViewState["OrderType"].ToString() == "0")
                    {
                        ViewState["OrderType"] = "1";
                    }
                    else
                    {
                        ViewState["OrderType"] = "0";
                    }
                }
            }

            ViewState["OrderColunmName"] = e.SortExpression;
            bindData();
        }
        /// <summary>
        /// Stores the new page index and rebinds, keeping the jump text boxes in step with the
        /// pager.
        /// </summary>
        protected void AspNetPager1_PageChanged(object src, Wuqi.Webdiyer.PageChangedEventArgs e)
        {
            AspNetPager1.CurrentPageIndex = e.NewPageIndex;
            tb_page.Text = e.NewPageIndex.ToString();
            tb_pagecount.Text = AspNetPager1.PageSize.ToString();
            bindData();
        }

        protected void bt_New_Click(object sender, EventArgs e)
        {
            Response.Redirect("addUser.aspx?book_id=");
        }

        /// <summary>
        /// Both boxes must parse as integers; g only serves as the TryParse target.
        /// </summary>
        protected void bt_go_Click(object sender, EventArgs e)
        {

            int g = 0;

            if (!int.TryParse(tb_page.Text.Trim(), out g))
            {
                MessageBox.Show(this, "请在转到处输入数值！");
            }
            else if (!int.TryParse(tb_pagecount.Text.Trim(), out g))
            {
                MessageBox.Show(this, "请在页数处输入数值！");
            }
            else
            {

                if (tb_pagecount.Text.Trim() != "")
                {
                    if (AspNetPager1.PageSize != Convert.ToInt32(tb_pagecount.Text.Trim()))
                    {
                        // The new size is also written back to PageSize, which bindData reads
                        // before each bind.
                        AspNetPager1.PageSize = Convert.ToInt32(tb_pagecount.Text.Trim());
                        this.PageSize = AspNetPager1.PageSize.ToString();
                    }
                }

                if (tb_page.Text.Trim() != "")
                {
                    // The typed page number is used without a range check against the page count.
                    AspNetPager1.CurrentPageIndex = Convert.ToInt32(tb_page.Text.Trim());
                }
                bindData();
            }



        }

        /// <summary>
        /// 审核记录
        /// </summary>
        private string CheckRecords()
        {
            // Approving needs level 01. Managers other than 00 are stopped with a message when
            // IsCheckSite is "1".
            this.CheckManagerLvl("01");
            if (this.ManagerLvl != "00")
            {
                if (this.IsCheckSite == "1")
                {
                    MessageBox.Show(this, "超级管理员设置您网站内容需要审核，请联系超级管理员审核！");
                    return "";
                }
            }
            string Err = "";
            string CurrentSelectedHangBiaoShis = GetRequestValue("hidHangBiaoShis");
            if (CurrentSelectedHangBiaoShis != "")
            {
                string[] arr = CurrentSelectedHangBiaoShis.Split(',');
                if (arr != null && arr.Length > 0)
                {
                    SqlConnection conn = null;
                    try
                    {
                        conn = new SqlConnection(BralaRia.ClassManager.PubConstant.GetConnectionString(InstanceName));
                        conn.Open();
                        for (int i = 0; i < arr.Length; i++)
                        {
                            // Approval writes ischeck=0, while UnCheckRecords writes 1. The siteid
                            // condition skips ids that belong to other sites.
                            SqlCommand mycomm = new SqlCommand("update wap_novel set ischeck=0 where id=@id and siteid=@siteid", conn);
                            mycomm.Parameters.AddWithValue("@id", arr[i].ToString());
                            mycomm.Parameters.AddWithValue("@siteid", SiteId);
                            mycomm.ExecuteNonQuery();
                        }

                        conn.Close();
                    }
                    catch (Exception ex)
                    {
                        // An error stops the remaining ids, and earlier updates are kept.
                        Err = ex.Message;
                    }
                    finally
                    {
                        if (conn != null) conn.Close();
                    }
                }
                // The grid is rebound only when ids were posted.
                bindData();
            }

            return Err;
        }
        /// <summary>
        /// 取消审核记录
        /// </summary>
        private string UnCheckRecords()
        {
            // Same level check and site-review gate as CheckRecords.
            this.CheckManagerLvl("01");
            if (this.ManagerLvl != "00")
            {
                if (this.IsCheckSite == "1")
                {
                    MessageBox.Show(this, "超级管理员设置您网站内容需要审核，请联系超级管理员审核！");
                    return "";
                }
            }
            string Err = "";
            string CurrentSelectedHangBiaoShis = GetRequestValue("hidHangBiaoShis");
            if (CurrentSelectedHangBiaoShis != "")
            {
                string[] arr = CurrentSelectedHangBiaoShis.Split(',');
                if (arr != null && arr.Length > 0)
                {
                    SqlConnection conn = null;
                    try
                    {
                        conn = new SqlConnection(BralaRia.ClassManager.PubConstant.GetConnectionString(InstanceName));
                        conn.Open();
                        for (int i = 0; i < arr.Length; i++)
                        {
                            // Sets ischeck=1 for each id of this site over one shared connection;
                            // an error stops the remaining ids.
                            SqlCommand mycomm = new SqlCommand("update wap_novel set ischeck=1 where id=@id and siteid=@siteid", conn);
                            mycomm.Parameters.AddWithValue("@id", arr[i].ToString());
                            mycomm.Parameters.AddWithValue("@siteid", SiteId);
                            mycomm.ExecuteNonQuery();
                        }

                        conn.Close();
                    }
                    catch (Exception ex)
                    {
                        Err = ex.Message;
                    }
                    finally
                    {
                        if (conn != null) conn.Close();
                    }
                }
                bindData();
            }

            return Err;
        }

        #endregion

      
    }
}
