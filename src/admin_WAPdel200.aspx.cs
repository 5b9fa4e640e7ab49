/*
 * Deletes one volume row from wap_novel_volume, chosen by the id request value, when the request
 * carries action=godel, and leaves the result in INFO: "OK" once the delete statement has run, or
 * the exception text if it failed.
 */
using System;
using System.Web;
using BralaRia.ClassManager.BLL;
using BralaRia.ClassManager.Model;
using BralaRia.ClassManager.Tool;
using BralaRia.ClassManager;

namespace BralaRia.WebSite.novel
{
    /// <summary>
    /// 删除卷
    /// </summary>
    public class admin_WAPdel200 : PageWap
    {
        private string InstanceName = PubConstant.GetAppString("InstanceName");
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
            IsCheckManagerLvl("|00|", classVo.adminusername, GetUrlQueryString());

            if (action == "godel")
            {
                try
                {
                    // long.Parse rejects an empty or non-numeric id by throwing, so such a request
                    // sets INFO to the exception text and issues no delete.
                    this.MainBll.UpdateSQL("delete from [wap_novel_volume] where volumeid=" + long.Parse(id));

                    INFO = "OK";
                }
                catch (Exception ee)
                {
                    INFO = ee.ToString();
                }
            }

        }
    }
}
