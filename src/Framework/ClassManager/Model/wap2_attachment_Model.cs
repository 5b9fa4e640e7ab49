namespace BralaRia.ClassManager.Model
{
    /// <summary>An uploaded file; upimage creates one and sets nothing on it (the upload itself is logged by WapTool.SaveUploadFileToLog).</summary>
    public class wap2_attachment_Model
    {
    }
}
