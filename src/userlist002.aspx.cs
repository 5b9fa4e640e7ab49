/*
 * Admin grid for novel volumes. Search boxes for site id, book id and volume name build a WHERE
 * string. bindData counts matching rows, sets the AspNetPager and binds the DataGrid, ordered by a
 * column and direction kept in ViewState. The CommandType query value chooses an action on the
 * comma-separated ids in hidHangBiaoShis: delete, set ischeck to 0 or 1, or redirect. Each batch
 * action binds the grid again afterward. loadpagetime holds the milliseconds the load took.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Data.SqlClient;
using BralaRia.ClassManager;
using BralaRia.ClassManager.Model;
using BralaRia.ClassManager.BLL;
using BralaRia.ClassManager.Tool;
using BralaRia.WebSite.ExUtility;

namespace BralaRia.WebSite.novel
{
    public class userlist002 : BasePage
    {
        protected HtmlForm form1;
        protected TextBox TextBox1;
        protected TextBox TextBox4;
        protected TextBox TextBox5;
        protected Button bt_DoSearch;
        protected DataGrid DataGrid1;
        protected Wuqi.Webdiyer.AspNetPager AspNetPager1;
        protected TextBox tb_page;
        protected TextBox tb_pagecount;
        protected Button bt_go;

        //首先要得到配置文件中数据库连接实例的名称
        private string InstanceName = PubConstant.GetAppString("InstanceName");

        public string strCommandType = "";
        public string strCommandResult = "";
        public string strHangBiaoShi = "";
        public string domain = "";
        public string loadpagetime = "";

        public string classid = "";

        /// <summary>
        /// An empty strWhere makes bindData rebuild the filter from the text boxes; the search
        /// handler fills it directly.
        /// </summary>
        public string strWhere = "";
        public string bookid = "";

        protected void Page_Load(object sender, EventArgs e)
        {
            classid = GetRequestValue("classid");
            bookid = GetRequestValue("bookid");
            // On first load the book id from the query string goes into TextBox4, so the first
            // bind filters by that book.
            if (!Page.IsPostBack) TextBox4.Text = bookid;

            // Timing starts before the permission check, so loadpagetime includes it and any
            // command handling.
            DateTime dtl_start = DateTime.Now;
            //添加用户管理员权限认证
            CheckManagerLvl("00");
            if (!Page.IsPostBack)
            {
                //绑定DataGrid
                bindData();
            }

            //获得操作类型
            strCommandType = GetRequestValue("CommandType");
            // The command is lowercased so any casing matches. Values not listed, and "myitem",
            // change nothing; "edit" just clears the result.
            string sType = strCommandType.ToLower();
            switch (sType)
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
            }
            domain = Domain;
            DateTime dtl_finish = DateTime.Now;
            TimeSpan sp = dtl_finish - dtl_start;
            loadpagetime = sp.TotalMilliseconds.ToString();

        }

        private void bindData()
        {
            classid = GetRequestValue("classid");
            if (!Page.IsPostBack) TextBox4.Text = bookid;
            // A strWhere already set by the search handler is used unchanged.
            if (strWhere == "")
            {
                //查询条件
                strWhere = " 1=1 ";

                // Site id and book id filters are added only when the box holds a number.
                if (TextBox1.Text.Trim() != "" && WapTool.IsNumeric(TextBox1.Text.Trim()))
                {
                    strWhere += " and siteid = " + ToHtm(TextBox1.Text.Trim()) + "";
                }

                if (TextBox4.Text.Trim() != "" && WapTool.IsNumeric(TextBox4.Text.Trim()))
                {
                    strWhere += " and bookid = " + ToHtm(TextBox4.Text.Trim()) + "";
                }

                if (TextBox5.Text.Trim() != "")
                {
                    // The volume name is matched with LIKE after ToHtm, with single quotes
                    // doubled.
                    strWhere += " and volumeName like '%" + ToHtm(TextBox5.Text.Trim()).Replace("'", "''") + "%'";
                }
            }

            //默认排序字段和顺序
            string orderColumn = "VolumeID";
            string orderType = "1";

            //如果ViewState中有此上次排序信息，将取得排序信息
            if (this.ViewState["OrderColunmName"] != null && this.ViewState["OrderColunmName"].ToString() != "")
            {
                orderColumn = this.ViewState["OrderColunmName"].ToString();
            }
            if (this.ViewState["OrderType"] != null && this.ViewState["OrderType"].ToString() != "")
            {
                orderType = this.ViewState["OrderType"].ToString();
            }
            else
            {
                // OrderType is stored on the first bind, so DataGrid1_SortCommand always finds a
                // value to flip.
                this.ViewState["OrderType"] = orderType;
            }

            if (KL_VERSION == "3")
            {
                //检查模块授权
                CheckFunction("nov", AspNetPager1.CurrentPageIndex);
            }

            //可以拿到对象列表
            wap_novel_volume_BLL MainBll = new wap_novel_volume_BLL(InstanceName);
            //查询统计记录总数
            long tatalCount = MainBll.GetListCount(strWhere);

            // Convert.ToInt32 throws when the count exceeds int.MaxValue.
            AspNetPager1.RecordCount = Convert.ToInt32(tatalCount);
            AspNetPager1.PageSize = Convert.ToInt32(PageSize);
            DataGrid1.DataSource = MainBll.GetList(AspNetPager1.PageSize, AspNetPager1.CurrentPageIndex, strWhere, "", orderColumn, tatalCount, Convert.ToInt32(orderType));
            DataGrid1.DataBind();

            tb_pagecount.Text = AspNetPager1.PageSize.ToString();
            tb_page.Text = AspNetPager1.CurrentPageIndex.ToString();
        }

        private string DelRecords()
        {

            string sReturn = "";
            wap_novel_volume_BLL BllBook = new wap_novel_volume_BLL(InstanceName);

            //获得标识值
            string sNewsIds = GetRequestValue("hidHangBiaoShis");
            if (sNewsIds!= "")
            {
                // The id list is split on commas. An empty or non-numeric piece, such as in
                // "5,,6", makes long.Parse throw and stops the loop, but ids already handled stay
                // deleted.
                string[] ids = sNewsIds.Split(',');
                if ((ids != null) && (ids.Length > 0))
                {
                    try
                    {
                        for (int i = 0; i < ids.Length; i++)
                        {
                            wap_novel_volume_Model Model = BllBook.GetModel(long.Parse(ids[i].ToString()));
                            BllBook.Delete(Convert.ToInt64(ids[i].ToString()));

                            // After the BLL delete, each id opens its own connection and runs a
                            // parameterized delete on the same VolumeID.
                            using (SqlConnection conn = new SqlConnection(PubConstant.GetConnectionString(InstanceName)))
                            {
                                SqlCommand cmd = new SqlCommand("delete from wap_novel_volume where VolumeID=@VolumeID", conn);
                                cmd.Parameters.AddWithValue("@VolumeID", Convert.ToInt64(ids[i].ToString()));
                                conn.Open();
                                cmd.ExecuteNonQuery();
                                conn.Close();
                            }
                        }

                    }
                    catch(Exception e)
                    {
                    	//有异常，写入错误提示
                        sReturn = e.Message;
                    }
                    // Shows the success text when no exception occurred, otherwise the exception
                    // message, then binds the grid again.
                    MessageBox.Show(this, sReturn == "" ? "删除成功！" : sReturn);
                    bindData();
                }
            }
            return sReturn;
        }

        private string ReBack()
        {
            string sReturn = "";
            try
            {
                string sNewsIds = GetRequestValue("hidHangBiaoShis");
                if (sNewsIds != "")
                {
                    // The raw id list is passed unchanged to admin_guestlist.aspx as the id query
                    // value.
                    Response.Redirect("admin_guestlist.aspx?id=" + sNewsIds);
                }

            }
            catch (Exception e)
            {
                //有异常，写入错误提示
                sReturn = e.Message;
            }
            return sReturn;
        }

        protected void bt_DoSearch_Click(object sender, EventArgs e)
        {
            //执行查询操作，得到全局查询条件
            strWhere = " 1=1 ";
            if (TextBox1.Text.Trim() != "" && WapTool.IsNumeric(TextBox1.Text.Trim()))
            {
                strWhere += " and siteid = " + ToHtm(TextBox1.Text.Trim()) + "";
            }
            // A blank book id or "0" adds no book filter and clears classid.
            if (TextBox4.Text.Trim() != ""&&TextBox4.Text.Trim()!="0")
            {
                bookid = TextBox4.Text.Trim();
                if (WapTool.IsNumeric(TextBox4.Text.Trim()))
                {
                    strWhere += " and bookid = " + ToHtm(TextBox4.Text.Trim()) + "";
                }
            }
            else
            {
                classid = "";
            }

            if (TextBox5.Text.Trim() != "")
            {
                strWhere += " and volumeName like '%" + ToHtm(TextBox5.Text.Trim()).Replace("'", "''") + "%'";
            }

            //默认排序字段和顺序
            string orderColumn = "VolumeID";
            string orderType = "1";

            //如果ViewState中有此上次排序信息，将取得排序信息
            if (this.ViewState["OrderColunmName"] != null && this.ViewState["OrderColunmName"].ToString() != "")
            {
                orderColumn = this.ViewState["OrderColunmName"].ToString();
            }

            if (this.ViewState["OrderType"] != null && this.ViewState["OrderType"].ToString() != "")
            {
                orderType =this.ViewState["OrderType"].ToString();
            }
            else
            {
                this.ViewState["OrderType"] = orderType;
            }
            try
            {
                //可以拿到对象列表
                wap_novel_volume_BLL MainBll = new wap_novel_volume_BLL(InstanceName);
                //查询统计记录总数
                long tatalCount = MainBll.GetListCount(strWhere);

                // Binding errors in this handler are shown in a message box instead of being
                // thrown.
                AspNetPager1.RecordCount = Convert.ToInt32(tatalCount.ToString());
                AspNetPager1.PageSize = Convert.ToInt32(PageSize);
                DataGrid1.DataSource = MainBll.GetList(AspNetPager1.PageSize, AspNetPager1.CurrentPageIndex, strWhere, "", orderColumn, tatalCount, Convert.ToInt32(orderType));
                DataGrid1.DataBind();

            }
            catch (Exception err)
            {
                MessageBox.Show(this, err.ToString());
            }
            tb_pagecount.Text = AspNetPager1.PageSize.ToString();
            tb_page.Text = AspNetPager1.CurrentPageIndex.ToString();
        }

        protected void DataGrid1_SortCommand(object source, DataGridSortCommandEventArgs e)
        {
            // Clicking the column already in use flips OrderType between "0" and "1"; a different
            // column keeps the current direction. For example, after VolumeID "1", clicking
            // VolumeID gives "0", and then clicking VolumeName stays "0".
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

        protected void AspNetPager1_PageChanged(object src, Wuqi.Webdiyer.PageChangedEventArgs e)
        {
            // The new index is set before bindData, because bindData reads CurrentPageIndex.
            AspNetPager1.CurrentPageIndex = e.NewPageIndex;

            tb_page.Text = e.NewPageIndex.ToString();
            tb_pagecount.Text = AspNetPager1.PageSize.ToString();

            bindData();
        }

        protected void bt_New_Click(object sender, EventArgs e)
        {

            Response.Redirect("addUser.aspx?book_id=");
        }

        protected void bt_go_Click(object sender, EventArgs e)
        {
            int iErr = 0;
            // Both boxes must parse as int; otherwise a message is shown and nothing is bound.
            if (!int.TryParse(tb_page.Text.Trim(), out iErr))
            {
                MessageBox.Show(this, "请在转到处输入数值！");
                return;
            }
            if (!int.TryParse(tb_pagecount.Text.Trim(), out iErr))
            {
                MessageBox.Show(this, "请在页数处输入数值！");
                return;
            }
            if (tb_pagecount.Text.Trim() != "")
            {
                if (AspNetPager1.PageSize !=Convert.ToInt32(tb_pagecount.Text.Trim()))
                {
                    AspNetPager1.PageSize = Convert.ToInt32(tb_pagecount.Text.Trim());
                    // The new size is also stored in base.PageSize, so later bindData calls, which
                    // read PageSize, keep it.
                    base.PageSize = AspNetPager1.PageSize.ToString();
                }
            }
            if (tb_page.Text.Trim() != "")
            {
                AspNetPager1.CurrentPageIndex = Convert.ToInt32(tb_page.Text.Trim());
            }
            bindData();
        }

        private string CheckRecords()
        {
            //添加用户管理员权限认证
            CheckManagerLvl("01");

            // Managers other than "00" are stopped when IsCheckSite is "1"; the command then
            // returns an empty result.
            if (ManagerLvl !="00")
            {
                if (IsCheckSite == "1")
                {
                    MessageBox.Show(this, "超级管理员设置您网站内容需要审核，请联系超级管理员审核！");
                    return "";
                }
            }

            string sReturn = "";

            //获得标识值
            string sNewsIds = GetRequestValue("hidHangBiaoShis");
            if (sNewsIds != "")
            {
                string[] ids = sNewsIds.Split(',');
                if ((ids != null) && (ids.Length > 0))
                {
                    try
                    {
                        // One connection serves every id. Each update is parameterized and limited
                        // to the current SiteId, and this command sets ischeck to 0.
                        using (SqlConnection conn = new SqlConnection(PubConstant.GetConnectionString(InstanceName)))
                        {
                            conn.Open();
                            for (int i = 0; i < ids.Length; i++)
                            {
                                SqlCommand cmd = new SqlCommand("update wap_novel_volume set ischeck=0 where VolumeID=@id and siteid=@siteid", conn);
                                cmd.Parameters.AddWithValue("@id", ids[i].ToString());
                                cmd.Parameters.AddWithValue("@siteid", SiteId);
                                cmd.ExecuteNonQuery();
                            }
                            conn.Close();
                        }
                        
                    }
                    catch (Exception e)
                    {
                        //有异常，写入错误提示
                        sReturn = e.Message;
                    }

                }
                //重新绑定DataGrid
                bindData();

            }
            return sReturn;
        }

        private string UnCheckRecords()
        {
            //添加用户管理员权限认证
            CheckManagerLvl("01");

            if (ManagerLvl != "00")
            {
                if (IsCheckSite == "1")
                {
                    MessageBox.Show(this, "超级管理员设置您网站内容需要审核，请联系超级管理员审核！");
                    return "";
                }
            }

            string sReturn = "";

            //获得标识值
            string sNewsIds = GetRequestValue("hidHangBiaoShis");
            if (sNewsIds != "")
            {
                string[] ids = sNewsIds.Split(',');
                if ((ids != null) && (ids.Length > 0))
                {
                    try
                    {

                        using (SqlConnection conn = new SqlConnection(PubConstant.GetConnectionString(InstanceName)))
                        {
                            conn.Open();
                            for (int i = 0; i < ids.Length; i++)
                            {
                                // Same flow as CheckRecords on one shared connection, but this
                                // command sets ischeck to 1 for each id in the current site.
                                SqlCommand cmd = new SqlCommand("update wap_novel_volume set ischeck=1 where VolumeID=@id and siteid=@siteid", conn);
                                cmd.Parameters.AddWithValue("@id", ids[i].ToString());
                                cmd.Parameters.AddWithValue("@siteid", SiteId);
                                cmd.ExecuteNonQuery();
                            }
                            conn.Close();
                        }
                    }
                    catch (Exception e)
                    {
                        //有异常，写入错误提示
                        sReturn = e.Message;
                    }
                }
                //重新绑定DataGrid
                bindData();
            }
            return sReturn;
        }
    }
}
