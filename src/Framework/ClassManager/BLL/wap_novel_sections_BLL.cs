/*
 * Points the TableBLL calls at table wap_novel_sections, whose key column is SectionId rather than
 * id.
 */
using BralaRia.ClassManager.Model;

namespace BralaRia.ClassManager.BLL
{
    /// <summary>Chapters (table wap_novel_sections).</summary>
    public class wap_novel_sections_BLL : TableBLL<wap_novel_sections_Model>
    {
        public wap_novel_sections_BLL(string instanceName) : base(instanceName, "wap_novel_sections", "SectionId") { }
    }
}
