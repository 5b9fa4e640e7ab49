namespace BralaRia.ClassManager.Model
{
    /// <summary>A volume of a book (table wap_novel_volume).</summary>
    public class wap_novel_volume_Model
    {
        public long VolumeId { get; set; }
        public long SiteId { get; set; }
        public long BookId { get; set; }
        public string VolumeName { get; set; } = "";
        public long OrderNum { get; set; }
    }
}
