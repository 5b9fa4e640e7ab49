/*
 * Back-office grid for the current site's novel comments, with filters for check state, book and
 * content text, column sorting, AspNetPager paging, and batch actions chosen by the CommandType
 * request value. Page_Load binds the grid only on the first load. Later postbacks rebind through
 * the search, sort, pager and go handlers, and the check, uncheck and delete actions rebind once
 * they have processed their ids. Sort column and direction live in ViewState across postbacks.
 * Batch actions take their ids as a comma-separated list in hidHangBiaoShis.
 */
using System;
using System.Text;
using System.Data;
using System.Data.SqlClient;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using BralaRia.WebSite.ExUtility;
using BralaRia.ClassManager.Model;
using BralaRia.ClassManager.BLL;
using Wuqi.Webdiyer;
using BralaRia.ClassManager.Tool;
using BralaRia.ClassManager;
namespace BralaRia.WebSite.novel
{
    public class userlist4:BasePage
    {
        protected HtmlForm form1;
        protected DropDownList DropDownList1;
        protected TextBox TextBox4;
        protected TextBox TextBox5;
        protected Button bt_DoSearch;
        protected DataGrid DataGrid1;
        /// <summary>
        /// Holds RecordCount, PageSize and CurrentPageIndex for every bind.
        /// </summary>
        protected AspNetPager AspNetPager1;
        /// <summary>
        /// tb_page holds a page number and tb_pagecount a page size; both are refreshed after each
        /// bind and read back by bt_go_Click.
        /// </summary>
        protected TextBox tb_page;
        protected TextBox tb_pagecount;
        protected Button bt_go;

        private string InstanceName = PubConstant.GetAppString("InstanceName");
        public string strCommandType = "";
        public string strCommandResult = "";
        public string strHangBiaoShi = "";
        public string domain = "";
        public string loadpagetime = "";//加载时间
        public string classid="";
        /// <summary>
        /// Filter built by the search button or by bindData; bindData rebuilds it from the controls
        /// only while it is still empty.
        /// </summary>
        public string strWhere ="";
        public string bookid = "";

