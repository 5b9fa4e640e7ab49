/*
 * Runs the mobile admin list, review and delete pages of the novel module over HTTP through the
 * shared site fixture, then reads the database and the upload folder to check what each page did.
 * NewSite adds an owner whose user id is also its site id, and whose sid signs the requests.
 * NewBook fills that site with one book, one volume, two chapters with text files and two comments
 * on the first chapter, all with ischeck 1. Each test then requests pages by query string or
 * follows links taken from the returned HTML with SiteFixture.Link. It counts list rows by their
 * li tags and checks rows with site.Num and files with FileLeft. The fixed sids sid00, sid01,
 * sid03 and sidmember are seed sign-ins, used by the tests as the super manager, another site's
 * manager, a level 03 manager and a member.
 */
using System.Text.RegularExpressions;
using Xunit;

namespace Novel.Tests;

/// <summary>
/// The mobile admin lists (search, paging, review state) and deletions. Every test works on a site and books
/// it makes itself (a new [user] row owning the site, level 01), so the seed rows stay as they are.
/// </summary>
[Collection("site")]
public class AdminListTests(SiteFixture site)
{
    /// <summary>
    /// The refusal text the pages return when the sign-in's level or site does not allow the
    /// action; tests look for it in the response body.
    /// </summary>
    private const string Denied = "您没有权限操作此功能";

    /// <summary>
    /// Ids of the book, its single volume, its two chapters and two comments, and the three file
    /// paths relative to the novel folder: cover at 0, chapter 1 text at 1, chapter 2 text at 2.
    /// </summary>
    private record Book(long Id, long Volume, long[] Sections, long[] Comments, string[] Files);

    /// <summary>A new site: the row of its owner, a level 01 manager signed in with the returned sid.</summary>
    private (long Id, string Sid) NewSite(int isCheckSite = 0)
    {
        // Eight hex characters of a new Guid keep the sid unique, so sites made by different tests
        // and runs never share a sign-in.
        string sid = "sid7-" + Guid.NewGuid().ToString("N")[..8];
        // The id returned for this insert becomes the site id. MaxPerPage_Default 10 is what makes
        // the lists page by ten, which the paging tests count on.
        long id = site.Exec("insert into [user] (nickname,managerlvl,sid,isCheckSite,MaxPerPage_Default) values ('t7','01',@sid,@check,10)", "@sid", sid, "@check", isCheckSite);
        // The owner's siteid is set to its own userid, so the new user manages exactly the site
        // numbered by its row.
        site.Exec("update [user] set siteid=@id where userid=@id", "@id", id);
        return (id, sid);
    }

    /// <summary>A book under review with a cover, a volume, two chapters with text files, and two comments on the first chapter.</summary>
    private Book NewBook(long siteid, string title)
    {
        // A fresh Guid folder under upload/{siteid} keeps each book's files apart, so a deletion
        // in one test cannot remove another test's files.
        string dir = $"upload/{siteid}/t7{Guid.NewGuid():N}/";
        Directory.CreateDirectory(Path.Combine(site.SiteDir, "novel", dir));
        string[] files = { dir + "cover.jpg", dir + "1.txt", dir + "2.txt" };
        // Each file gets a small body so FileLeft has something real to find until a delete page
        // removes it.
        foreach (string f in files) File.WriteAllText(Path.Combine(site.SiteDir, "novel", f), "t7");
        // book_re starts at 2 to match the two comments added below, and ischeck 1 puts the book
        // under review; the comment deletion test expects this count to drop to 1.
        long id = site.Exec("insert into wap_novel (siteid,book_title,book_img,book_re,ischeck) values (@site,@title,@img,2,1)", "@site", siteid, "@title", title, "@img", files[0]);
        long vol = site.Exec("insert into wap_novel_volume (SiteId,BookId,VolumeName,ischeck) values (@site,@book,@name,1)", "@site", siteid, "@book", id, "@name", title + "卷");
        // s holds the two chapter ids and c the two comment ids.
        long[] s = new long[2], c = new long[2];
        // Chapter i gets the text file at files[i + 1] and book_re 2 - 2 * i. Chapter 1 gets 2,
        // because both comments go on it; chapter 2 gets 0.
        for (int i = 0; i < 2; i++)
            s[i] = site.Exec("insert into wap_novel_sections (Siteid,BookId,VolumeId,SectionTitle,ContentURL,ischeck,book_re) values (@site,@book,@vol,@title,@url,1,@re)",
                "@site", siteid, "@book", id, "@vol", vol, "@title", $"{title}章{i + 1}", "@url", files[i + 1], "@re", 2 - 2 * i);
        // Both comments point at s[0], so deleting chapter 1 must take every comment of the book.
        for (int i = 0; i < 2; i++)
            c[i] = site.Exec("insert into wap_novel_comments (siteid,bookid,sectionid,book_content,ischeck) values (@site,@book,@section,@content,1)",
                "@site", siteid, "@book", id, "@section", s[0], "@content", $"{title}评{i + 1}");
        return new Book(id, vol, s, c, files);
    }

