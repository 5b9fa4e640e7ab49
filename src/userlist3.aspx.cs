/*
 * WebForms admin list of the current site's novel sections. Page_Load checks the manager level,
 * binds the grid on the initial GET, then dispatches the CommandType request value to an action
 * method. Each action works on the comma-separated section ids in hidHangBiaoShis and rebinds the
 * grid afterwards. bindData builds the filter from the status list, book id box and title box
 * unless strWhere is already set, takes the sort column and direction from ViewState, and fetches
 * one page through AspNetPager. The search button builds its own filter and binds directly, while
 * the sort, pager and go handlers update their state and call bindData.
 */
using System;
using System.Data;
using System.IO;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using BralaRia.WebSite.ExUtility;
using System.Data.SqlClient;
using BralaRia.ClassManager.BLL;
using BralaRia.ClassManager.Tool;
using BralaRia.ClassManager.Model;
using Wuqi.Webdiyer;
using BralaRia.ClassManager;
using BralaRia.WebSite.ExUtility;

//---------------
//实现小说章节管理功能
//------------------
namespace BralaRia.WebSite.novel
{
    public class userlist3 : BasePage
    {
        protected HtmlForm form1;
        /// <summary>
        /// Status filter; its value is compared with ischeck, and an empty value means every
        /// status.
        /// </summary>
        protected DropDownList DropDownList1;
        /// <summary>
        /// Book id filter box.
        /// </summary>
        protected TextBox TextBox4;
        /// <summary>
        /// Fragment searched for in section titles.
        /// </summary>
        protected TextBox TextBox5;
        protected Button bt_DoSearch;
        protected DataGrid DataGrid1;
        protected AspNetPager AspNetPager1;
        /// <summary>
        /// Page number box used by bt_go and refreshed after each bind.
        /// </summary>
        protected TextBox tb_page;
        /// <summary>
        /// Holds the page size, not a page count; bt_go reads it as the new size.
        /// </summary>
        protected TextBox tb_pagecount;
        protected Button bt_go;

        private string InstanceName = PubConstant.GetAppString("InstanceName");
        public string strCommandType = "";
        /// <summary>
        /// Result text of the last action, "" when it succeeded.
        /// </summary>
        public string strCommandResult = "";
        public string strHangBiaoShi = "";
        public string domain = "";
        /// <summary>
        /// Milliseconds spent in Page_Load, from t1 to t2.
        /// </summary>
        public string loadpagetime = "";
        public string classid = "";
        /// <summary>
        /// Empty at the start of every request; bt_DoSearch_Click fills it, and bindData builds it
        /// only while it is still empty.
        /// </summary>
        public string strWhere = "";
        public string bookid = "";

        protected void Page_Load(object sender, EventArgs e)
        {
            
            // Read on every request; the bookid from the query string fills TextBox4 only on the
            // initial GET, so a postback keeps what was typed there.
            classid = GetRequestValue("classid");
            bookid = GetRequestValue("bookid");
            if (!Page.IsPostBack)
                TextBox4.Text = bookid;
            DateTime t1 = DateTime.Now;

            // The manager-level check runs on every request; the first bind only on the initial
            // GET, and postbacks rely on the grid's view state until an action rebinds it.
            CheckManagerLvl("03");//检查
            if (!Page.IsPostBack)
            {
                bindData();
            }
            // Commands run after the initial bind on every request; postback events such as the
            // search button or the pager fire after Page_Load, so they bind again after any
            // command run here.
            strCommandType = GetRequestValue("CommandType");
            switch (strCommandType.ToLower())
            {
                // "edit" only clears the result, "myitem" and unknown values do nothing.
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
                case "saverank":
                    strCommandResult = SaveRank();
                    break;
            }


            domain = Domain;
            DateTime t2 = DateTime.Now;
            TimeSpan ts = t2 - t1;
            // The timing covers the level check, the bind and any command.
            loadpagetime = ts.TotalMilliseconds.ToString();
        }

