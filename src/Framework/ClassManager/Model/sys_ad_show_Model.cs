/*
 * Holds one sys_ad_show row, which DbAccess maps property by property onto the columns of the same
 * names.
 */
namespace BralaRia.ClassManager.Model
{
    /// <summary>The ad texts of a module of a site (table sys_ad_show).</summary>
    public class sys_ad_show_Model
    {
        /// <summary>
        /// Key passed by sys_ad_show_BLL, so Add leaves it out and Update matches on it.
        /// </summary>
        public long id { get; set; }
        public long siteid { get; set; }
        public string systype { get; set; } = "";
        public long makerid { get; set; }
        public long HangBiaoShi { get; set; }
        public string secondShowTop { get; set; } = "";
        public string secondShowDown { get; set; } = "";
        public string threeShowTop { get; set; } = "";
        public string threeShowDown { get; set; } = "";
    }
}