        protected void Page_Load(object sender, System.EventArgs e)
        {
            // Start time for loadpagetime, which covers the whole of Page_Load, including any bind
            // or command.
            DateTime t1 = System.DateTime.Now;           
            #region 代码
            classid = GetRequestValue("classid");
            bookid = GetRequestValue("bookid");
            // On the first load, the bookid request value seeds the book filter box, so the first
            // grid is limited to that book when the value is numeric.
            if (!Page.IsPostBack)
                this.TextBox4.Text = bookid;

            CheckManagerLvl("03");
            if (!Page.IsPostBack)
            {//第一次加载

                //基本资料
                bindData();
            }

            strCommandType = GetRequestValue("CommandType");

            // Commands run after the first-load bind, so on that request the actions that change
            // data bind the grid a second time.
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
                    strCommandResult = CheckRecords();
                    break;

                case "uncheck":
                    strCommandResult = UnCheckRecords();
                    break;

                case "del":
                    strCommandResult = DelRecords();
                    break;
                default:
                    break;
            }
            domain = base.Domain;
            #endregion
            DateTime t2 = System.DateTime.Now;
            TimeSpan t3 = t2 - t1;
            this.loadpagetime = t3.TotalMilliseconds.ToString();
        }
        /// <summary>
        /// 绑定记录
        /// </summary>
        private void bindData()
        {

            classid = GetRequestValue("classid");

            if (!Page.IsPostBack) this.TextBox4.Text = bookid;
            
            //搜索条件
            if (strWhere == "")
            {
                // The site filter is always applied. ischeck is added when the drop-down has a
                // value, and bookid only when the box holds a number, so other text is ignored
                // rather than rejected. Content text becomes a LIKE pattern with quotes doubled
                // after ToHtm.
                strWhere = " siteid=" + SiteId;
                if (DropDownList1.SelectedValue.Trim() != "")
                {
                    strWhere = strWhere + " and ischeck = " + ToHtm(DropDownList1.SelectedValue.Trim());
                }
                if (TextBox4.Text.Trim() != "" && WapTool.IsNumeric(TextBox4.Text.Trim()))
                {
                    strWhere = strWhere + " and bookid = " + ToHtm(TextBox4.Text.Trim());
                }
                if (TextBox5.Text.Trim() != "")
                {
                    strWhere = strWhere + " and book_content like '%" + ToHtm(TextBox5.Text.Trim()).Replace("'", "''") + "%'";

                }
            }
            // Ordering defaults to id with OrderType "1".
            string _orderby = "id";

            string _ordertype = "1";

            if (this.ViewState["OrderColunmName"] != null && this.ViewState["OrderColunmName"].ToString() != "")
            {
                _orderby = this.ViewState["OrderColunmName"].ToString();

            }
            if (this.ViewState["OrderType"] != null && this.ViewState["OrderType"].ToString() != "")
            {
                _ordertype = this.ViewState["OrderType"].ToString();

            }
            else
            {
                // The default direction is stored so DataGrid1_SortCommand always finds an
                // OrderType to read and toggle once a sort column exists.
                this.ViewState["OrderType"] = _ordertype;
            }

            // With KL_VERSION "3", CheckFunction runs with the current page index before any data
            // is read.
            if (KL_VERSION == "3")
            {
                this.CheckFunction("nov", AspNetPager1.CurrentPageIndex);
            }



            wap_novel_comments_BLL wap2_attachmentBLL = new wap_novel_comments_BLL(InstanceName);
            
            //分页
                       
            long _count = wap2_attachmentBLL.GetListCount(strWhere);
            // Counting comes first because the pager needs RecordCount and GetList takes the same
            // count. Convert.ToInt32 throws for a count above int.MaxValue.
            AspNetPager1.RecordCount = Convert.ToInt32(_count);


            // Page size comes from the page's PageSize string, which bt_go_Click can change.
            AspNetPager1.PageSize = Convert.ToInt32(this.PageSize);

            // 数据绑定

            this.DataGrid1.DataSource = wap2_attachmentBLL.GetList(AspNetPager1.PageSize, AspNetPager1.CurrentPageIndex, strWhere, "", _orderby, _count, Convert.ToInt32(_ordertype));
            DataGrid1.DataBind();

            this.tb_pagecount.Text = AspNetPager1.PageSize.ToString();
            this.tb_page.Text = AspNetPager1.CurrentPageIndex.ToString();
        }
        
        /// <summary>
        /// 删除一组记录
        /// </summary>
        private string DelRecords()
        {

            string strResult = "";

            wap_novel_comments_BLL classCol = new wap_novel_comments_BLL(InstanceName);

            string strId = GetRequestValue("hidHangBiaoShis");
            
            if (strId != "")
            {
                // Ids are handled one by one in list order.
                string[] strIdGroup = strId.Split(",".ToCharArray());

                if (strIdGroup != null && strIdGroup.Length > 0)
                {
                    try
                    {

                        for (int i = 0; i < strIdGroup.Length; i++)
                        {

                            wap_novel_comments_Model wap2info = classCol.GetModel(long.Parse(strIdGroup[i].ToString()));
                            // Each id is loaded first and its siteid compared with the current
                            // site. A mismatch ends the response, so ids after it are not deleted
                            // while earlier ones already are.
                            if (wap2info.siteid.ToString()!=SiteId)
                            {
                                Response.End();
                            }

                            classCol.Delete(Convert.ToInt64(strIdGroup[i].ToString()));


                        }

                    }
                    catch (Exception ex)
                    {
                        // A parse failure or failed delete stops the loop at that id, and its
                        // message replaces the success text in the message box.
                        strResult = ex.Message;
                    }


                    MessageBox.Show(this, strResult == "" ? "删除成功！" : strResult);
                    bindData();
                }
            }

            return strResult;
        }
        /// <summary>
        /// 修改信息
        /// </summary>
        /// 
        /// <returns></returns>
        private string ReBack()
        {
            string strResult = "";
            try
            {
                string strId = GetRequestValue("hidHangBiaoShis");


                if (strId != "")
                {
                    // Sends the raw id list to admin_guestlist.aspx; nothing is changed here.
                    Response.Redirect("admin_guestlist.aspx?id=" + strId);
                }
            }
            catch (Exception e)
            {
                strResult = e.Message;
            }

            return strResult;

        }

