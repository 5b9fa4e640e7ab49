/*
 * Shows one page of a book's chapter list on the mobile site. Page_Load reads the book id and
 * volume id from the request and loads the book. It records a flower or egg vote only when the
 * visitor's fcount flag string lacks this book's marker, and on the first page it updates the
 * book's total, month, week and day click counters in one UPDATE. It then builds the section
 * filter, takes the page size from the class or the site, reuses or counts the total, and clamps
 * the page number. Finally it builds paging links that carry the total forward and loads that page
 * of sections plus the site's novel ad; GetChanrNum formats large counts for display.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Text;
using BralaRia.ClassManager;
using BralaRia.ClassManager.Tool;
using BralaRia.ClassManager.Model;
using System.Collections.Generic;
using BralaRia.ClassManager.BLL;
using BralaRia.WebSite.ExUtility;

//---------------
//实现小说章节查看功能
//
//------------------

namespace BralaRia.WebSite.novel
{
    public class Book_ListSect : PageWap
    {
        //数据库链接
        string InstanceName = PubConstant.GetAppString("InstanceName");

        public string action = "";
        public string linkURL = "";
        public string linkTOP = "";
        public string condition = "";
        public string ERROR = "";
        /// <summary>
        /// Holds the sections of the current page; it stays null when the try block fails before
        /// they are loaded.
        /// </summary>
        public List<BralaRia.ClassManager.Model.wap_novel_sections_Model> listVo = null;
        /// <summary>
        /// Filled only while orderType is empty; otherwise it stays null.
        /// </summary>
        public List<BralaRia.ClassManager.Model.wap_novel_volume_Model> listVolumeVo = null;
        public StringBuilder strhtml = new StringBuilder();
        public BralaRia.ClassManager.Model.sys_ad_show_Model adVo = new BralaRia.ClassManager.Model.sys_ad_show_Model();
        public long kk = 1;
        /// <summary>
        /// Offset of the first row shown, pageSize * (CurrentPage - 1); for example page 3 with 10
        /// per page gives 20.
        /// </summary>
        public long index = 0;
        public long total = 0;//总数
        /// <summary>
        /// The default of 10 is always replaced in Page_Load, by the class's ismodel or by the site
        /// default.
        /// </summary>
        public long pageSize = 10;
        public long CurrentPage = 1;
        public string downLink = "";
        public string bookid = "0";
        /// <summary>
        /// Overwritten by the ordertype request value, which may be empty; an empty value also
        /// turns on the volume index.
        /// </summary>
        public string orderType = "1";
        /// <summary>
        /// Set only when the clamped page is 1 and orderType is empty.
        /// </summary>
        public bool showindex = false;//是否显示索引目录

        public BralaRia.ClassManager.Model.wap_novel_Model bookVo = new BralaRia.ClassManager.Model.wap_novel_Model();
        /// <summary>
        /// Replaced by the GetModel result when a volume id is given, and that result may be null.
        /// </summary>
        public BralaRia.ClassManager.Model.wap_novel_volume_Model volumeVo = new BralaRia.ClassManager.Model.wap_novel_volume_Model();
        public string flower = "";
        public string volumeid = "";
        public string volumeName = "";
//---------------------
        //小说 章节
        //
//-----------------------
        protected void Page_Load(object sender, EventArgs e)
        {
            action = GetRequestValue("action");

            // Only "1" gives the descending fetch further down; every other value, the empty
            // string included, gives the ascending one.
            orderType = GetRequestValue("ordertype");//0增序，1倒序

            bookid = GetRequestValue("bookid");//书编号
            // Anything IsNumeric rejects becomes "0" before the long.Parse below.
            if (!WapTool.IsNumeric(bookid))
                bookid = "0";

            volumeid = GetRequestValue("volumeid");//卷编号
            if (!WapTool.IsNumeric(volumeid))
                volumeid = "0";

            BralaRia.ClassManager.BLL.wap_novel_BLL bll_book = new BralaRia.ClassManager.BLL.wap_novel_BLL(InstanceName);
            bookVo = bll_book.GetModel(long.Parse(bookid));
            if (bookVo == null)
            {

                this.ShowTipInfo("书本不存在", "novel/book_list.aspx?siteid=" + siteid + "&amp;classid=" + classid);
            }
            // A volume that isn't found leaves volumeName as "".
            if (volumeid != "0")
            {
                BralaRia.ClassManager.BLL.wap_novel_volume_BLL bll_volume = new BralaRia.ClassManager.BLL.wap_novel_volume_BLL(InstanceName);
                volumeVo = bll_volume.GetModel(long.Parse(volumeid));
                if (volumeVo != null)
                    volumeName = volumeVo.VolumeName;

            }

            wmlVo.title = bookVo.book_title;
            wmlVo.id = bookVo.id;
            flower = GetRequestValue("flower");

            // flower "1" counts a flower; any other non-empty value counts an egg.
            if (flower != "")//点击献花
            {
                string subMoneyFlag = BralaRia.ClassManager.Tool.WapTool.getFcountSubMoneyFlag(siteid, userid, IP);
                // SubMoneyFlag collects markers such as "NOVFL12,", and the trailing comma keeps
                // ids apart: with the flags "NOVFL123," a vote on book 12 still counts, because
                // "NOVFL12," does not occur in that string.
                if (subMoneyFlag.IndexOf("NOVFL" + bookid + ",") < 0)//无点击行为
                {
                    if (flower == "1")
                        MainBll.UpdateSQL("update wap_novel set flowerclick=flowerclick+1 where siteid=" + siteid + " and id=" + bookid);
                    else
                        MainBll.UpdateSQL("update wap_novel set eggclick=eggclick+1 where siteid=" + siteid + " and id=" + bookid);

                    // The marker is appended after the counter update, on the fcount row for this
                    // IP, site and user, so the next vote on this book from that row is skipped.
                    MainBll.UpdateSQL("update [fcount] set SubMoneyFlag='" + subMoneyFlag + "NOVFL" + bookid + ",' where fip='" + IP + "' and fuserid=" + siteid + " and userid=" + userid);
                }
            }

            // CurrentPage is still its default of 1 here, because the page parameter is read
            // later, so the page parameter itself tells the first page.
            if (GetRequestValue("page") == "" || GetRequestValue("page") == "1")
            {
                // All counters go into one UPDATE statement, which is run once all clauses have
                // been appended.
                string upSQL = "update wap_novel set book_click=book_click+1 ";
                // The month counter keeps counting only while the last click fell in the same year
                // and month; otherwise it is reset to 0.
                if (DateTime.Now.Year == bookVo.LastClickTime.Year && DateTime.Now.Month == bookVo.LastClickTime.Month)
                {
                    upSQL += " ,monthclick=monthclick+1 ";
                }
                else
                {
                    upSQL += " ,monthclick=0 ";
                }
                LunarDateHocy d1 = new LunarDateHocy(DateTime.Now);
                LunarDateHocy d2 = new LunarDateHocy(bookVo.LastClickTime);
                // Only weekNumValue of the two LunarDateHocy values is compared.
                if (d1.weekNumValue == d2.weekNumValue)
                {
                    upSQL += " ,weekclick=weekclick+1 ";
                }
                else
                {
                    upSQL += " ,weekclick=0 ";
                }

                // Day comparison uses whole dates, so a click just after midnight resets dayclick.
                if (DateTime.Now.Date == bookVo.LastClickTime.Date)
                {
                    upSQL += " ,dayclick=dayclick+1 ";
                }
                else
                {
                    upSQL += " ,dayclick=0 ";
                }

                // LastClickTime takes the database server's time (getdate()), while the checks
                // above compare it against the web server's DateTime.Now.
                upSQL += " ,LastClickTime=getdate() where siteid=" + siteid + " and id=" + bookid;
                MainBll.UpdateSQL(upSQL);
            }
            // CurrentPage is not read from the request until later and is still 1 here, so the
            // volumes, up to 100 ordered by orderNum, load whenever orderType is empty.
            if (CurrentPage == 1 && orderType == "")
            {
                BralaRia.ClassManager.BLL.wap_novel_volume_BLL volumeBLL = new BralaRia.ClassManager.BLL.wap_novel_volume_BLL(InstanceName);
                listVolumeVo = volumeBLL.GetListVo(100, 1, " siteid=" + siteid + " and bookid=" + bookid, "*", "orderNum", 100, 0);
            }
            // Only sections with ischeck=0 are listed, the value that CheckRecords in the section
            // admin list writes.
            condition = " ischeck=0 and siteid=" + siteid + " and bookid=" + bookid;
            if (volumeid != "0")
            {
                condition += " and volumeid=" + volumeid;
            }
            try
            {
                // ismodel below 1 falls back to the site default; otherwise it is the page size,
                // so ismodel 20 shows 20 sections per page.
                if (classVo.ismodel < 1)
                {

                    pageSize = siteVo.MaxPerPage_Default;
                }
                else
                {
                    pageSize = classVo.ismodel;
                }
               
                BralaRia.ClassManager.BLL.wap_novel_sections_BLL objTClassInfoEngine = new BralaRia.ClassManager.BLL.wap_novel_sections_BLL(InstanceName);
                // getTotal comes back from the paging links built below, which skips the count
                // query; a non-numeric value throws and ends up in ERROR.
                if (GetRequestValue("getTotal") != "")
                {
                    total = long.Parse(GetRequestValue("getTotal"));
                }
                else
                {
                    total = objTClassInfoEngine.GetListCount(condition);
                }

                if ((GetRequestValue("page") != ""))
                    CurrentPage = long.Parse(GetRequestValue("page"));

                if (KL_VERSION == "3")
                {
                    //功能控制检查
                    CheckFunction("nov", CurrentPage);
                }
                // CheckCurrpage receives the total, the page size and the requested page, and its
                // result becomes the page; a result of 0 is replaced by 1 on the next line.
                CurrentPage = WapTool.CheckCurrpage(Convert.ToInt32(total), pageSize, CurrentPage);
                //防止出错
                if (CurrentPage == 0) CurrentPage = 1;
                // The volume index shows on page 1 of the default order only.
                if (CurrentPage == 1 && orderType == "")
                {
                    showindex = true;//是否显示列表框
                }
                this.index = pageSize * (CurrentPage - 1);//从编号为几的开始显示
                //生成分页按钮
                linkURL = http_start + "novel/Book_ListSect.aspx?action=class&amp;siteid=" + siteid + "&amp;classid=" + classid + "&amp;bookid=" + bookid + "&amp;volumeid=" + volumeid + "&amp;orderType=" + orderType + "&amp;getTotal=" + total + "";
                // linkTOP must be built while linkURL still holds the base URL, because the next
                // line replaces linkURL with the rendered bottom links.
                linkTOP = WapTool.GetPageLinkShowTOP(ver, lang, total, pageSize, CurrentPage, linkURL);//顶部分页（允许调转）
                // The extra argument is taken from classVo.smallimg with getArryString.
                linkURL = WapTool.GetPageLink(ver, lang, total, pageSize, CurrentPage, linkURL, BralaRia.ClassManager.Tool.WapTool.getArryString(classVo.smallimg, '|', 5));
                //------------

                
                if (orderType == "1")
                    listVo = objTClassInfoEngine.GetListVo(pageSize, CurrentPage, condition, "*", "rank", total, 1);
                else
                    listVo = objTClassInfoEngine.GetListVo(pageSize, CurrentPage, condition, "*", "rank", total, 0);

                BralaRia.ClassManager.BLL.sys_ad_show_BLL adBLL = new BralaRia.ClassManager.BLL.sys_ad_show_BLL(InstanceName);

                // Picks the ad record of type novel for this site.
                adVo = adBLL.GetModelBySQL(" and systype='novel' and siteid=" + siteid);

            }
            catch (System.Exception ext)
            {
                // Any failure in the block leaves the lists as they were and puts the error text
                // into ERROR for the page to show.
                ERROR = BralaRia.ClassManager.Tool.WapTool.ErrorToString(ext.ToString());//出现错误
            }
            
            // Only page 1, after clamping, logs a visit, with a link back to this book's chapter
            // list.
            if (CurrentPage == 1)
                base.VisiteCount("阅读<a href=\"/novel/book_listsect.aspx?siteid=" + siteid + "&amp;classid=" + classid + "&amp;bookid=" + bookid + "&amp;sid=[sid]\">" + bookVo.book_title + "</a>");
            

        }



        /// <summary>
        /// Counts above 10000 are divided by 10000 and shown with two decimals between "约" and "万":
        /// 123456 gives "约12.35万", while exactly 10000 stays "10000".
        /// </summary>
        public string GetChanrNum(long num)
        {
            if (num > 10000)
            {
                decimal aa = new decimal(num) / 10000;
                return "约" + aa.ToString("f2") + "万";
            }
            else
                return num.ToString();
            
        }
       
        
        
    }
}
