// Stand-in for the RalneDex.Com e-book maker library (outside library, not available here):
// the book description (Property) and the chapters (CChapter, CChapterList) handed to the makers.
// Written from the callers Share.aspx.cs and book-ajax.aspx.cs.
using System.Collections.Generic;

namespace RalneDex.Com
{
    public class Property
    {
        public string BookName { get; set; }
        public string Author { get; set; }
        public string Maker { get; set; }     // the site's host name
        public string BookPath { get; set; }  // full path of the file to write
    }

    public class CChapter
    {
        public string Title { get; set; }
        public string Content { get; set; }
    }

    public class CChapterList : List<CChapter>
    {
    }
}
