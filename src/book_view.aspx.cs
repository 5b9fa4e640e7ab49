/*
 * Shows one section of a novel, page by page. Page_Load cleans the query values and may swap id
 * for the previous or next checked section by rank. It then bumps the book's click counters, loads
 * the section and its stored text, applies the class's reader-level limit and cuts the text into
 * pages, either at [next] markers or every pageSize characters. After that it applies the
 * pay-to-read rule and loads the section's checked comments. GetNovel2TXT reads the text file, and
 * GetPreID and GetNextID run the neighbour lookups using the bookid, volumeid and rank fields that
 * Page_Load has already cleaned.
 */
using System;
using System.Data;
using System.IO;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Text;

using BralaRia.ClassManager;
using BralaRia.ClassManager.Tool;
using BralaRia.ClassManager.ExUtility;
using BralaRia.ClassManager.Model;
using System.Collections.Generic;
using BralaRia.ClassManager.BLL;
namespace BralaRia.WebSite.novel
{
    public class Book_View : PageWap
    {
        private string InstanceName = PubConstant.GetAppString("InstanceName");

        #region 公共的，请勿在函数里使用
        public string id = "0";
        public string bookid = "0";
        public string volumeid = "0";
        public string volumeName = "";

        public sys_ad_show_Model adVo = new sys_ad_show_Model();
        public wap_novel_Model bookVo = new wap_novel_Model();

        public wap_novel_sections_Model sectionVo = null;
        public wap_novel_volume_Model volumeVo = null;

        public List<wap_novel_comments_Model> relistVo = null;

        public string lpage = "";//列表页
        public string content = "";
        public string view = "";
        public string viewLeave = "";

        public StringBuilder preNextTitle = new StringBuilder();
        public string ERROR = "";
        public string KL_ShowPreNextTitle_novel = PubConstant.GetAppString("KL_ShowPreNextTitle_novel");

        #endregion

        public int k = 0;
        public string pn = "";
        public string rank = "";
        #region 分页局部变量
        public string linkURL = "";
        public string http_start_url = "";

        public int totalPage = 0;
        public int pageSize = 1000;
        public int CurrentPage = 1;
        public int pview = 1;
        public StringBuilder strhtml = new StringBuilder();
        public string charnum = "0";
        public string downLink = "";

        #endregion

