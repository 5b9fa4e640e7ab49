/*
 * Deletes one novel comment by id when action is godel and decrements the reply counters on its
 * book and section. The comment is loaded before the delete because its bookId and sectionId are
 * needed afterwards. A non-numeric id throws at long.Parse before any row changes. The exception
 * text goes into INFO; on success INFO becomes OK.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;

namespace BralaRia.WebSite.novel
{
    public partial class admin_WAPdel400 : PageWap
    {
        string InstanceName = BralaRia.ClassManager.PubConstant.GetAppString("InstanceName");

        public string action = "";//操作
        public string id = "";//ID
        public string page = "";//页数

        public string INFO = "";
        public string bookid = "";

        protected void Page_Load(object sender, System.EventArgs e)
        {
            #region 用户
            action = this.GetRequestValue("action");//操作
            id = this.GetRequestValue("id");
            bookid = this.GetRequestValue("bookid");
            page = this.GetRequestValue("page");

            // Only level 00 is passed in the allowed list here.
            IsCheckManagerLvl("|00|", classVo.adminusername, GetUrlQueryString());
            #endregion

            if (action == "godel")
            {
                try
                {
                    BralaRia.ClassManager.Model.wap_novel_comments_Model cvo = new BralaRia.ClassManager.BLL.wap_novel_comments_BLL(InstanceName).GetModel(long.Parse(id));
                    MainBll.UpdateSQL("delete from [wap_novel_comments] where id=" + long.Parse(id));
                    MainBll.UpdateSQL("update [wap_novel] set book_re=book_re-1 where id=" + cvo.bookId);
                    MainBll.UpdateSQL("update [wap_novel_sections] set book_re=book_re-1 where sectionid=" + cvo.sectionId);
                    INFO = "OK";
                }
                catch (Exception er)
                {
                    INFO = er.ToString();
                }
            }
        }

    }

}