        /// <summary>
        /// 数据展示
        /// </summary>
        private void bindData()
        {
            classid = GetRequestValue("classid");
            if (!Page.IsPostBack) TextBox4.Text = bookid;

            // The filter is built from the controls only while strWhere is empty.
            if (strWhere == "")
            {
                strWhere = " siteid=" + SiteId;
                if (DropDownList1.SelectedValue.Trim() != "")
                {
                    strWhere += " and ischeck = " + ToHtm(DropDownList1.SelectedValue.Trim());
                }

                long bookidValue;
                // Text that doesn't parse as a long adds no book filter, but "0" parses and
                // filters on bookid = 0, unlike the search button, which ignores "0".
                if (TextBox4.Text.Trim() != "" && long.TryParse(TextBox4.Text.Trim(), out bookidValue))
                {
                    strWhere += " and bookid = " + bookidValue;
                }

                if (TextBox5.Text.Trim() != "")
                {
                    // After ToHtm, single quotes are doubled so the text stays inside the quoted
                    // LIKE pattern.
                    strWhere += " and sectiontitle like '%" + ToHtm(TextBox5.Text.Trim()).Replace("'", "''") + "%'";
                }

            }
            // Default order is sectionid, descending.
            string strOrderColunmName = "sectionid";
            string strOrderType = "1"; //1:descending   0:ascending
            if ((ViewState["OrderColunmName"] != null) && (ViewState["OrderColunmName"].ToString() != ""))
            {
                strOrderColunmName = ViewState["OrderColunmName"].ToString();
            }
            // The first bind stores "1" so DataGrid1_SortCommand has a direction to toggle.
            if ((ViewState["OrderType"] != null) && (ViewState["OrderType"].ToString() != ""))
            {
                strOrderType = (string)ViewState["OrderType"].ToString();

            }
            else
            {
                ViewState["OrderType"] = strOrderType;

            }
            // Only under KL_VERSION "3" is the function check called, with the pager's current
            // page.
            if (KL_VERSION == "3")
            {
                //功能控制检查
                CheckFunction("nov", AspNetPager1.CurrentPageIndex);
            }

            BralaRia.ClassManager.BLL.wap_novel_sections_BLL bllName = new BralaRia.ClassManager.BLL.wap_novel_sections_BLL(InstanceName);
              
                // The count comes first: it sets the pager's record count and is passed on to
                // GetList.
                long TotalRecord = bllName.GetListCount(strWhere);
                this.AspNetPager1.RecordCount = Convert.ToInt32(TotalRecord);
                // PageSize is a string on the base page; bt_go writes a new size back to it, which
                // is why the size survives here.
                AspNetPager1.PageSize = Convert.ToInt32(PageSize);

                this.DataGrid1.DataSource = bllName.GetList(AspNetPager1.PageSize, AspNetPager1.CurrentPageIndex, strWhere, "", strOrderColunmName, TotalRecord, Convert.ToInt32(strOrderType));
                this.DataGrid1.DataBind();

                // Both boxes are refreshed to show the size and page that were just bound.
                tb_pagecount.Text = AspNetPager1.PageSize.ToString();
                tb_page.Text = AspNetPager1.CurrentPageIndex.ToString();

        }
       