        protected void bt_DoSearch_Click(object sender, EventArgs e)
        {
            // Search rebuilds the filter from scratch. Unlike bindData, it also skips a book id of
            // "0", and a missing or invalid book id clears classid.
            strWhere = " siteid=" + SiteId;
            if (DropDownList1.SelectedValue.Trim() != "")
            {
                strWhere = strWhere + " and ischeck = " + ToHtm(DropDownList1.SelectedValue.Trim());
            }
            if (TextBox4.Text.Trim() != "" && TextBox4.Text.Trim() != "0" && WapTool.IsNumeric(TextBox4.Text.Trim()))
            {
                bookid = TextBox4.Text.Trim();
                strWhere = strWhere + " and bookid = " + ToHtm(TextBox4.Text.Trim());
            }
            else
            {
                classid = "";
            }
            if (TextBox5.Text.Trim() != "")
            {
                strWhere = strWhere + " and book_content like '%" + ToHtm(TextBox5.Text.Trim()).Replace("'", "''") + "%'";

            }

            
            // Same ordering rules as bindData, including storing the default direction.
            string _orderby = "id";
            string _ordertype = "1";
            if (this.ViewState["OrderColunmName"] != null && this.ViewState["OrderColunmName"].ToString() != "")
            {
                _orderby = this.ViewState["OrderColunmName"].ToString();
            }
            if (this.ViewState["OrderType"] != null && this.ViewState["OrderType"].ToString() != "")
            {
                _ordertype = this.ViewState["OrderType"].ToString();

            }
            else
            {
                this.ViewState["OrderType"] = _ordertype;
            }
            try
            {

                wap_novel_comments_BLL wap2_attachmentBLL = new wap_novel_comments_BLL(InstanceName);
               
                
                //分页
                
                long _count = wap2_attachmentBLL.GetListCount(strWhere);

                // Binds here with the filter just built. Errors show the exception text in a
                // message box, and the paging boxes are refreshed either way.
                AspNetPager1.RecordCount = Convert.ToInt32(_count.ToString());


                AspNetPager1.PageSize = Convert.ToInt32(this.PageSize);
                
                // 数据绑定

                this.DataGrid1.DataSource = wap2_attachmentBLL.GetList(AspNetPager1.PageSize, AspNetPager1.CurrentPageIndex, strWhere, "", _orderby, _count, Convert.ToInt32(_ordertype));
              
              
                DataGrid1.DataBind();
            }
            catch (Exception ex)
            {

                MessageBox.Show(this, ex.ToString());
            }
            this.tb_pagecount.Text = AspNetPager1.PageSize.ToString();
            this.tb_page.Text = AspNetPager1.CurrentPageIndex.ToString();

        }

