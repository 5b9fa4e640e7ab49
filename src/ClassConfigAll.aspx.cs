/*
 * Shows and saves a novel column's six settings, which are stored in the class record's smallimg
 * field as one pipe-joined string. Page_Load checks the manager level, then splits the stored
 * string into par0–par5 for the form. When action is gomod, the posted values replace them and the
 * rebuilt string is written either to this class or, for level 00 or 01 users who tick chkall, to
 * every novel-type class of the site.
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
    public class ClassConfigAll : PageWap
    {
        private String InstanceName = BralaRia.ClassManager.PubConstant.GetAppString("InstanceName");
        /// <summary>
        /// Page_Load turns any non-numeric value of this setting into "0".
        /// </summary>
        public String KL_NOVRE_Anonymous_Open = BralaRia.ClassManager.PubConstant.GetAppString("KL_NOVRE_Anonymous_Open");

        public String action = "";
        public String INFO = "";
        public String ERROR = "";
        public String par0 = "";
        public String par1 = "";
        public String par2 = "";
        public String par3 = "";
        public String par4 = "";
        public String par5 = "";
        protected void Page_Load(object sender, EventArgs e)
        {
            if (!WapTool.IsNumeric(KL_NOVRE_Anonymous_Open))
                KL_NOVRE_Anonymous_Open = "0";
            action = GetRequestValue("action");

            CheckManagerLvl("03", classVo.adminusername,  "novel/admin_userlistwap.aspx?siteid=" + siteid + "&amp;classid=" + classid);

            // Field N of the stored string fills parN; these are the values the form shows until
            // gomod replaces them.
            par0 = WapTool.getArryString(classVo.smallimg, '|', 0);
            par1 = WapTool.getArryString(classVo.smallimg, '|', 1);
            par2 = WapTool.getArryString(classVo.smallimg, '|', 2);
            par3 = WapTool.getArryString(classVo.smallimg, '|', 3);
            par4 = WapTool.getArryString(classVo.smallimg, '|', 4);
            par5 = WapTool.getArryString(classVo.smallimg, '|', 5);
            

          
            if (action == "gomod")
            {

                try
                {

                    String strconfig = "";


                    par0 = GetRequestValue("par0");
                    par1 = GetRequestValue("par1");
                    par2 = GetRequestValue("par2");
                    par3 = GetRequestValue("par3");
                    par4 = GetRequestValue("par4");
                    par5 = GetRequestValue("par5");


                    // Every field except par2 falls back to "0" when the posted value is not
                    // numeric.
                    if (!WapTool.IsNumeric(par0))
                        par0 = "0";
                    if (!WapTool.IsNumeric(par1))
                        par1 = "0";

                    if (!WapTool.IsNumeric(par3))
                        par3 = "0";
                    if (!WapTool.IsNumeric(par4))
                        par4 = "0";
                    if (!WapTool.IsNumeric(par5))
                        par5 = "0";


                    // par2 is free text, so its pipes are removed; a pipe would split it into
                    // extra fields when the string is later read by index.
                    par2 = par2.Replace("|", "");

                    


                    // Example: posted 1, x, "a|b", 2, 1, 0 becomes "1|0|ab|2|1|0|". Field 4 is
                    // also read by admin_WAPadd4, where "1" turns off its repeat-post check.
                    strconfig = par0 + "|" + par1 + "|" + par2 + "|" + par3 + "|" + par4 + "|" + par5+"|";


                    if (GetRequestValue("chkall") == "yes")
                    {

                        // Only levels 00 and 01 may write to all novel classes; for anyone else
                        // chkall=yes saves nothing and INFO stays empty.
                        if (userVo.managerlvl == "00" || userVo.managerlvl == "01")
                        {
                            // Quotes are doubled so the string stays one SQL literal; the subquery
                            // selects the type whose path is novel/index.aspx.
                            MainBll.UpdateSQL("update [class] set smallimg='" + strconfig.Replace("'", "''") + "' where userid=" + long.Parse(siteid) + " and typeid =(select top 1 typeid from [systype] where typepath='novel/index.aspx')");
                            INFO = "OK";

                        }
                    }
                    else
                    {

                        MainBll.UpdateSQL("update [class] set smallimg='" + strconfig.Replace("'", "''") + "' where userid=" + long.Parse(siteid) + " and classid=" + long.Parse(classid));
                        INFO = "OK";

                    }

                }
                catch (Exception ex)
                {

                    // A failed long.Parse of siteid or classid, or a database error, ends up here
                    // and is shown through ERROR.
                    ERROR = WapTool.ErrorToString(ex.ToString());

                }


            }

             


        }


    }
}