    private bool FileLeft(string file) => File.Exists(Path.Combine(site.SiteDir, "novel", file));

    /// <summary>
    /// Each list row is an li element, so the number of "&lt;li&gt;" tags is the number of rows on
    /// the page.
    /// </summary>
    private static int Items(string html) => Regex.Matches(html, "<li>").Count;

    /// <summary>Opens the confirm step, follows its action=godel link and checks the result.</summary>
    private void ConfirmThenDelete(string url)
    {
        // Two requests: the page first shows a confirm step, and only the link carrying
        // action=godel on that step performs the deletion.
        string done = site.Get(SiteFixture.Link(site.Get(url), "action=godel"));
        Assert.Contains("删除成功", done);
    }

    /// <summary>
    /// The key is escaped because the search words are Chinese and must survive the query string.
    /// </summary>
    private static string Key(string key) => "&key=" + Uri.EscapeDataString(key);

    [Fact]
    public void SiteListsSearchByKeyAndPageWithTheSignIn()
    {
        var (s, sid) = NewSite();
        Book b = NewBook(s, "检索书");
        // Eleven extra volumes plus the book's own make 12. With 10 per page, that gives 10 rows
        // on page one and 2 on page two.
        for (int i = 0; i < 11; i++) site.Exec("insert into wap_novel_volume (SiteId,BookId,VolumeName) values (@s,@book,@name)", "@s", s, "@book", b.Id, "@name", $"翻页卷{i}");
        string q = $"siteid={s}&classid=0&bookid={b.Id}&sid={sid}";

        string first = site.Get($"novel/admin_userlistWAP2.aspx?{q}");
        Assert.Equal(10, Items(first));
        // Following the page's own next-page link checks that the link carries the sid; without it
        // the second request would not be signed in.
        string second = site.Get(SiteFixture.Link(first, "下一页"));
        Assert.Equal(2, Items(second));
        Assert.Contains("检索书卷", second); // the oldest volume comes last
        // The key 翻页卷10 matches only the eleventh added volume, since 翻页卷0 to 翻页卷9 do not contain
        // it.
        Assert.Equal(1, Items(site.Get($"novel/admin_userlistWAP2.aspx?{q}{Key("翻页卷10")}")));

        // The key 章2 matches only the second chapter's title, 检索书章2.
        string chapters = site.Get($"novel/admin_userlistWAP3.aspx?{q}{Key("章2")}");
        Assert.Equal(1, Items(chapters));
        Assert.Contains("检索书章2", chapters);
        // 评1 matches only the first comment, 检索书评1.
        string comments = site.Get($"novel/admin_userlistWAP4.aspx?{q}{Key("评1")}");
        Assert.Equal(1, Items(comments));
        Assert.Contains("检索书评1", comments);
    }

