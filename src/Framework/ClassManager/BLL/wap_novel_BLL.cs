/*
 * Points the TableBLL calls at table wap_novel, with id as key.
 */
using BralaRia.ClassManager.Model;

namespace BralaRia.ClassManager.BLL
{
    /// <summary>Books (table wap_novel).</summary>
    public class wap_novel_BLL : TableBLL<wap_novel_Model>
    {
        public wap_novel_BLL(string instanceName) : base(instanceName, "wap_novel", "id") { }
    }
}
