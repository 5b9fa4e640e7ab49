using BralaRia.ClassManager.Model;

namespace BralaRia.ClassManager.BLL
{
    /// <summary>Users and sites (table [user]; a site is the row of its owner). PageWap.MainBll.</summary>
    public class user_BLL
    {
        private readonly string connStr;

        public user_BLL(string instanceName)
        {
            connStr = PubConstant.GetConnectionString(instanceName);
        }

        /// <summary>Runs the statement as it is (the pages build it themselves).</summary>
        public void UpdateSQL(string sql)
        {
            DbAccess.Execute(connStr, sql);
        }

        /// <summary>The user (or site, by the owner's userid), or null.</summary>
        public user_Model GetModel(long userid)
        {
            return DbAccess.First<user_Model>(connStr, "select top 1 * from [user] where userid=@userid", "@userid", userid);
        }

        /// <summary>The signed-in user whose sid the request carries, or null (also for an empty sid).</summary>
        public user_Model GetModelBySid(string sid)
        {
            if (string.IsNullOrEmpty(sid)) return null;
            return DbAccess.First<user_Model>(connStr, "select top 1 * from [user] where sid=@sid", "@sid", sid);
        }
    }
}
