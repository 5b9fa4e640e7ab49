/*
 * Appends text to an existing novel section's text file. Page_Load checks the manager level, then
 * loads the book named by bookid and confirms it belongs to the current site. For action "gomod"
 * it loads the section named by id, reads the section's current text through GetNovel2TXT and
 * joins the posted book_content onto it. When something was posted and no read error was recorded,
 * it rewrites the file through SaveNovel2TXT and updates the section record. Both file helpers
 * report failures through the shared ERROR field, so a failed read blocks the later save. INFO
 * carries the outcome to the page.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using BralaRia.ClassManager;
using BralaRia.ClassManager.Model;
using BralaRia.ClassManager.BLL;
using BralaRia.ClassManager.Tool;
using System.Collections.Generic;
using System.IO;


namespace BralaRia.WebSite.novel
{
    public partial class admin_WAPadd3_add : PageWap
    {
        //读取系统配置参数
        private string InstanceName = PubConstant.GetAppString("InstanceName");
        public string KL_CheckIPTime = PubConstant.GetAppString("KL_CheckIPTime");//是否启动防采集
        public System.Collections.Generic.List<class_Model> classList = new List<class_Model>();
        //字段变量
        public string action = "";
        public string page = "";
        public string INFO = "";
        public string ERROR = "";//错误信息
        public string bookid="";
        public string book_content = "";
        public string id = "";
        public string dostate = "续传";
        /// <summary>
        /// Starts as an empty model so the property assignments in Page_Load work even when id is
        /// not numeric and nothing is loaded.
        /// </summary>
        public wap_novel_sections_Model vo = new wap_novel_sections_Model();
        public wap_novel_Model bookVo = new wap_novel_Model();
        public List<wap_novel_volume_Model> listVo = null;
        protected void Page_Load(object sender, EventArgs e)
        {
            // Runs before any request value is read; the allowed manager levels are passed as
            // pipe-delimited codes.
            IsCheckManagerLvl("|00|01|03|", classVo.adminusername, GetUrlQueryString());
            action = GetRequestValue("action");
            wap_novel_BLL bll = new wap_novel_BLL(InstanceName);
            bookid = GetRequestValue("bookid");
            if (WapTool.IsNumeric(bookid))
            {
                bookVo = bll.GetModel(long.Parse(bookid));
                // siteid is compared as text, so a book that exists but belongs to another site
                // gets the same tip as a missing one.
                if (null == bookVo || bookVo.siteid.ToString() != siteid)
                {
                    ShowTipInfo("请先返回书本管理选择一本书，才能续传目录章节！(在书籍列表中，书本对应的行，点击【目录】)", "novel/admin_userlistwap.aspx?siteid=" + siteid + "&amp;classid=" + classid);
                }
            }
            id = GetRequestValue("id");//获取主键id
            if (action == "gomod")
            {
                wap_novel_sections_BLL infobll = new wap_novel_sections_BLL(InstanceName);
                if (WapTool.IsNumeric(id))
                {
                    dostate = "续传";
                    vo = infobll.GetModel(long.Parse(id));
                    if (null == vo || vo.Siteid.ToString() != siteid)
                    {
                        ShowTipInfo("无效目录章节ID", "");
                    }
                    // ContentURL is stored relative to the /novel/ folder. On a read failure the
                    // text stays empty and ERROR is set.
                    book_content = GetNovel2TXT("/novel/" + vo.ContentURL);
                }
                vo.BookId = long.Parse(bookid);
                vo.AddTime = DateTime.Now;
                // The old and new text are joined with a [br] marker. For example, stored "abc"
                // plus posted "def" gives "abc[br]def".
                book_content = book_content + "[br]" + Request.Form.Get("book_content");
                // The count covers the whole joined text, marker included, so the example above
                // stores 10.
                vo.CharNum = book_content.Length;
                try
                {
                    // Tests the raw posted field rather than the joined text, which is never empty
                    // because of the [br] marker.
                    if (String.IsNullOrEmpty(Request.Form.Get("book_content")))
                    {
                        INFO = "NULL";
                    }
                    else
                    {
                        // A non-empty ERROR here means the read failed, so saving is skipped and
                        // the file is not replaced by only the marker and the new text.
                        if (WapTool.IsNumeric(id) && ERROR == "")
                        {
                            // Passing the existing ContentURL makes SaveNovel2TXT rewrite that
                            // file in place and return an empty path, so the stored ContentURL
                            // stays unchanged.
                            SaveNovel2TXT(book_content, vo.ContentURL);
                            //修改信息
                            infobll.Update(vo);
                            INFO = "UPOK";
                        }
                    }
                }
                catch (Exception ex)
                {
                    ERROR = WapTool.ErrorToString(ex.ToString());
                }
            }
        }
        #region 读取小说内容
        public string GetNovel2TXT(string path)
        {
            string str = "";
            try
            {
                string serverpath = Server.MapPath("/");
                serverpath = serverpath + path;
                // The second argument lets the reader detect the file's encoding from a byte order
                // mark.
                StreamReader sr = new StreamReader(serverpath, true);
                str = sr.ReadToEnd();
                sr.Close();
            }
            catch (Exception ex)
            {
                ERROR = WapTool.ErrorToString(ex.ToString());
            }
            return str;
        }
        #endregion
        #region 保存小说内容到文本
        /// <summary>
        /// 保存到文本
        /// </summary>
        /// <param name="content">文本内容</param>
        /// <param name="savepath">已有文本的相对路径，为空时新建文本</param>
        /// <returns>新建文本的相对路径("upload/站点ID/日期/用户ID_书本ID_时分秒随机数.txt")，未新建时为空</returns>
        public string SaveNovel2TXT(string content, string savepath)
        {
            string relativePath = "";
            string serverpath = "";
            string FileName = "";
            string absolutePath = "";
            try
            {

                // An empty savepath means a new file. With userid 5, bookid 12, time 14:03:07 and
                // random 457, the name is "5_12_140307457.txt"; Next(100, 999) yields 100 to 998.
                if (savepath == "")
                {
                    serverpath = Server.MapPath("upload/" + siteid + "/" + WapTool.GetDatePathString());
                    if (!System.IO.Directory.Exists(serverpath))
                    {
                        System.IO.Directory.CreateDirectory(serverpath);
                    }

                    Random ran = new Random();
                    FileName = userid + "_" + bookid + "_" + DateTime.Now.ToString("HHmmss") + ran.Next(100, 999).ToString() + ".txt";

                    relativePath = "upload/" + siteid + "/" + WapTool.GetDatePathString() + FileName;

                    absolutePath = serverpath + "/" + FileName;
                }
                else
                {
                    absolutePath = Server.MapPath(savepath);

                    // The old file is removed first, so the Append mode below starts a fresh file
                    // instead of adding to the old text.
                    if (File.Exists(absolutePath))
                    {
                        File.Delete(absolutePath);
                    }
                }

                // Append mode creates the file when it does not exist.
                System.IO.FileStream fs = new System.IO.FileStream(absolutePath, System.IO.FileMode.Append, System.IO.FileAccess.Write);

                System.IO.StreamWriter sw = new System.IO.StreamWriter(fs);
                sw.WriteLine(content);
                sw.Flush();
                sw.Close();
                fs.Close();

            }
            catch (Exception ex)
            {
                ERROR = WapTool.ErrorToString(ex.ToString());
                // ERROR is recorded and then the exception is rethrown, so Page_Load's catch
                // handles the same failure.
                throw;
            }

            // Stays empty when an existing file was rewritten.
            return relativePath;
        }
        #endregion
    }
}
