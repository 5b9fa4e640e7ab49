/*
 * Holds one wap_novel_comments row, which DbAccess maps onto the columns of the same names.
 */
using System;

namespace BralaRia.ClassManager.Model
{
    /// <summary>A comment on a book or chapter (table wap_novel_comments).</summary>
    public class wap_novel_comments_Model
    {
        public long id { get; set; }
        public long siteid { get; set; }
        public long bookId { get; set; }
        public long sectionId { get; set; }
        public long userid { get; set; }
        public string nickname { get; set; } = "";
        public string book_content { get; set; } = "";
        public long book_top { get; set; }
        /// <summary>
        /// An addtime never set is stored as the insert time.
        /// </summary>
        public DateTime addtime { get; set; }
        public long ischeck { get; set; }
    }
}
