/*
 * Points the TableBLL calls at table wap_novel_comments, whose rows GetModel, Update and Delete
 * find by id.
 */
using BralaRia.ClassManager.Model;

namespace BralaRia.ClassManager.BLL
{
    /// <summary>Comments (table wap_novel_comments).</summary>
    public class wap_novel_comments_BLL : TableBLL<wap_novel_comments_Model>
    {
        public wap_novel_comments_BLL(string instanceName) : base(instanceName, "wap_novel_comments", "id") { }
    }
}
