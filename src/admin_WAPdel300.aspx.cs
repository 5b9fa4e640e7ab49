/*
 * Deletes one section for action "godel": its content file first, then its section row and its
 * comment rows. INFO becomes "OK", or the exception text on failure.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using BralaRia.ClassManager;
using BralaRia.ClassManager.Model;
using BralaRia.ClassManager.BLL;
using BralaRia.ClassManager.Tool;

namespace BralaRia.WebSite.novel
{
    public partial class admin_WAPdel300 : PageWap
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
            // Only level "00" is listed here, narrower than the 00/01/03 allowed by the other
            // admin novel pages.
            IsCheckManagerLvl("|00|", classVo.adminusername, GetUrlQueryString());
            if (action == "godel")
            {
                try
                {
                    wap_novel_sections_BLL bll = new wap_novel_sections_BLL(InstanceName);
                    wap_novel_sections_Model svo = bll.GetModel(long.Parse(id));
                    // The file path is read from the section row, which is why the file is removed
                    // before the rows.
                    string filename = Server.MapPath(svo.ContentURL);
                    if (System.IO.File.Exists(filename))
                    {
                        System.IO.File.Delete(filename);
                    }

                    // Both deletes are keyed by sectionid alone, with no siteid condition.
                    MainBll.UpdateSQL("delete from [wap_novel_sections] where sectionid=" + id);
                    MainBll.UpdateSQL("delete from [wap_novel_comments] where sectionid=" + id);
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
