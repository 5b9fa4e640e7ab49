// Stand-in for the Wuqi.Webdiyer AspNetPager server control (outside library, not available here).
// Written from the back-office grid pages (userlist*, admin_useravolume): RecordCount, PageSize,
// CurrentPageIndex (1-based, kept in ViewState) and the PageChanged event carrying NewPageIndex.
using System;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Wuqi.Webdiyer
{
    public delegate void PageChangedEventHandler(object src, PageChangedEventArgs e);

    public class PageChangedEventArgs : EventArgs
    {
        private readonly int newPageIndex;

        public PageChangedEventArgs(int newPageIndex)
        {
            this.newPageIndex = newPageIndex;
        }

        public int NewPageIndex
        {
            get { return newPageIndex; }
        }
    }

    public class AspNetPager : WebControl, IPostBackEventHandler
    {
        public event PageChangedEventHandler PageChanged;

        public AspNetPager() : base(HtmlTextWriterTag.Div)
        {
        }

        public int RecordCount
        {
            get { object o = ViewState["RecordCount"]; return o == null ? 0 : (int)o; }
            set { ViewState["RecordCount"] = value; }
        }

        public int PageSize
        {
            get { object o = ViewState["PageSize"]; return o == null ? 10 : (int)o; }
            set { ViewState["PageSize"] = value; }
        }

        public int CurrentPageIndex
        {
            get { object o = ViewState["CurrentPageIndex"]; return o == null ? 1 : (int)o; }
            set { ViewState["CurrentPageIndex"] = value; }
        }

        // Pages for RecordCount and PageSize; at least 1.
        private int PageCount
        {
            get
            {
                int size = PageSize > 0 ? PageSize : 1;
                int count = (RecordCount + size - 1) / size;
                return count < 1 ? 1 : count;
            }
        }

        // A click on a page link posts back with that page's number as the argument.
        public void RaisePostBackEvent(string eventArgument)
        {
            int page;
            if (!int.TryParse(eventArgument, out page)) return;
            if (page < 1) page = 1;
            if (PageChanged != null) PageChanged(this, new PageChangedEventArgs(page));
        }

        protected override void RenderContents(HtmlTextWriter writer)
        {
            int count = PageCount;
            for (int n = 1; n <= count; n++)
            {
                if (n > 1) writer.Write(" ");
                if (n == CurrentPageIndex)
                {
                    writer.Write("<span class=\"current\">" + n + "</span>");
                }
                else
                {
                    string href = Page.ClientScript.GetPostBackClientHyperlink(this, n.ToString());
                    writer.Write("<a href=\"" + System.Web.HttpUtility.HtmlAttributeEncode(href) + "\">" + n + "</a>");
                }
            }
        }
    }
}