        /// <summary>
        /// 删除小说章节
        /// </summary>
        /// <returns></returns>
        private string DelRecords()
        {
            string strResult = "";
             BralaRia.ClassManager.BLL.wap_novel_sections_BLL objTClassInfoEngine = new BralaRia.ClassManager.BLL.wap_novel_sections_BLL(InstanceName);
            // Section ids separated by commas; "5,9,12" handles three sections in that order.
            string hangbiaoshi = GetRequestValue("hidHangBiaoShis");
            if (hangbiaoshi != "")
            {
                string[] strCheckValue = hangbiaoshi.Split(',');
                if (strCheckValue != null && strCheckValue.Length > 0)
                {
                    try
                    {
                        for (int i = 0; i < strCheckValue.Length; i++)
                        {
                            // A section of another site ends the response with Response.End before
                            // anything of it is deleted; an id with no row makes obj null, and the
                            // resulting exception stops the loop.
                            BralaRia.ClassManager.Model.wap_novel_sections_Model obj = objTClassInfoEngine.GetModel(long.Parse(strCheckValue[i].ToString()));
                            if (obj.Siteid.ToString() != SiteId)
                                Response.End();
                            // The content file is removed before the database row, and a file that
                            // no longer exists is skipped.
                            string strFile = Server.MapPath(obj.ContentURL);
                            if (File.Exists(strFile))
                            {
                                File.Delete(strFile);
                            }

                            // Rows are deleted one at a time, so when a later id fails, the
                            // earlier deletions stay and the exception message becomes the result.
                            objTClassInfoEngine.Delete(Convert.ToInt64(strCheckValue[i].ToString()));
                        }
                    }
                    catch (System.Exception e)
                    {
                        strResult = e.Message;
                    }
                    finally
                    {

                    }
                    // The message box shows success or the error, and the grid is rebound either
                    // way.
                    MessageBox.Show(this, strResult == "" ? "删除成功！" : strResult);
                    bindData();
                }
            }
            return strResult;
        }

        /// <summary>
        /// 保存排序号
        /// </summary>
        /// <returns></returns>
        private string SaveRank()
        {
            string strResult = "";
       
            string hangbiaoshi = GetRequestValue("hidHangBiaoShis");
            if (hangbiaoshi != "")
            {
                string[] strCheckValue = hangbiaoshi.Split(',');
                // Ranks pair with ids by position: ids "5,9" with ranks "3,1" give section 5 rank
                // 3 and section 9 rank 1; fewer ranks than ids throws after the earlier updates
                // have run.
                string[] myrank = GetRequestValue("myrank").Split(',');
                if (strCheckValue != null && strCheckValue.Length > 0)
                {
                    SqlConnection myConnect = null;
                    try
                    {
                        // The connection is closed in the finally block, on an exception too.
                        myConnect = new SqlConnection(PubConstant.GetConnectionString(InstanceName));
                        // One connection carries all the updates as separate statements, so rows
                        // already updated stay updated when a later one fails.
                        myConnect.Open();//
                        for (int i = 0; i < strCheckValue.Length; i++)
                        {
                            // siteid in the WHERE clause makes ids from another site update
                            // nothing.
                            SqlCommand objCmd = new SqlCommand("update wap_novel_sections set rank=" + long.Parse(myrank[i]) + " where siteid=" + SiteId + " and sectionid=" + long.Parse(strCheckValue[i].ToString()), myConnect);
                            objCmd.ExecuteNonQuery();
                        }
                    }
                    catch (System.Exception e)
                    {
                        strResult = e.Message;
                    }
                    finally
                    {
                        if (myConnect != null) myConnect.Close();
                    }
                    MessageBox.Show(this, strResult == "" ? "更新成功！" : strResult);
                    bindData();
                }
            }
            return strResult;
        }

        /// <summary>
        /// 返回留言列表
        /// </summary>
        /// <returns></returns>
        private string ReBack()
        {
            string strResult = "";
            try
            {
                string hangbiaoshi = GetRequestValue("hidHangBiaoShis");
                if (hangbiaoshi != "")
                {
                    // Redirects with the raw id list only when one was posted; otherwise it
                    // returns "".
                    Response.Redirect("admin_guestlist.aspx?id=" + hangbiaoshi);
                }
            }
            catch (System.Exception e)
            {
                strResult = e.Message;
            }
            finally
            {

            }
            return strResult;
        }



