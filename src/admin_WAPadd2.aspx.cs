/*
 * Handles the admin form that adds or edits a volume of a book. It first checks the manager level,
 * then loads the book when bookid is numeric. When id is numeric it loads the existing volume and
 * switches the label from add to edit. On action gomod it fills the volume from request values and
 * saves it with Update or Add. The result is reported through INFO, or through ERROR when saving
 * throws. The session value "content" blocks resubmitting the same name unless a class flag turns
 * that check off.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using BralaRia.ClassManager.Model;
using BralaRia.ClassManager.Tool;
using BralaRia.ClassManager.BLL;
using BralaRia.ClassManager;
namespace BralaRia.WebSite.novel
{
    public partial class admin_WAPadd2 : PageWap
    {
        private string InstanceName = PubConstant.GetAppString("InstanceName");
        public string KL_CheckIPTime = PubConstant.GetAppString("KL_CheckIPTime");
        public List<class_Model> classList = new List<class_Model>();
        public string action = "";
        public string page = "";
        public string INFO = "";
        public string ERROR = "";
        public string bookid = "";
        public string id = "";
        public string dostate = "添加";
        public wap_novel_volume_Model vo = new wap_novel_volume_Model();
        public wap_novel_Model bookVo = new wap_novel_Model();

        protected void Page_Load(object sender, EventArgs e)
        {
            //权限验证
            base.IsCheckManagerLvl("|00|01|03|", classVo.adminusername, base.GetUrlQueryString());
            action = base.GetRequestValue("action");

            wap_novel_BLL bookBll = new wap_novel_BLL(InstanceName);
            // This is the value read from classVo.smallimg, split on '|', at position 4. When it
            // equals "1", the repeat-name check in gomod is skipped.
            string isCheck = WapTool.getArryString(classVo.smallimg, '|', 4);
            bookid = base.GetRequestValue("bookid");
            if (WapTool.IsNumeric(bookid))
            {
                bookVo = bookBll.GetModel(long.Parse(bookid));
                if (bookVo == null)
                {
                    base.ShowTipInfo("请先返回书本管理选择一本书，才能添加分卷！(在书籍列表中，书本对应的行，点击【分卷】)", "novel/admin_userlistwap.aspx?siteid=" + siteid + "&amp;classid=" + classid);

                }
            }
            id = base.GetRequestValue("id");
            wap_novel_volume_BLL volumeBll = new wap_novel_volume_BLL(InstanceName);
            // A numeric id means edit mode. The loaded record replaces the blank vo, so gomod
            // updates that row instead of adding a new one.
            if (WapTool.IsNumeric(id))
            {
                dostate = "修改";
                //取出记录
                vo = volumeBll.GetModel(long.Parse(id));
                if (vo == null)
                {
                    base.ShowTipInfo("无效分卷ID", "");

                }
            }
            //判断是否要添加或修改
            if (action == "gomod")
            {
                vo.SiteId = siteVo.siteid;
                vo.VolumeName = base.GetRequestValue("VolumeName");
                // An OrderNum that is absent or not numeric is stored as 0.
                if (WapTool.IsNumeric(base.GetRequestValue("OrderNum")))
                {
                    vo.OrderNum = long.Parse(base.GetRequestValue("OrderNum"));
                }
                else
                {
                    vo.OrderNum = 0;
                }
                vo.BookId = long.Parse(bookid);
                try
                {
                    if (vo.VolumeName.Trim() == "")
                    {
                        INFO = "NULL";
                    }
                    else if (isCheck != "1" && vo.VolumeName.Equals(Session["content"]))
                    {
                        // The name equals the last one this session saved, so it is treated as a
                        // double post and nothing is written.
                        INFO = "REPEAT";
                    }
                    else
                    {
                        // The name is stored before saving, so the next identical name in this
                        // session reports REPEAT even if saving then throws.
                        Session["content"] = vo.VolumeName;
                    
                        if (WapTool.IsNumeric(id))
                        {
                            volumeBll.Update(vo);
                            INFO = "UPOK";
                        }
                        else
                        {
                            //新生记录
                            volumeBll.Add(vo);
                            INFO = "ADDOK";
                        }
                    }
                }
                catch (Exception err)
                {
                    // Any exception from Add or Update becomes ERROR text instead of propagating,
                    // and INFO keeps its earlier value.
                    ERROR = WapTool.ErrorToString(err.ToString());
                }


            }
           
            
  
        }
    }
}
