/*
 * Gathers the helpers that the novel pages call: numeric and path checks, pager HTML, image
 * thumbnails and watermarks, upload logging and per-visitor [fcount] flags. Each database helper
 * here runs through DbAccess on the static _ConnStr, which is built once from the InstanceName
 * setting. Every pager method ends in PageLinks, which appends a page number as a query parameter
 * to a link URL that the caller supplies. The image helpers read the source fully into memory
 * before drawing, so a thumbnail or watermark can overwrite its own source file.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using BralaRia.ClassManager.BLL;

namespace BralaRia.ClassManager.Tool
{
    /// <summary>
    /// The portal's shared helpers that the novel pages call: request checks, pager links, upload files, fcount flags.
    /// </summary>
    public static class WapTool
    {
        /// <summary>
        /// Static fields initialise in textual order, so this field must stay above _ConnStr, which
        /// reads it.
        /// </summary>
        public static string _InstanceName = PubConstant.GetAppString("InstanceName");
        public static string _ConnStr = PubConstant.GetConnectionString(_InstanceName);
        /// <summary>Extensions that no site may take as an upload, whatever its settings say.</summary>
        public static string KL_NotDownAndUpload_SYS = "|asp|aspx|asa|asax|ascx|ashx|asmx|axd|cer|cdx|config|cs|php|jsp|exe|com|bat|cmd|dll|sh|";

        public static bool IsNumeric(string value)
        {
            // Allows an optional minus sign and 1 to 18 digits, so a match always fits in a long
            // and the long.Parse calls below cannot overflow on it. Null, empty, decimals and
            // spaces fail.
            return value != null && Regex.IsMatch(value, @"^-?\d{1,18}$");
        }

        public static string getArryString(string str, char separator, int index)
        {
            // A null string gives a single empty part, and an out-of-range index returns empty
            // instead of throwing; e.g. getArryString("a|b", '|', 5) is "".
            string[] parts = (str ?? "").Split(separator);
            return index >= 0 && index < parts.Length ? parts[index] : "";
        }

        public static string ErrorToString(string error)
        {
            // Encodes first, so the <br/> added afterwards is the only markup in the result.
            return HttpUtility.HtmlEncode(error ?? "").Replace("\n", "<br/>");
        }

        public static long CheckCurrpage(long total, long pageSize, long currentPage)
        {
            // Ceiling division: total 25 with pageSize 10 gives 3 pages; a pageSize of 0 or less
            // counts as one page.
            long pages = pageSize > 0 ? (total + pageSize - 1) / pageSize : 1;
            if (currentPage > pages) currentPage = pages;
            // Applied after the upper clamp, so total 0 (0 pages) still returns page 1.
            if (currentPage < 1) currentPage = 1;
            return currentPage;
        }

        /// <summary>Previous / next links and "page of pages" for linkUrl + "&amp;" + pageName + "=N".</summary>
        private static string PageLinks(long totalPages, long currentPage, string linkUrl, string pageName)
        {
            // Shows nothing when there is a single page or none.
            if (totalPages <= 1) return "";
            StringBuilder html = new StringBuilder("<div class=\"showpage\">");
            // Next comes before previous in the output; the page number is joined with an encoded
            // ampersand, so linkUrl needs to carry a query string already.
            if (currentPage < totalPages)
                html.Append("<a href=\"" + linkUrl + "&amp;" + pageName + "=" + (currentPage + 1) + "\">下一页</a> ");
            if (currentPage > 1)
                html.Append("<a href=\"" + linkUrl + "&amp;" + pageName + "=" + (currentPage - 1) + "\">上一页</a> ");
            // E.g. page 2 of 5 shows 2/5页; currentPage is not clamped here, since CheckCurrpage
            // does that.
            html.Append(currentPage + "/" + totalPages + "页");
            return html.Append("</div>").ToString();
        }

        private static long Pages(long total, long pageSize)
        {
            // Same ceiling as CheckCurrpage; 0 pages is treated like one by PageLinks.
            return pageSize > 0 ? (total + pageSize - 1) / pageSize : 1;
        }

        public static string GetPageLinkShowTOP(string ver, string lang, long total, long pageSize, long currentPage, string linkUrl)
        {
            // Gives only the next/previous/position strip, without the first/last block that
            // GetPageLink adds.
            return PageLinks(Pages(total, pageSize), currentPage, linkUrl, "page");
        }

        public static string GetPageLink(string ver, string lang, long total, long pageSize, long currentPage, string linkUrl)
        {
            long pages = Pages(total, pageSize);
            // Checked here as well, so the first/last block is left out whenever PageLinks returns
            // nothing.
            if (pages <= 1) return "";
            // Appends first- and last-page links and the item total; e.g. total 25 with pageSize
            // 10 links page=3 as the last and shows 共25条.
            return PageLinks(pages, currentPage, linkUrl, "page")
                + "<div class=\"showpage\"><a href=\"" + linkUrl + "&amp;page=1\">首页</a> <a href=\"" + linkUrl + "&amp;page=" + pages + "\">尾页</a> 共" + total + "条</div>";
        }

        public static string GetPageLink(string ver, string lang, long total, long pageSize, long currentPage, string linkUrl, string style)
        {
            // Returns the same HTML as the overload without style.
            return GetPageLink(ver, lang, total, pageSize, currentPage, linkUrl);
        }

        /// <summary>The links between the pages of one chapter's text (book_view reads them as vpage).</summary>
        public static string GetPageContentLink(string ver, string lang, long totalPages, long pageSize, long currentPage, string linkUrl)
        {
            // totalPages is already a page count, not an item total, so no division is done; the
            // number goes into the vpage parameter.
            return PageLinks(totalPages, currentPage, linkUrl, "vpage");
        }

        public static void setTotal(string siteid, string classid, long total)
        {
            // Updates the [class] row matching both site and column; a non-numeric id throws in
            // long.Parse before any SQL runs.
            DbAccess.Execute(_ConnStr, "update [class] set total=@total where userid=@siteid and classid=@classid",
                "@total", total, "@siteid", long.Parse(siteid), "@classid", long.Parse(classid));
        }

        /// <summary>The dated folder of new uploads, ending with "/".</summary>
        public static string GetDatePathString()
        {
            // Eight digits for the server's local year, month and day, then a slash, so all
            // uploads of one day share a folder.
            return DateTime.Now.ToString("yyyyMMdd") + "/";
        }

        public static string filePathFilter(string path)
        {
            // Strips slashes, colon, wildcards, quotes, angle brackets, pipe, semicolon,
            // ampersand, percent, hash, whitespace and each "..", all in one pass.
            return Regex.Replace(path ?? "", @"[\\/:*?""<>|;&%#'\s]|\.\.", "");
        }

        public static bool isNotChinese(string s)
        {
            // True when no character falls in the CJK range U+4E00 to U+9FA5; null and empty count
            // as not Chinese.
            return !Regex.IsMatch(s ?? "", @"[\u4e00-\u9fa5]");
        }

        /// <summary>Resizes the image: mode "HW" to width x height, "W" to the width, "H" to the height, keeping the ratio.</summary>
        public static void MakeThumbnail(string sourcePath, string thumbnailPath, int width, int height, string mode)
        {
            // Loaded through LoadImage, so thumbnailPath may equal sourcePath.
            using (Image original = LoadImage(sourcePath))
            {
                int w = width, h = height;
                // Integer arithmetic: an 800x600 source with mode W and width 200 gives height
                // 600*200/800 = 150. Any other mode takes width and height as given, without
                // keeping the ratio.
                if (mode == "W") h = original.Height * width / original.Width;
                else if (mode == "H") w = original.Width * height / original.Height;
                // At least 1x1, because a very small ratio can round a side down to 0, which
                // Bitmap rejects.
                using (Bitmap thumb = new Bitmap(Math.Max(w, 1), Math.Max(h, 1)))
                {
                    using (Graphics g = Graphics.FromImage(thumb))
                    {
                        g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                        g.DrawImage(original, 0, 0, thumb.Width, thumb.Height);
                    }
                    // The format follows the extension of thumbnailPath, not that of the source.
                    thumb.Save(thumbnailPath, ImageFormatOf(thumbnailPath));
                }
            }
        }

        /// <summary>
        /// Marks the image with the watermark image at waterImageOrType when that file exists, else with
        /// waterText (or the host when it is empty); position 1..9 counts the grid from top left, anything else is bottom right.
        /// </summary>
        public static void AddWater(string sourcePath, string targetPath, string text, string waterImageOrType, long position, string waterText)
        {
            // Copying into a new Bitmap allows Graphics.FromImage to work even for sources with
            // indexed pixel formats.
            using (Image original = LoadImage(sourcePath))
            using (Bitmap marked = new Bitmap(original))
            {
                using (Graphics g = Graphics.FromImage(marked))
                {
                    // An existing file path selects image mode; any other value falls through to
                    // the text mark.
                    if (File.Exists(waterImageOrType))
                    {
                        using (Image water = Image.FromFile(waterImageOrType))
                        {
                            Point at = WaterPoint(marked.Size, water.Size, position);
                            g.DrawImage(water, at.X, at.Y, water.Width, water.Height);
                        }
                    }
                    else
                    {
                        // An empty waterText falls back to text.
                        string mark = string.IsNullOrEmpty(waterText) ? text : waterText;
                        using (Font font = new Font(FontFamily.GenericSansSerif, 12))
                        {
                            // Measured first, so WaterPoint can place the whole string inside the
                            // image.
                            Size size = g.MeasureString(mark, font).ToSize();
                            Point at = WaterPoint(marked.Size, size, position);
                            g.DrawString(mark, font, Brushes.White, at.X, at.Y);
                        }
                    }
                }
                marked.Save(targetPath, ImageFormatOf(targetPath));
            }
        }

        private static Point WaterPoint(Size image, Size mark, long position)
        {
            // Out-of-range positions become 9, bottom right.
            if (position < 1 || position > 9) position = 9;
            // Positions 1..9 map to a column and row of 0..2; e.g. 6 gives column 2, row 1.
            int col = (int)(position - 1) % 3, row = (int)(position - 1) / 3;
            // Each axis places the mark at the start, middle or end of the free space. E.g. image
            // width 400, mark 100, column 1 gives x = 300*1/2 = 150. A mark larger than the image
            // is clamped to 0.
            return new Point(Math.Max(0, (image.Width - mark.Width) * col / 2), Math.Max(0, (image.Height - mark.Height) * row / 2));
        }

        /// <summary>Reads the image into memory, so that the same path can be written over.</summary>
        private static Image LoadImage(string path)
        {
            // The file is read and closed before decoding; the MemoryStream stays open, since GDI+
            // needs its stream for the life of the Image.
            return Image.FromStream(new MemoryStream(File.ReadAllBytes(path)));
        }

        private static ImageFormat ImageFormatOf(string path)
        {
            // Matched case-insensitively; .jpg and any other or missing extension save as JPEG.
            switch (Path.GetExtension(path).ToLower())
            {
                case ".png": return ImageFormat.Png;
                case ".gif": return ImageFormat.Gif;
                case ".bmp": return ImageFormat.Bmp;
                default: return ImageFormat.Jpeg;
            }
        }

        /// <summary>Field index of the "|"-separated site defaults (siteVo.Version).</summary>
        public static string GetSiteDefault(string siteVersion, int index)
        {
            // E.g. siteVersion "a|b|c" with index 1 gives "b"; an index out of range gives empty.
            return getArryString(siteVersion, '|', index);
        }

        public static void SaveUploadFileToLog(string siteid, string userid, string type, string title, string ext, string sizeKb, string filePath, string isCheck)
        {
            // The numeric arguments arrive as strings and are parsed here, so a non-numeric one
            // throws and nothing is logged; addtime comes from the database server's clock.
            DbAccess.Execute(_ConnStr, "insert into wap_upload_log (siteid,userid,filetype,title,ext,sizeKB,filepath,ischeck,addtime) values (@siteid,@userid,@type,@title,@ext,@size,@path,@ischeck,getdate())",
                "@siteid", long.Parse(siteid), "@userid", long.Parse(userid), "@type", type, "@title", title, "@ext", ext,
                "@size", long.Parse(sizeKb), "@path", filePath, "@ischeck", long.Parse(isCheck));
        }

        /// <summary>The visitor's [fcount] flags (what he has voted for or bought); the row is made on the first visit.</summary>
        public static string getFcountSubMoneyFlag(string siteid, string userid, string ip)
        {
            // One parameter array serves both the select and the insert, so the names must match
            // in both statements.
            object[] keys = { "@ip", ip, "@siteid", long.Parse(siteid), "@userid", long.Parse(userid) };
            object flag = DbAccess.Scalar(_ConnStr, "select SubMoneyFlag from [fcount] where fip=@ip and fuserid=@siteid and userid=@userid", keys);
            if (flag != null && flag != DBNull.Value) return flag.ToString();
            // ExecuteScalar returns null only when no row matched, so a row is created only then,
            // with an empty flag; a row whose flag is NULL also yields empty but is not inserted
            // again.
            if (flag == null)
                DbAccess.Execute(_ConnStr, "insert into [fcount] (fip,fuserid,userid,SubMoneyFlag,ftime) values (@ip,@siteid,@userid,'',getdate())", keys);
            return "";
        }

        /// <summary>Old Internet Explorer and Edge want a URL-encoded file name in Content-Disposition.</summary>
        public static bool isFileNameURLencode(string userAgent)
        {
            return Regex.IsMatch(userAgent ?? "", "MSIE|Trident|Edge/");
        }

        /// <summary>The display name of a user level.</summary>
        public static string GetMyID(string idname, string lang)
        {
            // A null or empty idname gives the default member title.
            return string.IsNullOrEmpty(idname) ? "普通会员" : idname;
        }

        /// <summary>The names of the "|"-separated level ids, as the site's users carry them (SessionTimeout = id, idname = name).</summary>
        public static string GetCardIDNameFormID_multiple(string siteid, string ids, string lang)
        {
            StringBuilder names = new StringBuilder();
            // A null ids string gives one empty part, which IsNumeric skips, like any other
            // non-numeric part.
            foreach (string id in (ids ?? "").Split('|'))
            {
                if (!IsNumeric(id)) continue;
                // A level id is looked up as the SessionTimeout of any user of the site, taking
                // idname from the first row returned; this runs one query per id.
                object name = DbAccess.Scalar(_ConnStr, "select top 1 idname from [user] where siteid=@siteid and SessionTimeout=@id", "@siteid", long.Parse(siteid), "@id", long.Parse(id));
                // Names are joined with commas, and an id with no matching user appears as itself;
                // e.g. "3|x|5" where only 5 has a name gives 3, then that name.
                names.Append(names.Length > 0 ? "," : "").Append(name == null || name == DBNull.Value ? id : name.ToString());
            }
            return names.ToString();
        }
    }
}
