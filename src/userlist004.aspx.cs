/*
 * Lists, filters, sorts and pages novel comments for a manager, and applies bulk actions to them.
 * Page_Load checks the manager level, binds the grid on the first request, then dispatches the
 * CommandType query value to the delete, check, uncheck or redirect handlers. Each bulk handler
 * reads comma-separated ids from hidHangBiaoShis and rebinds afterwards. bindData builds a WHERE
 * clause from the search controls and reads the sort column and direction from ViewState, which
 * DataGrid1_SortCommand toggles. The pager and go handlers set page index and size before
 * rebinding. bt_DoSearch_Click builds the same filter itself and queries directly.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using BralaRia.ClassManager;
using BralaRia.ClassManager.Model;
using BralaRia.ClassManager.BLL;
using BralaRia.ClassManager.Tool;

namespace BralaRia.WebSite.novel
{
    /// <summary>
    /// 评论列表
    /// </summary>
    public partial class userlist004 : BasePage
    {
        private string InstanceName = PubConstant.GetAppString("InstanceName");
        public string strCommandType = "";      //用于判断是做什么操作
        /// <summary>
        /// Holds the error text returned by the handler that ran. It is empty on success or when no
        /// handler ran.
        /// </summary>
        public string strCommandResult = "";//用于判断是做什么操作
        public string strHangBiaoShi = "";//用于选中的复选框的值
        public string domain = "";//当前域名
        /// <summary>
        /// Milliseconds from the start to the end of Page_Load, kept as text.
        /// </summary>
        public string loadpagetime = "";
        public string classid = "";
        /// <summary>
        /// Empty at the start of every request, which makes bindData rebuild the filter from the
        /// controls. Once bt_DoSearch_Click fills it, any later bindData in that request reuses it.
        /// </summary>
        public string strWhere = "";
        public string bookid = "";

        protected void Page_Load(object sender, EventArgs e)
        {
            //开始计算页面生成时间
            System.DateTime t1 = System.DateTime.Now;

            classid = GetRequestValue("classid");//类型id
            bookid = GetRequestValue("bookid");//频道id
            // Set only on the first request, so a book id typed into the box before a postback is
            // not reset to the query value. It also comes before bindData, so the first listing is
            // filtered by the query's bookid.
            if (!this.Page.IsPostBack)
                TextBox4.Text = bookid;
            
            // The level check runs before any data is bound or any command is handled.
            CheckManagerLvl("00");
            if (!this.Page.IsPostBack)
            {
                bindData();
            }

            strCommandType = GetRequestValue("CommandType");
            // Lowercasing makes the command match regardless of case. "edit" only clears the
            // result, "myitem" does nothing, and unknown values fall to default.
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

            domain = Domain;
            //stop
            System.DateTime t2 = System.DateTime.Now;
            System.TimeSpan t3 = t2 - t1; //此为Timespan对象
            loadpagetime = (t3.TotalMilliseconds).ToString();
        }

        /// <summary>
        /// 转为可安全拼入SQL的数值
        /// </summary>
        private static string ToSqlNumber(string value)
        {
            long number;
            // Anything that does not parse as a long becomes "0". For example, "12" stays "12",
            // while "12 or 1=1" and "" both become "0".
            return long.TryParse(value, out number) ? number.ToString() : "0";
        }

        private void bindData()
        {
            classid = GetRequestValue("classid");//类型id
            if (!Page.IsPostBack) TextBox4.Text = bookid;

            // Only a search earlier in the same request leaves strWhere filled, so normally the
            // filter is rebuilt here.
            if (this.strWhere == "")
            {//第一次加载数据
                this.strWhere = " 1=1 ";
                if (TextBox1.Text.Trim() != "")
                {
                    // siteid, ischeck and bookid go through ToSqlNumber. Non-numeric input turns
                    // into a match on 0 rather than an error.
                    this.strWhere = this.strWhere + " and siteid = " + ToSqlNumber(ToHtm(TextBox1.Text.Trim()));
                }
                if (DropDownList1.SelectedValue.Trim() != "")
                {
                    this.strWhere = this.strWhere + " and ischeck = " + ToSqlNumber(ToHtm(DropDownList1.SelectedValue.Trim()));
                }
                if (TextBox4.Text.Trim() != "")
                {
                    this.strWhere = this.strWhere + " and bookid = " + ToSqlNumber(ToHtm(TextBox4.Text.Trim()));
                }
                if (TextBox5.Text.Trim() != "")
                {
                    // The text filter doubles single quotes before it is placed in LIKE '%...%'.
                    // For example, it's becomes it''s.
                    this.strWhere = this.strWhere + " and book_content like '%" + ToHtm(TextBox5.Text.Trim()).Replace("'", "''") + "%'";
                }
            }

            //排序列名
            string strOrder2 = "id";
            string strOrder1 = "1";
            // The defaults are column id and direction "1" when ViewState holds no sort settings.
            if (!(this.ViewState["OrderColunmName"] == null || this.ViewState["OrderColunmName"].ToString() == ""))
            {
                strOrder2 = this.ViewState["OrderColunmName"].ToString();
            }
            if (!(this.ViewState["OrderType"] == null || this.ViewState["OrderType"].ToString() == ""))
            {
                strOrder1 = this.ViewState["OrderType"].ToString();
            }
            else
            {
                // Stores the default direction so DataGrid1_SortCommand can read
                // ViewState["OrderType"] on a later postback.
                this.ViewState["OrderType"] = strOrder1;
            }

            if (KL_VERSION == "3")
            {
                //检查账户是否到期
                base.CheckFunction("nov", AspNetPager1.CurrentPageIndex);
            }

            wap_novel_comments_BLL bll = new wap_novel_comments_BLL(InstanceName);
            // The total is fetched first because GetList takes it as an argument and the pager
            // needs it as RecordCount.
            long count = bll.GetListCount(strWhere);

            this.AspNetPager1.RecordCount = Convert.ToInt32(count);
            // Page size comes from this.PageSize, so a size chosen through bt_go_Click survives
            // every rebind.
            AspNetPager1.PageSize = System.Convert.ToInt32(this.PageSize);
            // The direction string ("0" or "1") is converted to an int for GetList.
            this.DataGrid1.DataSource = bll.GetList(AspNetPager1.PageSize, AspNetPager1.CurrentPageIndex, strWhere, "", strOrder2, count, Convert.ToInt32(strOrder1));
            this.DataGrid1.DataBind();
            this.tb_pagecount.Text = AspNetPager1.PageSize.ToString();
            this.tb_page.Text = AspNetPager1.CurrentPageIndex.ToString();

        }

        /// <summary>
        /// 根据传入的ID删除评论
        /// </summary>
        /// <returns></returns>
        private string DelRecords()
        {
            //定义返回值
            string strErr = "";
            wap_novel_comments_BLL bll = new wap_novel_comments_BLL(InstanceName);

            //获取前台传过来的id
            string strID = GetRequestValue("hidHangBiaoShis");
            if (strID != "")
            {
                // Each id is parsed in turn. With "3,7,x", rows 3 and 7 are deleted, then "x"
                // throws and the loop stops with its message in strErr; earlier deletions remain.
                string[] hidHangBiaoShis = strID.Split(new Char[] { ',' });
                if (hidHangBiaoShis != null)
                {
                    if (hidHangBiaoShis.Length > 0)
                    {
                        try
                        {
                            for (int i = 0; i < hidHangBiaoShis.Length; i++)
                            {
                                wap_novel_comments_Model vo = bll.GetModel(long.Parse(hidHangBiaoShis[i].ToString()));

                                bll.Delete(Convert.ToInt64(hidHangBiaoShis[i].ToString()));
                            }

                        }
                        catch (Exception e)
                        {
                            strErr = e.Message;
                        }
                        finally
                        {
                        }
                        // Shows either the success text or the first error, then rebinds so
                        // deleted rows disappear from the grid.
                        BralaRia.WebSite.ExUtility.MessageBox.Show(this, strErr == "" ? "删除成功！" : strErr);
                        bindData();
                    }
                }
            }

            return strErr;
        }

        /// <summary>
        /// 返回
        /// </summary>
        /// <returns></returns>
        private string ReBack()
        {
            string strErr = "";
            try
            {
                string strID = GetRequestValue("hidHangBiaoShis");//用于判断要做什么操作

                if (strID != "")
                {
                    // Response.Redirect(string) ends the request by raising ThreadAbortException.
                    // The catch records its message, but the runtime raises it again when the
                    // catch block ends.
                    Response.Redirect("admin_guestlist.aspx?id=" + strID);
                }

            }
            catch (System.Exception e)
            {
                strErr = e.Message;
            }
            return strErr;
        }

        /// <summary>
        /// 搜索评论
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void bt_DoSearch_Click(object sender, System.EventArgs e)
        {
            this.strWhere = " 1=1 ";
            if (TextBox1.Text.Trim() != "")
            {
                this.strWhere = this.strWhere + " and siteid = " + ToSqlNumber(ToHtm(TextBox1.Text.Trim()));
            }
            if (DropDownList1.SelectedValue.Trim() != "")
            {
                this.strWhere = this.strWhere + " and ischeck = " + ToSqlNumber(ToHtm(DropDownList1.SelectedValue.Trim()));
            }
            // A book id of "0" counts as no book filter, and in that case classid is cleared.
            if (TextBox4.Text.Trim() != "" && TextBox4.Text.Trim() != "0")
            {
                bookid = TextBox4.Text.Trim();
                this.strWhere = this.strWhere + " and bookid = " + ToSqlNumber(ToHtm(TextBox4.Text.Trim()));
            }
            else
            {
                classid = "";
            }
            if (TextBox5.Text.Trim() != "")
            {
                this.strWhere = this.strWhere + " and book_content like '%" + ToHtm(TextBox5.Text.Trim()).Replace("'", "''") + "%'";
            }
            //排序列名
            string strOrder2 = "id";
            string strOrder1 = "1";
            if (!(this.ViewState["OrderColunmName"] == null || this.ViewState["OrderColunmName"].ToString() == ""))
            {
                strOrder2 = this.ViewState["OrderColunmName"].ToString();
            }
            if (!(this.ViewState["OrderType"] == null || this.ViewState["OrderType"].ToString() == ""))
            {
                strOrder1 = this.ViewState["OrderType"].ToString();
            }
            else
            {
                this.ViewState["OrderType"] = strOrder1;
            }

            // Query errors are shown as a message instead of propagating. The paging text boxes
            // are refreshed either way.
            try
            {
                wap_novel_comments_BLL bll = new wap_novel_comments_BLL(InstanceName);
                long count = bll.GetListCount(strWhere);

                this.AspNetPager1.RecordCount = Convert.ToInt32(count.ToString());
                AspNetPager1.PageSize = System.Convert.ToInt32(this.PageSize);
                this.DataGrid1.DataSource = bll.GetList(AspNetPager1.PageSize, AspNetPager1.CurrentPageIndex, strWhere, "", strOrder2, count, Convert.ToInt32(strOrder1));
                this.DataGrid1.DataBind();
            }
            catch (System.Exception ex)
            {
                ExUtility.MessageBox.Show(this, ex.ToString());
            }
            this.tb_pagecount.Text = AspNetPager1.PageSize.ToString();
            this.tb_page.Text = AspNetPager1.CurrentPageIndex.ToString();
        }

        protected void DataGrid1_SortCommand(object source, DataGridSortCommandEventArgs e)
        {
            // The direction flips only when the clicked column matches the stored one. For
            // example, sorted by id with "1", clicking id gives "0", while clicking another column
            // keeps "0" and changes only the column.
            if (!(this.ViewState["OrderColunmName"] == null || this.ViewState["OrderColunmName"].ToString() == ""))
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

        protected void AspNetPager1_PageChanged(object src, Wuqi.Webdiyer.PageChangedEventArgs e)
        {
            // The index is set before bindData because bindData reads CurrentPageIndex to choose
            // the page it fetches.
            this.AspNetPager1.CurrentPageIndex = e.NewPageIndex;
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
            int i, j;

            if (!int.TryParse(tb_page.Text.Trim(), out i))
            {
                ExUtility.MessageBox.Show(this, "请在转到处输入数值！");
                return;
            }
            if (!int.TryParse(tb_pagecount.Text.Trim(), out j))
            {
                ExUtility.MessageBox.Show(this, "请在页数处输入数值！");
                return;
            }
            // Both boxes have already parsed as integers, so these conversions succeed.
            if (tb_pagecount.Text.Trim() != "")
            {
                if (this.AspNetPager1.PageSize != Convert.ToInt32(tb_pagecount.Text.Trim()))
                {
                    this.AspNetPager1.PageSize = Convert.ToInt32(tb_pagecount.Text.Trim());
                    // Saved into this.PageSize because bindData resets the pager's size from that
                    // property on every bind.
                    this.PageSize = AspNetPager1.PageSize.ToString();
                }
            }
            if (tb_page.Text.Trim() != "")
            {
                this.AspNetPager1.CurrentPageIndex = Convert.ToInt32(tb_page.Text.Trim());
            }
            bindData();
        }

        /// <summary>
        /// 审核信息
        /// </summary>
        /// <returns></returns>
        private string CheckRecords()
        {
            //判断是否拥有操作权限
            CheckManagerLvl("01");
            //判断管理员类型，是高级管理员，还是低级管理员，如果是低级管理员，判断网站是否需要审核
            if (ManagerLvl != "00")
            {
                //判断网站是否需要审核
                if (IsCheckSite == "1")
                {
                    ExUtility.MessageBox.Show(this, "超级管理员设置您网站内容需要审核，请联系超级管理员审核！");
                    return "";
                }
            }

            //定义返回值
            string strErr = "";

            //获取前台传过来的id
            string strID = GetRequestValue("hidHangBiaoShis");
            if (strID != "")
            {
                string[] hidHangBiaoShis = strID.Split(new Char[] { ',' });
                if (hidHangBiaoShis != null)
                {
                    if (hidHangBiaoShis.Length > 0)
                    {
                        System.Data.SqlClient.SqlConnection wdhtml_conn = null;
                        try
                        {
                            wdhtml_conn = new System.Data.SqlClient.SqlConnection(PubConstant.GetConnectionString(InstanceName));
                            // One connection serves every id in the list and is closed in finally,
                            // even when an update fails.
                            wdhtml_conn.Open();
                            for (int i = 0; i < hidHangBiaoShis.Length; i++)
                            {
                                // Sets ischeck to 0. The siteid condition limits the change to the
                                // current site, so an id belonging to another site updates
                                // nothing.
                                string allstrsql = "update wap_novel_comments set ischeck=0 where id=@id and siteid=@siteid";
                                System.Data.SqlClient.SqlCommand wdhtml_command = new System.Data.SqlClient.SqlCommand(allstrsql, wdhtml_conn);
                                // The id is sent as text and converted by SQL Server. A
                                // non-numeric id raises an error that ends the loop, leaving
                                // earlier rows updated.
                                wdhtml_command.Parameters.AddWithValue("@id", hidHangBiaoShis[i].ToString());
                                wdhtml_command.Parameters.AddWithValue("@siteid", SiteId);
                                wdhtml_command.ExecuteNonQuery();
                            }
                        }
                        catch (Exception e)
                        {
                            strErr = e.Message;
                        }
                        finally
                        {
                            if (wdhtml_conn != null) wdhtml_conn.Close();
                        }
                    }
                }
                // Rebinds even after a failed update, but only when some ids were supplied.
                bindData();

            }

            return strErr;
        }

        /// <summary>
        /// 取消审核信息
        /// </summary>
        /// <returns></returns>
        private string UnCheckRecords()
        {
            //判断是否拥有操作权限
            CheckManagerLvl("01");
            //判断管理员类型，是高级管理员，还是低级管理员，如果是低级管理员，判断网站是否需要审核
            if (ManagerLvl != "00")
            {
                //判断网站是否需要审核
                if (IsCheckSite == "1")
                {
                    ExUtility.MessageBox.Show(this, "超级管理员设置您网站内容需要审核，请联系超级管理员审核！");
                    return "";
                }
            }

            //定义返回值
            string strErr = "";

            //获取前台传过来的id
            string strID = GetRequestValue("hidHangBiaoShis");
            if (strID != "")
            {
                string[] hidHangBiaoShis = strID.Split(new Char[] { ',' });
                if (hidHangBiaoShis != null)
                {
                    if (hidHangBiaoShis.Length > 0)
                    {
                        System.Data.SqlClient.SqlConnection wdhtml_conn = null;
                        try
                        {

                            wdhtml_conn = new System.Data.SqlClient.SqlConnection(PubConstant.GetConnectionString(InstanceName));
                            wdhtml_conn.Open();
                            for (int i = 0; i < hidHangBiaoShis.Length; i++)
                            {
                                // Same flow as CheckRecords, except that ischeck is set to 1.
                                string allstrsql = "update wap_novel_comments set ischeck=1 where id=@id and siteid=@siteid";
                                System.Data.SqlClient.SqlCommand wdhtml_command = new System.Data.SqlClient.SqlCommand(allstrsql, wdhtml_conn);
                                wdhtml_command.Parameters.AddWithValue("@id", hidHangBiaoShis[i].ToString());
                                wdhtml_command.Parameters.AddWithValue("@siteid", SiteId);
                                wdhtml_command.ExecuteNonQuery();
                            }
                        }
                        catch (Exception e)
                        {
                            strErr = e.Message;
                        }
                        finally
                        {
                            if (wdhtml_conn != null) wdhtml_conn.Close();
                        }
                    }
                }
                // Rebinds so the grid shows the new review state, whether or not every update
                // succeeded.
                bindData();
            }
            return strErr;
        }
    }
}
