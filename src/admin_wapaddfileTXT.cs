/*
 * Imports uploaded .txt files as new chapter sections of one book. Page_Load first checks manager
 * rights and confirms that the book belongs to the current site, then loads the book's volumes.
 * When action is gomod, it walks every posted file. Each file is checked against the site's space
 * and file-size limits, decoded with the requested encoding, and joined with [br] line markers.
 * The text is then passed through ToHtm, written to disk by SaveNovel2TXT and stored as a section
 * row. Results leave the handler through the public INFO, ERROR, bookVo and listVo fields, and
 * filecount is shared with SaveNovel2TXT to vary file names within one request.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Text;
using System.IO;
using BralaRia.ClassManager.BLL;
using BralaRia.ClassManager.Model;
using BralaRia.ClassManager.Tool;
using BralaRia.WebSite.ExUtility;
using BralaRia.ClassManager;


namespace BralaRia.WebSite.novel
{
    public class admin_wapaddfileTXT : PageWap
    {
        /// <summary>
        /// Database instance name handed to every BLL constructor in this page.
        /// </summary>
        private string InstanceName = PubConstant.GetAppString("InstanceName");
        public string KL_NotDownAndUpload = PubConstant.GetAppString("KL_NotDownAndUpload");
        #region 全局变量

        public List<class_Model> classList = new List<class_Model>();
        public string action = "";
        public string id = "";
        public string page = "";
        public string INFO = "";
        public string ERROR = "";
        public string whickOK = "";
        public string toclassid = "";
        public string smalltypeid = "";
        public string book_title = "";
        public string book_content = "";
        public string book_author = "";
        public string book_pub = "";
        public string nextPage = "0";
        public string book_img = "";
        public string swidth = "";
        public string sheight = "";
        public int num = 1;
        public string bookid = "";
        /// <summary>
        /// Default text encoding; the gomod branch replaces it with the encodetxt request value.
        /// </summary>
        public string encodetxt = "GB2312";
        /// <summary>
        /// One-based index of the file being processed, read by SaveNovel2TXT when it builds the
        /// file name.
        /// </summary>
        public int filecount = 0;
        /// <summary>
        /// A single section model reused for every uploaded file; each field is assigned again
        /// before each Add.
        /// </summary>
        public wap_novel_sections_Model vo = new wap_novel_sections_Model();
        public wap_novel_Model bookVo = new wap_novel_Model();
        /// <summary>
        /// Volumes of the current book, null until Page_Load fills it.
        /// </summary>
        public List<wap_novel_volume_Model> listVo = null;
        #endregion
   
        protected void Page_Load(object sender, EventArgs e)
        {              
            #region 不可变的全局变量
            action = GetRequestValue("action");
            page = GetRequestValue("page");
            toclassid = classid;
            #endregion
            // The rights check runs before any request data is used.
            CheckManagerLvl("03",  classVo.adminusername, GetUrlQueryString()); 
            if (KL_VERSION == "3")
            {
                CheckFunction("nov", 3);
            }
            if (GetRequestValue("num") != "")
            {
                num = int.Parse(GetRequestValue("num"));
            }
            
            smalltypeid = GetRequestValue("smalltypeid");
            if (smalltypeid == "") smalltypeid = "0";
            wap_novel_BLL novBll = new wap_novel_BLL(InstanceName);
            bookid = GetRequestValue("bookid");
            // The book is only looked up when bookid is numeric; a missing book or one from
            // another site shows a tip pointing back to the book list.
            if (BralaRia.ClassManager.Tool.WapTool.IsNumeric(bookid))
            {
                bookVo = novBll.GetModel(long.Parse(bookid));
                if (bookVo == null || bookVo.siteid.ToString() != siteid)
                {
                    ShowTipInfo("请先返回书本管理选择一本书，才能添加目录章节！(在书籍列表中，书本对应的行，点击【目录】)", "novel/admin_userlistwap.aspx?siteid=" + siteid + "&amp;classid=" + classid);
                }
            }
            wap_novel_volume_BLL volBll = new wap_novel_volume_BLL(InstanceName);
            // Loads up to 100 volumes ordered by orderNum; a non-numeric bookid is replaced by 0
            // so the filter stays numeric.
            listVo = volBll.GetListVo(100, 1, " siteid=" + siteid + " and  bookid=" + (BralaRia.ClassManager.Tool.WapTool.IsNumeric(bookid) ? bookid : "0"), "*", "orderNum", 100, 0);
           
            if (action == "gomod")
            {
                try
                {
                  
                    encodetxt = GetRequestValue("encodetxt");
                    string fpath = ""; string filename = ""; string img = ""; long fsize = 0;
                    string filetype = ""; string tswidth; string tsheight; long skey = 0; long countSize = 0;

                  
                    this.KL_NotDownAndUpload += BralaRia.ClassManager.Tool.WapTool.KL_NotDownAndUpload_SYS;


                    System.Web.HttpFileCollection files = HttpContext.Current.Request.Files;
                    for (int i = 0; i < files.Count; i++)
                    {
                        // Records the one-based position of this file for SaveNovel2TXT's file
                        // name.
                        filecount = i + 1;
                        System.Web.HttpPostedFile thefile = files[i];
                        // The name is lowercased first, so both the extension test and the derived
                        // title are lowercase: "Chapter1.TXT" gives extension ".txt" and title
                        // "chapter1".
                        FileInfo finfo = new FileInfo(thefile.FileName.ToLower());
                        filename = finfo.Extension;
                        filetype = BralaRia.ClassManager.Tool.WapTool.filePathFilter(filename);
                        img = BralaRia.ClassManager.Tool.WapTool.filePathFilter(finfo.Name);
                        // Size in whole KB by integer division, e.g. 1500 bytes gives 1; countSize
                        // accumulates across all files in the request.
                        fsize = thefile.InputStream.Length / 1024;
                        countSize += fsize;
                        // Space already used plus everything uploaded so far in this request; it
                        // is compared below with sitespace multiplied by 1024.
                        long usersite = Convert.ToInt64(siteVo.myspace) + countSize;
                        Random rd = new Random();
                        r = rd.Next(5000, 99999).ToString();
                        // A non-txt file stops the whole loop; files saved earlier in the loop
                        // stay saved.
                        if ("txt" != filetype.Replace(".", "").ToLower())
                        {
                            INFO = "EXTERR";
                            break;
                        }
                        // NOTSPACE and MAXFILE do not stop reading; they only make the save branch
                        // below skip, and because INFO is not reset per file, later files skip as
                        // well.
                        if (usersite > Convert.ToInt64(siteVo.sitespace) * 1024)
                        {
                            INFO = "NOTSPACE";

                        }
                        else if (fsize > Convert.ToInt64(siteVo.MaxFileSize))
                        {
                            INFO = "MAXFILE";

                        }
                        book_title = img.Replace(filetype, "");
                        StringBuilder txt = new StringBuilder();
                        // Encoding.GetEncoding throws for an unknown name, which lands in the
                        // outer catch with the text in ERROR.
                        Encoding encptxt = Encoding.GetEncoding(encodetxt);
                        using (StreamReader sr = new StreamReader(thefile.InputStream, encptxt))
                        {
                            string line;
                            while ((line = sr.ReadLine()) != null)
                            {
                                // Every line gets a trailing [br], e.g. "a\r\nb" becomes
                                // "a[br]b[br]" before ToHtm.
                                txt = txt.Append(line + "[br]");
                            }
                            sr.Close();
                            book_content = ToHtm(txt.ToString());
                            line = "";
                        }



                        // Only an empty INFO (first file) or OK (previous file saved) lets this
                        // file be saved.
                        if (INFO != "" && INFO != "OK")
                        {
                        }
                        else
                        {
                            // A file named just ".txt" leaves an empty title and yields NULL.
                            if (book_title.Trim().Length < 1)
                            {
                                INFO = "NULL";
                            }
                            else
                            {
                                vo.Siteid = siteVo.siteid;
                                // long.Parse throws when bookid, VolumeId or needMoney is missing
                                // or non-numeric, which ends the loop through the catch below.
                                vo.BookId = long.Parse(bookid);
                                vo.VolumeId = long.Parse(GetRequestValue("VolumeId"));
                                vo.needMoney = long.Parse(GetRequestValue("needMoney"));
                                vo.SectionTitle = book_title;
                                if (vo.SectionTitle.Length > 50)
                                    vo.SectionTitle = vo.SectionTitle.Substring(0, 50);
                                vo.ischeck =siteVo.isCheck;
                                vo.AddTime = DateTime.Now;
                                // The character count is taken from the converted content, so [br]
                                // markers and any ToHtm changes are included.
                                vo.CharNum = book_content.Length;
                                // The text file is written before the row is inserted, and the row
                                // stores the relative path that SaveNovel2TXT returns.
                                vo.ContentURL = SaveNovel2TXT(book_content, "");
                                vo.rank = 0;
                                wap_novel_sections_BLL k = new wap_novel_sections_BLL(InstanceName);
                                long sectionid = k.Add(vo);
                                INFO = "ADDOK";
                                // Rank is set to the new section id so new sections sort in
                                // insertion order until ranks are edited.
                                MainBll.UpdateSQL("update wap_novel_sections set rank=" + sectionid + " where SectionId=" + sectionid + "");
                                // Adds the chapter length to the book's total, stamps the update
                                // time and stores a link to the new section; the title's single
                                // quotes are doubled for the SQL literal, and [sid] is kept as
                                // literal text.
                                MainBll.UpdateSQL("update wap_novel set charnum=charnum+ " + book_content.Length + ",lastupdatetime=getdate(),lastupdatebook='<a href=\"" + http_start + "novel/book_view.aspx?siteid=" + siteid + "&amp;classid=" + classid + "&amp;bookid=" + vo.BookId + "&amp;id=" + sectionid + "&amp;sid=[sid]\">" + ToHtm(vo.SectionTitle).Replace("'", "''") + "</a>' where id=" + bookid);

                                // INFO ends as OK so the next file passes the check above; the
                                // ADDOK value is overwritten.
                                INFO = "OK";

                                book_content = "";
                                book_title = "";

                            }


                        }


                    }

                }
                catch (Exception ex)
                {
                    // ERROR gets the full exception text; files saved before the failure remain.
                    ERROR = ex.ToString();
                }
            }
        }

        /// <summary>
        /// With an empty savepath, writes content to a new file under upload/{siteid}/{date path}
        /// and returns that relative URL; otherwise overwrites the mapped savepath and returns an
        /// empty string.
        /// </summary>
        public string SaveNovel2TXT(string content, string savepath)
        {
            string tempurl = "";
            string fullpath = "";
            string fname = "";
            string getvirpath = "";

            try
            {
                if (savepath == "")
                {
                    fullpath = Server.MapPath("upload/" + siteid + "/" + BralaRia.ClassManager.Tool.WapTool.GetDatePathString());
                    if (!Directory.Exists(fullpath))
                    {
                        Directory.CreateDirectory(fullpath);
                    }
                    Random d = new Random();
                    // Example: userid 12, bookid 34 at 09:05:07, random 517 and filecount 2 give
                    // "12_34_0905075172.txt".
                    fname = userid + "_" + bookid + "_" + System.DateTime.Now.ToString("HHmmss") + d.Next(100, 999).ToString() + filecount + ".txt";

                    tempurl = "upload/" + siteid + "/" + BralaRia.ClassManager.Tool.WapTool.GetDatePathString() + fname;
                    getvirpath = fullpath + "/" + fname;
                }
                else
                {
                    getvirpath = Server.MapPath(savepath);

                    if (File.Exists(getvirpath))//检查文件是否存在，如果存在则删除     
                    {
                        File.Delete(getvirpath);
                    }
                }

                // FileMode.Append creates the file when it is missing; in the savepath branch the
                // earlier delete makes it start empty.
                FileStream fs = new FileStream(getvirpath, FileMode.Append, FileAccess.Write);
                //写入指定的值 
                StreamWriter sw = new StreamWriter(fs);
                sw.WriteLine(content);
                sw.Flush();
                sw.Close();
                fs.Close();




            }
            catch (Exception ex)
            {
                ERROR = BralaRia.ClassManager.Tool.WapTool.ErrorToString(ex.ToString());
                // Rethrows so Page_Load's catch replaces ERROR with the full exception text.
                throw;
            }
            return tempurl;
        }



    }
}
