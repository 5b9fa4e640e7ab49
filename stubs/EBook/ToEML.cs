// Stand-in for the portal's ToEML helper (outside library, not available here): saves a
// System.Net.Mail.MailMessage as an RFC 822 (.eml) message. Written from the caller Share.aspx.cs,
// which sets From, To, Subject and Body; non-ASCII headers become UTF-8 encoded words and the body
// is UTF-8 in base64.
using System;
using System.Globalization;
using System.IO;
using System.Net.Mail;
using System.Text;

namespace BralaRia.ClassManager.Tool
{
    public static class ToEML
    {
        public static void SaveToEml(MailMessage message, string filePath)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("From: " + Address(message.From) + "\r\n");
            StringBuilder to = new StringBuilder();
            foreach (MailAddress a in message.To)
            {
                if (to.Length > 0) to.Append(",\r\n ");
                to.Append(Address(a));
            }
            sb.Append("To: " + to + "\r\n");
            sb.Append("Subject: " + Encode(message.Subject) + "\r\n");
            DateTime now = DateTime.Now;
            TimeSpan offset = TimeZoneInfo.Local.GetUtcOffset(now);
            sb.Append("Date: " + now.ToString("ddd, dd MMM yyyy HH:mm:ss ", CultureInfo.InvariantCulture)
                + (offset < TimeSpan.Zero ? "-" : "+") + offset.ToString("hhmm", CultureInfo.InvariantCulture) + "\r\n");
            sb.Append("MIME-Version: 1.0\r\n");
            sb.Append("Content-Type: " + (message.IsBodyHtml ? "text/html" : "text/plain") + "; charset=utf-8\r\n");
            sb.Append("Content-Transfer-Encoding: base64\r\n");
            sb.Append("\r\n");
            string body = (message.Body ?? "").Replace("\r\n", "\n").Replace("\n", "\r\n");
            sb.Append(Convert.ToBase64String(Encoding.UTF8.GetBytes(body), Base64FormattingOptions.InsertLineBreaks));
            sb.Append("\r\n");
            File.WriteAllText(filePath, sb.ToString(), Encoding.ASCII);
        }

        private static string Address(MailAddress a)
        {
            if (a == null) return "";
            if (string.IsNullOrEmpty(a.DisplayName)) return a.Address;
            return Encode(a.DisplayName) + " <" + a.Address + ">";
        }

        // Plain ASCII as is; else RFC 2047 encoded words of at most 45 bytes each.
        private static string Encode(string s)
        {
            s = (s ?? "").Replace("\r", " ").Replace("\n", " ");
            bool ascii = true;
            foreach (char c in s) if (c > 126) ascii = false;
            if (ascii) return s;
            StringBuilder sb = new StringBuilder();
            StringBuilder part = new StringBuilder();
            for (int i = 0; i < s.Length; i++)
            {
                string unit = char.IsHighSurrogate(s[i]) && i + 1 < s.Length ? s.Substring(i++, 2) : s[i].ToString();
                if (Encoding.UTF8.GetByteCount(part + unit) > 45)
                {
                    sb.Append(Word(part.ToString())).Append("\r\n ");
                    part.Clear();
                }
                part.Append(unit);
            }
            return sb.Append(Word(part.ToString())).ToString();
        }

        private static string Word(string s)
        {
            return "=?utf-8?B?" + Convert.ToBase64String(Encoding.UTF8.GetBytes(s)) + "?=";
        }
    }
}
