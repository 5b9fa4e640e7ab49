// Stand-in for the portal's ToUMD e-book maker (outside library, not available here): writes a UMD
// book to directory + fileName. Written from the caller Share.aspx.cs.
// Layout: magic 0xde9a9b89, then chunks '#' id(2) flag(1) length(1) data, some followed by an
// additional block '$' id(4) length(4) data; numbers little-endian, strings UTF-16LE.
// The text (line breaks as U+2029) goes in zlib blocks of at most 32 KB, listed by chunk 0x81;
// chapter offsets (bytes into the text) in 0x83, chapter titles in 0x84; 0x0C ends with the file size.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using RalneDex.Com;

namespace BralaRia.ClassManager.Tool
{
    public class ToUMD
    {
        private const int BlockSize = 0x8000;
        private readonly Random random = new Random();

        public void Make(string className, string title, string author, string content, DateTime time, string host, string directory, string fileName)
        {
            string text = (content ?? "").Replace("\r\n", "\u2029").Replace('\r', '\u2029').Replace('\n', '\u2029');
            byte[] textBytes = Encoding.Unicode.GetBytes(text);

            using (MemoryStream ms = new MemoryStream())
            {
                BinaryWriter w = new BinaryWriter(ms);
                w.Write(0xde9a9b89u);
                Chunk(w, 0x01, 0, new byte[] { 1, (byte)random.Next(256), (byte)random.Next(256) }); // 1 = text book
                Chunk(w, 0x02, 0, Field(title));
                Chunk(w, 0x03, 0, Field(author));
                Chunk(w, 0x04, 0, Field(time.Year.ToString()));
                Chunk(w, 0x05, 0, Field(time.Month.ToString()));
                Chunk(w, 0x06, 0, Field(time.Day.ToString()));
                Chunk(w, 0x07, 0, Field(className));   // kind
                Chunk(w, 0x08, 0, Field(host));        // publisher
                Chunk(w, 0x09, 0, Field(host));        // vendor
                Chunk(w, 0x0B, 0, BitConverter.GetBytes((uint)textBytes.Length));

                // One chapter: the whole text, under the title.
                uint id = NewId();
                Chunk(w, 0x83, 1, BitConverter.GetBytes(id));
                Block(w, id, BitConverter.GetBytes(0u));
                byte[] titleBytes = Field(title);
                byte[] titles = new byte[titleBytes.Length + 1];
                titles[0] = (byte)titleBytes.Length;
                Buffer.BlockCopy(titleBytes, 0, titles, 1, titleBytes.Length);
                id = NewId();
                Chunk(w, 0x84, 1, BitConverter.GetBytes(id));
                Block(w, id, titles);

                // The text, compressed block by block.
                List<uint> blocks = new List<uint>();
                for (int start = 0; start < textBytes.Length; start += BlockSize)
                {
                    int n = Math.Min(BlockSize, textBytes.Length - start);
                    byte[] part = new byte[n];
                    Buffer.BlockCopy(textBytes, start, part, 0, n);
                    id = NewId();
                    blocks.Add(id);
                    Block(w, id, EBookUtil.Zlib(part));
                }
                byte[] index = new byte[blocks.Count * 4];
                for (int i = 0; i < blocks.Count; i++) Buffer.BlockCopy(BitConverter.GetBytes(blocks[i]), 0, index, i * 4, 4);
                id = NewId();
                Chunk(w, 0x81, 1, BitConverter.GetBytes(id));
                Block(w, id, index);

                Chunk(w, 0x0C, 1, BitConverter.GetBytes((uint)(ms.Length + 9)));
                w.Flush();
                File.WriteAllBytes(directory + fileName, ms.ToArray());
            }
        }

        private uint NewId()
        {
            return (uint)random.Next(0x1000, int.MaxValue);
        }

        // A string field: UTF-16LE, cut to fit the one-byte chunk length.
        private static byte[] Field(string s)
        {
            s = s ?? "";
            if (s.Length > 120) s = s.Substring(0, 120);
            return Encoding.Unicode.GetBytes(s);
        }

        private static void Chunk(BinaryWriter w, ushort id, byte flag, byte[] data)
        {
            w.Write((byte)'#');
            w.Write(id);
            w.Write(flag);
            w.Write((byte)(5 + data.Length));
            w.Write(data);
        }

        private static void Block(BinaryWriter w, uint id, byte[] data)
        {
            w.Write((byte)'$');
            w.Write(id);
            w.Write((uint)(9 + data.Length));
            w.Write(data);
        }
    }
}
