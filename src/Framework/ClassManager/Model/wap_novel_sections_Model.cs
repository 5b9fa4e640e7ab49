/*
 * Holds one wap_novel_sections row, which DbAccess maps onto the columns of the same names, case
 * ignored.
 */
using System;

namespace BralaRia.ClassManager.Model
{
    /// <summary>A chapter (table wap_novel_sections); its text is in the file ContentURL under /novel/.</summary>
    public class wap_novel_sections_Model
    {
        /// <summary>
        /// Key that wap_novel_sections_BLL passes, so Add leaves it out and Update finds the row by
        /// it.
        /// </summary>
        public long SectionId { get; set; }
        public long Siteid { get; set; }
        public long BookId { get; set; }
        public long VolumeId { get; set; }
        public string SectionTitle { get; set; } = "";
        public string ContentURL { get; set; } = "";
        public DateTime AddTime { get; set; }
        public long CharNum { get; set; }
        public long rank { get; set; }
        public long ischeck { get; set; }
        public long needMoney { get; set; }
        public long book_re { get; set; }
    }
}
