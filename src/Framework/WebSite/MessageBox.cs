using System.Web;
using System.Web.UI;

namespace BralaRia.WebSite.ExUtility
{
    public static class MessageBox
    {
        /// <summary>An alert with msg, shown when the page reaches the browser.</summary>
        public static void Show(Page page, string msg)
        {
            string script = "alert('" + HttpUtility.JavaScriptStringEncode(msg) + "');";
            page.ClientScript.RegisterStartupScript(typeof(MessageBox), "msg" + script.GetHashCode(), script, true);
        }
    }
}
