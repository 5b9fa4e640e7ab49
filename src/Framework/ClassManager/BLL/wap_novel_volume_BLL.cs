/*
 * Points the TableBLL calls at table wap_novel_volume, keyed by VolumeId, which also breaks paging
 * ties.
 */
using BralaRia.ClassManager.Model;

namespace BralaRia.ClassManager.BLL
{
    /// <summary>Volumes (table wap_novel_volume).</summary>
    public class wap_novel_volume_BLL : TableBLL<wap_novel_volume_Model>
    {
        public wap_novel_volume_BLL(string instanceName) : base(instanceName, "wap_novel_volume", "VolumeId") { }
    }
}
