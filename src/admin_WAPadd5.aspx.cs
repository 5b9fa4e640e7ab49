/*
 * Takes a novel chapter submission and saves it. A flag in the class settings decides which access
 * check runs. On a "gomod" request the code finds or creates the book by title and then the volume
 * by name. It writes the chapter text to a text file under upload/ and inserts a section row that
 * points to that file. The book id and volume id pass through the bookid and VolumeId fields into
 * the section record, so the book step must run before the volume step, and both before the
 * section insert. Results go to INFO (REPEAT, NULL or ADDOK) and ERROR for the page to show.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.IO;
using BralaRia.ClassManager.Model;
using BralaRia.ClassManager.BLL;
using BralaRia.ClassManager.Tool;
using BralaRia.ClassManager;

namespace BralaRia.WebSite.novel
{
    public class admin_WAPadd5 : PageWap
    {
        //首先要得到配置文件中数据库连接实例的名称
        private string InstanceName = PubConstant.GetAppString("InstanceName");
        public string KL_CheckIPTime = PubConstant.GetAppString("KL_CheckIPTime");
        public List<class_Model> classList = new List<class_Model>();
        public string action = "";
        public string page = "";
        public string INFO = "";
        public string ERROR = "";
        /// <summary>
        /// bookid and VolumeId start as "0" and are later read with long.Parse, so with no book
        /// title or volume name the section is stored under id 0.
        /// </summary>
        public string bookid = "0";
        public string VolumeId = "0";
        public string book_content = "";
        public string id = "";
        public string dostate ="";
        public string goback ="";
        public string rank ="";

        public wap_novel_sections_Model vo = new wap_novel_sections_Model();
        public wap_novel_sections_Model Svo = null;
        public wap_novel_Model bookVo = new wap_novel_Model();

        public wap_novel_volume_Model volumeVo = new wap_novel_volume_Model();
        public List<wap_novel_volume_Model> listVo = null;

        protected void Page_Load(object sender, EventArgs e)
        {
            goback = GetRequestValue("goback");
            //验证后台管理员权限
            String chaoceXin = WapTool.getArryString(classVo.smallimg, '|', 3);
            if (chaoceXin != "1")
            {
                IsCheckManagerLvl("|00|01|03|", classVo.adminusername, GetUrlQueryString());
            }
            else
            {
                IsLogin(userid, "novel/book_list.aspx?siteid=" + siteid + "&classid=" + classid);
            }

            action = GetRequestValue("action");

            //得到分类列表
            wap_novel_BLL BookMainBll = new wap_novel_BLL(InstanceName);
            class_BLL classMainBll = new class_BLL(InstanceName);
            // The class list is filled on every request, not just on gomod: it holds this site's
            // classes whose path matches novel/index.aspx.
            classList = classMainBll.GetFromPathList(long.Parse(siteid),  "novel/index.aspx");

            if (action == "gomod")
            {
                // The posted target column must equal the current classid; otherwise a tip
                // pointing back to the book list is shown.
                if (GetRequestValue("toclassid") != classid)
                {
                    ShowTipInfo("栏目ID：" + GetRequestValue("toclassid") + "还没有开放会员投稿。请尝试选择默认的第一个栏目。", "novel/book_list.aspx?siteid=" + siteid + "&classid=" + classid);
                }
                string book_title = GetRequestValue("book_title"); ;
                if (book_title.Trim() != "")
                {
                    // The book is looked up by exact title within the site, with single quotes
                    // doubled for the SQL literal. If a book is found it is reused, so chapters
                    // sent with the same title go under one book id.
                    bookVo = BookMainBll.GetModel(" siteid=" + siteid + " and book_title='" + book_title.Replace("'", "''") + "'");
                    if (bookVo != null)
                    {
                        bookid = bookVo.id.ToString();
                    }
                    else
                    {
                        // A new book is built from form fields. Each counter goes through
                        // long.Parse, so a missing or non-numeric counter throws here, outside the
                        // try block further down.
                        bookVo = new wap_novel_Model();
                        bookVo.siteid = siteVo.siteid;
                        bookVo.book_classid = long.Parse(GetRequestValue("toclassid"));
                        bookVo.book_title = GetRequestValue("book_title");
                        // Titles longer than 50 characters are cut to their first 50 before
                        // insert, e.g. a 60-character title keeps characters 1 to 50.
                        if(bookVo.book_title.Length>50)bookVo.book_title=bookVo.book_title.Substring(0,50);
                        bookVo.book_author = GetRequestValue("book_author");
                        bookVo.book_img = GetRequestValue("book_img");
                        bookVo.book_info = GetRequestValue("book_info");
                        bookVo.Protagonists = GetRequestValue("Protagonists");
                        bookVo.Process = GetRequestValue("Process");
                        bookVo.Nature = GetRequestValue("Nature");
                        bookVo.Authorized = GetRequestValue("Authorized");
                        bookVo.book_click = long.Parse(GetRequestValue("book_click"));
                        bookVo.book_re = long.Parse(GetRequestValue("book_re"));
                        bookVo.MonthClick = long.Parse(GetRequestValue("MonthClick"));
                        bookVo.WeekClick = long.Parse(GetRequestValue("WeekClick"));
                        bookVo.DayClick = long.Parse(GetRequestValue("DayClick"));
                        bookVo.FlowerClick = long.Parse(GetRequestValue("FlowerClick"));
                        bookVo.EggClick = long.Parse(GetRequestValue("EggClick"));
                        bookVo.FirstIssue = long.Parse(GetRequestValue("FirstIssue"));
                        bookVo.Star = GetRequestValue("Star");
                        bookVo.Oper_userid = userVo.userid;
                        bookVo.Oper_time = DateTime.Now;
                        bookVo.LastUpdateTime = DateTime.Now;
                        bookVo.LastClickTime = DateTime.Now;
                        bookVo.ischeck = siteVo.isCheck;
                        // Add returns the new book id, kept as a string in bookid for the volume
                        // and section steps.
                        bookid = BookMainBll.Add(bookVo).ToString();
                    }
                }
                string volumename = GetRequestValue("volumename");
                if (volumename.Trim() != "")
                {
                    wap_novel_volume_BLL MainBll = new wap_novel_volume_BLL(InstanceName);
                    // The volume lookup is limited to this site and the book id resolved above;
                    // when no book title was sent, bookid is still "0" here.
                    volumeVo = MainBll.GetModel("siteid=" + siteid + " and bookid=" + bookid + " and volumename='" + volumename.Replace("'", "''") + "'");
                    if (volumeVo != null)
                    {
                        VolumeId = volumeVo.VolumeId.ToString();
                    }
                    else
                    {
                        volumeVo = new wap_novel_volume_Model();
                        volumeVo.SiteId = siteVo.siteid;
                        volumeVo.VolumeName = volumename;
                        // Newly created volumes are given OrderNum 0.
                        volumeVo.OrderNum = 0;
                        volumeVo.BookId =long.Parse(bookid);
                        VolumeId = MainBll.Add(volumeVo).ToString();
                    }
                }

                wap_novel_sections_BLL MainBll1 = new wap_novel_sections_BLL(InstanceName);
                rank = GetRequestValue("rank");
                // A non-numeric rank becomes "0". A rank of "0" leaves the section's rank unset,
                // so it can be set to the new id after the insert.
                if(WapTool.IsNumeric(rank)!=true)rank = "0";
                if(rank!="0"){
                    vo.rank = long.Parse(rank);
                }
                vo.Siteid =siteVo.siteid;
                vo.BookId = long.Parse(bookid);
                vo.VolumeId = long.Parse(VolumeId);
                vo.SectionTitle = GetRequestValue("SectionTitle");
                if(vo.SectionTitle.Length>50)vo.SectionTitle=vo.SectionTitle.Substring(0,50);
                vo.ischeck = siteVo.isCheck;
                vo.AddTime = DateTime.Now;
                vo.needMoney = long.Parse(NumberOrZero(GetRequestValue("needMoney")));

                    // The chapter body is read straight from the posted form and passed through
                    // ToHtm. Its length becomes CharNum and is later added to the book's charnum.
                    book_content = ToHtm(Page.Request.Form.Get("book_content"));
                    vo.CharNum = book_content.Length;
                String cc = WapTool.getArryString(classVo.smallimg, '|', 4);
                // The item at index 4 of the same setting works as a switch: "1" skips the
                // duplicate check. Otherwise, a section with the same title in the same book sets
                // INFO to REPEAT, and nothing is saved.
                if(cc!="1")//查看是否重复
                {
                    Svo = MainBll1.GetModel(" siteid=" + siteid + " and BookId=" + vo.BookId + " and SectionTitle='" + vo.SectionTitle.Replace("'", "''") + "'");
                    if (Svo != null)
			        {
				        INFO = "REPEAT";
			        }
                }
                try
                {
                    // An empty book title or a blank section title gives NULL. This test comes
                    // before the INFO check, so NULL replaces an earlier REPEAT.
                    if (book_title == "" || vo.SectionTitle.Trim() == "")
                    {
                        INFO = "NULL";
                    }
                    else
                    {
                        if (INFO == "")
                        {
                            // The file is written first so its relative path can go into
                            // ContentURL before the row is inserted. If SaveNovel2TXT throws, it
                            // rethrows, no row is added, and ERROR holds the message.
                            vo.ContentURL = SaveNovel2TXT(book_content, "");//保存到文件夹
                            //执行添加操作
                            long id = MainBll1.Add(vo);
                            INFO = "ADDOK";
                            // When no rank was sent, the new section's rank is set to its own id;
                            // for example, SectionId 88 gets rank 88.
                            if(rank=="0")
                                MainBll.UpdateSQL("update wap_novel_sections set rank="+id+" where SectionId="+id+"");
                            // Adds the chapter length to the book's charnum and stamps
                            // lastupdatetime with the database clock. It also stores an HTML link
                            // to the new chapter, with an [sid] placeholder and the section
                            // title's quotes doubled for the SQL literal.
                            MainBll.UpdateSQL("update wap_novel set charnum=charnum+ " + book_content.Length + ",lastupdatetime=getdate(),lastupdatebook='<a href=\"" + http_start + "novel/book_view.aspx?siteid=" + siteid + "&amp;classid=" + classid + "&amp;bookid=" + vo.BookId + "&amp;id=" + id + "&amp;sid=[sid]\">" + ToHtm(vo.SectionTitle).Replace("'", "''") + "</a>' where id=" + bookid);
                        }
                    }
                }
                catch (Exception err)
                {
                    ERROR = WapTool.ErrorToString(err.ToString());
                }
            }
        }
        //读取指定文件内容
        public string GetNovel2TXT(string path)
        {
            // Returns an empty string when reading fails, with the error text left in ERROR.
            string content = "";
            try
            {
                //得到物理文件地址及路径
                string fileStr = Server.MapPath("/");
                // The path is appended to the site's physical root, which suits the relative
                // "upload/..." values that SaveNovel2TXT returns.
                fileStr = fileStr + path;
                StreamReader f;
                // The true argument lets StreamReader detect the encoding from a byte order mark.
                f = new StreamReader(fileStr, true);
                content = f.ReadToEnd();
                f.Close();

            }
            catch (Exception err)
            {
                ERROR = WapTool.ErrorToString(err.ToString());
            }
            return content;
        }
        //保存小说文件,文件保存在upload/siteid/日期目录/userid_bookid_HHmmss随机数.txt
        public string SaveNovel2TXT(string content, string savepath)
        {
            string outFilePath = "";
            string outFileName = "";
            string outFileSrc = "";
            try
            {
                // With an empty savepath a new file is made under upload/siteid/ plus the date
                // path, and the folder is created if it is missing.
                if (savepath == "")
                {
                    outFilePath = Server.MapPath("upload/" + siteid + "/" + WapTool.GetDatePathString()) + "";
                    if (!Directory.Exists(outFilePath))
                    {
                        Directory.CreateDirectory(outFilePath);
                    }
                    //默认得到一个动态文件名，包括不同会员和时间
                    Random ran = new Random();
                    // For example, userid 12 and bookid 7 at 14:03:09 with random 345 give
                    // 12_7_140309345.txt. Random.Next(100, 999) returns 100 to 998.
                    outFileName = userid + "_" + bookid + "_" + DateTime.Now.ToString("HHmmss") + ran.Next(100, 999) + ".txt";
                    // The date path is joined straight to the file name with no separator added
                    // here. This relative form is the value returned for ContentURL, while
                    // savepath holds the physical path used for writing.
                    outFileSrc = "upload/" + siteid + "/" + WapTool.GetDatePathString() + "" + outFileName;
                    savepath = outFilePath + "/" + outFileName;
                }
                else
                {
                    // With a given savepath, an existing file is deleted so the Append mode below
                    // starts from an empty file. In this branch the method returns an empty
                    // string, because outFileSrc stays unset.
                    savepath = Server.MapPath(savepath);
                    if (File.Exists(savepath))
                    {
                        File.Delete(savepath);
                    }
                }

                //得到物理文件地址及路径
                FileStream fs1;
                // FileMode.Append creates the file when it does not exist.
                fs1 = new FileStream(@savepath, FileMode.Append, FileAccess.Write);//以追加方式打开文件 
                StreamWriter f1;
                f1 = new StreamWriter(fs1);
                // WriteLine adds a line terminator after the content.
                f1.WriteLine(content);
                f1.Flush();
                f1.Close();
                fs1.Close();

            }
            catch (Exception err)
            {
                ERROR = WapTool.ErrorToString(err.ToString());
                // Rethrowing after ERROR is set lets the caller's catch skip the section insert.
                throw;
            }
            return outFileSrc;
        }
    }
}