        /// <summary>
        /// 数据检索
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void bt_DoSearch_Click(object sender, EventArgs e)
        {
            // Rebuilds the filter from scratch rather than through bindData, then binds the grid
            // itself.
            strWhere = " siteid=" + SiteId;
            if (DropDownList1.SelectedValue.Trim() != "")
            {
                strWhere += " and ischeck = " + ToHtm(DropDownList1.SelectedValue.Trim());
            }
            long bookidValue;
            // When the box is empty, "0" or not a number, no book filter is added and classid, not
            // bookid, is cleared.
            if (TextBox4.Text.Trim() != "" && TextBox4.Text.Trim() != "0" && long.TryParse(TextBox4.Text.Trim(), out bookidValue))
            {
                bookid = TextBox4.Text.Trim();
                strWhere += " and bookid = " + bookidValue;
            }
            else
            {
                classid = "";
            }

            if (TextBox5.Text.Trim() != "")
            {
                strWhere += " and sectiontitle like '%" + ToHtm(TextBox5.Text.Trim()).Replace("'", "''") + "%'";
            }
            // Uses the same ViewState sort state as bindData.
            string strOrderColunmName = "sectionid";
            string strOrderType = "1"; //1:descending   0:ascending
            if ((ViewState["OrderColunmName"] != null) && (ViewState["OrderColunmName"].ToString() != ""))
            {
                strOrderColunmName = ViewState["OrderColunmName"].ToString();
            }
            if ((ViewState["OrderType"] != null) && (ViewState["OrderType"].ToString() != ""))
            {
                strOrderType = (string)ViewState["OrderType"].ToString();

            }
            else
            {
                ViewState["OrderType"] = strOrderType;

            }
            try
            {
                BralaRia.ClassManager.BLL.wap_novel_sections_BLL objTClassInfoEngine = new BralaRia.ClassManager.BLL.wap_novel_sections_BLL(InstanceName);
                long TotalRecord = objTClassInfoEngine.GetListCount(strWhere);

                this.AspNetPager1.RecordCount = Convert.ToInt32(TotalRecord.ToString());
                AspNetPager1.PageSize = Convert.ToInt32(PageSize);

                this.DataGrid1.DataSource = objTClassInfoEngine.GetList(AspNetPager1.PageSize, AspNetPager1.CurrentPageIndex, strWhere, "", strOrderColunmName, TotalRecord, Convert.ToInt32(strOrderType));
                this.DataGrid1.DataBind();
            }
            catch (System.Exception ex)
            {
                // A failed search shows the full exception, and the page boxes below are still
                // refreshed.
                MessageBox.Show(this, ex.ToString());
            }
            tb_pagecount.Text = AspNetPager1.PageSize.ToString();
            tb_page.Text = AspNetPager1.CurrentPageIndex.ToString();
        }

