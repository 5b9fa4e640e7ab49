/*
 * Receives files posted with action=gomod and stores them under upload/<siteid>/<date path>. It
 * returns the stored relative paths through showimg and a status code through INFO. Each file is
 * checked in turn against the site's allowed extensions, WapTool.isNotChinese, a blocked-extension
 * list and the site's space and per-file limits. The first failure sets INFO and stops the loop,
 * while files saved before it stay saved and counted. Accepted images can be resized in place from
 * swidth and sheight, then watermarked from site defaults; exceptions end in ERROR.
 */
using System;
using System.Web;
using System.IO;
using BralaRia.ClassManager.BLL;
using BralaRia.ClassManager.Model;
using BralaRia.ClassManager.Tool;
using BralaRia.ClassManager;

namespace BralaRia.WebSite.novel
{
    public class upimage : PageWap
    {
        private string InstanceName = PubConstant.GetAppString("InstanceName");
        /// <summary>
        /// Blocked extensions; Page_Load appends WapTool.KL_NotDownAndUpload_SYS to this configured
        /// list before any file is checked.
        /// </summary>
        public string KL_NotDownAndUpload = BralaRia.ClassManager.PubConstant.GetAppString("KL_NotDownAndUpload");
    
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
        public string ishidden = "0";
        public string book_img = "";
       
        public string swidth = "";
        public string sheight = "";

        public int num = 1;


        public string showimg = "";


