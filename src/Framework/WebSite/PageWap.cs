using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Web;
using BralaRia.ClassManager;
using BralaRia.ClassManager.BLL;
using BralaRia.ClassManager.Model;
using BralaRia.ClassManager.Tool;

namespace BralaRia.WebSite
{
    /// <summary>What a WAP page shows of itself to the portal (its title and the record it shows).</summary>
    public class WmlPage
    {
        public string title { get; set; }
        public long id { get; set; }
    }

    /// <summary>
    /// The WAP base page: the site, the column and the visitor of the request (the [user] row whose sid the
    /// request carries, else an anonymous visitor with userid "0"), and the portal services the pages call.
    /// The portal's sign-in is not part of this module: a visitor signs in with the sid in the address.
    /// </summary>
    public class PageWap : System.Web.UI.Page
    {
        /// <summary>The manager levels from the highest down; a level allows itself and every level before it.</summary>
        internal const string ManagerLadder = "|00|01|03|";

        public string siteid = "0";
        public string classid = "0";
        public string userid = "0";
        public string nickname = "";
        public string sid = "";
        public string ver = "2";
        public string lang = "0";
        public string http_start = "/";
        public string IP = "";
        public string UA = "";
        public string r = "";
        public string KL_VERSION = PubConstant.GetAppString("KL_VERSION");
        public user_BLL MainBll = new user_BLL(PubConstant.GetAppString("InstanceName"));
        public user_Model siteVo;
        public user_Model userVo;
        public class_Model classVo;
        public WmlPage wmlVo = new WmlPage();

        private static readonly Dictionary<string, DateTime> lastActions = new Dictionary<string, DateTime>();

        protected override void OnInit(EventArgs e)
        {
            // Mono's FastCGI server drops the port from the Host header; Request.Url keeps it
            http_start = Request.Url.Scheme + "://" + Request.Url.Authority + "/";
            IP = Request.UserHostAddress ?? "";
            UA = Request.UserAgent ?? "";
            siteid = NumberOrZero(GetRequestValue("siteid"));
            classid = NumberOrZero(GetRequestValue("classid"));
            sid = RequestSid(Request, Response);
            string instanceName = PubConstant.GetAppString("InstanceName");
            classVo = new class_BLL(instanceName).GetModel(long.Parse(classid)) ?? new class_Model();
            siteVo = MainBll.GetModel(long.Parse(siteid));
            userVo = sid == "" ? null : MainBll.GetModelBySid(sid);
            if (userVo == null)
            {
                userVo = new user_Model();
                sid = "";
            }
            userid = userVo.userid.ToString();
            nickname = userVo.nickname;
            if (siteVo == null)
                ShowTipInfo("站点不存在！", "");
            base.OnInit(e);
        }

        internal static string NumberOrZero(string value)
        {
            return WapTool.IsNumeric(value) ? value : "0";
        }

        /// <summary>
        /// The sid of the address or form, which the browser then keeps in a cookie; without one, the kept sid
        /// (many links the pages build leave the sid out).
        /// </summary>
        internal static string RequestSid(HttpRequest request, HttpResponse response)
        {
            string sid = RequestValue(request, "sid");
            if (sid != "")
                response.Cookies.Set(new HttpCookie("sid", sid) { HttpOnly = true });
            else if (request.Cookies["sid"] != null)
                sid = request.Cookies["sid"].Value;
            return sid;
        }

        /// <summary>The form or query-string value of name, "" when there is none.</summary>
        internal static string RequestValue(HttpRequest request, string name)
        {
            return request.Form[name] ?? request.QueryString[name] ?? "";
        }

        public string GetRequestValue(string name)
        {
            return RequestValue(Request, name);
        }

        /// <summary>This page's address below the site root, with its query string, for links back to it.</summary>
        public string GetUrlQueryString()
        {
            return Request.Path.TrimStart('/') + Request.Url.Query.Replace("&", "&amp;");
        }

        /// <summary>Writes the tip page, with a link back to backUrl (below the site root) when it is given, and ends the response.</summary>
        public void ShowTipInfo(string message, string backUrl)
        {
            EndWithTip(Response, message, backUrl == "" ? "" : "<a href=\"" + http_start + backUrl + "\">返回</a>");
        }

        /// <summary>Replaces the response with the tip page showing message and the back link (HTML, may be ""), and ends it.</summary>
        internal static void EndWithTip(HttpResponse response, string message, string backLink)
        {
            response.Clear();
            response.ContentType = "text/html";
            response.Write("<!DOCTYPE html><html><head><meta charset=\"utf-8\"/><title>提示</title></head><body><div class=\"tip\">" + message + "</div>" + backLink + "</body></html>");
            // a page that catches the end of the response goes on, but writes nothing more
            response.Flush();
            response.SuppressContent = true;
            response.End();
        }

        /// <summary>True when the visitor is a manager of one of the levels in lvls ("|00|01|") of this site (00 of any site), or one of the column's managers.</summary>
        public bool IsCheckManagerLvl(string lvls, string classAdmin)
        {
            if (userid == "0") return false;
            string level = userVo.managerlvl ?? "";
            if (level != "" && lvls.IndexOf("|" + level + "|") >= 0 && (level == "00" || userVo.siteid.ToString() == siteid))
                return true;
            return ("|" + (classAdmin ?? "").Replace(",", "|") + "|").IndexOf("|" + userid + "|") >= 0;
        }