    [Fact]
    public void SearchOrPagedFirstPageKeepsTheBooksChapterCount()
    {
        var (s, sid) = NewSite();
        Book b = NewBook(s, "章数书");
        string url = $"novel/admin_userlistWAP3.aspx?siteid={s}&classid=0&bookid={b.Id}&sid={sid}";
        // Three visits: a plain list, a keyed search matching one chapter, and a request passing
        // getTotal=5.
        site.Get(url);
        site.Get(url + Key("章2"));
        site.Get(url + "&getTotal=5");
        // After all three visits the stored count must be 2, the book's real chapter count, not
        // the 1 row the search matched or the 5 passed in.
        Assert.Equal(2, site.Num("select sectionsnum from wap_novel where id=@id", "@id", b.Id));
    }

    [Fact]
    public void SuperChapterListKeepsTheSiteFilterOnTheNextPage()
    {
        var (s, _) = NewSite();
        Book b = NewBook(s, "筛站书");
        // Nine more chapters plus the book's two make 11, so the super list filtered to this site
        // by tositeid pages as 10 then 1.
        for (int i = 0; i < 9; i++) site.Exec("insert into wap_novel_sections (Siteid,BookId,VolumeId,SectionTitle) values (@s,@book,@vol,'筛站书章')", "@s", s, "@book", b.Id, "@vol", b.Volume);
        // sid00 signs in as the super manager, who may list another site's chapters.
        string first = site.Get($"novel/admin_userlistWAP300.aspx?siteid={s}&classid=0&tositeid={s}&sid=sid00");
        Assert.Equal(10, Items(first));
        // A second page of exactly one row from this book shows the next-page link kept tositeid,
        // since other sites' chapters are not counted.
        string second = site.Get(SiteFixture.Link(first, "下一页"));
        Assert.Equal(1, Items(second));
        Assert.Contains("筛站书章", second);
    }

    [Fact]
    public void SuperListsReachEverySite()
    {
        var (s, _) = NewSite();
        Book b = NewBook(s, "超管书");
        // siteid=1 is the super manager's own site; the bookid points at a book of the new site s.
        string q = $"siteid=1&classid=0&bookid={b.Id}&sid=sid00";

        string books = site.Get($"novel/admin_userlistWAP00.aspx?siteid=1&classid=0&sid=sid00{Key("超管书")}");
        Assert.Equal(1, Items(books));
        // The row's delete link targets the super manager's admin_WAPdel00 page with this book's
        // id; &amp; is how the ampersands appear in the HTML.
        Assert.Contains($"admin_WAPdel00.aspx?siteid=1&amp;classid=0&amp;id={b.Id}", books);
        Assert.Contains("超管书卷", site.Get($"novel/admin_userlistWAP200.aspx?{q}"));
        Assert.Equal(2, Items(site.Get($"novel/admin_userlistWAP300.aspx?{q}")));
        // The key 超管书评 matches both comments of the book.
        Assert.Equal(2, Items(site.Get($"novel/admin_userlistWAP400.aspx?{q}{Key("超管书评")}")));

        // 回复 of the other site's book: its 审核通过 and 设为待审 change that site's comment
        string comments = site.Get(SiteFixture.Link(site.Get(SiteFixture.Link(books, "回复")), "审核通过"));
        // Approving through the reply list set one of the two comments to ischeck 0.
        Assert.Equal(1, site.Num("select count(*) from wap_novel_comments where bookid=@id and ischeck=0", "@id", b.Id));
        site.Get(SiteFixture.Link(comments, "设为待审"));
        // The 设为待审 link puts that comment back, so none of the book's comments remain at 0.
        Assert.Equal(0, site.Num("select count(*) from wap_novel_comments where bookid=@id and ischeck=0", "@id", b.Id));
        // a site manager's review changes only his own site's comments
        site.Get($"novel/admin_userlistWAP4.aspx?siteid=1&classid=0&sid=sid01&action=gocheck&state=0&id={b.Comments[0]}");
        // sid01 manages site 1, not s, so its state=0 request leaves the comment at 1.
        Assert.Equal(1, site.Num("select ischeck from wap_novel_comments where id=@id", "@id", b.Comments[0]));
    }

