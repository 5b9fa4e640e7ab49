/*
 * Deletes a whole book for a "|00|" manager when the action is godel. It first removes each
 * chapter's text file, then deletes the book row and every volume, section and comment row with
 * that book id. The files must go first because their paths come from the section rows deleted
 * afterward. INFO ends as "OK" or the exception text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using BralaRia.ClassManager;
using BralaRia.ClassManager.BLL;
using BralaRia.ClassManager.Model;

namespace BralaRia.WebSite.novel
{
    public class admin_WAPdel00 : PageWap
    {
        //首先要得到配置文件中数据库连接实例的名称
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

            //验证后台管理员权限
            IsCheckManagerLvl("|00|", classVo.adminusername, GetUrlQueryString());

            if (action == "godel")
            {
                try
                {
                    wap_novel_sections_BLL SMainBll = new wap_novel_sections_BLL(InstanceName);
                    // A non-numeric id throws here; the outer catch then puts the exception text
                    // in INFO.
                    long bookId = long.Parse(id);
                    wap_novel_sections_Model Svo = SMainBll.GetModel(bookId);


                    List<wap_novel_sections_Model> bookVoList = new List<wap_novel_sections_Model>();
                    // Gets the book's sections, ordered by sectionid, as a single page of up to
                    // 1000 rows.
                    bookVoList = SMainBll.GetListVo(1000, 1, "   bookid="+bookId, "*", "sectionid", 1000, 1);
                    // Errors while deleting files are swallowed, so the row deletes below still
                    // run.
                    try
                    {

                        for(int i=0;bookVoList!=null && i<bookVoList.Count;i++)
                        {
                            //txt文件删除
                            string filename = Server.MapPath(bookVoList[i].ContentURL);
                            if (System.IO.File.Exists(filename))
                            {
                                System.IO.File.Delete(filename);
                            }
                        }


                    }
                    catch (Exception ex)
                    {
                    }


                    //删除子内容
                    MainBll.UpdateSQL("delete from [wap_novel] where id=" + bookId);
                    MainBll.UpdateSQL("delete from [wap_novel_volume] where bookid=" + bookId);
                    MainBll.UpdateSQL("delete from [wap_novel_sections] where bookid=" + bookId);
                    MainBll.UpdateSQL("delete from [wap_novel_comments] where bookid=" + bookId);
                    INFO = "OK";
                }
                catch (Exception err)
                {
                    INFO = err.ToString();
                }
            }
        }


    }
}
