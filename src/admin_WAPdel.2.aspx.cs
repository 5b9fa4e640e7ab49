/*
 * Deletes one novel comment when action is godel and keeps the reply counters in step. The comment
 * row is looked up, removed within the current site, and book_re is lowered by one on both its
 * book and its section. INFO ends as OK or as the exception text.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

using BralaRia.ClassManager;
using BralaRia.ClassManager.ExUtility;
using BralaRia.ClassManager.Model;
using BralaRia.ClassManager.BLL;
using System.Data.SqlClient;
namespace BralaRia.WebSite.novel
{
    public class admin_WAPdel4 : PageWap
    {        
        #region Page_Load
        private string InstanceName = PubConstant.GetAppString("InstanceName");
        protected void Page_Load(object sender, System.EventArgs e)
        {
            action = GetRequestValue("action");
            id = GetRequestValue("id");
            bookid= GetRequestValue("bookid");
            page = GetRequestValue("page");
            // The level check runs before any action is handled, using the level codes in the
            // string and the class's admin name.
            this.IsCheckManagerLvl("|00|01|03|", classVo.adminusername, GetUrlQueryString());

            if (action == "godel")
            {
                try
                {
                    // The model is read before the delete because its bookId and sectionId are
                    // needed for the two counter updates that follow. A non-numeric id makes
                    // long.Parse throw here, before any SQL runs.
                    wap_novel_comments_Model cvo = new wap_novel_comments_BLL(InstanceName).GetModel(long.Parse(id));
                    MainBll.UpdateSQL("delete from [wap_novel_comments] where id=" + long.Parse(id) + " and siteid=" + siteid);
                    MainBll.UpdateSQL("update [wap_novel] set book_re=book_re-1 where id=" + cvo.bookId + " and siteid=" + siteid);
                    MainBll.UpdateSQL("update [wap_novel_sections] set book_re=book_re-1 where sectionid=" + cvo.sectionId + " and siteid=" + siteid);

                    INFO = "OK";
                }
                catch (Exception ex)
                {
                    INFO = ex.ToString();
                }
            }
        }
        #endregion

        #region 局部变量
        public string action = "";
        public string id = "";
        public string page = "";
        public string INFO = "";
        public string bookid = "";

        #endregion
    }
}
