/*
 * Holds one wap_novel row, which DbAccess.List fills from the columns of the same names, case
 * ignored. A NULL long becomes 0, a NULL DateTime becomes MinValue and a NULL string becomes
 * empty.
 */
using System;

namespace BralaRia.ClassManager.Model
{
    /// <summary>A book (table wap_novel).</summary>
    public class wap_novel_Model
    {
        /// <summary>
        /// Key of wap_novel_BLL, so Add leaves it out and returns the new value, and Update matches
        /// on it.
        /// </summary>
        public long id { get; set; }
        public long siteid { get; set; }
        public long book_classid { get; set; }
        public string book_title { get; set; } = "";
        public string book_author { get; set; } = "";
        public string book_img { get; set; } = "";
        public string book_info { get; set; } = "";
        public string Protagonists { get; set; } = "";
        public string Process { get; set; } = "";
        public string Nature { get; set; } = "";
        public string Authorized { get; set; } = "";
        public string Star { get; set; } = "";
        public long book_click { get; set; }
        public long book_re { get; set; }
        public long MonthClick { get; set; }
        public long WeekClick { get; set; }
        public long DayClick { get; set; }
        public long FlowerClick { get; set; }
        public long EggClick { get; set; }
        public long FirstIssue { get; set; }
        public long Oper_userid { get; set; }
        /// <summary>
        /// A DateTime left below 1753 is written as the current time on insert and as NULL on
        /// update, because SQL Server datetime cannot hold it.
        /// </summary>
        public DateTime Oper_time { get; set; }
        public DateTime LastUpdateTime { get; set; }
        public DateTime LastClickTime { get; set; }
        public long ischeck { get; set; }
        public long SectionsNum { get; set; }
        public long CharNum { get; set; }
    }
}