    [Fact]
    public void GocheckSetsTheReviewStateWhereTheCodeRoutesIt()
    {
        var (s, sid) = NewSite();
        Book b = NewBook(s, "审核书");
        // mine signs in as the site's owner and super as sid00. Both send state=0, the approved
        // state, and the row id is appended per request.
        string mine = $"siteid={s}&classid=0&bookid={b.Id}&sid={sid}&action=gocheck&state=0&id=";
        string super = $"siteid={s}&classid=0&bookid={b.Id}&sid=sid00&action=gocheck&state=0&id=";

        // The chapter list answers with 已审核 and sets the chapter's ischeck to 0.
        Assert.Contains("已审核", site.Get($"novel/admin_userlistWAP3.aspx?{mine}{b.Sections[0]}"));
        Assert.Equal(0, site.Num("select ischeck from wap_novel_sections where sectionid=@id", "@id", b.Sections[0]));
        site.Get($"novel/admin_userlistWAP4.aspx?{mine}{b.Comments[0]}");
        Assert.Equal(0, site.Num("select ischeck from wap_novel_comments where id=@id", "@id", b.Comments[0]));
        // The super book, chapter and comment lists set their rows to 0 too, each on a row not yet
        // changed.
        site.Get($"novel/admin_userlistWAP00.aspx?{super}{b.Id}");
        Assert.Equal(0, site.Num("select ischeck from wap_novel where id=@id", "@id", b.Id));
        site.Get($"novel/admin_userlistWAP300.aspx?{super}{b.Sections[1]}");
        Assert.Equal(0, site.Num("select ischeck from wap_novel_sections where sectionid=@id", "@id", b.Sections[1]));
        site.Get($"novel/admin_userlistWAP400.aspx?{super}{b.Comments[1]}");
        Assert.Equal(0, site.Num("select ischeck from wap_novel_comments where id=@id", "@id", b.Comments[1]));

        // the volume lists route gocheck to a plain return: the volume keeps its state
        site.Get($"novel/admin_userlistWAP2.aspx?{mine}{b.Volume}");
        site.Get($"novel/admin_userlistWAP200.aspx?{super}{b.Volume}");
        // Both volume list requests leave the volume at its initial ischeck 1.
        Assert.Equal(1, site.Num("select ischeck from wap_novel_volume where volumeid=@id", "@id", b.Volume));
    }

    [Fact]
    public void GocheckallSetsEveryRowOfTheSite()
    {
        var (s, sid) = NewSite();
        NewBook(s, "全审甲");
        NewBook(s, "全审乙");
        // gocheckall takes no id. With state=0 it sets every chapter of the site to 0, covering
        // both books' four chapters.
        site.Get($"novel/admin_userlistWAP3.aspx?siteid={s}&classid=0&sid={sid}&action=gocheckall&state=0");
        Assert.Equal(0, site.Num("select count(*) from wap_novel_sections where siteid=@site and ischeck<>0", "@site", s));
        site.Get($"novel/admin_userlistWAP4.aspx?siteid={s}&classid=0&sid={sid}&action=gocheckall&state=0");
        Assert.Equal(0, site.Num("select count(*) from wap_novel_comments where siteid=@site and ischeck<>0", "@site", s));
        // The super comment list with state=1 turns every comment of site s back to 1, undoing the
        // previous step.
        site.Get($"novel/admin_userlistWAP400.aspx?siteid={s}&classid=0&sid=sid00&action=gocheckall&state=1");
        Assert.Equal(0, site.Num("select count(*) from wap_novel_comments where siteid=@site and ischeck<>1", "@site", s));
    }

