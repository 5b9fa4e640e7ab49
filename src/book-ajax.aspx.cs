/*
 * Packs a whole novel into a download. Page_Load checks the book and concatenates its header and
 * every checked chapter into the shared content buffer, then works out how many 40000-character
 * pages that text spans. goTXT sends the buffer as one .txt attachment, while goJar cuts one page
 * out of it and builds or reuses a cached .jar under temp\novel. The action up deletes those
 * cached jars, and txt and jar run only when isCheckIPTime returns false. GetNovel2TXT supplies
 * each chapter's text.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Collections.Generic;
using System.Text;


namespace BralaRia.WebSite.novel
{
    public partial class ShareAll : PageWap
    {
        string InstanceName = BralaRia.ClassManager.PubConstant.GetAppString("InstanceName");
        public string KL_CheckIPTime = BralaRia.ClassManager.PubConstant.GetAppString("KL_CheckIPTime");

        public string id = "";
        public string bookid = "";
        public string lpage = "";
        public string vpage = "";

        public string action = "";
        
        public BralaRia.ClassManager.Model.wap_novel_Model bookVo = null;
        public BralaRia.ClassManager.Model.wap_novel_sections_Model sectionVo = null;
        public List<BralaRia.ClassManager.Model.wap_novel_sections_Model> sectionListVo = new List<BralaRia.ClassManager.Model.wap_novel_sections_Model>();

        public string INFO = "";
        public string ERROR = "";


        public string downloadpath = "";
        public string filename = "";
        public StringBuilder content = new StringBuilder();
        public string title = "";
        public int CurrentPage = 1;
        /// <summary>
        /// Characters per jar page; also the divisor for totalPage.
        /// </summary>
        public int pageSize = 40000;
        public int totalPage = 1;

        protected void Page_Load(object sender, System.EventArgs e)
        {
            action = this.GetRequestValue("action");//操作
            id = this.GetRequestValue("id");
            bookid = this.GetRequestValue("bookid");
            lpage = this.GetRequestValue("lpage");
            vpage = this.GetRequestValue("vpage");
            
            // Non-numeric ids become "0" so the long.Parse calls below do not fail.
            if (!BralaRia.ClassManager.Tool.WapTool.IsNumeric(id)) id="0";
            if (!BralaRia.ClassManager.Tool.WapTool.IsNumeric(bookid)) bookid = "0";

            // Field at index 1 of classVo.smallimg must be "1" to allow downloads; otherwise any
            // action other than empty or fav gets the closed notice, linking to the chapter when
            // id is set and to the chapter list otherwise.
            if ("1".Equals(BralaRia.ClassManager.Tool.WapTool.getArryString(classVo.smallimg, '|', 1)) == false)
            {
                if (action != "" && action != "fav")
                {
                    if (id == "0")
                    {
                        ShowTipInfo("站长已关闭此功能！", "novel/book_listsect.aspx?siteid=" + siteid + "&amp;classid=" + classid + "&amp;bookid=" + bookid);
                    }
                    else
                    {
                        ShowTipInfo("站长已关闭此功能！", "novel/book_view.aspx?siteid=" + siteid + "&amp;classid=" + classid + "&amp;bookid=" + bookid + "&amp;id=" + id);
                    }
                }
            }

            // recommendnum is raised on every request that reaches this line, before the book is
            // checked and whatever the action.
            MainBll.UpdateSQL("update wap_novel set recommendnum=recommendnum+1 where siteid="+siteid+" and id=" + bookid);

            #region 书籍
            BralaRia.ClassManager.BLL.wap_novel_BLL bllvo = new BralaRia.ClassManager.BLL.wap_novel_BLL(InstanceName);
            bookVo = bllvo.GetModel(long.Parse(bookid));
            if (bookVo != null)
            {
                // The title becomes the jar book name and the text header, so slashes are replaced
                // with underscores first.
                bookVo.book_title = bookVo.book_title.Replace("/", "_");
                bookVo.book_title = bookVo.book_title.Replace("\\", "_");
            }
            if (bookVo == null)
            {
                ShowTipInfo("已删除！或不存在！", "");
                return;
            }
            else if (bookVo.ischeck == 1)
            {
                // Books with ischeck 1 are not exported.
                ShowTipInfo("正在审核中！", "");
                return;
            }
            else if (bookVo.book_classid.ToString() != classid)
            {
                // The book must belong to the classid in the request.
                ShowTipInfo("栏目ID对不上！可能没有传classid值！", "");
                return;
            }
            #endregion

            title = bookVo.book_title;
            // Header holds the title, author, intro and a link back to the chapter list, using
            // plain & because this is file text, not markup.
            content.Append("书名:" + title);
            content.Append("\n作者:" + bookVo.book_author);
            content.Append("\n简介:" + bookVo.book_info + "\n(" + http_start + "novel/book_listsect.aspx?siteid=" + siteid + "&classid=" + classid + "&bookid=" + bookid + ")");

            #region 章节
            BralaRia.ClassManager.BLL.wap_novel_sections_BLL sectionsBLL = new BralaRia.ClassManager.BLL.wap_novel_sections_BLL(InstanceName);
            string condition2 = " ischeck=0 and siteid=" + siteid + " and bookid=" + bookid;
            // Fetches up to bookVo.SectionsNum chapters with ischeck=0, ordered by sectionid, so
            // the count stored on the book caps how many chapters are exported.
            sectionListVo = sectionsBLL.GetListVo(bookVo.SectionsNum, 1, condition2, "*", "sectionid", bookVo.SectionsNum, 0);
            for (int i = 0; sectionListVo != null && i < sectionListVo.Count; i++)
            {
                // Each chapter adds a ● title line, its text and a link to its view page.
                content.Append("\n\n●" + sectionListVo[i].SectionTitle);
                content.Append("\n\n" + GetNovel2TXT(sectionListVo[i].ContentURL));
                content.Append("\n(" + http_start + "novel/book_view.aspx?siteid=" + siteid + "&classid=" + classid + "&bookid=" + bookid + "&id=" + sectionListVo[i].SectionId + ")");
            }
            #endregion

            // Example: CharNum 95000 gives 95000 / 40000 = 2; the buffer also holds headers and
            // links, so at 97000 characters it exceeds 80000 and totalPage becomes 3. A CharNum
            // below 40000 gives 0, which any non-empty buffer raises to 1.
            totalPage = int.Parse(bookVo.CharNum.ToString()) / pageSize;
            if (content.Length > totalPage * pageSize) totalPage++;

            if (action == "up")
            {
                try
                {
                    downloadpath = Server.MapPath("/");
                    if (!downloadpath.EndsWith("\\")) downloadpath += "\\";
                    downloadpath += "temp\\novel\\";
                    // Deletes every cached page jar for this book so the next jar request rebuilds
                    // it; errors are ignored and INFO is UPOK either way.
                    for (int cp = 1; cp <= totalPage; cp++)
                    {
                        filename = bookVo.id + "_page" + cp + ".jar";
                        #region 文件已存在
                        if (System.IO.File.Exists(downloadpath + filename))
                        {
                            System.IO.File.Delete(downloadpath + filename);
                        }
                        #endregion
                    }
                }
                catch (Exception)
                {
                }
                INFO = "UPOK";
            }

            // Every non-empty action, including up and fav, passes the time check and is logged by
            // VisiteCount; only txt and jar produce a file.
            if (action != "")
            {
                // isCheckIPTime is given the configured KL_CheckIPTime; true reports WAITING
                // instead of building anything.
                if (isCheckIPTime(long.Parse(KL_CheckIPTime)) == true)
                {
                    INFO = "WAITING";
                }
                else
                {
                    switch (action)
                    {
                        case "txt": goTXT(); break;//制作txt文件。
                        case "jar": goJar(); break;//制作jar文件。
                    }

                }
                VisiteCount("在小说区制作了电子书，<a href=\"" + http_start + "novel/book_listsect.aspx?siteid=" + siteid + "&amp;classid=" + classid + "&amp;bookid=" + bookid + "&amp;sid=[sid]\">去瞧瞧</a>。");
            }
        }

        /// <summary>
        /// 制作txt文件。
        /// </summary>
        public void goTXT()
        {
            // The download name starts as the numeric book id.
            string filename = bookVo.id.ToString();//handler filename

            // Index 24 of siteVo.Version chooses the name encoding: 1 never encodes, 2 always
            // encodes, and any other value asks isFileNameURLencode with the user agent.
            string fileNameURLencode = BralaRia.ClassManager.Tool.WapTool.getArryString(siteVo.Version, '|', 24);
            if (fileNameURLencode == "1")
            {
            }
            else if (fileNameURLencode == "2")
            {
                filename = HttpUtility.UrlEncode(filename);
            }
            else
            {
                if (BralaRia.ClassManager.Tool.WapTool.isFileNameURLencode(UA) == true)
                {
                    filename = HttpUtility.UrlEncode(filename);//handler filename
                }
            }
            // Index 23 set to 1 puts the host name in front, giving host_123.txt for book 123.
            if (BralaRia.ClassManager.Tool.WapTool.getArryString(siteVo.Version, '|', 23) == "1" )
            {
                filename = Request.ServerVariables["HTTP_HOST"] + "_" + filename;
            }
            // Writes the whole buffer unbuffered; Response.End then stops the request, so the
            // VisiteCount call after goTXT in Page_Load is not reached.
            Response.Clear();
            Response.Buffer = false;
            Response.ContentType = "application/octet-stream";
            Response.AppendHeader("content-disposition", "attachment;filename=" + filename + ".txt;");
            Response.Write(content);
            Response.Flush();
            Response.End();
        }

        /// <summary>
        /// 制作Jar文件。
        /// </summary>
        public void goJar()
        {
            string body="";
            if (BralaRia.ClassManager.Tool.WapTool.IsNumeric(GetRequestValue("vpage")))
            {
                // A vpage below 1 is raised to 1.
                CurrentPage = int.Parse(GetRequestValue("vpage")); if (CurrentPage < 1) CurrentPage = 1;
            }
            // The file name uses the page number before any clamping below.
            filename = bookVo.id.ToString() + "_page" + CurrentPage + ".jar";
            string appname = Request.ServerVariables["HTTP_HOST"];
            downloadpath = Server.MapPath("/");
            if (!downloadpath.EndsWith("\\")) downloadpath += "\\";
            string sourcepath = downloadpath + "classes\\";
            downloadpath += "temp\\novel\\";
            try
            {
                #region 目录不存在
                if (!System.IO.Directory.Exists(downloadpath))
                {
                    System.IO.Directory.CreateDirectory(downloadpath);
                }
                #endregion

                #region 文件已存在
                // An existing jar is served as it is, and only a missing one is built, which is
                // why action up deletes them.
                if (!System.IO.File.Exists(downloadpath + filename))
                {
                    RalneDex.Com.Property property = new RalneDex.Com.Property();
                    property.BookName = bookVo.book_title;
                    property.Author = bookVo.book_author;
                    property.Maker = appname;
                    property.BookPath = downloadpath + filename;
                    try
                    {
                        // Example with a 97000-character buffer and totalPage 3: page 3, or any
                        // higher page clamped to 3, takes the 17000 characters from offset 80000;
                        // page 2 takes 40000 from offset 40000; a single-page book takes
                        // everything.
                        if (totalPage > 1 && CurrentPage >= totalPage)
                        {
                            CurrentPage = totalPage;
                            body = content.ToString().Substring((CurrentPage-1)*pageSize, content.Length - (CurrentPage-1) * pageSize);
                        }
                        else if (totalPage > 1 && CurrentPage < totalPage)
                        {
                            body = content.ToString().Substring((CurrentPage-1)*pageSize, pageSize);
                        }
                        else
                        {
                            body = content.ToString();
                        }
                    }
                    catch (Exception ex)
                    {
                        // If the slice fails, the error text becomes the page body instead of
                        // stopping the build.
                        body = BralaRia.ClassManager.Tool.WapTool.ErrorToString(ex.ToString());
                    }
                    // The page is packed as a single chapter titled with the book name.
                    RalneDex.Com.CChapter cparent = new RalneDex.Com.CChapter();
                    cparent.Title = title;
                    cparent.Content = body;
                    RalneDex.Com.CChapterList clist = new RalneDex.Com.CChapterList();
                    clist.Add(cparent);
                    // JarParse gets the classes folder under the site root as its source path.
                    RalneDex.Com.jar.JarParse jar = new RalneDex.Com.jar.JarParse(property, clist, sourcepath);
                    jar.MakeBook();
                }
                #endregion
            }
            catch (Exception ex)
            {
                ERROR = BralaRia.ClassManager.Tool.WapTool.ErrorToString(ex.ToString());
            }
            // Runs even when building failed and ERROR was set.
            ResponseFile(downloadpath + filename,"jar");
        }

        /// <summary>
        /// 获取小说章节内容。
        /// </summary>
        /// <returns></returns>
        public string GetNovel2TXT(string path)
        {
            // Reads a chapter file relative to the novel folder as UTF-8, then turns [br], <br/>
            // and <br> into CRLF for plain text.
            string content = "";
            try
            {
                //打开文件   
                string input = Server.MapPath("/novel/");
                input += path;
                using (System.IO.StreamReader sr = new System.IO.StreamReader(input, System.Text.Encoding.UTF8))
                {
                    //读取所有字符串   
                    content = sr.ReadToEnd();
                }
            }
            catch (Exception e)
            {
                // Example: managerlvl 00 gives IndexOf 1 and 01 gives 4, so both see the first
                // line of the error; an empty or any other level gives 0 or -1 and the generic
                // notice.
                if ("|00|01|".IndexOf(userVo.managerlvl) > 0) 
                {
                    content = "以下信息只有管理员才能看到：<br/>" + BralaRia.ClassManager.Tool.WapTool.ErrorToString(e.ToString().Split('\n')[0]);
                }
                else
                {
                    content = "未能找到此书对应的存储文件！或没有权限读起！请联系管理员更正此书。";
                }
            }
            // This also applies to the admin notice, whose <br/> becomes a line break.
            content = content.Replace("[br]", "\r\n").Replace("<br/>","\r\n").Replace("<br>","\r\n");
            return content;
        }

    }
}
