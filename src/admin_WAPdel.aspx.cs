/*
 * Deletes a novel and everything under it for action "godel", after the manager check. It removes
 * the cover image file and each section's content file, then the book, volume, section and comment
 * rows for this site. File-deletion errors are swallowed so the rows are still removed. Any other
 * exception text goes into INFO; otherwise INFO is "OK".
 */
using System;
using System.Collections.Generic;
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
    public partial class admin_WAPdel : PageWap
    {
        private string InstanceName = PubConstant.GetAppString("InstanceName");
        public string action = "";
        public string id = "";
        public string page = "";

        public string INFO = "";
        protected void Page_Load(object sender, EventArgs e)
        {
            action = GetRequestValue("action");
            id = GetRequestValue("id");
            page = GetRequestValue("page");
            // Levels 00, 01 and 03 or the class's named admin pass.
            IsCheckManagerLvl("|00|01|03|", classVo.adminusername, GetUrlQueryString());
            if (action == "godel")
            {
                try
                {
                    wap_novel_BLL bll = new wap_novel_BLL(InstanceName);
                    wap_novel_Model vo = bll.GetModel(long.Parse(id));
                    // The cover file is removed only for a book of the current site; book_img is a
                    // site path mapped with Server.MapPath.
                    if (vo.book_img != "" && vo.siteid.ToString() == siteid)
                    {
                        try
                        {
                            string filename = Server.MapPath(vo.book_img);
                            if (System.IO.File.Exists(filename))
                            {
                                System.IO.File.Delete(filename);
                            }
                        }
                        catch (Exception ex)
                        {
                        }
                    }

                    wap_novel_sections_BLL sbll = new wap_novel_sections_BLL(InstanceName);
                    List<wap_novel_sections_Model> sections = new List<wap_novel_sections_Model>();
                    // Loads one page of up to 1000 sections of this book, ordered by sectionid, to
                    // find their content files.
                    sections = sbll.GetListVo(1000, 1, " siteid=" + siteid + " and  bookid=" + id, "*", "sectionid", 1000, 1);
                    try
                    {
                        // The try wraps the whole loop, so the first failed delete stops it and
                        // later files stay on disk.
                        for (int i = 0; sections != null && i < sections.Count; i++)
                        {
                            string filename = Server.MapPath(sections[i].ContentURL);
                            if (System.IO.File.Exists(filename))
                            {
                                System.IO.File.Delete(filename);
                            }

                        }
                    }
                    catch (Exception ex)
                    {
                    }

                    // Rows are deleted after the files because the file paths come from these
                    // rows.
                    MainBll.UpdateSQL("delete from [wap_novel] where id=" + id + " and siteid=" + siteid + "");
                    MainBll.UpdateSQL("delete from [wap_novel_volume] where bookid=" + id + " and siteid=" + siteid + "");
                    MainBll.UpdateSQL("delete from [wap_novel_sections] where bookid=" + id + " and siteid=" + siteid + "");
                    MainBll.UpdateSQL("delete from [wap_novel_comments] where bookid=" + id + " and siteid=" + siteid + "");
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
