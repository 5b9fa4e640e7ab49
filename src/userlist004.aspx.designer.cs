namespace BralaRia.WebSite.novel
{
    public partial class userlist004
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;
        protected global::System.Web.UI.WebControls.DropDownList DropDownList1;
        protected global::System.Web.UI.WebControls.TextBox TextBox1;
        protected global::System.Web.UI.WebControls.TextBox TextBox4;
        protected global::System.Web.UI.WebControls.TextBox TextBox5;
        protected global::System.Web.UI.WebControls.Button bt_DoSearch;
        protected global::System.Web.UI.WebControls.DataGrid DataGrid1;
        protected global::Wuqi.Webdiyer.AspNetPager AspNetPager1;
        protected global::System.Web.UI.WebControls.TextBox tb_page;
        protected global::System.Web.UI.WebControls.TextBox tb_pagecount;
        protected global::System.Web.UI.WebControls.Button bt_go;
    }
}