    [Fact]
    public void LowerLevelsAndOtherSitesAreRefused()
    {
        var (s, sid) = NewSite();
        Book b = NewBook(s, "拒绝书");
        // One refused request for each rule: a member, another site's manager, a level 03 manager
        // reviewing, and a site owner on the super manager's delete page.
        string[] refused =
        {
            $"admin_userlistWAP3.aspx?siteid={s}&classid=0&sid=sidmember",
            $"admin_userlistWAP2.aspx?siteid={s}&classid=0&sid=sid01",                    // a manager of another site
            $"admin_userlistWAP3.aspx?siteid=1&classid=10&action=gocheck&id={b.Sections[0]}&state=0&sid=sid03", // 03 lists, does not review
            $"admin_WAPdel00.aspx?action=godel&siteid={s}&classid=0&id={b.Id}&sid={sid}", // the super manager's page
        };
        foreach (string url in refused)
            Assert.True(site.Get("novel/" + url).Contains(Denied), url);
        // The checks after the refusals show nothing changed: the book, both chapters, both
        // comments, and both chapters still at ischeck 1.
        Assert.Equal(1, site.Num("select count(*) from wap_novel where id=@id", "@id", b.Id));
        Assert.Equal(2, site.Num("select count(*) from wap_novel_sections where bookid=@id", "@id", b.Id));
        Assert.Equal(2, site.Num("select count(*) from wap_novel_comments where bookid=@id", "@id", b.Id));
        Assert.Equal(1, site.Num("select min(ischeck) from wap_novel_sections where bookid=@id", "@id", b.Id));
    }

    [Fact]
    public void ReviewedSiteGivesTheLowerManagerTheTip()
    {
        // isCheckSite 1 marks the site as one whose content the super manager must review.
        var (s, sid) = NewSite(isCheckSite: 1);
        Book b = NewBook(s, "待审站书");
        string url = $"novel/admin_userlistWAP3.aspx?siteid={s}&classid=0&bookid={b.Id}&action=gocheck&id={b.Sections[0]}&state=0&sid=";
        // The owner's approval is answered with the tip to contact the super manager, and the
        // chapter keeps ischeck 1.
        Assert.Contains("超级管理员设置您网站内容需要审核", site.Get(url + sid));
        Assert.Equal(1, site.Num("select ischeck from wap_novel_sections where sectionid=@id", "@id", b.Sections[0]));
        // The same request signed by sid00 goes through and sets the chapter to 0.
        site.Get(url + "sid00");
        Assert.Equal(0, site.Num("select ischeck from wap_novel_sections where sectionid=@id", "@id", b.Sections[0]));
    }

    [Fact]
    public void BookDeletionTakesItsVolumesChaptersFilesAndComments()
    {
        // The same book deletion is run through the site manager's page and the super manager's
        // page, each on a fresh site and book.
        foreach (string page in new[] { "admin_WAPdel", "admin_WAPdel00" })
        {
            var (s, sid) = NewSite();
            Book b = NewBook(s, "删书");
            ConfirmThenDelete($"novel/{page}.aspx?siteid={s}&classid=0&id={b.Id}&sid=" + (page == "admin_WAPdel" ? sid : "sid00"));
            // The four counts are added so that a single zero proves the book, its volume,
            // chapters and comments are all gone.
            Assert.Equal(0, site.Num("select count(*) from wap_novel where id=@id", "@id", b.Id)
                + site.Num("select count(*) from wap_novel_volume where bookid=@id", "@id", b.Id)
                + site.Num("select count(*) from wap_novel_sections where bookid=@id", "@id", b.Id)
                + site.Num("select count(*) from wap_novel_comments where bookid=@id", "@id", b.Id));
            // Both chapter text files must be gone whichever page ran.
            Assert.False(FileLeft(b.Files[1]) || FileLeft(b.Files[2]), page);
            Assert.Equal(page == "admin_WAPdel00", FileLeft(b.Files[0])); // only the site's page takes the cover
        }
    }

