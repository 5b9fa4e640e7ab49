using BralaRia.ClassManager.Model;

namespace BralaRia.ClassManager.BLL
{
    /// <summary>Ad texts of the modules of a site (table sys_ad_show).</summary>
    public class sys_ad_show_BLL
    {
        private readonly string connStr;

        public sys_ad_show_BLL(string instanceName)
        {
            connStr = PubConstant.GetConnectionString(instanceName);
        }

        /// <summary>The ad row of the site for the module systype, or null.</summary>
        public sys_ad_show_Model GetModel(long siteid, string systype)
        {
            return DbAccess.First<sys_ad_show_Model>(connStr, "select top 1 * from sys_ad_show where siteid=@siteid and systype=@systype order by id", "@siteid", siteid, "@systype", systype);
        }

        /// <summary>The first row matching the conditions strWhere, which starts with " and ...", or null.</summary>
        public sys_ad_show_Model GetModelBySQL(string strWhere)
        {
            return DbAccess.First<sys_ad_show_Model>(connStr, "select top 1 * from sys_ad_show where 1=1 " + strWhere + " order by id");
        }

        public long Add(sys_ad_show_Model model)
        {
            return DbAccess.Insert(connStr, "sys_ad_show", "id", model);
        }

        public void Update(sys_ad_show_Model model)
        {
            DbAccess.Update(connStr, "sys_ad_show", "id", model);
        }
    }
}
