using System.Collections.Generic;
using BralaRia.ClassManager.Model;

namespace BralaRia.ClassManager.BLL
{
    /// <summary>Columns of the sites (table [class]; userid is the site id).</summary>
    public class class_BLL
    {
        private readonly string connStr;

        public class_BLL(string instanceName)
        {
            connStr = PubConstant.GetConnectionString(instanceName);
        }

        /// <summary>The column, or null.</summary>
        public class_Model GetModel(long classid)
        {
            return DbAccess.First<class_Model>(connStr, "select top 1 * from [class] where classid=@classid", "@classid", classid);
        }

        /// <summary>The columns of the site whose module type has the path typePath (e.g. "novel/index.aspx").</summary>
        public List<class_Model> GetFromPathList(long siteid, string typePath)
        {
            return DbAccess.List<class_Model>(connStr, "select b.* from [class] b,[systype] a where a.typeid=b.typeid and b.userid=@siteid and a.typepath=@typepath order by b.classid",
                "@siteid", siteid, "@typepath", typePath);
        }
    }
}