        /// <summary>
        /// 列排序
        /// </summary>
        /// <param name="source"></param>
        /// <param name="e"></param>
        protected void DataGrid1_SortCommand(object source, DataGridSortCommandEventArgs e)
        {
            // Clicking the sorted column again flips the direction; another column keeps the
            // current direction. Example: while sorted by sectionid "1", clicking sectionid gives
            // "0", then clicking rank sorts rank with "0". The very first sort only stores the
            // column.
            if ((ViewState["OrderColunmName"] != null) && (ViewState["OrderColunmName"].ToString() != ""))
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

        protected void AspNetPager1_PageChanged(object src, PageChangedEventArgs e)
        {
            // The new index must be set before bindData, which fetches the page at
            // CurrentPageIndex.
            AspNetPager1.CurrentPageIndex = e.NewPageIndex;
            tb_page.Text = e.NewPageIndex.ToString();
            tb_pagecount.Text = AspNetPager1.PageSize.ToString();
            bindData();
        }
      

      
          
        protected void bt_New_Click(object sender, EventArgs e)
        {
            // Opens addUser.aspx with an empty book_id.
            Response.Redirect("addUser.aspx?book_id=");
        }

      

        protected void bt_go_Click(object sender, EventArgs e)
        {
            // Both boxes must parse as int, and i serves only as the TryParse target.
            int i = 0;
            if (!int.TryParse(tb_page.Text.Trim(), out i))
            {
                MessageBox.Show(this, "请在转到处输入数值！");
                return;
            }
            if (!int.TryParse(tb_pagecount.Text.Trim(), out i))
            {
                MessageBox.Show(this, "请在页数处输入数值！");
                return;
            }
            if (tb_pagecount.Text.Trim() != "")
            {
                if (AspNetPager1.PageSize != Convert.ToInt32(tb_pagecount.Text.Trim()))
                {
                    AspNetPager1.PageSize = Convert.ToInt32(tb_pagecount.Text.Trim());
                    // The new size is written back to PageSize because bindData sets the pager
                    // size from it; without this the old size would return on the bind.
                    PageSize = AspNetPager1.PageSize.ToString();
                }

            }
            if (tb_page.Text.Trim() != "")
            {
                // The typed page becomes the pager index before the bind.
                AspNetPager1.CurrentPageIndex = Convert.ToInt32(tb_page.Text.Trim());
            }
            bindData();
        }

        private string CheckRecords()
        {
            // Requires level "01" first; managers other than "00" are stopped when the site's
            // content must be reviewed (IsCheckSite "1").
            CheckManagerLvl("01");
            if (ManagerLvl != "00")
            {

                if (IsCheckSite == "1")
                {
                    MessageBox.Show(this, "超级管理员设置您网站内容需要审核，请联系超级管理员审核！");
                    return "";
                }
            }

            string strResult = "";

            string hangbiaoshi = GetRequestValue("hidHangBiaoShis");
            if (hangbiaoshi != "")
            {
                string[] strCheckValue = hangbiaoshi.Split(',');
                if (strCheckValue != null && strCheckValue.Length > 0)
                {
                    SqlConnection myConnect = null;
                    try
                    {
                        myConnect = new SqlConnection(PubConstant.GetConnectionString(InstanceName));
                        myConnect.Open();//
                        for (int i = 0; i < strCheckValue.Length; i++)
                        {
                            // ischeck=0 makes a section appear in the public chapter list, which
                            // lists only ischeck=0.
                            SqlCommand objCmd = new SqlCommand("update wap_novel_sections set ischeck=0 where sectionid=" + long.Parse(strCheckValue[i].ToString()) + " and siteid=" + SiteId, myConnect);
                            objCmd.ExecuteNonQuery();
                        }
                    }
                    catch (System.Exception e)
                    {
                        strResult = e.Message;
                    }
                    finally
                    {
                        if (myConnect != null) myConnect.Close();
                    }
                }
                // Rebinds whenever ids were posted, after an error too; unlike delete and save,
                // the result is only returned and not shown in a message box.
                bindData();
            }
            return strResult;
        }


        private string UnCheckRecords()
        {
            // Same level and review checks as CheckRecords.
            CheckManagerLvl("01");
            if (ManagerLvl != "00")
            {

                if (IsCheckSite == "1")
                {
                    MessageBox.Show(this, "超级管理员设置您网站内容需要审核，请联系超级管理员审核！");
                    return "";
                }
            }

            string strResult = "";

            string hangbiaoshi = GetRequestValue("hidHangBiaoShis");
            if (hangbiaoshi != "")
            {
                string[] strCheckValue = hangbiaoshi.Split(',');
                if (strCheckValue != null && strCheckValue.Length > 0)
                {
                    SqlConnection myConnect = null;
                    try
                    {
                        myConnect = new SqlConnection(PubConstant.GetConnectionString(InstanceName));
                        myConnect.Open();//
                        for (int i = 0; i < strCheckValue.Length; i++)
                        {
                            // ischeck=1 hides the section from the public chapter list.
                            SqlCommand objCmd = new SqlCommand("update wap_novel_sections set ischeck=1 where sectionid=" + long.Parse(strCheckValue[i].ToString()) + " and siteid=" + SiteId, myConnect);
                            objCmd.ExecuteNonQuery();
                        }
                    }
                    catch (System.Exception e)
                    {
                        strResult = e.Message;
                    }
                    finally
                    {
                        if (myConnect != null) myConnect.Close();
                    }
                }
                // Rebinds whenever ids were posted; the error text, if any, is only returned.
                bindData();
            }
            return strResult;
        }

        

    }
}
