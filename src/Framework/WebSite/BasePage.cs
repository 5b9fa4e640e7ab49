using System;
using System.Resources;
using System.Web;
using BralaRia.ClassManager;
using BralaRia.ClassManager.BLL;
using BralaRia.ClassManager.Model;

namespace BralaRia.WebSite
{
    /// <summary>
    /// The back-office base page: the signed-in manager (the [user] row whose sid the request carries, as on PageWap) and his site.
    /// </summary>
    public class BasePage : System.Web.UI.Page
    {
        public string KL_VERSION = PubConstant.GetAppString("KL_VERSION");

        /// <summary>The manager's site.</summary>
        public string SiteId { get; set; }
        public string Domain { get; set; }
        public string ManagerLvl { get; set; }
        /// <summary>"1" where the super manager reviews the site's content.</summary>
        public string IsCheckSite { get; set; }
        public ResourceManager ResourceSet { get; set; }

        /// <summary>The grids' page size: the site's, until the manager picks another, which the page keeps.</summary>
        public string PageSize
        {
            get { return ViewState["PageSize"] as string ?? defaultPageSize; }
            set { ViewState["PageSize"] = value; }
        }

        private string defaultPageSize = "10";

        protected override void OnInit(EventArgs e)
        {
            string instanceName = PubConstant.GetAppString("InstanceName");
            string sid = PageWap.RequestSid(Request, Response);
            user_BLL bll = new user_BLL(instanceName);
            user_Model manager = sid == "" ? null : bll.GetModelBySid(sid);
            user_Model site = manager == null ? null : bll.GetModel(manager.siteid);
            SiteId = manager == null ? "0" : manager.siteid.ToString();
            ManagerLvl = manager == null ? "" : manager.managerlvl ?? "";
            IsCheckSite = site == null ? "0" : site.isCheckSite.ToString();
            if (site != null && site.MaxPerPage_Default > 0)
                defaultPageSize = site.MaxPerPage_Default.ToString();
            Domain = Request.Url.Scheme + "://" + Request.Url.Authority + "/";
            ResourceSet = new ResourceManager("BralaRia.WebSite.Strings", typeof(BasePage).Assembly);
            base.OnInit(e);
        }

        public string GetRequestValue(string name)
        {
            return PageWap.RequestValue(Request, name);
        }

        /// <summary>Ends the request unless the manager is of level lvl or above ("03" lets 00, 01 and 03 in).</summary>
        public void CheckManagerLvl(string lvl)
        {
            if (ManagerLvl == "" || PageWap.LevelsUpTo(lvl).IndexOf("|" + ManagerLvl + "|") < 0)
                PageWap.EndWithTip(Response, "您没有权限操作此功能！", "");
        }

        public void CheckFunction(string function, long page)
        {
            if (KL_VERSION == "3" && !PageWap.SiteHasFunction(SiteId, function))
                PageWap.EndWithTip(Response, "本站没有开通此功能！", "");
        }

        public string ToHtm(string str)
        {
            return HttpUtility.HtmlEncode(str ?? "");
        }

        /// <summary>The grids' own scripts come with their views; the back office adds none here.</summary>
        public void GetJavascript()
        {
        }
    }
}
