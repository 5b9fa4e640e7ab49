// Part of the stand-in for the portal's e-book makers (outside libraries, not available here):
// helpers shared by the e-book maker stand-ins (JarParse, EpubParse, ToUMD, ToPDF): zlib streams,
// a small zip writer (EPUB needs its mimetype entry stored, which ZipArchive cannot be told to do),
// XML text escaping and folder look-up.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace RalneDex.Com
{
    internal static class EBookUtil
    {
        public static byte[] Deflate(byte[] data)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                using (DeflateStream ds = new DeflateStream(ms, CompressionMode.Compress, true))
                {
                    ds.Write(data, 0, data.Length);
                }
                return ms.ToArray();
            }
        }

        // zlib stream (RFC 1950): 2-byte header, raw deflate data, Adler-32 of the input (big-endian).
        public static byte[] Zlib(byte[] data)
        {
            byte[] deflated = Deflate(data);
            uint a = 1, b = 0;
            foreach (byte x in data)
            {
                a = (a + x) % 65521;
                b = (b + a) % 65521;
            }
            uint adler = (b << 16) | a;
            byte[] result = new byte[deflated.Length + 6];
            result[0] = 0x78;
            result[1] = 0x9C;
            Buffer.BlockCopy(deflated, 0, result, 2, deflated.Length);
            int n = result.Length;
            result[n - 4] = (byte)(adler >> 24);
            result[n - 3] = (byte)(adler >> 16);
            result[n - 2] = (byte)(adler >> 8);
            result[n - 1] = (byte)adler;
            return result;
        }

        private static uint[] crcTable;

        public static uint Crc32(byte[] data)
        {
            if (crcTable == null)
            {
                uint[] table = new uint[256];
                for (uint i = 0; i < 256; i++)
                {
                    uint c = i;
                    for (int k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xEDB88320 ^ (c >> 1) : c >> 1;
                    table[i] = c;
                }
                crcTable = table;
            }
            uint crc = 0xFFFFFFFF;
            foreach (byte x in data) crc = crcTable[(crc ^ x) & 0xFF] ^ (crc >> 8);
            return crc ^ 0xFFFFFFFF;
        }

        // Text for XML content or attribute values; characters XML 1.0 does not allow are dropped.
        public static string Xml(string s)
        {
            StringBuilder sb = new StringBuilder();
            foreach (char c in s ?? "")
            {
                switch (c)
                {
                    case '&': sb.Append("&amp;"); break;
                    case '<': sb.Append("&lt;"); break;
                    case '>': sb.Append("&gt;"); break;
                    case '"': sb.Append("&quot;"); break;
                    default:
                        if (c >= 0x20 || c == '\t' || c == '\n' || c == '\r')
                        {
                            if (c != '\uFFFE' && c != '\uFFFF') sb.Append(c);
                        }
                        break;
                }
            }
            return sb.ToString();
        }

        public static string[] Lines(string s)
        {
            return (s ?? "").Replace("\r\n", "\n").Replace('\r', '\n').Split('\n');
        }

        // The callers build folder paths with '\' separators; on a '/' system try those as '/' too.
        public static string ExistingFolder(string path)
        {
            if (string.IsNullOrEmpty(path)) return null;
            if (Directory.Exists(path)) return path;
            string alt = path.Replace('\\', '/');
            return Directory.Exists(alt) ? alt : null;
        }
    }

    // Minimal zip writer: entries are stored or deflated; written to the stream on Close.
    internal sealed class ZipWriter : IDisposable
    {
        private readonly Stream output;
        private readonly MemoryStream central = new MemoryStream();
        private int count;
        private readonly ushort dosTime, dosDate;

        public ZipWriter(Stream output)
        {
            this.output = output;
            DateTime now = DateTime.Now;
            dosTime = (ushort)((now.Hour << 11) | (now.Minute << 5) | (now.Second / 2));
            dosDate = (ushort)(((now.Year - 1980) << 9) | (now.Month << 5) | now.Day);
        }

        public void Add(string name, byte[] data, bool store)
        {
            byte[] nameBytes = Encoding.UTF8.GetBytes(name);
            byte[] packed = store ? data : EBookUtil.Deflate(data);
            ushort method = (ushort)(store ? 0 : 8);
            ushort flags = (ushort)(nameBytes.Length != name.Length ? 0x0800 : 0);
            uint crc = EBookUtil.Crc32(data);
            uint offset = (uint)output.Position;

            BinaryWriter w = new BinaryWriter(output);
            w.Write(0x04034b50u);
            w.Write((ushort)20); w.Write(flags); w.Write(method); w.Write(dosTime); w.Write(dosDate);
            w.Write(crc); w.Write((uint)packed.Length); w.Write((uint)data.Length);
            w.Write((ushort)nameBytes.Length); w.Write((ushort)0);
            w.Write(nameBytes); w.Write(packed);
            w.Flush();

            BinaryWriter c = new BinaryWriter(central);
            c.Write(0x02014b50u);
            c.Write((ushort)20); c.Write((ushort)20); c.Write(flags); c.Write(method); c.Write(dosTime); c.Write(dosDate);
            c.Write(crc); c.Write((uint)packed.Length); c.Write((uint)data.Length);
            c.Write((ushort)nameBytes.Length); c.Write((ushort)0); c.Write((ushort)0);
            c.Write((ushort)0); c.Write((ushort)0); c.Write(0u); c.Write(offset);
            c.Write(nameBytes);
            c.Flush();
            count++;
        }

        public void Dispose()
        {
            uint start = (uint)output.Position;
            central.WriteTo(output);
            BinaryWriter w = new BinaryWriter(output);
            w.Write(0x06054b50u);
            w.Write((ushort)0); w.Write((ushort)0); w.Write((ushort)count); w.Write((ushort)count);
            w.Write((uint)central.Length); w.Write(start); w.Write((ushort)0);
            w.Flush();
        }
    }
}
