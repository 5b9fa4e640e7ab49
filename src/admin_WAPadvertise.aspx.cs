/*
 * Edits the four ad texts of a site's novel section for managers at level 01. Page_Load loads the
 * site's existing novel ad record or starts a blank one. On gomod it overwrites the four texts
 * from the form and either inserts or updates the record, reporting through INFO or ERROR.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using BralaRia.WebSite;
using BralaRia.ClassManager.BLL;
using BralaRia.ClassManager.Model;
using BralaRia.ClassManager.Tool;
using BralaRia.WebSite.novel;


namespace BralaRia.WebSite.novel
{
    public class admin_WAPadvertise : PageWap
    {
        private String InstanceName = BralaRia.ClassManager.PubConstant.GetAppString("InstanceName");


        public sys_ad_show_Model adVo = null;

        public String action = "";

        public String page = "";
        public String INFO = "";
        public String ERROR = "";

        protected void Page_Load(object sender, EventArgs e)
        {
            action = GetRequestValue("action");
            page = GetRequestValue("page");
            CheckManagerLvl("01", "", GetUrlQueryString());

            sys_ad_show_BLL ad_bll = new sys_ad_show_BLL(InstanceName);
            adVo = ad_bll.GetModel(long.Parse(siteid), "novel");

            if (adVo == null)
            {

                adVo = new sys_ad_show_Model();
                adVo.secondShowTop = "";
                adVo.secondShowDown = "";
                adVo.threeShowTop = "";
                adVo.threeShowDown = "";
                // Id 0 marks a record that is not stored yet, which makes gomod insert it instead
                // of updating it.
                adVo.id = 0;



            }

            if (action == "gomod")
            {
                try
                {

                    adVo.secondShowTop = GetRequestValue("secondShowTop");
                    adVo.secondShowDown = GetRequestValue("secondShowDown");
                    adVo.threeShowTop = GetRequestValue("threeShowTop");
                    adVo.threeShowDown = GetRequestValue("threeShowDown");

                    adVo.systype = "novel";
                    // userid and siteid must parse as longs; otherwise the exception text goes to
                    // ERROR and nothing is saved.
                    adVo.makerid = long.Parse(userid);
                    adVo.HangBiaoShi = 0;

                    adVo.siteid = long.Parse(siteid);

                    // A record loaded from the database keeps its id, so saving it again updates
                    // the same row.
                    if (adVo.id == 0)
                    {
                        ad_bll.Add(adVo);
                    }
                    else
                    {
                        ad_bll.Update(adVo);
                    }


                    INFO = "OK";
                }
                catch (Exception ex)
                {
                    ERROR = ex.ToString();
                }





            }

        }



    }
}
