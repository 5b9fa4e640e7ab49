/*
 * Admin action that deletes one novel volume. After the manager-level check, the action "godel"
 * deletes the wap_novel_volume row with the given volumeid for the current site only, and sets
 * INFO to "OK" or to the exception text; only the volume table is touched here.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using BralaRia.ClassManager;
using BralaRia.ClassManager.Tool;
using BralaRia.ClassManager.Model;
using BralaRia.ClassManager.BLL;

namespace BralaRia.WebSite.novel
{
    public class admin_WAPdel2 : PageWap
    {
        //数据库链接
        string InstanceName = PubConstant.GetAppString("InstanceName");

        public string action = "";
        public string id = "";
        public string page = "";
        public string INFO = "";
        public string bookid = "";

        protected void Page_Load(object sender, EventArgs e)
        {
            action = GetRequestValue("action");

            id = GetRequestValue("id");
            bookid = GetRequestValue("bookid");
            page = GetRequestValue("page");
          

            // Runs after the request values are read but before any delete.
            IsCheckManagerLvl("|00|01|03|", classVo.adminusername, GetUrlQueryString());
          
            if (action == "godel")
            {

                try
                {
                    // long.Parse throws for a non-numeric id, so nothing is deleted and INFO holds
                    // the exception text; the siteid condition keeps the delete within the current
                    // site.
                    MainBll.UpdateSQL("delete from [wap_novel_volume] where volumeid=" + long.Parse(id) + " and siteid=" + siteid);

                   

                    INFO = "OK";
                }
                catch (Exception ex)
                {
                    INFO = ex.ToString();
                }

            }

           
        }


    }
}
