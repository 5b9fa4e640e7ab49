/*
 * Admin page that changes the rank of one novel section. Page_Load first checks the manager level,
 * then loads the section named by id and refuses it when it is missing or belongs to another site.
 * On action "gomod" it sets the requested rank on that section and saves it through the sections
 * BLL, setting INFO to "UPOK" on success or ERROR to the exception text.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using BralaRia.ClassManager;
using BralaRia.ClassManager.Tool;
using BralaRia.ClassManager.Model;
using BralaRia.ClassManager.BLL;
using System.Web.UI.HtmlControls;

namespace BralaRia.WebSite.novel
{
    public class admin_WAPadd3_rank : PageWap
    {
        //数据库链接
        string InstanceName = PubConstant.GetAppString("InstanceName");
        public string KL_CheckIPTime = PubConstant.GetAppString("KL_CheckIPTime"); //刷新锁定时间
  
        public List<BralaRia.ClassManager.Model.class_Model> classList = new List<BralaRia.ClassManager.Model.class_Model>();
        public string action = "";
        public string page = "";
        public string INFO = "";
        public string ERROR = "";
        public string rank = "";
        public string bookid = "";
        public string book_content = "";
        public string id = "";
        /// <summary>
        /// Label text for the action shown on the page.
        /// </summary>
        public string dostate = "更改排序号";
        /// <summary>
        /// Stays a fresh empty model unless id is numeric and GetModel returns a section.
        /// </summary>
        public BralaRia.ClassManager.Model.wap_novel_sections_Model vo = new BralaRia.ClassManager.Model.wap_novel_sections_Model();
        public BralaRia.ClassManager.Model.wap_novel_Model bookVo = new BralaRia.ClassManager.Model.wap_novel_Model();
        public List<BralaRia.ClassManager.Model.wap_novel_volume_Model> listVo = null;


        /// <summary>
        /// Page 装载时的动作
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void Page_Load(object sender, EventArgs e)
        {
            // Runs before any request value is read, passing the allowed levels "|00|01|03|", the
            // class admin's name and the current query string.
            IsCheckManagerLvl("|00|01|03|", classVo.adminusername, GetUrlQueryString());
            action = GetRequestValue("action");
            id = GetRequestValue("id");
            rank = GetRequestValue("rank");
            bookid = GetRequestValue("bookid");

            BralaRia.ClassManager.BLL.wap_novel_sections_BLL bllName = new BralaRia.ClassManager.BLL.wap_novel_sections_BLL(InstanceName);
            if (WapTool.IsNumeric(id))
            {
                vo = bllName.GetModel(long.Parse(id));

                // A missing section and one from another site give the same tip.
                if (vo == null || vo.Siteid.ToString() != siteid)
                {
                    this.ShowTipInfo("无效目录章节ID", "");

                }
            }

            if (action == "gomod")
            {
                // A rank that IsNumeric rejects is saved as 0.
                if (!WapTool.IsNumeric(rank))
                    rank = "0";

               
                    // The rank is set even when no section was loaded; the check below decides
                    // whether anything is saved.
                    vo.rank = long.Parse(rank);
                    
                   
                    try
                    {
                        // Update runs only for a numeric id whose loaded section belongs to this
                        // site; otherwise INFO stays empty.
                        if (WapTool.IsNumeric(id) && vo.Siteid.ToString() == siteid)
                        {
                            bllName.Update(vo);
                            INFO = "UPOK";
                        }
                    }
                    catch (Exception ex)
                    {
                        // Failures during the update are reported through ERROR, and INFO stays
                        // empty.
                        ERROR = BralaRia.ClassManager.Tool.WapTool.ErrorToString(ex.ToString());//出现错误
                    }
            }
        }

    }
}
