/*
 * Adds or edits one novel chapter for a book on the current site. Page_Load resolves the book from
 * bookid. When id is numeric it switches to edit mode and loads the chapter and its stored text
 * through GetNovel2TXT. It also fetches the book's volumes for the form. On action gomod it fills
 * the chapter model from the request and writes the text to a .txt file with SaveNovel2TXT before
 * calling Update or Add, so a failed file write skips the database call. After an add it sets the
 * chapter's rank and updates the book's character count and latest-chapter link.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;


namespace BralaRia.WebSite.novel
{
    public partial class admin_WAPadd3 : PageWap
    {
        /// <summary>
        /// Name of the data instance passed to every BLL created on this page.
        /// </summary>
        string InstanceName = BralaRia.ClassManager.PubConstant.GetAppString("InstanceName");
        public string KL_CheckIPTime = BralaRia.ClassManager.PubConstant.GetAppString("KL_CheckIPTime");

        public List<BralaRia.ClassManager.Model.class_Model> classList = new List<BralaRia.ClassManager.Model.class_Model>();
        public string action = "";//操作
        public string page = "";

        public string INFO = "";
        public string ERROR = "";

        public string bookid = "";
        public string book_content = "";
        public string id = "";
        /// <summary>
        /// Form label; it becomes 修改 when a numeric id puts the page in edit mode.
        /// </summary>
        public string dostate = "添加";

        /// <summary>
        /// Raw rank from the request; it is normalised to "0" when missing or non-numeric, and "0"
        /// later means the rank is set to the new section id.
        /// </summary>
        public string rank = "";

        /// <summary>
        /// Chapter being added or edited; in edit mode it is the loaded row, so fields that gomod
        /// does not set keep their stored values.
        /// </summary>
        public BralaRia.ClassManager.Model.wap_novel_sections_Model vo = new BralaRia.ClassManager.Model.wap_novel_sections_Model();
        public BralaRia.ClassManager.Model.wap_novel_Model bookVo = new BralaRia.ClassManager.Model.wap_novel_Model();

        public List<BralaRia.ClassManager.Model.wap_novel_volume_Model> listVo = null;

        protected void Page_Load(object sender, System.EventArgs e)
        {
            #region 用户
            // Called with the allowed level list before anything else is loaded.
            IsCheckManagerLvl("|00|01|03|", classVo.adminusername, GetUrlQueryString());
            action = this.GetRequestValue("action");//操作
            #endregion
            #region 书本，判断书得ID是否存在

            BralaRia.ClassManager.BLL.wap_novel_BLL bookBLL = new BralaRia.ClassManager.BLL.wap_novel_BLL(InstanceName);
            bookid = this.GetRequestValue("bookid");//获取书本ID
            // A non-numeric bookid becomes "0", which still flows into the volume query and, on
            // save, into vo.BookId.
            if (BralaRia.ClassManager.Tool.WapTool.IsNumeric(bookid) ==true)
            {
                bookVo = bookBLL.GetModel(long.Parse(bookid));
                // A book that belongs to another site gets the same tip as a missing one.
                if (bookVo == null || bookVo.siteid.ToString() != siteid)
                {
                    ShowTipInfo("请先返回书本管理选择一本书，才能添加目录章节！(在书籍列表中，书本对应的行，点击【目录】)", "novel/admin_userlistwap.aspx?siteid=" + siteid + "&amp;classid=" + classid);
                }
            }
            else
            {
                bookid = "0";
            }
            #endregion

            #region 文章，判断文章ID是否存在
            BralaRia.ClassManager.BLL.wap_novel_sections_BLL bll = new BralaRia.ClassManager.BLL.wap_novel_sections_BLL(InstanceName);
            id = this.GetRequestValue("id");//获取章节ID
            // A numeric id means edit mode; anything else, including empty, means add.
            if (BralaRia.ClassManager.Tool.WapTool.IsNumeric(id) == true)
            {
                dostate = "修改";
                vo = bll.GetModel(long.Parse(id));
                if (vo == null || vo.Siteid.ToString() != siteid)
                {
                    ShowTipInfo("无效目录章节ID", "");
                }
                // A stored ContentURL is relative to the novel folder, so the read path is
                // prefixed with /novel/.
                book_content = GetNovel2TXT("/novel/" + vo.ContentURL);
            }
            #endregion
            #region 取得分卷
            BralaRia.ClassManager.BLL.wap_novel_volume_BLL volumeBll = new BralaRia.ClassManager.BLL.wap_novel_volume_BLL(InstanceName);
            // Up to 100 volumes for this site and book, ordered by orderNum, for the volume
            // picker.
            listVo = volumeBll.GetListVo(100, 1, " siteid="+siteid + " and  bookid=" + bookid, "*", "orderNum", 100, 0);
            #endregion

            #region 添加与修改操作
            if (action == "gomod")
            {
                rank= GetRequestValue("rank");

                #region 获取里面得值
                // Example: rank "abc" becomes "0" and vo.rank is left unchanged; rank "7" sets
                // vo.rank to 7.
                if (BralaRia.ClassManager.Tool.WapTool.IsNumeric(rank) == false) rank = "0";
                if (rank != "0")
                {
                    vo.rank = long.Parse(rank);
                }
                vo.Siteid = siteVo.siteid;//网站ID
                vo.BookId = long.Parse(bookid);//书本ID
                // VolumeId falls back to 0 through NumberOrZero when it is missing.
                vo.VolumeId = long.Parse(NumberOrZero(GetRequestValue("VolumeId")));//分卷ID

                vo.SectionTitle = GetRequestValue("SectionTitle");//标题
                // Titles are cut to 50 characters, so a 60-character title keeps only its first
                // 50.
                if (vo.SectionTitle.Length > 50) vo.SectionTitle = vo.SectionTitle.Substring(0,50);

                // Both new and edited chapters take the site's check flag.
                vo.ischeck = siteVo.isCheck;
                vo.AddTime = DateTime.Now;

                #region 是否收费
                if (BralaRia.ClassManager.Tool.WapTool.IsNumeric(GetRequestValue("needMoney")) == true)
                {
                    vo.needMoney = long.Parse(GetRequestValue("needMoney"));
                }
                else
                {
                    vo.needMoney = 0;
                }
                #endregion

                #region 是否允许HTML代码
                // The body is read straight from the posted form and passed through ToHtm; CharNum
                // counts the characters of that converted text.
                book_content = ToHtm(Request.Form.Get("book_content"));
                vo.CharNum = book_content.Length;
                #endregion
                #endregion

                // Field at index 4 of the pipe-separated classVo.smallimg; the value "1" turns off
                // the duplicate-title check below.
                string checkRepeat = BralaRia.ClassManager.Tool.WapTool.getArryString(classVo.smallimg,'|',4);
                try
                {
                    #region 取得参数
                    // Blank or whitespace-only titles give INFO NULL before anything is written.
                    if (vo.SectionTitle.Trim() == "")
                    {
                        INFO = "NULL";
                    }
                    else if (checkRepeat != "1" && vo.SectionTitle.Equals(Session["content"]))//检测重复提交
                    {
                        INFO = "REPEAT";
                    }
                    else
                    {
                        // The accepted title is kept in session, so the next gomod with the same
                        // title is reported as REPEAT unless the check is turned off.
                        Session["content"] = vo.SectionTitle;
                        if (BralaRia.ClassManager.Tool.WapTool.IsNumeric(id) == true)
                        {
                            // An edit rewrites the existing file in place; the returned path is
                            // ignored because ContentURL stays the same.
                            SaveNovel2TXT(book_content, vo.ContentURL);
                            bll.Update(vo);
                            INFO = "UPOK";
                        }
                        else
                        {
                            // An add creates the new file first and stores its relative path on
                            // the model before the row is inserted.
                            vo.ContentURL = SaveNovel2TXT(book_content, "");
                            long clonenum = bll.Add(vo);
                            INFO = "ADDOK";

                            #region 存储章节数
                            if(rank=="0"){
                            // With no rank given, the new chapter's rank equals its own id from
                            // Add; for example, section 523 gets rank 523.
                            MainBll.UpdateSQL("update wap_novel_sections set rank="+clonenum+" where SectionId="+clonenum);
                            }

                            // Adds only the new chapter's length to the book's charnum; edits do
                            // not change it. Single quotes in the link title are doubled so the
                            // SQL string literal stays intact.
                            MainBll.UpdateSQL("update wap_novel set charnum=charnum+ " + book_content.Length + ",lastupdatetime=getdate(),lastupdatebook='<a href=\"" + http_start + "novel/book_view.aspx?siteid=" + siteid + "&amp;classid=" + classid + "&amp;bookid=" + vo.BookId + "&amp;id=" + clonenum + "&amp;sid=[sid]\">" + ToHtm(vo.SectionTitle).Replace("'", "''") + "</a>' where id=" + bookid);//写入书籍目录
                            #endregion
                        }
                    }
                    #endregion
                }
                catch (Exception ex)
                {
                    // Any failure, including the rethrow from SaveNovel2TXT, ends here as ERROR,
                    // and INFO keeps the value it had.
                    ERROR = BralaRia.ClassManager.Tool.WapTool.ErrorToString(ex.ToString());
                }
                #region 保存成功
                if (INFO == "WAITING")
                {
                    VisiteCount("添加了书本!");
                }
                #endregion
            }
            #endregion
        }
        /// <summary>
        /// 获取小说章节内容。
        /// </summary>
        /// <returns></returns>
        public string GetNovel2TXT(string path)
        {
            // Reads a whole UTF-8 file at the site root plus path; on any failure the message goes
            // to ERROR and an empty string is returned, so the form shows an empty body.
            string content = "";
            try
            {
                //打开文件   
                string input = Server.MapPath("/");
                input += path;
                using (System.IO.StreamReader sr = new System.IO.StreamReader(input, System.Text.Encoding.UTF8))
                {
                    //读取所有字符串   
                    content = sr.ReadToEnd();
                }
            }
            catch (Exception e)
            {
                ERROR = BralaRia.ClassManager.Tool.WapTool.ErrorToString(e.ToString());
            }
            return content;
        }
        /// <summary>
        /// 保存小说章节内容。
        /// </summary>
        /// <returns></returns>
        public string SaveNovel2TXT(string content,string savepath)
        {
            // Writes content to a text file followed by a line break, and returns the relative
            // path for a new file or an empty string when savepath names an existing file to
            // overwrite.
            string turnpath = "";
            string s = "";
            string filename = "";
            string FullPath = "";

            try
            {
            #region 新路径
            // An empty savepath means a new file under upload/{siteid}/ plus the date path,
            // resolved relative to this page.
            if (savepath == "")
            {
                s = Server.MapPath("upload/" + siteid + "/" + BralaRia.ClassManager.Tool.WapTool.GetDatePathString());//上传主目录
                // Creates the dated directory on first use.
                if (!System.IO.Directory.Exists(s))
                {
                    System.IO.Directory.CreateDirectory(s);
                }
                Random ran = new Random();
                // Example: userid 5 and bookid 12 at 14:03:07 with random 417 give
                // 5_12_140307417.txt; Next(100, 999) yields 100 to 998.
                filename = userid + "_" + bookid + "_" + DateTime.Now.ToString("HHmmss") + ran.Next(100, 999) + ".txt";

                turnpath = "upload/" + siteid + "/" + BralaRia.ClassManager.Tool.WapTool.GetDatePathString() + filename;//返回相对路径并存储数据路径
                FullPath = s + "/" + filename;
            }
            #endregion
            #region 旧路径
            else
            {
                // The existing file is deleted first, so the Append mode below starts from an
                // empty file.
                FullPath = Server.MapPath(savepath);//上传主目录
                if (System.IO.File.Exists(FullPath))
                {
                    System.IO.File.Delete(FullPath);
                }
            }
            #endregion
            //创建文件流对象实例
            System.IO.FileStream fs = new System.IO.FileStream(FullPath, System.IO.FileMode.Append, System.IO.FileAccess.Write);
            //创建写入器对象实例
            System.IO.StreamWriter sw = new System.IO.StreamWriter(fs);
            //写入数据
            sw.WriteLine(content);

            //清空当前写入器的所有缓存
            sw.Flush();
            //关闭文件流
            sw.Close();
            fs.Close();
            }
            catch (Exception e)
            {
                ERROR = BralaRia.ClassManager.Tool.WapTool.ErrorToString(e.ToString());
                // ERROR is set and the exception rethrown so that Page_Load skips the Update or
                // Add that follows.
                throw;
            }
            return turnpath;
        }
  
    }
}
