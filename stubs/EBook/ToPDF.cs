// Stand-in for the portal's ToPDF e-book maker (outside library, not available here): writes a PDF
// of the text to the path given. Written from the caller Share.aspx.cs.
// The text is set in the standard CJK font STSong-Light (Type0, UniGB-UCS2-H, not embedded) with a
// ToUnicode CMap so the text can be extracted; A4 pages, lines wrapped to the page width.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using RalneDex.Com;

namespace BralaRia.ClassManager.Tool
{
    public class ToPDF
    {
        private const float PageWidth = 595, PageHeight = 842, Margin = 56, BodySize = 11;

        private readonly string className, title, author, content, host, filePath;
        private readonly DateTime time;

        public ToPDF(string className, string title, string author, string content, DateTime time, string host, string filePath)
        {
            this.className = className;
            this.title = title;
            this.author = author;
            this.content = content;
            this.time = time;
            this.host = host;
            this.filePath = filePath;
        }

        private struct Line
        {
            public string Text;
            public float Size;
        }

        public void MakePDF()
        {
            // Lines to set: the title, the book's details, then the text.
            List<Line> lines = new List<Line>();
            Wrap(lines, title, 18);
            Wrap(lines, "作者：" + author + "    " + className, 10);
            Wrap(lines, time.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) + "    " + host, 10);
            Wrap(lines, "", BodySize);
            foreach (string line in EBookUtil.Lines(content)) Wrap(lines, line.Replace("\t", "    "), BodySize);

            // Content streams, one a page.
            List<string> pages = new List<string>();
            StringBuilder page = new StringBuilder();
            float y = PageHeight - Margin;
            foreach (Line line in lines)
            {
                float step = line.Size * 1.5f;
                if (y - step < Margin && page.Length > 0)
                {
                    pages.Add(page.ToString());
                    page.Clear();
                    y = PageHeight - Margin;
                }
                y -= step;
                if (line.Text.Length > 0)
                {
                    page.Append("BT /F1 " + Num(line.Size) + " Tf " + Num(Margin) + " " + Num(y) + " Td <" + Hex(line.Text) + "> Tj ET\n");
                }
            }
            pages.Add(page.ToString());

            // Objects 1-7: catalog, page tree, fonts, ToUnicode, info; then page and content per page.
            List<byte[]> objects = new List<byte[]>();
            StringBuilder kids = new StringBuilder();
            for (int i = 0; i < pages.Count; i++) kids.Append((8 + 2 * i) + " 0 R ");
            objects.Add(Ascii("<< /Type /Catalog /Pages 2 0 R >>"));
            objects.Add(Ascii("<< /Type /Pages /Kids [" + kids + "] /Count " + pages.Count + " >>"));
            objects.Add(Ascii("<< /Type /Font /Subtype /Type0 /BaseFont /STSong-Light /Encoding /UniGB-UCS2-H"
                + " /DescendantFonts [4 0 R] /ToUnicode 6 0 R >>"));
            objects.Add(Ascii("<< /Type /Font /Subtype /CIDFontType0 /BaseFont /STSong-Light"
                + " /CIDSystemInfo << /Registry (Adobe) /Ordering (GB1) /Supplement 2 >>"
                + " /FontDescriptor 5 0 R /DW 1000 /W [1 95 500] >>"));
            objects.Add(Ascii("<< /Type /FontDescriptor /FontName /STSong-Light /Flags 6 /FontBBox [-25 -254 1000 880]"
                + " /ItalicAngle 0 /Ascent 880 /Descent -120 /CapHeight 880 /StemV 93 >>"));
            objects.Add(Stream(ToUnicode()));
            objects.Add(Ascii("<< /Title <FEFF" + Hex(title) + "> /Author <FEFF" + Hex(author) + "> /Subject <FEFF" + Hex(className)
                + "> /Creator <FEFF" + Hex(host) + "> /CreationDate (D:" + time.ToString("yyyyMMddHHmmss", CultureInfo.InvariantCulture) + ") >>"));
            for (int i = 0; i < pages.Count; i++)
            {
                objects.Add(Ascii("<< /Type /Page /Parent 2 0 R /MediaBox [0 0 " + Num(PageWidth) + " " + Num(PageHeight) + "]"
                    + " /Resources << /Font << /F1 3 0 R >> >> /Contents " + (9 + 2 * i) + " 0 R >>"));
                objects.Add(Stream(pages[i]));
            }

