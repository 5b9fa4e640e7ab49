using System.Data;

namespace BralaRia.ClassManager.BLL
{
    /// <summary>Queries across the module types and columns of the portal.</summary>
    public class sys_wap_all_type_BLL
    {
        private readonly string connStr;

        public sys_wap_all_type_BLL(string instanceName)
        {
            connStr = PubConstant.GetConnectionString(instanceName);
        }

        /// <summary>Runs the SELECT as it is.</summary>
        public DataSet GetListBySQL(string sql)
        {
            return DbAccess.Query(connStr, sql);
        }
    }
}
