namespace BralaRia.ClassManager.Model
{
    /// <summary>A user (table [user]); the row of a site owner also holds the settings of the site (PageWap.siteVo / userVo).</summary>
    public class user_Model
    {
        public long userid { get; set; }
        public long siteid { get; set; }
        public string nickname { get; set; } = "";
        public string managerlvl { get; set; } = "";
        public long money { get; set; }
        public long SessionTimeout { get; set; }
        public string idname { get; set; } = "";
        public long isCheck { get; set; }
        public long isCheckSite { get; set; }
        public long MaxPerPage_Default { get; set; }
        public long MaxPerPage_Content { get; set; }
        public long myspace { get; set; }
        public long sitespace { get; set; }
        public long MaxFileSize { get; set; }
        public string UpFileType { get; set; } = "";
        public string Version { get; set; } = "";
        public string sitemoneyname { get; set; } = "";
    }
}