    [Fact]
    public void DeletionLeavesTheFilesOfAnotherSite()
    {
        var (s, sid) = NewSite();
        // A second site owns the book, while the deletions below are signed by the first site's
        // owner.
        var (other, _) = NewSite();
        Book b = NewBook(other, "他站书");
        // The pages still answer with the success text, but the file and row checks below show the
        // other site's data stayed.
        ConfirmThenDelete($"novel/admin_WAPdel3.aspx?siteid={s}&classid=0&bookid={b.Id}&id={b.Sections[0]}&sid={sid}");
        ConfirmThenDelete($"novel/admin_WAPdel.aspx?siteid={s}&classid=0&id={b.Id}&sid={sid}");
        Assert.True(FileLeft(b.Files[1]), "chapter file");
        Assert.True(FileLeft(b.Files[0]), "cover");
        Assert.Equal(1, site.Num("select count(*) from wap_novel where id=@id", "@id", b.Id));
    }

    [Fact]
    public void VolumeDeletionTakesTheVolumeOnly()
    {
        foreach (string page in new[] { "admin_WAPdel2", "admin_WAPdel200" })
        {
            var (s, sid) = NewSite();
            Book b = NewBook(s, "删卷");
            ConfirmThenDelete($"novel/{page}.aspx?siteid={s}&classid=0&bookid={b.Id}&id={b.Volume}&sid=" + (page == "admin_WAPdel2" ? sid : "sid00"));
            // Only the volume row goes; both chapters of the book keep their rows.
            Assert.Equal(0, site.Num("select count(*) from wap_novel_volume where volumeid=@id", "@id", b.Volume));
            Assert.Equal(2, site.Num("select count(*) from wap_novel_sections where bookid=@id", "@id", b.Id));
        }
    }

    [Fact]
    public void ChapterDeletionTakesItsFileAndComments()
    {
        foreach (string page in new[] { "admin_WAPdel3", "admin_WAPdel300" })
        {
            var (s, sid) = NewSite();
            Book b = NewBook(s, "删章");
            ConfirmThenDelete($"novel/{page}.aspx?siteid={s}&classid=0&bookid={b.Id}&id={b.Sections[0]}&sid=" + (page == "admin_WAPdel3" ? sid : "sid00"));
            // Deleting chapter 1 removes its row and both comments, since NewBook puts every
            // comment on chapter 1.
            Assert.Equal(0, site.Num("select count(*) from wap_novel_sections where sectionid=@id", "@id", b.Sections[0]));
            Assert.Equal(0, site.Num("select count(*) from wap_novel_comments where bookid=@id", "@id", b.Id));
            // Chapter 1's text file is removed, but chapter 2's stays.
            Assert.False(FileLeft(b.Files[1]), page);
            Assert.True(FileLeft(b.Files[2]), page);
        }
    }

    [Fact]
    public void CommentDeletionLowersTheBookAndChapterCounts()
    {
        foreach (string page in new[] { "admin_WAPdel4", "admin_WAPdel400" })
        {
            var (s, sid) = NewSite();
            Book b = NewBook(s, "删评");
            ConfirmThenDelete($"novel/{page}.aspx?siteid={s}&classid=0&bookid={b.Id}&id={b.Comments[0]}&sid=" + (page == "admin_WAPdel4" ? sid : "sid00"));
            // One of the two comments remains. The book's book_re drops from 2 to 1, and so does
            // chapter 1's.
            Assert.Equal(1, site.Num("select count(*) from wap_novel_comments where bookid=@id", "@id", b.Id));
            Assert.Equal(1, site.Num("select book_re from wap_novel where id=@id", "@id", b.Id));
            Assert.Equal(1, site.Num("select book_re from wap_novel_sections where sectionid=@id", "@id", b.Sections[0]));
        }
    }
}
