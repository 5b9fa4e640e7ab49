/*
 * Serves the share and download page for a novel, or for one of its sections. Page_Load reads the
 * query, increments the book's recommend count and loads the book, plus the section when id is
 * nonzero. It then fills the shared title and content fields. When an action is given and the
 * per-user interval check passes, it dispatches to one go* method. That method streams text,
 * records a favourite and redirects, or builds a file under temp\novel and passes it to
 * ResponseFile. The text and file builders read title and content, so both must be filled first.
 * Built files are named bookid_sectionid.ext and are reused while they exist.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Net.Mail;
using System.IO;
using BralaRia.ClassManager;
using BralaRia.ClassManager.Model;
using BralaRia.ClassManager.BLL;
using BralaRia.ClassManager.Tool;
using RalneDex.Com;
using RalneDex.Com.jar;
using RalneDex.Com.epub;

namespace BralaRia.WebSite.novel
{
    public partial class Share : PageWap
    {
        /// <summary>
        /// Data instance name handed to every BLL constructor on this page.
        /// </summary>
        private string InstanceName = PubConstant.GetAppString("InstanceName");

        /// <summary>
        /// Parsed with long.Parse just before isCheckIPTime, so the app setting must hold a whole
        /// number.
        /// </summary>
        public string KL_CheckIPTime = PubConstant.GetAppString("KL_CheckIPTime");

        /// <summary>
        /// Raw query values. id and bookid are forced to "0" when not numeric, and id "0" means the
        /// whole book rather than one section. vpage and lpage are only carried into the favourite
        /// URL.
        /// </summary>
        public string id = "", bookid = "", lpage = "", vpage = "", action = "";
        /// <summary>
        /// Loaded in Page_Load; once loaded, its title has both kinds of slash replaced with
        /// underscores.
        /// </summary>
        public wap_novel_Model bookVo = null;
        public wap_novel_sections_Model sectionVo = null;
        /// <summary>
        /// INFO becomes "WAITING" when the interval check blocks an action. ERROR holds formatted
        /// exception text from a file builder.
        /// </summary>
        public string INFO = "", ERROR = "";
        /// <summary>
        /// Set by each file builder to a name inside temp\novel, e.g. "12_0.jar" for book 12
        /// exported whole.
        /// </summary>
        public string downloadpath = "",filename="";
        /// <summary>
        /// Text written by every export format: the book description plus a link, or the section
        /// title, text and link.
        /// </summary>
        public string content = "", title = "";
        protected void Page_Load(object sender, EventArgs e)
        {
            action = GetRequestValue("action");
            id = GetRequestValue("id");
            bookid = GetRequestValue("bookid");
            lpage = GetRequestValue("lpage");
            vpage = GetRequestValue("vpage");

            // Non-numeric ids become "0" so the later long.Parse calls get a number, and "0"
            // selects book-level sharing.
            if (!WapTool.IsNumeric(id)) id = "0";
            if (!WapTool.IsNumeric(bookid)) bookid = "0";
            // The '|'-separated classVo.smallimg field at index 1 enables downloads. Unless it is
            // "1", any action other than fav gets a feature-closed tip. The tip points back to the
            // section list when id is 0, otherwise to the section view.
            if (!"1".Equals(WapTool.getArryString(classVo.smallimg, '|', 1)))
            //因为下载功能兼顾了以前的下载功能，特设了此参数是否启用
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
            // Runs on every load, before the book is checked and whatever the action is.
            MainBll.UpdateSQL("update wap_novel set recommendnum=recommendnum+1 where siteid=" + siteid + " and id=" + bookid);
            wap_novel_BLL blls = new wap_novel_BLL(InstanceName);
            bookVo = blls.GetModel(long.Parse(bookid));
            if (bookVo != null)
            {
                // Both slash kinds become underscores, so the title later used as book name or
                // mail subject carries no path separators.
                bookVo.book_title = bookVo.book_title.Replace("/", "_");
                bookVo.book_title = bookVo.book_title.Replace("\\", "_");
            }
            // Checks run in this order: missing book, pending review (ischeck 1), then a
            // book_classid that differs from the request's classid.
            if (bookVo == null)
            {
                ShowTipInfo("已删除！或不存在！", "");
            }
            else if (bookVo.ischeck == 1)
            {
                ShowTipInfo("正在审核中！", "");
            }
            else if (bookVo.book_classid.ToString() != classid)
            {                
                ShowTipInfo("栏目ID对不上！可能没有传classid值！", "");
            }            
            title = bookVo.book_title;
            // Uses plain & separators, unlike the &amp; in page links, because this text goes into
            // downloaded files rather than HTML.
            content = bookVo.book_info + "\n\n (" + http_start + "novel/book_listsect.aspx?siteid=" + siteid + "&classid=" + classid + "&bookid=" + bookid + ")";
            // A nonzero id switches to section export, replacing both title and content.
            if (id != "0")
            {
                wap_novel_sections_BLL blld = new wap_novel_sections_BLL(InstanceName);
                sectionVo = blld.GetModel(long.Parse(id));
                if (sectionVo != null)
                {
                    sectionVo.SectionTitle = sectionVo.SectionTitle.Replace("/", "_");
                    sectionVo.SectionTitle = sectionVo.SectionTitle.Replace("\\", "_");
                }
                if (sectionVo == null)
                {
                    ShowTipInfo("已删除！或不存在！", "");
                }
                else if (sectionVo.ischeck == 1)
                {
                    ShowTipInfo("正在审核中！", "");
                }                
                // GetNovel2TXT returns the stored section text, or a message when the file cannot
                // be read, and that message then becomes the exported text.
                content = GetNovel2TXT(sectionVo.ContentURL);
                title = sectionVo.SectionTitle;
                // Example: section "Ch1" with text "abc" gives "Ch1\n\nabc\n\n
                // (...book_view.aspx?...&id=5)" for id 5.
                content = title + "\n\n" + content + "\n\n (" + http_start + "novel/book_view.aspx?siteid=" + siteid + "&classid=" + classid + "&bookid=" + bookid + "&id=" + id + ")";
            }
            if (action != "")
            {
                // A true result means this user submitted again within the configured interval.
                // Nothing is generated and the markup sees INFO "WAITING".
                if (isCheckIPTime(long.Parse(KL_CheckIPTime)))    //每个用户两次提交时间不能过快
                {
                    INFO = "WAITING";
                }
                else
                {
                    // An action outside these cases produces no output but still reaches
                    // VisiteCount below.
                    switch (action)
                    {
                        case "txt":
                            goTXT();
                            break;
                        case "fav":
                            goFAV();
                            break;
                        case "jar":
                            goJar();
                            break;
                        case "umd":
                            goUmd();
                            break;
                        case "pdf":
                            goPdf();
                            break;
                        case "epub":
                            goEpub();
                            break;
                        case "chm":
                            goChm();
                            break;
                        case "eml":
                            goEml();
                            break;
                    }
                    // Runs after the chosen go* method returns. The txt and fav actions end the
                    // response first (Response.End, Response.Redirect), so only the file formats
                    // and unknown actions reach it.
                    VisiteCount("在小说区制作了电子书，<a href=\"" + http_start + "novel/book_listsect.aspx?siteid=" + siteid + "&amp;classid=" + classid + "&amp;bookid=" + bookid + "&amp;sid=[sid]\">去瞧瞧</a>。");    //通过检查并记录记数。
                }
            }
        }
        /// <summary>
        /// Sends content straight to the client as a .txt attachment; no file is written on disk.
        /// </summary>
        public void goTXT()
        {
            // Example: book 12 with id "0" gives "12_0".
            string fileName = bookVo.id.ToString() + "_" + id;
            // Field 24 of siteVo.Version selects the encoding. "1" keeps the name as is, "2"
            // always URL-encodes it, and any other value URL-encodes only when
            // WapTool.isFileNameURLencode accepts the user agent.
            string aaa = WapTool.getArryString(siteVo.Version, '|', 24);
            //0|--:不编码;1|--:IE_URLencode;2|--:其它URLencode
            if ("1".Equals(aaa))
            {//IE_URLencode;                
            }
            else if ("2".Equals(aaa))
            {//URLencode；
                fileName = HttpUtility.UrlEncode(fileName);
            }
            else
            {
                if (WapTool.isFileNameURLencode(UA))
                {
                    fileName = HttpUtility.UrlEncode(fileName);
                }
            }         
            // Field 23 set to "1" prefixes the request host, e.g. host "h" turns "12_0" into
            // "h_12_0".
            if ("1".Equals(WapTool.getArryString(siteVo.Version, '|', 23)))
            {
                fileName = Request.ServerVariables["HTTP_HOST"] + "_" + fileName;
            }
            
            Response.Clear();
            // With buffering off, the text is sent to the client as it is written instead of being
            // held until the end.
            Response.Buffer = false;

            Response.ContentType = "application/octet-stream";
            Response.AppendHeader("content-disposition", "attachment;filename=" + fileName + ".txt;");

            Response.Write(content);
            Response.Flush();
            // Response.End stops page processing here, so no later step of Page_Load runs for the
            // txt action.
            Response.End();

        }
        /// <summary>
        /// Builds a one-chapter JAR from title and content, using the classes folder under the site
        /// root as the library path, then hands the file to ResponseFile.
        /// </summary>
        public void goJar()
        {
            //生成一个文件,返回指定文件名,并且把文件下载链接发下去   
            filename = bookVo.id.ToString() + "_" + id + ".jar";
            string host = Request.ServerVariables["HTTP_HOST"];
            string rPath = Server.MapPath("/");
            // Adds a trailing backslash so the appended folder names stay under the root, e.g.
            // "C:\web" becomes "C:\web\temp\novel\".
            if (!rPath.EndsWith("\\")) rPath = rPath + @"\";
            string binPath = rPath + "classes" + @"\";
            rPath = rPath + "temp" + @"\novel\";
            try
            {
                // 判断文件目录是否存在 
                if (!Directory.Exists(rPath))
                {
                    Directory.CreateDirectory(rPath);
                }
                //如果已经有这个书，就不重复计做了
                if (!File.Exists(rPath + filename))
                {
                    Property ppt = new Property();  //书名，作者 
                    ppt.BookName = bookVo.book_title;
                    ppt.Author = bookVo.book_author;
                    ppt.Maker = host;

                    ppt.BookPath = rPath + filename;

                    CChapter ct = new CChapter();
                    ct.Title = title;
                    ct.Content = content;
                    CChapterList lst = new CChapterList();
                    lst.Add(ct);

                    // The chapter list holds one chapter, so the whole book or section is a single
                    // chapter.
                    JarParse tp = new JarParse(ppt, lst, binPath);
                    tp.MakeBook();
                }

            }
            catch (Exception ee)
            {
                // The error is recorded, but ResponseFile below still runs with the same path
                // whether or not the file was built.
                ERROR = WapTool.ErrorToString(ee.ToString());
            }
            ResponseFile(rPath + filename, "jar");
        }
        /// <summary>
        /// Builds a UMD file through ToUMD.Make, passing class name, title, author, content, the
        /// book's Oper_time and host. Folder and file name go in as separate arguments, then the
        /// file goes to ResponseFile.
        /// </summary>
        public void goUmd()
        {
            //生成一个文件,返回指定文件名,并且把文件下载链接发下去   
            filename = bookVo.id.ToString() + "_" + id + ".umd";
            string host = Request.ServerVariables["HTTP_HOST"];
            string rPath = Server.MapPath("/");
            if (!rPath.EndsWith("\\")) rPath = rPath + @"\";
            rPath = rPath + "temp" + @"\novel\";
            try
            {
                // 判断文件目录是否存在 
                if (!Directory.Exists(rPath))
                {
                    Directory.CreateDirectory(rPath);
                }
                //如果已经有这个书，就不重复计做了
                if (!File.Exists(rPath + filename))
                {
                    ToUMD todol = new ToUMD();
                    todol.Make(classVo.classname, title, bookVo.book_author, content, bookVo.Oper_time, host, rPath, filename);
                }
            }
            catch (Exception ee)
            {
                ERROR = WapTool.ErrorToString(ee.ToString());
            }
            ResponseFile(rPath + filename, "umd");
        }
        /// <summary>
        /// Builds a PDF with ToPDF from the same fields as the UMD export, but gives it the full
        /// file path instead of folder and name.
        /// </summary>
        public void goPdf()
        {
            //生成一个文件,返回指定文件名,并且把文件下载链接发下去                
            filename = bookVo.id.ToString() + "_" + id + ".pdf";
            string host = Request.ServerVariables["HTTP_HOST"];
            string rPath = Server.MapPath("/");
            if (!rPath.EndsWith("\\")) rPath = rPath + @"\";
            rPath = rPath + "temp" + @"\novel\";
            try
            {
                // 判断文件目录是否存在 
                if (!Directory.Exists(rPath))
                {
                    Directory.CreateDirectory(rPath);
                }
                //如果已经有这个书，就不重复计做了
                if (!File.Exists(rPath + filename))
                {
                    // The constructor only stores the inputs; MakePDF writes the file.
                    ToPDF toPD = new ToPDF(classVo.classname, title, bookVo.book_author, content, bookVo.Oper_time, host, rPath + filename);
                    toPD.MakePDF();
                }
            }
            catch (Exception ee)
            {
                ERROR = WapTool.ErrorToString(ee.ToString());
            }
            ResponseFile(rPath + filename, "pdf");
        }
        /// <summary>
        /// Builds a one-chapter EPUB like the JAR export, then hands it to ResponseFile.
        /// </summary>
        public void goEpub()
        {
            //生成一个文件,返回指定文件名,并且把文件下载链接发下去  
            filename = bookVo.id.ToString() + "_" + id + ".epub";
            string host = Request.ServerVariables["HTTP_HOST"];
            string rPath = Server.MapPath("/");
            if (!rPath.EndsWith("\\")) rPath = rPath + @"\";
            string binPath = rPath + "bin" + @"\";
            rPath = rPath + "temp" + @"\novel\";
            try
            {
                // 判断文件目录是否存在 
                if (!Directory.Exists(rPath))
                {
                    Directory.CreateDirectory(rPath);
                }
                //如果已经有这个书，就不重复计做了
                if (!File.Exists(rPath + filename))
                {
                    Property ppt = new Property();  //书名，作者 
                    ppt.BookName = bookVo.book_title;
                    ppt.Author = bookVo.book_author;
                    ppt.Maker = host;

                    ppt.BookPath = rPath + filename;

                    CChapter ct = new CChapter();
                    ct.Title = title;
                    ct.Content = content;
                    CChapterList lst = new CChapterList();
                    lst.Add(ct);

                    // Server.MapPath("cover") has no leading slash, so the cover folder is
                    // resolved relative to this page's folder, not the site root.
                    EpubParse tp = new EpubParse(ppt, lst, Server.MapPath("cover"));
                    tp.MakeBook();
                }

            }
            catch (Exception ee)
            {
                ERROR = WapTool.ErrorToString(ee.ToString());
            }
            ResponseFile(rPath + filename, "epub");
        }
        public void goChm()
        {
            //生成一个文件,返回指定文件名,并且把文件下载链接发下去
            filename = "生成CHM功能暂时不开放.chm";
            string host = Request.ServerVariables["HTTP_HOST"];
            string rPath = Server.MapPath("/");
            if (!rPath.EndsWith("\\")) rPath = rPath + @"\";
            string binPath = rPath + "bin" + @"\";
            rPath = rPath + "temp" + @"\novel\";
            try
            {
            }
            catch (Exception ee)
            {
                ERROR = WapTool.ErrorToString(ee.ToString());
            }
            ResponseFile(rPath + filename, "chm");
        }
        /// <summary>
        /// Saves the text as an .eml message file; no mail is sent, it only becomes a download.
        /// </summary>
        public void goEml()
        {
            //生成一个文件,返回指定文件名,并且把文件下载链接发下去
            filename = bookVo.id.ToString() + "_" + id + ".eml";


            string host = Request.ServerVariables["HTTP_HOST"];
            string rPath = Server.MapPath("/");
            if (!rPath.EndsWith("\\")) rPath = rPath + @"\";
            rPath = rPath + "temp" + @"\novel\";
            try
            {
                // 判断文件目录是否存在 
                if (!Directory.Exists(rPath))
                {
                    Directory.CreateDirectory(rPath);
                }
                //如果已经有这个书，就不重复计做了
                if (!File.Exists(rPath + filename))
                {
                    MailMessage oMail = new MailMessage();
                    oMail.Subject = title;
                    // Both addresses are built from the Host header. If the result is not a valid
                    // address, MailAddress throws FormatException, which the catch below records
                    // in ERROR.
                    oMail.From = new System.Net.Mail.MailAddress("server@" + Request.ServerVariables["HTTP_HOST"]);
                    oMail.To.Add("myfriends@" + Request.ServerVariables["HTTP_HOST"]);
                    oMail.Body = content;

                    ToEML.SaveToEml(oMail, rPath + filename);
                }

            }
            catch (Exception ee)
            {
                ERROR = WapTool.ErrorToString(ee.ToString());
            }
            ResponseFile(rPath + filename, "eml");
        }
        /// <summary>
        /// Adds a favourites row for the current user, increments the book's collection count, then
        /// redirects to the favourites page with this item as the back link.
        /// </summary>
        public void goFAV()
        {
            string url = "";
            if (id != "0")
            {
                // Keeps vpage and lpage so the favourite reopens the section at the same page
                // position.
                url = "novel/book_view.aspx?siteid=" + siteid + "&amp;classid=" + classid + "&amp;bookid=" + bookid + "&amp;id=" + id + "&amp;vpage=" + vpage + "&amp;lpage=" + lpage;
            }
            else
            {
                url = "novel/book_listsect.aspx?siteid=" + siteid + "&amp;classid=" + classid + "&amp;bookid=" + bookid;
            }
            // Single quotes are doubled so the title and URL fit inside SQL string literals;
            // favtypeid is always 0 here.
            MainBll.UpdateSQL("insert into favdetail (siteid,userid,favtypeid,title,url)values(" + siteid + "," + userid + ",0,'" + bookVo.book_title.Replace("'", "''") + "','" + url.Replace("'", "''") + "')");
            MainBll.UpdateSQL("update wap_novel set collectionnum=collectionnum+1 where siteid=" + siteid + " and id=" + bookid);
            // Response.Redirect ends the response, so Page_Load's VisiteCount step is not reached
            // for fav.
            Response.Redirect(http_start + "bbs/myfav.aspx?siteid=" + siteid + "&classid=" + classid + "&sid=" + sid + "&backurl=" + HttpUtility.UrlEncode(url));
        }
        /// <summary>
        /// Reads a section's stored text from the mapped /novel/ folder plus the given relative
        /// path. On any read failure it returns a message instead of throwing.
        /// </summary>
        public string GetNovel2TXT(string path)
        {
            string fileContent = "";
            try
            {
                //以下是从文件读取的内容
                string vFilename = Server.MapPath("/novel/");
                vFilename = vFilename + path;
                // The true argument makes StreamReader detect the encoding from a byte order mark
                // when one is present.
                using (StreamReader objReader = new StreamReader(vFilename, true))
                {
                    fileContent = objReader.ReadToEnd();
                }
            }
            catch (Exception exp)
            {

                // IndexOf returns 1 for "00" and 4 for "01", both above 0, so those two levels see
                // the first line of the exception. A level such as "03" gets -1 and sees the
                // generic message.
                if ("|00|01|".IndexOf(userVo.managerlvl) > 0)
                {
                    fileContent = "以下信息只有管理员才能看到：<br/>" + WapTool.ErrorToString(exp.ToString().Split('\n')[0]);
                }
                else
                {
                    fileContent = "未能找到此书对应的存储文件！或没有权限读起！请联系管理员更正此书。";
                }
            }
            return fileContent;
        }
        
    }
}
