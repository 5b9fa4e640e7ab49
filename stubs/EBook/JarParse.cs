// Stand-in for RalneDex.Com.jar.JarParse (outside library, not available here): writes a jar for
// mobile phone readers to Property.BookPath. Written from the callers Share.aspx.cs and book-ajax.aspx.cs.
// The jar holds META-INF/MANIFEST.MF first, the files of the classes folder handed in (the portal's
// Java reader; the folder may be missing or empty) and the book's text as book.txt (UTF-8).
using System.IO;
using System.IO.Compression;
using System.Text;

namespace RalneDex.Com.jar
{
    public class JarParse
    {
        private readonly Property property;
        private readonly CChapterList chapters;
        private readonly string classesPath;

        public JarParse(Property property, CChapterList chapters, string classesPath)
        {
            this.property = property;
            this.chapters = chapters;
            this.classesPath = classesPath;
        }

        public void MakeBook()
        {
            string classes = EBookUtil.ExistingFolder(classesPath);
            string[] files = classes == null ? new string[0] : Directory.GetFiles(classes, "*", SearchOption.AllDirectories);
            System.Array.Sort(files, System.StringComparer.Ordinal);

            // The reader's own manifest, when the classes folder has one, else one naming the book.
            byte[] manifest = null;
            foreach (string f in files)
            {
                if (RelativeName(classes, f) == "META-INF/MANIFEST.MF") manifest = File.ReadAllBytes(f);
            }
            if (manifest == null)
            {
                StringBuilder mf = new StringBuilder();
                mf.Append("Manifest-Version: 1.0\r\n");
                mf.Append(Attribute("Created-By", property.Maker));
                mf.Append(Attribute("Book-Name", property.BookName));
                mf.Append(Attribute("Book-Author", property.Author));
                mf.Append("\r\n");
                manifest = Encoding.UTF8.GetBytes(mf.ToString());
            }

            StringBuilder text = new StringBuilder();
            foreach (CChapter c in chapters)
            {
                text.Append(c.Title).Append("\r\n\r\n").Append(c.Content).Append("\r\n\r\n");
            }

            using (FileStream fs = new FileStream(property.BookPath, FileMode.Create, FileAccess.ReadWrite))
            using (ZipArchive zip = new ZipArchive(fs, ZipArchiveMode.Create))
            {
                Put(zip, "META-INF/MANIFEST.MF", manifest);
                foreach (string f in files)
                {
                    string name = RelativeName(classes, f);
                    if (name == "META-INF/MANIFEST.MF" || name == "book.txt") continue;
                    Put(zip, name, File.ReadAllBytes(f));
                }
                Put(zip, "book.txt", Encoding.UTF8.GetBytes(text.ToString()));
            }
        }

        private static void Put(ZipArchive zip, string name, byte[] data)
        {
            using (Stream s = zip.CreateEntry(name).Open())
            {
                s.Write(data, 0, data.Length);
            }
        }

        private static string RelativeName(string folder, string file)
        {
            return file.Substring(folder.Length).Replace('\\', '/').TrimStart('/');
        }

        // A manifest line is at most 72 bytes; longer values go on in lines starting with a space.
        private static string Attribute(string name, string value)
        {
            string line = name + ": " + (value ?? "").Replace("\r", " ").Replace("\n", " ");
            StringBuilder sb = new StringBuilder();
            int bytes = 0;
            for (int i = 0; i < line.Length; i++)
            {
                string unit = char.IsHighSurrogate(line[i]) && i + 1 < line.Length ? line.Substring(i++, 2) : line[i].ToString();
                int n = Encoding.UTF8.GetByteCount(unit);
                if (bytes + n > 72)
                {
                    sb.Append("\r\n ");
                    bytes = 1;
                }
                sb.Append(unit);
                bytes += n;
            }
            return sb.Append("\r\n").ToString();
        }
    }
}
