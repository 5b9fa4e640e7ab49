namespace BralaRia.ClassManager.Model
{
    /// <summary>A column of a site (table [class]; its userid is the site id).</summary>
    public class class_Model
    {
        public long classid { get; set; }
        public string classname { get; set; } = "";
        public string adminusername { get; set; } = "";
        public string smallimg { get; set; } = "";
        public string position { get; set; } = "";
        public string siteimg { get; set; } = "";
        public long total { get; set; }
        public long ismodel { get; set; }
    }
}
