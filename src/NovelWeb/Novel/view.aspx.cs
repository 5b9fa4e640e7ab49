/*
 * Looks up a section by the numeric id in the query string. If the section exists, it
 * server-transfers the request to the book view page, passing the section's site id, its book's
 * class id, the section and book ids, and lpage unchanged. Otherwise it writes a short not-found
 * page.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using BralaRia.ClassManager.Model;
using BralaRia.ClassManager.Tool;
using BralaRia.ClassManager.BLL;
namespace NovelWeb.Novel
{
    public partial class view : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            string id = Request.QueryString.Get("id");
            // A missing or non-numeric id becomes "0", which keeps long.Parse below from throwing.
            if (!WapTool.IsNumeric(id)) id = "0";
            string lpage = Request.QueryString.Get("lpage");
            wap_novel_sections_BLL sectionBll = new wap_novel_sections_BLL(WapTool._InstanceName);
            wap_novel_sections_Model sectionVo = sectionBll.GetModel(long.Parse(id));
            if (sectionVo != null)
            {
                wap_novel_BLL bookBll = new wap_novel_BLL(WapTool._InstanceName);
                wap_novel_Model bookVo = bookBll.GetModel(sectionVo.BookId);
                // If the book lookup returns null, the transfer still happens, with classid 0.
                Server.Transfer(
                    "/novel/book_view.aspx?siteid=" + sectionVo.Siteid
                    + "&classid=" + (bookVo == null ? 0 : bookVo.book_classid)
                    + "&id=" + id
                    + "&bookid=" + sectionVo.BookId + "&lpage=" + lpage);
            }
            else
                Response.Write("<html><title>提示</title><body>抱歉，找不到ID=" + id + "此记录！</body></html>");
        }
    }
}