        public void IsCheckManagerLvl(string lvls, string classAdmin, string backUrl)
        {
            if (!IsCheckManagerLvl(lvls, classAdmin))
                ShowTipInfo("您没有权限操作此功能！", backUrl);
        }

        /// <summary>The levels that level allowLvl and those above it make up, e.g. "03" gives "|00|01|03|".</summary>
        internal static string LevelsUpTo(string allowLvl)
        {
            int end = ManagerLadder.IndexOf("|" + allowLvl + "|");
            return end < 0 ? "" : ManagerLadder.Substring(0, end + allowLvl.Length + 2);
        }

        public void CheckManagerLvl(string allowLvl, string classAdmin, string backUrl)
        {
            IsCheckManagerLvl(LevelsUpTo(allowLvl), classAdmin, backUrl);
        }

        public void IsLogin(string userid, string backUrl)
        {
            if (userid == "0")
                ShowTipInfo("请先登录！", backUrl);
        }

        /// <summary>True when the site's record grants the function ("|nov|"); asked only where KL_VERSION is "3".</summary>
        internal static bool SiteHasFunction(string siteid, string function)
        {
            object granted = DbAccess.Scalar(WapTool._ConnStr, "select functions from [user] where userid=@siteid", "@siteid", long.Parse(NumberOrZero(siteid)));
            return granted != null && ("|" + granted + "|").IndexOf("|" + function + "|") >= 0;
        }

        public void CheckFunction(string function, long page)
        {
            if (KL_VERSION == "3" && !SiteHasFunction(siteid, function))
                ShowTipInfo("本站没有开通此功能！", "");
        }

        /// <summary>True when this address did the same page's action less than seconds ago; else the action is recorded now.</summary>
        public bool isCheckIPTime(long seconds)
        {
            string key = IP + "|" + Request.Path.ToLower();
            DateTime now = DateTime.Now, last;
            lock (lastActions)
            {
                if (lastActions.TryGetValue(key, out last) && (now - last).TotalSeconds < seconds)
                    return true;
                lastActions[key] = now;
            }
            return false;
        }

        /// <summary>Records what the visitor is doing; [sid] in the text stands for the reader's own sid.</summary>
        public void VisiteCount(string userAction)
        {
            DbAccess.Execute(WapTool._ConnStr, "insert into wap_visit_log (siteid,userid,nickname,ip,action,addtime) values (@siteid,@userid,@nickname,@ip,@action,getdate())",
                "@siteid", long.Parse(siteid), "@userid", long.Parse(userid), "@nickname", nickname, "@ip", IP, "@action", userAction);
        }

        public string ToHtm(string str)
        {
            return HttpUtility.HtmlEncode(str ?? "");
        }

        /// <summary>Sends the file at realPath as a download of its type (the tip page when there is no such file) and ends the response.</summary>
        public void ResponseFile(string realPath, string fileExt)
        {
            if (!File.Exists(realPath))
                ShowTipInfo("文件不存在：" + HttpUtility.HtmlEncode(Path.GetFileName(realPath)), "");
            string type;
            switch (fileExt.ToLower())
            {
                case "jar": type = "application/java-archive"; break;
                case "pdf": type = "application/pdf"; break;
                case "epub": type = "application/epub+zip"; break;
                case "eml": type = "message/rfc822"; break;
                default: type = "application/octet-stream"; break;
            }
            Response.Clear();
            Response.ContentType = type;
            Response.AppendHeader("Content-Disposition", "attachment;filename=" + HttpUtility.UrlPathEncode(Path.GetFileName(realPath)));
            Response.WriteFile(realPath);
            Response.End();
        }

        /// <summary>The site's word filter (wap_char_replace) applied to the text.</summary>
        public string CharReplaceToChar(string siteid, string content)
        {
            foreach (DataRow pair in DbAccess.Query(WapTool._ConnStr, "select oldchar,newchar from wap_char_replace where siteid=@siteid", "@siteid", long.Parse(siteid)).Tables[0].Rows)
                if (pair[0].ToString() != "") content = content.Replace(pair[0].ToString(), pair[1].ToString());
            return content;
        }

        /// <summary>An entry of the site's money ledger (wap_bankLog).</summary>
        public void SaveBankLog(string userid, string actionName, string money, string operUserid, string operNickname, string remark)
        {
            DbAccess.Execute(WapTool._ConnStr, "insert into wap_bankLog (siteid,userid,actionname,money,opera_userid,opera_nickname,remark,addtime) values (@siteid,@userid,@action,@money,@operid,@opername,@remark,getdate())",
                "@siteid", long.Parse(siteid), "@userid", long.Parse(userid), "@action", actionName, "@money", long.Parse(money),
                "@operid", long.Parse(operUserid), "@opername", operNickname, "@remark", remark);
        }

        /// <summary>
        /// The portal's per-view fee of a kind of content. The novel column sets no such fee: a paid chapter
        /// (needMoney) is charged by book_view itself, so there is nothing to charge here.
        /// </summary>
        public void CheckUserViewSubMoney(string idFlag, string backUrl, string preUrl)
        {
        }
    }
}