        protected void DataGrid1_SortCommand(object source, DataGridSortCommandEventArgs e)
        {
            // Clicking the current sort column again flips OrderType between "0" and "1", while
            // another column keeps the current direction. Example: sorted by id with type 1,
            // clicking id gives 0, then clicking another column keeps 0. The first click only
            // records the column.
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

        protected void AspNetPager1_PageChanged(Object src, PageChangedEventArgs e)
        {
         

            // The new index is stored before rebinding because bindData fetches the page named by
            // CurrentPageIndex.
            AspNetPager1.CurrentPageIndex = e.NewPageIndex;
            this.tb_page.Text = e.NewPageIndex.ToString();
            this.tb_pagecount.Text = AspNetPager1.PageSize.ToString();

            bindData();

        }

        protected void bt_New_Click(object sender, EventArgs e)
        {
            Response.Redirect("addUser.aspx?book_id=");
        }

        protected void bt_go_Click(object sender, EventArgs e)
        {
            int num = 0;
            // Both boxes must parse as int, page first; a failure shows the matching resource
            // message and nothing is rebound.
            if (!int.TryParse(this.tb_page.Text.Trim(), out num))
            {
                MessageBox.Show(this, (ResourceSet.GetString("TXT_ERR_18")).Trim());
            }
            else if (!int.TryParse(this.tb_pagecount.Text.Trim(), out num))
            {
                MessageBox.Show(this, (ResourceSet.GetString("TXT_ERR_19")).Trim());
            }
            else
            {
                if (this.tb_pagecount.Text.Trim() != "")
                {
                    // A changed size also updates the page's PageSize string, which bindData
                    // copies into AspNetPager1.PageSize. Without that, the next bind would restore
                    // the old size.
                    if (AspNetPager1.PageSize != Convert.ToInt32(this.tb_pagecount.Text.Trim()))
                    {
                        AspNetPager1.PageSize = Convert.ToInt32(this.tb_pagecount.Text.Trim());

                        PageSize = AspNetPager1.PageSize.ToString();
                    }
                }
                if (this.tb_page.Text.Trim() != "")
                {
                    // The typed page number is handed to the pager before binding.
                    AspNetPager1.CurrentPageIndex = Convert.ToInt32(this.tb_page.Text.Trim());
                }

                bindData();

                this.GetJavascript();
            }

        }
        /// <summary>
        /// 审核通过一组记录
        /// </summary>
        private string CheckRecords()
        {


            CheckManagerLvl("01");
            // Managers whose level is not 00, on a site with IsCheckSite "1", see a message and
            // return before anything changes, without a rebind.
            if (base.ManagerLvl != "00")
            {
                if (IsCheckSite == "1")
                {
                    MessageBox.Show(this, "超级管理员设置您网站内容需要审核，请联系超级管理员审核！");
                    return "";
                }
            }
            string strResult = "";
            string strId = GetRequestValue("hidHangBiaoShis");
            if (strId != "")
            {
                string[] strIdGroup = strId.Split(",".ToCharArray());
                if (strIdGroup != null && strIdGroup.Length > 0)
                {
                    SqlConnection conn = null;
                    try
                    {
                        // One connection serves every id and is closed in finally. An exception
                        // stops the loop, leaves earlier ids updated and returns its message.
                        conn = new SqlConnection(BralaRia.ClassManager.PubConstant.GetConnectionString(InstanceName));
                        conn.Open();
                        for (int i = 0; i < strIdGroup.Length; i++)
                        {
                            
                            // Approval writes ischeck=0, while UnCheckRecords writes 1. The siteid
                            // parameter leaves rows of other sites unchanged.
                            SqlCommand cmdUP = new SqlCommand("update wap_novel_comments set ischeck=0 where id=@id and siteid=@siteid", conn);
                            cmdUP.Parameters.AddWithValue("@id", strIdGroup[i].ToString());
                            cmdUP.Parameters.AddWithValue("@siteid", SiteId);
                            cmdUP.ExecuteNonQuery();
                        }
                    }
                    catch (Exception ex)
                    {
                        strResult = ex.Message;
                    }
                    finally
                    {
                        if (conn != null) conn.Close();
                    }

                }

                // Rebinds even after an error, so the grid shows the rows as they now stand.
                bindData();
            }

            return strResult;

        }
        /// <summary>
        /// 审核不通过一组记录
        /// </summary>
        private string UnCheckRecords()
        {

            CheckManagerLvl("01");
            if (base.ManagerLvl != "00")
            {
                if (IsCheckSite == "1")
                {
                    MessageBox.Show(this, "超级管理员设置您网站内容需要审核，请联系超级管理员审核！");
                    return "";
                }
            }
            string strResult = "";
            string strId = GetRequestValue("hidHangBiaoShis");
            if (strId != "")
            {
                string[] strIdGroup = strId.Split(",".ToCharArray());
                if (strIdGroup != null && strIdGroup.Length > 0)
                {
                    SqlConnection conn = null;
                    try
                    {
                        conn = new SqlConnection(BralaRia.ClassManager.PubConstant.GetConnectionString(InstanceName));
                        conn.Open();
                        for (int i = 0; i < strIdGroup.Length; i++)
                        {
                            
                            // Rejection writes ischeck=1, the reverse of CheckRecords; the other
                            // steps match it, including the level rule and the single shared
                            // connection.
                            SqlCommand cmdUP = new SqlCommand("update wap_novel_comments set ischeck=1 where id=@id and siteid=@siteid", conn);
                            cmdUP.Parameters.AddWithValue("@id", strIdGroup[i].ToString());
                            cmdUP.Parameters.AddWithValue("@siteid", SiteId);
                            cmdUP.ExecuteNonQuery();
                        }
                    }
                    catch (Exception ex)
                    {
                        strResult = ex.Message;
                    }
                    finally
                    {
                        if (conn != null) conn.Close();
                    }

                }

                bindData();
            }

            return strResult;
        }

       
    }
}
