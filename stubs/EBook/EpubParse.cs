// Stand-in for RalneDex.Com.epub.EpubParse (outside library, not available here): writes an EPUB 2
// book to Property.BookPath. Written from the caller Share.aspx.cs. The book holds the mimetype
// (stored, first), META-INF/container.xml, the OPF, the NCX, one XHTML page a chapter, and the first
// image of the cover folder handed in (Server.MapPath("cover")) when there is one.
using System;
using System.IO;
using System.Text;

namespace RalneDex.Com.epub
{
    public class EpubParse
    {
        private readonly Property property;
        private readonly CChapterList chapters;
        private readonly string coverPath;

        public EpubParse(Property property, CChapterList chapters, string coverPath)
        {
            this.property = property;
            this.chapters = chapters;
            this.coverPath = coverPath;
        }

        public void MakeBook()
        {
            string id = "urn:uuid:" + Guid.NewGuid().ToString();
            string title = EBookUtil.Xml(property.BookName);

            // Cover: the first image of the cover folder (by name).
            string coverFile = null, coverType = null;
            string folder = EBookUtil.ExistingFolder(coverPath);
            if (folder != null)
            {
                string[] files = Directory.GetFiles(folder);
                Array.Sort(files, StringComparer.Ordinal);
                foreach (string f in files)
                {
                    coverType = ImageType(Path.GetExtension(f));
                    if (coverType != null) { coverFile = f; break; }
                }
            }

            StringBuilder manifest = new StringBuilder();
            StringBuilder spine = new StringBuilder();
            StringBuilder nav = new StringBuilder();
            manifest.Append("    <item id=\"ncx\" href=\"toc.ncx\" media-type=\"application/x-dtbncx+xml\"/>\n");
            string coverName = null;
            if (coverFile != null)
            {
                coverName = "cover" + Path.GetExtension(coverFile).ToLowerInvariant();
                manifest.Append("    <item id=\"cover-image\" href=\"" + coverName + "\" media-type=\"" + coverType + "\"/>\n");
                manifest.Append("    <item id=\"cover\" href=\"cover.xhtml\" media-type=\"application/xhtml+xml\"/>\n");
                spine.Append("    <itemref idref=\"cover\" linear=\"no\"/>\n");
            }
            for (int i = 1; i <= chapters.Count; i++)
            {
                string ct = EBookUtil.Xml(chapters[i - 1].Title);
                manifest.Append("    <item id=\"chapter" + i + "\" href=\"chapter" + i + ".xhtml\" media-type=\"application/xhtml+xml\"/>\n");
                spine.Append("    <itemref idref=\"chapter" + i + "\"/>\n");
                nav.Append("    <navPoint id=\"navPoint-" + i + "\" playOrder=\"" + i + "\">\n"
                    + "      <navLabel><text>" + ct + "</text></navLabel>\n"
                    + "      <content src=\"chapter" + i + ".xhtml\"/>\n"
                    + "    </navPoint>\n");
            }

            string container = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n"
                + "<container version=\"1.0\" xmlns=\"urn:oasis:names:tc:opendocument:xmlns:container\">\n"
                + "  <rootfiles>\n"
                + "    <rootfile full-path=\"OEBPS/content.opf\" media-type=\"application/oebps-package+xml\"/>\n"
                + "  </rootfiles>\n"
                + "</container>\n";

            string opf = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n"
                + "<package xmlns=\"http://www.idpf.org/2007/opf\" version=\"2.0\" unique-identifier=\"BookId\">\n"
                + "  <metadata xmlns:dc=\"http://purl.org/dc/elements/1.1/\" xmlns:opf=\"http://www.idpf.org/2007/opf\">\n"
                + "    <dc:title>" + title + "</dc:title>\n"
                + "    <dc:creator opf:role=\"aut\">" + EBookUtil.Xml(property.Author) + "</dc:creator>\n"
                + "    <dc:publisher>" + EBookUtil.Xml(property.Maker) + "</dc:publisher>\n"
                + "    <dc:language>zh-CN</dc:language>\n"
                + "    <dc:identifier id=\"BookId\">" + id + "</dc:identifier>\n"
                + (coverFile != null ? "    <meta name=\"cover\" content=\"cover-image\"/>\n" : "")
                + "  </metadata>\n"
                + "  <manifest>\n" + manifest + "  </manifest>\n"
                + "  <spine toc=\"ncx\">\n" + spine + "  </spine>\n"
                + "</package>\n";

            string ncx = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n"
                + "<!DOCTYPE ncx PUBLIC \"-//NISO//DTD ncx 2005-1//EN\" \"http://www.daisy.org/z3986/2005/ncx-2005-1.dtd\">\n"
                + "<ncx xmlns=\"http://www.daisy.org/z3986/2005/ncx/\" version=\"2005-1\">\n"
                + "  <head>\n"
                + "    <meta name=\"dtb:uid\" content=\"" + id + "\"/>\n"
                + "    <meta name=\"dtb:depth\" content=\"1\"/>\n"
                + "    <meta name=\"dtb:totalPageCount\" content=\"0\"/>\n"
                + "    <meta name=\"dtb:maxPageNumber\" content=\"0\"/>\n"
                + "  </head>\n"
                + "  <docTitle><text>" + title + "</text></docTitle>\n"
                + "  <navMap>\n" + nav + "  </navMap>\n"
                + "</ncx>\n";

            using (FileStream fs = new FileStream(property.BookPath, FileMode.Create, FileAccess.Write))
            using (ZipWriter zip = new ZipWriter(fs))
            {
                zip.Add("mimetype", Encoding.ASCII.GetBytes("application/epub+zip"), true);
                zip.Add("META-INF/container.xml", Utf8(container), false);
                zip.Add("OEBPS/content.opf", Utf8(opf), false);
                zip.Add("OEBPS/toc.ncx", Utf8(ncx), false);
                if (coverFile != null)
                {
                    zip.Add("OEBPS/" + coverName, File.ReadAllBytes(coverFile), false);
                    zip.Add("OEBPS/cover.xhtml", Utf8(Page(title, "<div><img src=\"" + coverName + "\" alt=\"" + title + "\"/></div>\n")), false);
                }
                for (int i = 1; i <= chapters.Count; i++)
                {
                    CChapter c = chapters[i - 1];
                    StringBuilder body = new StringBuilder();
                    body.Append("<h2>" + EBookUtil.Xml(c.Title) + "</h2>\n");
                    foreach (string line in EBookUtil.Lines(c.Content))
                    {
                        if (line.Trim().Length > 0) body.Append("<p>" + EBookUtil.Xml(line) + "</p>\n");
                    }
                    zip.Add("OEBPS/chapter" + i + ".xhtml", Utf8(Page(EBookUtil.Xml(c.Title), body.ToString())), false);
                }
            }
        }

        private static string Page(string title, string body)
        {
            return "<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n"
                + "<!DOCTYPE html PUBLIC \"-//W3C//DTD XHTML 1.1//EN\" \"http://www.w3.org/TR/xhtml11/DTD/xhtml11.dtd\">\n"
                + "<html xmlns=\"http://www.w3.org/1999/xhtml\" xml:lang=\"zh-CN\">\n"
                + "<head><title>" + title + "</title></head>\n"
                + "<body>\n" + body + "</body>\n"
                + "</html>\n";
        }

        private static string ImageType(string extension)
        {
            switch (extension.ToLowerInvariant())
            {
                case ".jpg":
                case ".jpeg": return "image/jpeg";
                case ".png": return "image/png";
                case ".gif": return "image/gif";
                default: return null;
            }
        }

        private static byte[] Utf8(string s)
        {
            return Encoding.UTF8.GetBytes(s);
        }
    }
}