            using (MemoryStream ms = new MemoryStream())
            {
                Write(ms, Ascii("%PDF-1.4\n%"));
                Write(ms, new byte[] { 0xE2, 0xE3, 0xCF, 0xD3, (byte)'\n' });
                long[] offsets = new long[objects.Count];
                for (int i = 0; i < objects.Count; i++)
                {
                    offsets[i] = ms.Position;
                    Write(ms, Ascii((i + 1) + " 0 obj\n"));
                    Write(ms, objects[i]);
                    Write(ms, Ascii("\nendobj\n"));
                }
                long xref = ms.Position;
                StringBuilder sb = new StringBuilder();
                sb.Append("xref\n0 " + (objects.Count + 1) + "\n0000000000 65535 f \n");
                foreach (long o in offsets) sb.Append(o.ToString("D10") + " 00000 n \n");
                sb.Append("trailer\n<< /Size " + (objects.Count + 1) + " /Root 1 0 R /Info 7 0 R >>\nstartxref\n" + xref + "\n%%EOF\n");
                Write(ms, Ascii(sb.ToString()));
                File.WriteAllBytes(filePath, ms.ToArray());
            }
        }

        // Breaks a paragraph into lines that fit the page width (CJK full width, others half).
        private static void Wrap(List<Line> lines, string text, float size)
        {
            float max = PageWidth - 2 * Margin;
            StringBuilder sb = new StringBuilder();
            float width = 0;
            foreach (char c in text ?? "")
            {
                if (char.IsLowSurrogate(c) || (c < 0x20)) continue;
                float w = (c < 0x2E80 ? 0.5f : 1f) * size;
                if (width + w > max && sb.Length > 0)
                {
                    lines.Add(new Line { Text = sb.ToString(), Size = size });
                    sb.Clear();
                    width = 0;
                }
                sb.Append(c);
                width += w;
            }
            lines.Add(new Line { Text = sb.ToString(), Size = size });
        }

        // UCS-2 big-endian hex; characters outside the BMP become '?'.
        private static string Hex(string s)
        {
            StringBuilder sb = new StringBuilder();
            foreach (char c in s ?? "")
            {
                if (char.IsLowSurrogate(c)) continue;
                sb.Append(((int)(char.IsHighSurrogate(c) ? '?' : c)).ToString("X4"));
            }
            return sb.ToString();
        }

        // Codes are UCS-2 values, so each maps to itself.
        private static string ToUnicode()
        {
            List<string> ranges = new List<string>();
            for (int hi = 0; hi < 256; hi++)
            {
                if (hi >= 0xD8 && hi <= 0xDF) continue;
                ranges.Add("<" + hi.ToString("X2") + "00> <" + hi.ToString("X2") + "FF> <" + hi.ToString("X2") + "00>");
            }
            StringBuilder sb = new StringBuilder();
            sb.Append("/CIDInit /ProcSet findresource begin\n12 dict begin\nbegincmap\n");
            sb.Append("/CIDSystemInfo << /Registry (Adobe) /Ordering (UCS) /Supplement 0 >> def\n");
            sb.Append("/CMapName /Adobe-Identity-UCS def\n/CMapType 2 def\n");
            sb.Append("1 begincodespacerange\n<0000> <FFFF>\nendcodespacerange\n");
            for (int i = 0; i < ranges.Count; i += 100)
            {
                int n = Math.Min(100, ranges.Count - i);
                sb.Append(n + " beginbfrange\n");
                for (int k = i; k < i + n; k++) sb.Append(ranges[k]).Append('\n');
                sb.Append("endbfrange\n");
            }
            sb.Append("endcmap\nCMapName currentdict /CMapResource defineresource pop\nend\nend\n");
            return sb.ToString();
        }

        private static byte[] Stream(string data)
        {
            byte[] packed = EBookUtil.Zlib(Encoding.ASCII.GetBytes(data));
            byte[] head = Ascii("<< /Length " + packed.Length + " /Filter /FlateDecode >>\nstream\n");
            byte[] tail = Ascii("\nendstream");
            byte[] all = new byte[head.Length + packed.Length + tail.Length];
            Buffer.BlockCopy(head, 0, all, 0, head.Length);
            Buffer.BlockCopy(packed, 0, all, head.Length, packed.Length);
            Buffer.BlockCopy(tail, 0, all, head.Length + packed.Length, tail.Length);
            return all;
        }

        private static string Num(float f)
        {
            return f.ToString("0.##", CultureInfo.InvariantCulture);
        }

        private static byte[] Ascii(string s)
        {
            return Encoding.ASCII.GetBytes(s);
        }

        private static void Write(Stream s, byte[] data)
        {
            s.Write(data, 0, data.Length);
        }
    }
}
