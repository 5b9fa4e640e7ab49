using System.Collections.Generic;
using System.Data;
using BralaRia.ClassManager.Model;

namespace BralaRia.ClassManager.BLL
{
    /// <summary>Chapters (table wap_novel_sections).</summary>
    public class wap_novel_sections_BLL
    {
        private readonly string connStr;

        public wap_novel_sections_BLL(string instanceName)
        {
            connStr = PubConstant.GetConnectionString(instanceName);
        }

        /// <summary>The row of the id, or null.</summary>
        public wap_novel_sections_Model GetModel(long id)
        {
            return DbAccess.First<wap_novel_sections_Model>(connStr, "select top 1 * from wap_novel_sections where SectionId=@id", "@id", id);
        }

        /// <summary>The first row matching the WHERE fragment, or null.</summary>
        public wap_novel_sections_Model GetModel(string strWhere)
        {
            return DbAccess.First<wap_novel_sections_Model>(connStr, "select top 1 * from wap_novel_sections where " + strWhere + " order by SectionId");
        }

        /// <summary>Inserts the model and returns the new id.</summary>
        public long Add(wap_novel_sections_Model model)
        {
            return DbAccess.Insert(connStr, "wap_novel_sections", "SectionId", model);
        }

        public void Update(wap_novel_sections_Model model)
        {
            DbAccess.Update(connStr, "wap_novel_sections", "SectionId", model);
        }

        public void Delete(long id)
        {
            DbAccess.Execute(connStr, "delete from wap_novel_sections where SectionId=@id", "@id", id);
        }

        public long GetListCount(string strWhere)
        {
            return DbAccess.Count(connStr, "wap_novel_sections", strWhere);
        }

        /// <summary>One page (1-based) for the grids; orderType 1 = desc, 0 = asc; showFields "" = all columns.</summary>
        public DataSet GetList(int pageSize, int pageIndex, string strWhere, string showFields, string orderField, long totalCount, int orderType)
        {
            return DbAccess.Query(connStr, DbAccess.PageSql("wap_novel_sections", "SectionId", pageSize, pageIndex, strWhere, showFields, orderField, orderType));
        }

        /// <summary>One page (1-based) as models; orderType 1 = desc, 0 = asc.</summary>
        public List<wap_novel_sections_Model> GetListVo(long pageSize, long pageIndex, string strWhere, string showFields, string orderField, long totalCount, int orderType)
        {
            return DbAccess.List<wap_novel_sections_Model>(connStr, DbAccess.PageSql("wap_novel_sections", "SectionId", pageSize, pageIndex, strWhere, showFields, orderField, orderType));
        }
    }
}
