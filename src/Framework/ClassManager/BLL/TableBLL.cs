using System.Collections.Generic;
using System.Data;

namespace BralaRia.ClassManager.BLL
{
    /// <summary>The calls the pages make on a table of the novel module, keyed by one id column.</summary>
    public class TableBLL<T> where T : new()
    {
        protected readonly string connStr;
        private readonly string table;
        private readonly string key;

        protected TableBLL(string instanceName, string table, string key)
        {
            connStr = PubConstant.GetConnectionString(instanceName);
            this.table = table;
            this.key = key;
        }

        /// <summary>The row of the id, or null.</summary>
        public T GetModel(long id)
        {
            return DbAccess.First<T>(connStr, "select top 1 * from " + table + " where " + key + "=@id", "@id", id);
        }

        /// <summary>The first row matching the WHERE fragment, or null.</summary>
        public T GetModel(string strWhere)
        {
            return DbAccess.First<T>(connStr, "select top 1 * from " + table + " where " + strWhere + " order by " + key);
        }

        /// <summary>Inserts the model and returns the new id.</summary>
        public long Add(T model)
        {
            return DbAccess.Insert(connStr, table, key, model);
        }

        public void Update(T model)
        {
            DbAccess.Update(connStr, table, key, model);
        }

        public void Delete(long id)
        {
            DbAccess.Execute(connStr, "delete from " + table + " where " + key + "=@id", "@id", id);
        }

        public long GetListCount(string strWhere)
        {
            return DbAccess.Count(connStr, table, strWhere);
        }

        /// <summary>One page (1-based) for the grids; orderType 1 = desc, 0 = asc; showFields "" = all columns.</summary>
        public DataSet GetList(int pageSize, int pageIndex, string strWhere, string showFields, string orderField, long totalCount, int orderType)
        {
            return DbAccess.Query(connStr, DbAccess.PageSql(table, key, pageSize, pageIndex, strWhere, showFields, orderField, orderType));
        }

        /// <summary>One page (1-based) as models; orderType 1 = desc, 0 = asc.</summary>
        public List<T> GetListVo(long pageSize, long pageIndex, string strWhere, string showFields, string orderField, long totalCount, int orderType)
        {
            return DbAccess.List<T>(connStr, DbAccess.PageSql(table, key, pageSize, pageIndex, strWhere, showFields, orderField, orderType));
        }
    }
}
