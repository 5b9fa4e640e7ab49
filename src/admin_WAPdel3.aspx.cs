/*
 * Deletes one novel section, its stored content file and all of its comments when action is godel,
 * reporting OK or the exception text through INFO. The section model is loaded first so that its
 * ContentURL can be mapped to a disk path before the row is gone.
 */
using System;
using System.IO;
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
    public class admin_WAPdel3 : PageWap
    {
        #region 局部变量
        public string action = "";
        public string id = "";
        public string page = "";
        public string INFO = "";
        public string bookid = "";
        #endregion

        #region Page_Load
        private string InstanceName = PubConstant.GetAppString("InstanceName");
        protected void Page_Load(object sender, System.EventArgs e)
        {
            action = GetRequestValue("action");
            id = GetRequestValue("id");
            bookid = GetRequestValue("bookid");
            page = GetRequestValue("page");
            this.IsCheckManagerLvl("|00|01|03|", classVo.adminusername, GetUrlQueryString());

            if (action == "godel")
            {
                try
                {
                    wap_novel_sections_BLL sectionBll = new wap_novel_sections_BLL(InstanceName);
                    // The long.Parse(id) here also sits in front of the two DELETE statements
                    // below, which concatenate id as given, so a non-numeric id throws before
                    // either of them runs.
                    wap_novel_sections_Model ssvo = sectionBll.GetModel(long.Parse(id));
                    string fullfilename = Server.MapPath(ssvo.ContentURL);
                    // The file is removed only when the section belongs to the current site and
                    // the mapped file exists. The rows below are deleted either way.
                    if (ssvo.Siteid.ToString() == siteid && System.IO.File.Exists(fullfilename))
                    {
                        System.IO.File.Delete(fullfilename);
                    }
                    MainBll.UpdateSQL("delete from [wap_novel_sections] where sectionid=" + id + " and siteid=" + siteid);
                    // Comments are matched by sectionid, so every comment on the deleted section
                    // in the current site is removed.
                    MainBll.UpdateSQL("delete from [wap_novel_comments] where sectionid=" + id + " and siteid=" + siteid);
                    
                    INFO = "OK";
                }
                catch (Exception ex)
                {
                    INFO = ex.ToString();
                }
            }
        }
        #endregion
    }
}