        protected void Page_Load(object sender, EventArgs e)
        {
            
            action = GetRequestValue("action");

            page = GetRequestValue("page");


            id = GetRequestValue("id");

            showimg = GetRequestValue("showimg");



            IsCheckManagerLvl("|00|01|03|",classVo.adminusername, GetUrlQueryString());

            KL_NotDownAndUpload += WapTool.KL_NotDownAndUpload_SYS;

            if (action == "gomod")
            {
                try
                {

                    swidth = GetRequestValue("swidth");
                    sheight = GetRequestValue("sheight");
                    ishidden = GetRequestValue("ishidden");

                    // 得到目录物理位置
                    string Directorys = "";
                    
                    string fileType = "";
                    string fileNick = "";
                    long fileSize = 0;
                    string filePath = "";

                    string newfilepath = "";

                    long totalfilesize = 0;

                    Directorys = Server.MapPath("upload/" + siteid + "/" + WapTool.GetDatePathString());
                    //如果目录不存在则创建
                    if (Directory.Exists(Directorys) == false)
                    {
                        Directory.CreateDirectory(Directorys);
                    }
                    HttpFileCollection uploadFiles = System.Web.HttpContext.Current.Request.Files;  //获得文件集合
                    for (int i = 0; i < uploadFiles.Count; i++)
                    {
                        wap2_attachment_Model infoVO = new wap2_attachment_Model();

                        HttpPostedFile theFile = uploadFiles[i];

                        // The file name is lowercased first, so the extension and every later
                        // comparison use lowercase.
                        FileInfo fileInfo = new System.IO.FileInfo(theFile.FileName.ToLower());

                        fileType = fileInfo.Extension.ToString();

                        // Size in whole kilobytes by integer division: a 1500-byte file counts as
                        // 1, and one under 1024 bytes counts as 0.
                        fileSize = theFile.InputStream.Length/1024;


                        totalfilesize += fileSize;


                        // space is the site's stored usage plus every file accepted so far in this
                        // request, including this one. With myspace 2000 and files of 300 and 500
                        // KB, it is 2300 and then 2800.
                        long space = Convert.ToInt64(siteVo.myspace) + totalfilesize;

                        //获得随机数
                        Random ran = new Random();
                        string ramid = ran.Next(5000, 99999).ToString();

                        // The stored name is userid, the time as HHmmss and the file's index, then
                        // the extension: userid 12 at 14:05:09 with index 0 and .jpg gives
                        // 12_1405090.jpg.
                        fileNick = userid + "_" + System.DateTime.Now.ToString("HHmmss") + i.ToString() + fileType;
                        fileNick = WapTool.filePathFilter(fileNick);
                        filePath = "upload/" + siteid + "/" + WapTool.GetDatePathString() + fileNick;

                        // The three extension checks work on the extension without its dot, and
                        // the list checks are substring searches. Any failure sets EXTERR and
                        // stops the loop.
                        if (siteVo.UpFileType.ToLower().IndexOf(fileType.Replace(".", "").ToLower()) < 0)   //检查文件扩展名是否合法
                        {
                            INFO = "EXTERR";
                            break;
                        }
                        if (WapTool.isNotChinese(fileType.Replace(".", "")) == false)   //检查文件扩展名是否合法
                        {
                            INFO = "EXTERR";
                            break;
                        }
                        if (KL_NotDownAndUpload.IndexOf(fileType.Replace(".", "").ToLower()) >= 0)   //检查文件扩展名是否合法
                        {
                            INFO = "EXTERR";
                            break;
                        }
                        //控制文件不超过空间大小
                        if (space > Convert.ToInt64(siteVo.sitespace) * 1024)
                        {
                            // space is in kilobytes while sitespace is multiplied by 1024, so a
                            // sitespace of 50 allows 51200 KB. MaxFileSize is compared with this
                            // single file's kilobytes.
                            INFO = "NOTSPACE";
                            break;
                        }
                        else if (fileSize > Convert.ToInt64(siteVo.MaxFileSize))
                        {
                            INFO = "MAXFILE";
                            break;
                        }

                       

                        // Usage is written before the file is saved, once per accepted file, so
                        // the stored myspace ends equal to the last computed space. The row is
                        // matched by a userid equal to siteid.
                        MainBll.UpdateSQL("update [user] set myspace=" + string.Format("{0}", space) + " where userid=" + siteid);

                        WapTool.SaveUploadFileToLog(siteid, userid, "1", "小说上传", fileType, fileSize.ToString(), "novel/" + filePath, siteVo.isCheck.ToString());
                        //控件保存文件方法的用处：1，取得上传文件的路径；2，保存文件到服务器上

                        theFile.SaveAs(Directorys + fileNick);
                        
                        // Paths are appended without a separator, so several accepted files yield
                        // one joined string in showimg.
                        newfilepath += filePath;


                        // The image test searches for the extension inside the pipe-separated
                        // list.
                        if (".gif|.jpg|.jpeg|.png|.bmp".IndexOf(fileType.ToLower()) >= 0)
                        {


                            // Resizing overwrites the saved file: both sizes give mode HW, width
                            // alone gives W, height alone gives H, and with neither the image
                            // keeps its size. A non-numeric size throws into ERROR.
                            if (swidth != "" && sheight != "")
                            {
                                WapTool.MakeThumbnail(Directorys + fileNick, Directorys + fileNick, int.Parse(swidth), int.Parse(sheight), "HW");
                            }
                            else if (swidth != "" && sheight == "")
                            {
                                WapTool.MakeThumbnail(Directorys + fileNick, Directorys + fileNick, int.Parse(swidth), 0, "W");

                            }
                            else if (swidth == "" && sheight != "")
                            {
                                WapTool.MakeThumbnail(Directorys + fileNick, Directorys + fileNick, 0, int.Parse(sheight), "H");
                            }

                            string usewater = WapTool.GetSiteDefault(siteVo.Version, 4);
                            // Watermarking needs site default 4 equal to "1" and skips .gif. The
                            // position comes from default 13 and falls back to 0 when not numeric.
                            // T_watertype comes from default 12 and is mapped to a physical path
                            // when it starts with "/"; T_watertename comes from default 16.
                            if (usewater == "1" && ".jpg|.jpeg|.png|.bmp".IndexOf(fileType.ToLower()) >= 0)
                            {
                                string T_waterpositon = WapTool.GetSiteDefault(siteVo.Version, 13);

                                if (!WapTool.IsNumeric(T_waterpositon))
                                    T_waterpositon = "0";

                                long waterpositon = Convert.ToInt64(T_waterpositon);

                                string T_watertype = WapTool.GetSiteDefault(siteVo.Version, 12);
                                string T_watertename = WapTool.GetSiteDefault(siteVo.Version, 16);

                                if (T_watertype.StartsWith("/"))
                                {
                                    T_watertype = Server.MapPath(T_watertype);
                                }

                                // 图片水印
                                WapTool.AddWater(Directorys + fileNick, Directorys + fileNick, Request.ServerVariables["HTTP_HOST"], T_watertype, waterpositon, T_watertename);

                            }
                        }


                    }
                    showimg = newfilepath;
                    // OK is set only when no check failed, because each failing check leaves its
                    // own code in INFO.
                    if (INFO == "") INFO = "OK";
                }
                catch (Exception ex)
                {
                    ERROR = ex.ToString();
                }
            }

        }
    }
}