        #region Page_Load
        protected void Page_Load(object sender, System.EventArgs e)
        {
            bookid = GetRequestValue("bookid");
            id = GetRequestValue("id");
            volumeid = GetRequestValue("volumeid");
            lpage = GetRequestValue("lpage");
            view = GetRequestValue("view");
            viewLeave = GetRequestValue("viewleave");
            rank = GetRequestValue("rank");
            // pview is replaced only when the value is numeric; otherwise it keeps its default of
            // 1.
            if (WapTool.IsNumeric(GetRequestValue("pview")))
            {
                pview = int.Parse(GetRequestValue("pview"));  
            }
            // Non-numeric ids fall back to "0". Later code treats "0" as not given, and the
            // long.Parse calls on these fields rely on this fallback.
            if (!WapTool.IsNumeric(bookid)) bookid = "0";
            if (!WapTool.IsNumeric(id)) id = "0";
            if (!WapTool.IsNumeric(volumeid)) volumeid = "0";
            if (!WapTool.IsNumeric(rank)) rank = "0";
            pn = GetRequestValue("pn");
            // pn=pre or pn=next replaces id with the neighbouring section. A result of "0" means
            // there is no neighbour. The tip then offers links to the book's volumes (up to 100,
            // ordered by orderNum), or a plain message when there are none.
            if (pn != "")
            {
                if (pn == "pre")
                {
                  id=  GetPreID(rank);
                }
                else if (pn == "next")
                {
                    id = GetNextID(rank);
                }
                if (id == "0")
                {
                    //无话看了，按照卷显示

                    string n = "";
                    if (bookid != "0")
                    {
                        List<wap_novel_volume_Model> alistVo = null;
                        wap_novel_volume_BLL ClassBLL = new wap_novel_volume_BLL(InstanceName);
                        alistVo = ClassBLL.GetListVo(100, 1, " siteid=" + siteid + " and bookid=" + bookid, "*", "orderNum", 100, 0);
                        for (int j = 0; alistVo != null && j < alistVo.Count; j++)
                        {
                            n += "<div class=\"btBox\"><div class=\"bt1\"><a href=\"" + http_start + "novel/book_listsect.aspx?siteid=" + siteid + "&amp;classid=" + classid + "&amp;bookid=" + bookid + "&amp;ordertype=0&amp;volumeid=" + alistVo[j].VolumeId + "\">" + alistVo[j].VolumeName + "</a></div></div>";
                        }
                    }
                    if (n.ToString()== "")
                    {
                        n = "抱歉，没有了！";
                    }
                    else
                    {
                        n = "您好，本分卷的文章已读完，请点击下一分卷：<br/><br/>" + n;
                    }
                    ShowTipInfo(n, "novel/book_listsect.aspx?ordertype=0&amp;siteid=" + siteid + "&amp;classid=" + classid + "&amp;bookid=" + bookid);
                }
            }

            // pageSize falls back in steps. It starts from the user's MaxPerPage_Content, takes
            // the site's value if that is below 100, then applies a floor of 100. For example,
            // user 50 and site 80 give 100.
            pageSize = Convert.ToInt32(userVo.MaxPerPage_Content);
            if (pageSize < 100)   pageSize = Convert.ToInt32(siteVo.MaxPerPage_Content);
            if (pageSize < 100) pageSize = 100;
            // vpage picks the page within the section. Values below 1 become 1, and the upper
            // bound is applied once totalPage is known.
            if (WapTool.IsNumeric(GetRequestValue("vpage")))
            {
                CurrentPage = int.Parse(GetRequestValue("vpage"));
                if (CurrentPage < 1) CurrentPage = 1;
            }
            if (KL_VERSION == "3")  CheckFunction("nov", CurrentPage);
            try
            {
                wap_novel_BLL classBLL = new wap_novel_BLL(InstanceName);
                bookVo = classBLL.GetModel(long.Parse(bookid));
                if (bookVo == null)
                {
                    ShowTipInfo("书本不存在", "novel/book_list.aspx?siteid=" + siteid + "&amp;classid=" + classid);
                }

                classid = bookVo.book_classid.ToString();

                // Click counters are updated only on page 1, so paging through one section counts
                // as one view. Each period counter (month, week, day) goes up by one when
                // LastClickTime falls in the same period as now, and is set to 0 otherwise.
                if (CurrentPage == 1)
                {
                    //更新点击
                    string csql = "update wap_novel set book_click=book_click+1 ";
                    //月更新
                    if (DateTime.Now.Year == bookVo.LastClickTime.Year && DateTime.Now.Month == bookVo.LastClickTime.Month)
                    {
                        csql += " ,monthclick=monthclick+1 ";
                    }
                    else
                    {
                        csql += " ,monthclick=0 ";
                    }
                    LunarDateHocy tNum = new LunarDateHocy(DateTime.Now);
                    LunarDateHocy lNum = new LunarDateHocy(bookVo.LastClickTime);

                    if (tNum.weekNumValue == lNum.weekNumValue)
                    {
                        csql += " ,weekclick=weekclick+1 ";
                    }
                    else
                    {
                        csql += " ,weekclick=0 ";
                    }
                    if (DateTime.Now.Date == bookVo.LastClickTime.Date)
                    {
                        csql += " ,dayclick=dayclick+1 ";
                    }
                    else
                    {
                        csql += " ,dayclick=0 ";
                    }

                    // LastClickTime is set to the database's getdate() in the same statement, so
                    // the next view's period tests compare against this one.
                    csql += " ,LastClickTime=getdate() where siteid=" + siteid + " and id=" + bookid;
                    MainBll.UpdateSQL(csql);

                }
                if (volumeid != "0")
                {
                    wap_novel_volume_BLL ClassBLL = new wap_novel_volume_BLL(InstanceName);
                    volumeVo = ClassBLL.GetModel(long.Parse(volumeid));
                    if (volumeVo != null) volumeName = volumeVo.VolumeName;
                }

                //以上已经查出书本对象和卷对象！
                wap_novel_sections_BLL bll = new wap_novel_sections_BLL(InstanceName);

                // http_start2 is the back link to the book's section list at the list page in
                // lpage. It is used by the tips below and as the login return URL.
                string http_start2 = "novel/book_listsect.aspx?siteid=" + siteid + "&amp;classid=" + classid + "&amp;bookid=" + bookid + "&amp;page=" + lpage;
                sectionVo = bll.GetModel(long.Parse(id));

                //注：siteid的作用是 多网在使用此源码时可能会出现下一章跨网站的现象！加siteid避免！
                if (sectionVo == null)
                {
                    ShowTipInfo("已删除！或不存在！", http_start2);
                }
                else
                {
                    // Sections with ischeck 1 or 2 get only the review tip.
                    if (sectionVo.ischeck == 1 || sectionVo.ischeck==2)
                    {
                        ShowTipInfo("正在审核中！", http_start2);
                    }
                }



                wmlVo.title = sectionVo.SectionTitle;
                wmlVo.id = sectionVo.SectionId;

                // volumeid is reset from the section itself, replacing whatever the query gave.
                volumeid = sectionVo.VolumeId.ToString();
                http_start_url = http_start + "novel/book_view.aspx?siteid=" + siteid + "&amp;classid=" + classid + "&amp;bookid=" + bookid + "&amp;lpage=" + lpage;
                sys_ad_show_BLL adShowBll = new sys_ad_show_BLL(InstanceName);
                adVo = adShowBll.GetModelBySQL(" and systype='novel' and siteid=" + siteid);

                // Index 2 of the '|'-separated smallimg value holds underscore-separated values
                // that are compared against the user's SessionTimeout. Wrapping it in underscores
                // makes the match whole-token: "3_12" becomes "_3_12_", which contains "_12_" but
                // not "_1_".
                string smallimgType = WapTool.getArryString(classVo.smallimg, '|', 2);
                if (smallimgType.Trim() != "")
                {
                    smallimgType = "_" + smallimgType + "_";
                    // Users passing the level check for the listed codes skip this limit. For
                    // anyone else, a miss replaces content with a refusal message, which also
                    // keeps the section file from being read below.
                    if (!IsCheckManagerLvl("|00|01|03|04|", classVo.adminusername))
                    {
                        if (smallimgType.IndexOf("_" + userVo.SessionTimeout.ToString() + "_") < 0)
                        {

                            content = "您当前所在用户级别为" + WapTool.GetMyID(userVo.idname, lang) + "(ID:" + userVo.SessionTimeout + ")不允许浏览。允许浏览用户级别为" + WapTool.GetCardIDNameFormID_multiple(siteid, smallimgType.Replace("_", "|"), lang) + "(" + smallimgType + ")！";
                        }
                    }
                }
                if (content == "")
                {
                    content = GetNovel2TXT(sectionVo.ContentURL);
                }
                content = CharReplaceToChar(siteid, content);
           
                // charnum is the character count of the whole section, taken before the text is
                // cut into pages.
                charnum = content.Length.ToString();
                if (view != "all")
                {

                    
                    // Marker paging: [next] is first swapped for one full-width caret so
                    // string.Split can cut on a single char, and a trailing empty part is dropped.
                    // For example, "a[next]b[next]" splits into a, b and an empty string, so
                    // totalPage is 2.
                    if (content.IndexOf("[next]") > 0)
                    {
                        content = content.Replace("[next]", "＾");
                        string[] cc = content.Split('＾');
                        totalPage = cc.Length;
                        if (cc[totalPage - 1] == "") totalPage--;
                        // viewLeave joins every page from that index to the end into one text. An
                        // index at or past totalPage leaves the whole section.
                        if (viewLeave != "")
                        {
                            if (int.Parse(viewLeave) < totalPage)//将断开前面的内容
                            {
                                string newcontent = "";
                           
                                for (int ii = int.Parse(viewLeave); ii < totalPage; ii++)
                                {
                                    newcontent += cc[ii];
                                }
                                content = newcontent;
                            }
                        }
                        else
                        {
                            // Otherwise the requested page is clamped to the last one and becomes
                            // the only text shown.
                            if (CurrentPage > totalPage) CurrentPage = totalPage;//最后一页
                            content = cc[CurrentPage - 1];//不支持分页的页！取一页
                        }
                    }
                    else
                    {
                        try
                        {
                          
                            // Length paging: totalPage is the ceiling of length over pageSize. For
                            // example, 2500 characters with pageSize 1000 give 2, then 3 because
                            // 2500 exceeds 2000.
                            totalPage = content.Length / pageSize;
                            if (content.Length > totalPage * pageSize) totalPage++;

                            if (viewLeave != "")
                            {
                                //断页判断
                                if (Convert.ToInt32(viewLeave) * pageSize < content.Length)
                                {
                                    // viewLeave skips the first viewLeave*pageSize characters and
                                    // shows the rest. For example, viewLeave 1 with pageSize 1000
                                    // shows from character 1000 on.
                                    content = content.Substring(Convert.ToInt32(viewLeave) * pageSize, content.Length - Convert.ToInt32(viewLeave) * pageSize);
                                }
                            }
                            else
                            {

                                // The last page takes the remainder, so page 3 of 2500 characters
                                // is Substring(2000, 500). A middle page takes exactly pageSize
                                // characters, and a single-page section is left whole.
                                if (totalPage > 1 && CurrentPage >= totalPage)//最后一页
                                {
                                    CurrentPage = totalPage;
                                    content = content.Substring((CurrentPage - 1) * pageSize, content.Length - (CurrentPage - 1) * pageSize);
                                }
                                else if (totalPage > 1 && CurrentPage < totalPage)
                                {
                                    content = content.Substring((CurrentPage - 1) * pageSize, pageSize);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // Any exception in this paging step is appended to the content instead
                            // of ending the page.
                            content += WapTool.ErrorToString(ex.ToString());
                        }
                    }
                    //格式化很重要，主要是显示上的平衡！
                    content = content.Replace("\r\n", "<br/>");
                    // \r\n was replaced on the line above first, so a Windows line break yields
                    // one <br/>, not two. [br] and /// are also turned into line breaks.
                    content = content.Replace("\n", "<br/>");
                    content = content.Replace("[br]", "<br/>");
                    content = content.Replace("///", "<br/>");
                    if (content != "")
                    {
                        // Non-empty text is wrapped in the listS/listE markers, and the empty
                        // KL_show_next_list span is appended in every case.
                        content = "<!--listS-->" + content + "<!--listE-->";
                    }
                    content = content + "<span id=\"KL_show_next_list\"></span>";
                    linkURL = WapTool.GetPageContentLink(ver, lang, totalPage, pageSize, CurrentPage, http_start_url + "&amp;id=" + id);

                }
                // Leftover [next] markers are stripped in every mode, including view=all, where
                // the whole section is shown unpaged.
                content = content.Replace("[next]", "");
                string buy = GetRequestValue("buy");


                // Pay-to-read: anonymous users get a login link back to the section list, and
                // users with less money than needMoney get a shortfall message. Others who have
                // not paid see a buy link. Following it with buy=yes deducts the price, logs it
                // and records the purchase.
                if (sectionVo.needMoney > 0)
                {
                    if (userid == "0")
                    {
                        content = "浏览此内容需要花费：" + sectionVo.needMoney + "个" + siteVo.sitemoneyname + "，请先<a href=\"" + http_start + "waplogin.aspx?siteid=" + siteid + "&amp;backurl=" + HttpUtility.UrlEncode(http_start2) + "\">登录</a>";
                    }
                    else
                    {
                        if (userVo.money < sectionVo.needMoney)
                        {
                            content = "抱歉，你当前只有:" + userVo.money + "个" + siteVo.sitemoneyname + "，浏览此内容需要:" + sectionVo.needMoney + "个。";
                        }
                        else
                        {
                            // The purchase record is the SubMoneyFlag string for this site, user
                            // and IP. A section counts as bought when that string contains NOVEL
                            // plus the section id. On purchase, that token and a trailing comma
                            // are appended.
                            string fcountflag = WapTool.getFcountSubMoneyFlag(siteid, userid, IP);
                            if (fcountflag.IndexOf("NOVEL" + sectionVo.SectionId) < 0)
                            {
                                if (buy == "yes")
                                {
                                    MainBll.UpdateSQL("update [user] set money=money -" + sectionVo.needMoney + " where userid=" + userid);
                                    base.SaveBankLog(userid, "阅读小说", "-" + sectionVo.needMoney.ToString(), userid, nickname, "阅读小说[" + id + "]");
                                    MainBll.UpdateSQL("update [fcount] set SubMoneyFlag='" + fcountflag + "NOVEL" + sectionVo.SectionId + ",' where fip='" + IP + "' and fuserid=" + siteid + " and userid=" + userid);
                                }
                                else
                                {
                                    content = "您好，浏览此内容需要:" + sectionVo.needMoney + "个" + siteVo.sitemoneyname + "，您当前有:" + userVo.money + "个" + siteVo.sitemoneyname + "，<a href=\"" + http_start + "novel/book_view.aspx?siteid=" + siteid + "&amp;classid=" + classid + "&amp;bookid=" + bookVo.id + "&amp;id=" + sectionVo.SectionId + "&amp;buy=yes\">点击此购买</a>。";
                                }
                            }
                        }
                    }
                }

                wap_novel_comments_BLL relistBLL = new wap_novel_comments_BLL(InstanceName);
                // Asks for page 1 at size 5 of this section's comments with ischeck 0, passing the
                // section's book_re in the total position.
                relistVo = relistBLL.GetListVo(5, 1, " siteid=" + siteid + " and ischeck=0 and bookid=" + bookid + " and sectionid=" + id, "*", "id", sectionVo.book_re, 1);

                CheckUserViewSubMoney("NOV" + id, GetUrlQueryString(), "novel/book_list.aspx?siteid=" + siteid + "&amp;classid=" + classid);

                VisiteCount("正在浏览:<a href=\"" + http_start + "novel/book_view.aspx?siteid=" + siteid + "&amp;classid=" + classid + "&amp;bookid=" + bookid + "&amp;id=" + id + "&amp;sid=[sid]\">" + sectionVo.SectionTitle + "</a>");
            }
            catch (Exception ex)
            {
                ERROR = ex.ToString();
            }

        }
        #endregion
        #region 公共函数
        /// <summary>
        /// Reads a section's text from the given path under the site's /novel/ folder, letting
        /// StreamReader detect the encoding from a byte-order mark. On failure, managerlvl 00 or 01
        /// sees the first line of the exception, since "|00|01|".IndexOf gives 1 or 4. Any other
        /// level, including an empty one where IndexOf returns 0, gets a generic message.
        /// </summary>
        public string GetNovel2TXT(string path)
        {
            string content = "";
            try
            {
                string fileName = Server.MapPath("/novel/");
                fileName += path;
                using (StreamReader sr = new StreamReader(fileName, true))
                {
                    content = sr.ReadToEnd();
                }
            }
            catch (Exception ex)
            {
                if ("|00|01|".IndexOf(userVo.managerlvl) > 0)
                {
                    content = "以下信息只有管理员才能看到：<br/>" + WapTool.ErrorToString(ex.ToString().Split('\n')[0]);
                }
                else
                {
                    content = "未能找到此书对应的存储文件！或没有权限读起！请联系管理员更正此书。";
                }
            }


            return content;
        }
        /// <summary>
        /// Divides num by 10000 and formats it with two decimals, so 123456 gives "12.35".
        /// </summary>
        public string GetChanrNum(long num)
        {
            decimal n = new decimal(num) / 10000;
            return n.ToString("f2");
        }
       
        #endregion

        /// <summary>
        /// Returns the sectionid of the checked section with the highest rank below the rank field,
        /// in the same site and book. When volumeid is not "0" it must also be in the same volume.
        /// Returns "0" when there is none.
        /// </summary>
        private string GetPreID(string id)
        {

            string volumeSQL = "";
            if (volumeid != "0")
            {
                volumeSQL = " and volumeid=" + volumeid;
            }
            string sql = "select  top 1 sectionid,rank from wap_novel_sections where ischeck=0 and siteid=" + siteid + " and bookid=" + bookid + volumeSQL + " and rank <" + long.Parse(rank) + " order by rank desc";
            DataSet dv = DbHelperSQL.ExecuteDataset(WapTool._ConnStr, CommandType.Text, sql);
            if (dv.Tables[0].Rows.Count > 0)
            {
                return dv.Tables[0].Rows[0]["sectionid"].ToString();
            }

            return "0";
        }
        /// <summary>
        /// Works like GetPreID in the other direction: the checked section with the lowest rank
        /// above the current one, in the same site, book and optional volume, or "0".
        /// </summary>
        private string GetNextID(string id)
        {
            string volumeSQL = "";
            if (volumeid != "0")
            {
                volumeSQL = " and volumeid=" + volumeid;
            }
            string sql = "select  top 1 sectionid,rank from wap_novel_sections where ischeck=0 and siteid=" + siteid + " and bookid=" + bookid + volumeSQL + " and rank >" + long.Parse(rank) + " order by rank asc";
            DataSet dv = DbHelperSQL.ExecuteDataset(WapTool._ConnStr, CommandType.Text, sql);
            if (dv.Tables[0].Rows.Count > 0)
            {
                return dv.Tables[0].Rows[0]["sectionid"].ToString();
            }
            return "0";
        }
    }
}
