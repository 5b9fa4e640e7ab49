/*
 * Lists the novel volumes of the current site in a paged, sortable grid and applies commands to
 * the volume ids posted in hidHangBiaoShis. A where string is built from SiteId, the book id box
 * and the volume name box, and fed to wap_novel_volume_BLL for a count and one page of rows. The
 * sort column and direction are kept in ViewState between postbacks. Page_Load binds on the first
 * request, then dispatches the CommandType query value to delete, check, uncheck or redirect, and
 * each command that changes rows rebinds the grid itself. Search, sort, paging and the GO button
 * re-run the same query on postback.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using BralaRia.WebSite.ExUtility;
using BralaRia.ClassManager.Tool;
using BralaRia.ClassManager;
using BralaRia.ClassManager.BLL;
using BralaRia.ClassManager.Model;
using System.Data.SqlClient;

namespace BralaRia.WebSite.novel
{
    public partial class userlist2 : BralaRia.WebSite.BasePage
    {
        #region 变量
        /// <summary>
        /// Instance name read once per page object; every BLL object and SqlConnection created in
        /// this page is opened against it.
        /// </summary>
        private String InstanceName = BralaRia.ClassManager.PubConstant.GetAppString("InstanceName");
        public string strCommandType = "";
        public string strCommandResult = "";
        public string strHangBiaoShi = "";
        public string domain = "";
        /// <summary>
        /// Set at the end of Page_Load, so it covers only Page_Load; postback event handlers that
        /// run afterwards are not counted.
        /// </summary>
        public string loadpagetime = "";
        public string classid = "";//栏目ID
        /// <summary>
        /// Starts empty on each request, so bindData rebuilds it from the text boxes unless
        /// bt_DoSearch_Click has already filled it in the same request.
        /// </summary>
        public string strWhere = "";//查询SQL
        /// <summary>
        /// Book id from the query string; it is shown in TextBox4 on first load and replaced by the
        /// typed value after a successful search.
        /// </summary>
        public string bookid = "";
        #endregion

        #region 页面加载 ＝＝＝＝＝＝＝＝＝＝＝＝＝＝＝＝＝＝＝＝＝＝＝＝＝＝＝＝＝＝＝＝＝＝＝＝＝＝＝＝＝＝＝＝＝＝＝＝＝＝＝＝

        /// <summary>
        /// ASP.NET runs this before the control postback events, so on a postback the grid is bound
        /// later by whichever handler fired, not here.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {

            #region 获取参数
            classid = GetRequestValue("classid");
            bookid = GetRequestValue("bookid");
            // Filled only on the first request, so a book id typed before a postback is not
            // overwritten by the query string.
            if (!Page.IsPostBack) TextBox4.Text = bookid;
            #endregion

            DateTime pagestarttime = DateTime.Now;
            // Checked before any binding or command, so the data calls below run only after this
            // level 03 check.
            CheckManagerLvl("03");//判断是否为管理员及其它权限
            if (!Page.IsPostBack)
            {
                #region 绑定数据
                bindData();
                #endregion
            }
            #region 获取参数
            // Read on every request, postbacks included, so a command left in the URL runs again
            // each time the page posts back.
            strCommandType = GetRequestValue("CommandType");

            #endregion

            #region 按命令操作
            // ToLower makes the match case-insensitive. An empty or unknown command matches no
            // case, and only the timing lines below run.
            switch (strCommandType.ToLower())
            {
                case "edit"://编辑
                    strCommandResult = "";
                    break;
                // When ids are posted, ReBack redirects, which ends the response, so the lines
                // after this switch are not reached.
                case "reback":
                    strCommandResult = ReBack();
                    break;
                case "myitem":
                    break;
                // check writes ischeck 0 and uncheck writes ischeck 1 for the listed volumes; both
                // test the manager's check rights first.
                case "check":
                    strCommandResult = CheckRecords();
                    break;
                case "uncheck":
                    strCommandResult = UnCheckRecords();
                    break;
                case "del"://调用删除记录方法
                    strCommandResult = DelRecords();
                    break;
            }
            #endregion
            domain = Domain;
            // pagestarttime was taken before the permission check, so the figure includes that
            // check, the first-load binding and any command.
            DateTime pageendtime = DateTime.Now;
            TimeSpan ts = pageendtime - pagestarttime;
            loadpagetime = ts.TotalMilliseconds.ToString();
        }
        #endregion

        #region 绑定数据 ＝＝＝＝＝＝＝＝＝＝＝＝＝＝＝＝＝＝＝＝＝＝＝＝＝＝＝＝＝＝＝＝＝＝＝＝＝＝＝＝＝＝＝＝＝＝＝＝＝＝＝＝
        /// <summary>
        /// Builds the filter, reads the sort state, counts matching volumes and binds one page. It
        /// is called on first load, after each command, and from sort, paging and GO.
        /// </summary>
        private void bindData()
        {
            classid = GetRequestValue("classid");
            if (!Page.IsPostBack) TextBox4.Text = bookid;
            // A non-empty strWhere means a caller already built the filter. For example SiteId 5
            // and book box 12 give ' siteid=5 and bookid = 12', followed by a volumeName like
            // clause holding the ToHtm form of the name box if that box is filled.
            if (strWhere == "")
            {
                strWhere = " siteid=" + SiteId;

                if (TextBox4.Text.Trim() != "")
                {
                    // long.Parse throws on text that is not a whole number, so the box must hold
                    // digits here; the search handler tests IsNumeric first.
                    strWhere = strWhere + " and bookid = " + long.Parse(TextBox4.Text.Trim());
                }
                if (TextBox5.Text.Trim() != "")
                {
                    strWhere = strWhere + " and volumeName like '%" + ToHtm(TextBox5.Text.Trim()) + "%'";
                }
            }

            // Defaults used while ViewState holds nothing yet: sort by VolumeID with order type 1.
            string OrderColunmName = "VolumeID";
            string OrderType = "1";

            if (ViewState["OrderColunmName"] != null && ViewState["OrderColunmName"].ToString() != "")
            {
                OrderColunmName = ViewState["OrderColunmName"].ToString();
            }
            if (ViewState["OrderType"] != null && ViewState["OrderType"].ToString() != "")
            {
                OrderType = ViewState["OrderType"].ToString();
            }
            else
            {
                // Stores the default, so DataGrid1_SortCommand finds an OrderType to toggle on
                // later postbacks.
                ViewState["OrderType"] = OrderType;
            }

            //权限分析开始
            if (KL_VERSION == "3")
            {
                //分站
                CheckFunction("nov", AspNetPager1.CurrentPageIndex);//检查管理员权限
            }
            //权限分析结束
            BralaRia.ClassManager.BLL.wap_novel_volume_BLL newsBLL = new BralaRia.ClassManager.BLL.wap_novel_volume_BLL(InstanceName);
            // The count is taken first because the pager needs it and GetList also takes it as an
            // argument.
            long iCount = newsBLL.GetListCount(strWhere);
            // Convert.ToInt32 throws OverflowException if the count exceeds Int32.MaxValue.
            AspNetPager1.RecordCount = Convert.ToInt32(iCount);
            // PageSize comes from the base page as text; bt_go_Click can change it.
            AspNetPager1.PageSize = Convert.ToInt32(PageSize);
            DataGrid1.DataSource = newsBLL.GetList(AspNetPager1.PageSize, AspNetPager1.CurrentPageIndex, strWhere, "", OrderColunmName, iCount, Convert.ToInt32(OrderType));

            DataGrid1.DataBind();

            // Echoes the pager state into the GO boxes, so the user sees the page size and page
            // number that were actually used.
            tb_pagecount.Text = AspNetPager1.PageSize.ToString();
            tb_page.Text = AspNetPager1.CurrentPageIndex.ToString();
        }
        #endregion

        #region 删除操作 ＝＝＝＝＝＝＝＝＝＝＝＝＝＝＝＝＝＝＝＝＝＝＝＝＝＝＝＝＝＝＝＝＝＝＝＝＝＝＝＝＝＝＝＝＝＝＝＝＝＝＝＝
        /// <summary>
        /// Deletes each listed volume after checking that it belongs to the current site, then
        /// shows the outcome and rebinds.
        /// </summary>
        private string DelRecords()
        {
            string strResult = "";
            BralaRia.ClassManager.BLL.wap_novel_volume_BLL newsBLL = new BralaRia.ClassManager.BLL.wap_novel_volume_BLL(InstanceName);
            // Comma-separated volume ids from the posted hidden field; an empty value skips all
            // work and returns an empty result.
            string HangBiaoShi = GetRequestValue("hidHangBiaoShis");
            if (HangBiaoShi != "")
            {
                string[] strIDArray;
                char[] sp = { ',' };
                // '3,7,9' gives three ids. '3,7,' leaves an empty last element that long.Parse
                // rejects, so its exception message becomes the result after volumes 3 and 7 are
                // already deleted.
                strIDArray = HangBiaoShi.Split(sp);
                if (strIDArray != null && strIDArray.Length > 0)
                {
                    SqlConnection con = null;
                    try
                    {
                        for (int i = 0; i < strIDArray.Length; i++)
                        {
                            // The row is loaded before deletion so that its SiteId can be compared
                            // with the current site; a null model makes the SiteId read throw, and
                            // the loop stops with that message.
                            wap_novel_volume_Model model = (wap_novel_volume_Model)newsBLL.GetModel(long.Parse(strIDArray[i].ToString()));
                            // A volume of another site ends the response here. Volumes deleted
                            // earlier in the loop stay deleted, and the message box and rebinding
                            // below are not reached.
                            if (model.SiteId.ToString() != SiteId) Response.End();
                            // Removal through the BLL comes first; the SQL delete below then runs
                            // against the same VolumeID on a connection of its own.
                            newsBLL.Delete(Convert.ToInt64(strIDArray[i].ToString()));
                            // A new connection is created for each id and closed at the end of its
                            // iteration; the finally block closes the last one if an exception cut
                            // the loop short.
                            con = new SqlConnection(PubConstant.GetConnectionString(InstanceName)); //实例化连接对象
                            SqlCommand cmd = new SqlCommand("delete from wap_novel_volume where VolumeID=@volumeid", con);
                            cmd.Parameters.AddWithValue("@volumeid", Convert.ToInt64(strIDArray[i].ToString()));
                            //实例化命令对象
                            con.Open();     //打开数据库
                            cmd.ExecuteNonQuery();  //执行Sql语句
                            con.Close();    //关闭数据库
                        }
                    }
                    catch (Exception ex)
                    {
                        // Only the message is kept. The loop stops at the first failing id, and
                        // later ids are left untouched.
                        strResult = ex.Message;
                    }
                    finally
                    {
                        if (con != null) con.Close();
                    }
                    // An empty result means every id was processed. The grid is rebound either
                    // way, so it shows the rows that are left.
                    MessageBox.Show(this, strResult == "" ? "删除成功！" : strResult);
                    bindData();
                }
            }
            return strResult;
        }
        #endregion

        #region 返回 ＝＝＝＝＝＝＝＝＝＝＝＝＝＝＝＝＝＝＝＝＝＝＝＝＝＝＝＝＝＝＝＝＝＝＝＝＝＝＝＝＝＝＝＝＝＝＝＝＝＝＝＝
        /// <summary>
        /// Returns an empty string when no ids were posted; otherwise it sends the browser to the
        /// guest list page.
        /// </summary>
        private string ReBack()
        {
            string strResult = "";
            try
            {
                string HangBiaoShi = GetRequestValue("hidHangBiaoShis");
                if (HangBiaoShi != "")
                {
                    // The raw id list, commas included, is appended to the query string exactly as
                    // it was posted.
                    Response.Redirect("admin_guestlist.aspx?id=" + HangBiaoShi);
                }

            }
            catch (Exception ex)
            {
                strResult = ex.Message;
            }
            return strResult;
        }
        #endregion

        #region 方法代码集合
        #endregion

        #region 控件代码集合

        #region 搜索按钮
        /// <summary>
        /// Builds the filter from the boxes, keeps it in strWhere and binds directly rather than
        /// through bindData; errors are shown in a message box instead of being thrown.
        /// </summary>
        protected void bt_DoSearch_Click(object sender, EventArgs e)
        {
            strWhere = " siteid=" + SiteId;

            // A book id is applied only when it is non-empty, not 0 and numeric; for example 0 or
            // abc drops the book filter entirely.
            if ((TextBox4.Text.Trim() != "") && (TextBox4.Text.Trim() != "0") && WapTool.IsNumeric(TextBox4.Text.Trim()))
            {
                bookid = TextBox4.Text.Trim();
                strWhere = strWhere + " and bookid = " + long.Parse(TextBox4.Text.Trim());
            }
            else
            {
                // Without a valid book id the classid field is cleared, while bookid keeps its
                // query-string value.
                classid = "";
            }
            if (TextBox5.Text.Trim() != "")
            {
                strWhere = strWhere + " and volumeName like '%" + ToHtm(TextBox5.Text.Trim()) + "%'";
            }
            string OrderColunmName = "VolumeID";
            string OrderType = "1";

            if (ViewState["OrderColunmName"] != null && ViewState["OrderColunmName"].ToString() != "")
            {
                OrderColunmName = ViewState["OrderColunmName"].ToString();
            }
            if (ViewState["OrderType"] != null && ViewState["OrderType"].ToString() != "")
            {
                OrderType = ViewState["OrderType"].ToString();
            }
            else
            {
                ViewState["OrderType"] = OrderType;
            }

            // Same count-then-page sequence as bindData, except that the count goes through
            // ToString before the Int32 conversion.
            try
            {
                BralaRia.ClassManager.BLL.wap_novel_volume_BLL newsBLL = new BralaRia.ClassManager.BLL.wap_novel_volume_BLL(InstanceName);
                long iCount = newsBLL.GetListCount(strWhere);
                AspNetPager1.RecordCount = Convert.ToInt32(iCount.ToString());
                AspNetPager1.PageSize = Convert.ToInt32(PageSize);
                DataGrid1.DataSource = newsBLL.GetList(AspNetPager1.PageSize, AspNetPager1.CurrentPageIndex, strWhere, "", OrderColunmName, iCount, Convert.ToInt32(OrderType));

                DataGrid1.DataBind();
            }
            catch (Exception ex)
            {
                // The full exception text, stack trace included, is shown; the GO boxes below are
                // still refreshed afterwards.
                MessageBox.Show(this, ex.ToString());
            }
            tb_pagecount.Text = AspNetPager1.PageSize.ToString();
            tb_page.Text = AspNetPager1.CurrentPageIndex.ToString();
        }
        #endregion

        #region 表格标题排序
        /// <summary>
        /// Clicking the column already sorted flips OrderType between 0 and 1; clicking another
        /// column keeps the current OrderType. For example, VolumeID with 1 clicked again becomes
        /// 0, and a later click on another column sorts that column with 0.
        /// </summary>
        protected void DataGrid1_SortCommand(object source, DataGridSortCommandEventArgs e)
        {
            if (ViewState["OrderColunmName"] != null && ViewState["OrderColunmName"].ToString() != "")
            {
                if (ViewState["OrderColunmName"].ToString() == e.SortExpression)
                {
                    // Relies on bindData having stored OrderType on first load; a missing value
                    // would make ToString throw here.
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
            // Stored after the comparison, so the toggle above compares against the column sorted
            // before this click.
            ViewState["OrderColunmName"] = e.SortExpression;
            bindData();
        }
        #endregion

        #region 换页
        protected void AspNetPager1_PageChanged(object src, Wuqi.Webdiyer.PageChangedEventArgs e)
        {
            // The new index is set before binding because bindData reads CurrentPageIndex for both
            // the permission check and the page query.
            AspNetPager1.CurrentPageIndex = e.NewPageIndex;
            tb_page.Text = e.NewPageIndex.ToString();
            tb_pagecount.Text = AspNetPager1.PageSize.ToString();
            bindData();
        }
        #endregion

        #region 添加操作按钮
        protected void bt_New_Click(object sender, EventArgs e)
        {
            // Redirects to addUser.aspx with an empty book_id value.
            Response.Redirect("addUser.aspx?book_id=");
            
        }
        #endregion

        #region GO按钮
        /// <summary>
        /// Both GO boxes must parse as Int32; otherwise a message is shown and neither the page
        /// size nor the page number changes.
        /// </summary>
        protected void bt_go_Click(object sender, EventArgs e)
        {
            int iValue = 0;
            if (!int.TryParse(tb_page.Text.Trim(), out iValue))
            {
                MessageBox.Show(this, "请在转到处输入数值！");
                return;
            }
            if (!int.TryParse(tb_pagecount.Text.Trim(), out iValue))
            {
                MessageBox.Show(this, "请在页数处输入数值！");
                return;
            }
            // The page size is written back to PageSize only when it differs, so bindData, which
            // reads PageSize, uses the new size.
            if (tb_pagecount.Text.Trim() != "")
            {
                if (AspNetPager1.PageSize != Convert.ToInt32(tb_pagecount.Text.Trim()))
                {
                    AspNetPager1.PageSize = Convert.ToInt32(tb_pagecount.Text.Trim());
                    PageSize = AspNetPager1.PageSize.ToString();
                }
            }
            if (tb_page.Text.Trim() != "")
            {
                // The typed page number is passed to the pager as given, with no range check in
                // this method.
                AspNetPager1.CurrentPageIndex = Convert.ToInt32(tb_page.Text.Trim());
            }
            bindData();
        }
        #endregion
        #endregion

        #region 审核操作 ＝＝＝＝＝＝＝＝＝＝＝＝＝＝＝＝＝＝＝＝＝＝＝＝＝＝＝＝＝＝＝＝＝＝＝＝＝＝＝＝＝＝＝＝＝＝＝＝＝＝＝＝
        /// <summary>
        /// Sets ischeck to 0 for each listed volume of the current site, using one connection that
        /// stays open for the whole loop.
        /// </summary>
        private string CheckRecords()
        {
            CheckManagerLvl("01");//判断是否为管理员及其它权限
            // A manager below level 00 on a site whose IsCheckSite is 1 gets a message, and
            // nothing is updated; level 00 skips this test.
            if (ManagerLvl != "00")
            {
                if (IsCheckSite == "1")
                {

                    MessageBox.Show(this, "超级管理员设置您网站内容需要审核，请联系超级管理员审核！");
                    return "";
                }
            }
            string strResult = "";
            string HangBiaoShi = GetRequestValue("hidHangBiaoShis");
            if (HangBiaoShi != "")
            {
                string[] strIDArray;
                char[] sp = { ',' };
                strIDArray = HangBiaoShi.Split(sp);
                if (strIDArray != null && strIDArray.Length > 0)
                {
                    SqlConnection con = null;
                    try
                    {
                        con = new SqlConnection(BralaRia.ClassManager.PubConstant.GetConnectionString(InstanceName)); //实例化连接对象
                        SqlCommand cmd;
                        // A failing id stops the loop and leaves the updates already made in
                        // place.
                        con.Open();     //打开数据库
                        for (int i = 0; i < strIDArray.Length; i++)
                        {
                            // The siteid condition makes an id from another site match no row, so
                            // it is skipped without an error.
                            cmd = new SqlCommand("update wap_novel_volume set ischeck=0 where VolumeID=@id and siteid=@siteid", con);
                            // The id goes in as a string parameter exactly as posted, with no
                            // parsing in this method.
                            cmd.Parameters.AddWithValue("@id", strIDArray[i].ToString());
                            cmd.Parameters.AddWithValue("@siteid", SiteId);
                            //实例化命令对象

                            cmd.ExecuteNonQuery();  //执行Sql语句
                        }
                        con.Close();    //关闭数据库
                    }
                    catch (Exception ex)
                    {
                        strResult = ex.Message;
                    }
                    finally
                    {
                        if (con != null) con.Close();
                    }
                    // Rebinding runs after success or failure, so the grid shows the current
                    // ischeck values.
                    bindData();
                }
            }
            return strResult;
        }

        /// <summary>
        /// Sets ischeck to 1 instead of 0, with the same permission test, the same single
        /// connection and the same site restriction as CheckRecords.
        /// </summary>
        private string UnCheckRecords()
        {
            CheckManagerLvl("01");//判断是否为管理员及其它权限
            if (ManagerLvl != "00")
            {
                if (IsCheckSite == "1")
                {

                    MessageBox.Show(this, "超级管理员设置您网站内容需要审核，请联系超级管理员审核！");
                    return "";
                }
            }
            SqlConnection con = null;
            string strResult = "";
            string HangBiaoShi = GetRequestValue("hidHangBiaoShis");
            if (HangBiaoShi != "")
            {
                string[] strIDArray;
                char[] sp = { ',' };
                strIDArray = HangBiaoShi.Split(sp);
                if (strIDArray != null && strIDArray.Length > 0)
                {
                    try
                    {
                        con = new SqlConnection(BralaRia.ClassManager.PubConstant.GetConnectionString(InstanceName)); //实例化连接对象
                        SqlCommand cmd;
                        con.Open();     //打开数据库
                        for (int i = 0; i < strIDArray.Length; i++)
                        {
                            cmd = new SqlCommand("update wap_novel_volume set ischeck=1 where VolumeID=@id and siteid=@siteid", con);
                            cmd.Parameters.AddWithValue("@id", strIDArray[i].ToString());
                            cmd.Parameters.AddWithValue("@siteid", SiteId);
                            cmd.ExecuteNonQuery();  //执行Sql语句
                        }
                        con.Close();    //关闭数据库
                    }
                    catch (Exception ex)
                    {
                        strResult = ex.Message;
                    }
                    finally
                    {
                        if (con != null) con.Close();
                    }
                    bindData();
                }
            }
            return strResult;
        }
        #endregion
    }

}
