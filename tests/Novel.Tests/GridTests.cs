/*
 * Drives the back-office grid pages for books, volumes, chapters and comments, in the site
 * manager's and the super manager's versions, by replaying browser postbacks. NewSite builds a
 * private site: four sign-ins of different levels, two columns, books a and b, and for book a two
 * volumes, two chapters with text files and two comments. Row b is always inserted before a. Url
 * picks each grid's address and default sign-in; Postback reposts the form fields parsed from the
 * last HTML with chosen fields changed; Command does the same with CommandType and the ticked ids.
 * Each test walks the Grids table and checks the rows shown, read from the HTML, or the database
 * after the post.
 */
using System.Text.RegularExpressions;
using Xunit;

namespace Novel.Tests;

/// <summary>
/// The back-office grids (books, volumes, chapters, comments; the site's and the super manager's), driven by
/// the postbacks a browser makes. Every test works on a site it makes itself, so the seed rows stay as they are.
/// </summary>
[Collection("site")]
public class GridTests(SiteFixture site)
{
    /// <summary>
    /// The refusal text a page returns when the sign-in's level does not allow the page or its
    /// command.
    /// </summary>
    private const string Denied = "您没有权限操作此功能";

    /// <summary>A grid: its page, whether it is the super manager's, its table, key and the header of its name column.</summary>
    private record Grid(string Page, bool Super, string Table, string Key, string Header);

    /// <summary>
    /// The tests reach these grids by position: 0 and 1 are the site's and super book grids, 4 and
    /// 5 the chapter grids, and loops from 2 or Skip(2) cover the volume, chapter and comment
    /// grids.
    /// </summary>
    private static readonly Grid[] Grids =
    {
        new("userlist.aspx", false, "wap_novel", "id", "书名"),
        new("userlist00.aspx", true, "wap_novel", "id", "书名"),
        new("admin_useravolume.aspx", false, "wap_novel_volume", "VolumeId", "卷名"),
        new("userlist002.aspx", true, "wap_novel_volume", "VolumeId", "卷名"),
        new("userlist3.aspx", false, "wap_novel_sections", "SectionId", "章节名"),
        new("userlist003.aspx", true, "wap_novel_sections", "SectionId", "章节名"),
        new("userlist4.aspx", false, "wap_novel_comments", "id", "内容"),
        new("userlist004.aspx", true, "wap_novel_comments", "id", "内容"),
    };

    /// <summary>
    /// A site of its own: managers of levels 00 (its owner), 01 and 03 and a member; two novel columns; books a and b
    /// in the first column; book a has volumes, chapters (with text files) and comments a and b. All under review.
    /// </summary>
    private record Data(long Site, string Tag, Dictionary<string, string> Sid, long Class1, long Class2, Dictionary<string, long[]> Rows, string[] Files);

    /// <summary>
    /// The first level, 00, is inserted with siteid 0 and becomes the site owner. The other three
    /// get that site's id; level 02 is the member.
    /// </summary>
    private Data NewSite(int isCheckSite = 0)
    {
        string key = Guid.NewGuid().ToString("N")[..8];
        var sid = new Dictionary<string, string>();
        long s = 0;
        foreach (string lvl in new[] { "00", "01", "03", "02" })
        {
            sid[lvl] = $"sid8-{key}-{lvl}";
            long u = site.Exec("insert into [user] (siteid,nickname,managerlvl,sid,isCheckSite,functions) values (@s,'t8',@lvl,@sid,@check,'|nov|')",
                "@s", s, "@lvl", lvl, "@sid", sid[lvl], "@check", isCheckSite);
            // Only the first pass reaches the lines below, turning the owner's user id into the
            // site id.
            if (s != 0) continue;
            s = u;
            site.Exec("update [user] set siteid=@s where userid=@s", "@s", s);
        }
        // The tag g plus the site id prefixes every row name, so the name pattern matches only
        // this site's rows.
        string tag = "g" + s;
        long c1 = site.Exec("insert into [class] (userid,typeid,classname) values (@s,16,'c1')", "@s", s);
        long c2 = site.Exec("insert into [class] (userid,typeid,classname) values (@s,16,'c2')", "@s", s);
        // Each table keeps two ids: index 0 is row a, index 1 is row b.
        var rows = new Dictionary<string, long[]> { ["wap_novel"] = new long[2], ["wap_novel_volume"] = new long[2], ["wap_novel_sections"] = new long[2], ["wap_novel_comments"] = new long[2] };
        string dir = $"upload/{s}/t8/";
        Directory.CreateDirectory(Path.Combine(site.SiteDir, "novel", dir));
        string[] files = { dir + "a.txt", dir + "b.txt" };
        // b is added first, so that the newest-first default order differs from the name order
        for (int i = 1; i >= 0; i--)
        {
            // "ab"[i] picks the letter, so i = 1 gives tag + "b" and i = 0 gives tag + "a".
            string n = tag + "ab"[i];
            File.WriteAllText(Path.Combine(site.SiteDir, "novel", files[i]), n);
            // Both books go into the first column, which the book grids' classid filter shows and
            // the move test later changes.
            rows["wap_novel"][i] = site.Exec("insert into wap_novel (siteid,book_classid,book_title,ischeck) values (@s,@c1,@n,1)", "@s", s, "@c1", c1, "@n", n);
        }
        // The volumes, chapters and comments below all belong to book a.
        long book = rows["wap_novel"][0];
        for (int i = 1; i >= 0; i--)
        {
            string n = tag + "ab"[i];
            // One parameter list serves all three inserts. Chapter a gets rank 1 and a.txt;
            // chapter b gets rank 2 and b.txt.
            object[] values = { "@s", s, "@book", book, "@n", n, "@file", files[i], "@rank", i + 1 };
            rows["wap_novel_volume"][i] = site.Exec("insert into wap_novel_volume (SiteId,BookId,VolumeName,ischeck) values (@s,@book,@n,1)", values);
            rows["wap_novel_sections"][i] = site.Exec("insert into wap_novel_sections (Siteid,BookId,SectionTitle,ContentURL,rank,ischeck) values (@s,@book,@n,@file,@rank,1)", values);
            rows["wap_novel_comments"][i] = site.Exec("insert into wap_novel_comments (siteid,bookid,book_content,ischeck) values (@s,@book,@n,1)", values);
        }
        return new Data(s, tag, sid, c1, c2, rows, files);
    }

    /// <summary>
    /// Without a sid the super grids are signed by the owner (00) and the site grids by the level
    /// 01 manager. Book grids are filtered by column, the rest by book a.
    /// </summary>
    private static string Url(Grid g, Data d, string sid = null) =>
        $"novel/{g.Page}?sid={sid ?? d.Sid[g.Super ? "00" : "01"]}&" + (g.Table == "wap_novel" ? $"classid={d.Class1}" : $"bookid={d.Rows["wap_novel"][0]}");

    /// <summary>Posts the page's form back as a browser does, with the fields given set.</summary>
    private string Postback(string url, string html, params (string Name, string Value)[] set)
    {
        // The fields come from the page's own HTML, so hidden state such as view state goes back
        // with the post, as a browser would send it.
        var form = SiteFixture.FormFields(html);
        // A field given here replaces the parsed value of the same name, or is added if the form
        // had none.
        foreach (var (name, value) in set) form[name] = value;
        return site.Post(url, form);
    }

    /// <summary>Ticks rows and runs a command, as the page's script does.</summary>
    private string Command(Grid g, Data d, string type, string ids, string sid = null, params (string, string)[] more)
    {
        string url = Url(g, d, sid);
        // The page is loaded fresh each time. The extra fields come first, so CommandType and
        // hidHangBiaoShis, the comma-separated ticked ids, win on a clash.
        return Postback(url, site.Get(url), more.Concat(new[] { ("CommandType", type), ("hidHangBiaoShis", ids) }).ToArray());
    }

    private long State(Grid g, long id) => site.Num($"select ischeck from {g.Table} where {g.Key}=@id", "@id", id);

    /// <summary>The names of the rows shown, in order.</summary>
    private static string Shown(string html, Data d) => string.Concat(Regex.Matches(html, ">" + d.Tag + "([ab])<").Select(m => m.Groups[1].Value));

    [Fact]
    public void SearchFiltersEachGrid()
    {
        Data d = NewSite();
        foreach (Grid g in Grids)
        {
            string url = Url(g, d);
            string html = site.Get(url);
            // Default order is newest first; a was inserted last, so every grid starts as "ab".
            Assert.Equal("ab", Shown(html, d));
            // TextBox5 holds the search word, here row b's name, and bt_DoSearch posts the search.
            var set = new List<(string, string)> { ("TextBox5", d.Tag + "b"), ("bt_DoSearch", "搜索") };
            // These three super grids also take a site id in TextBox1, while the super chapter
            // grid takes a book id there.
            if (g.Page is "userlist00.aspx" or "userlist002.aspx" or "userlist004.aspx") set.Add(("TextBox1", d.Site.ToString()));
            if (g.Page == "userlist003.aspx") set.Add(("TextBox1", d.Rows["wap_novel"][0].ToString()));
            Assert.True(Shown(Postback(url, html, set.ToArray()), d) == "b", g.Page);
        }
        // the state list of the site's book grid
        site.Exec("update wap_novel set ischeck=0 where id=@id", "@id", d.Rows["wap_novel"][0]);
        string books = site.Get(Url(Grids[0], d));
        Assert.Equal("a", Shown(Postback(Url(Grids[0], d), books, ("DropDownList1", "0"), ("bt_DoSearch", "搜索")), d));
    }

    [Fact]
    public void HeaderSortsAndSortsBackEachGrid()
    {
        Data d = NewSite();
        foreach (Grid g in Grids)
        {
            string url = Url(g, d);
            string html = site.Get(url);
            // The header link's postback target is read from its __doPostBack call; &#39; is the
            // encoded quote.
            string link = Regex.Match(html, "__doPostBack\\(&#39;([^&]+)&#39;,&#39;&#39;\\)\">" + g.Header + "<").Groups[1].Value;
            html = Postback(url, html, ("__EVENTTARGET", link));
            Assert.True(Shown(html, d) == "ba", g.Page);
            // The second click is posted from the sorted page, so its carried state turns the
            // order back to "ab".
            Assert.True(Shown(Postback(url, html, ("__EVENTTARGET", link)), d) == "ab", g.Page);
        }
    }

    [Fact]
    public void GoBoxesAndPagerTurnThePagesOfEachGrid()
    {
        Data d = NewSite();
        foreach (Grid g in Grids)
        {
            string url = Url(g, d);
            // A page size of 1 with page 2 shows the second row of the default order, which is b.
            string html = Postback(url, site.Get(url), ("tb_page", "2"), ("tb_pagecount", "1"), ("bt_go", "GO"));
            Assert.True(Shown(html, d) == "b", g.Page);
            Assert.Contains("__doPostBack(&#39;AspNetPager1&#39;,&#39;1&#39;)", html);
            // Posting the pager with argument 1 returns to page one, showing a.
            Assert.True(Shown(Postback(url, html, ("__EVENTTARGET", "AspNetPager1"), ("__EVENTARGUMENT", "1")), d) == "a", g.Page);
        }
    }

    [Fact]
    public void CheckAndUncheckSetTheReviewStateOfTheTickedRows()
    {
        Data d = NewSite();
        foreach (Grid g in Grids)
        {
            long[] rows = d.Rows[g.Table];
            // check sets both ticked rows to 0; uncheck then sets only row b back to 1, leaving a
            // at 0.
            Command(g, d, "check", $"{rows[0]},{rows[1]}");
            Assert.True(State(g, rows[0]) == 0 && State(g, rows[1]) == 0, g.Page);
            Command(g, d, "uncheck", rows[1].ToString());
            Assert.True(State(g, rows[0]) == 0 && State(g, rows[1]) == 1, g.Page);
        }
    }

    [Fact]
    public void DelRemovesTheTickedRowsAndTheirChildren()
    {
        Data d = NewSite();
        // comments, chapters and volumes first: a on the site's grid, b on the super manager's
        for (int i = 2; i < Grids.Length; i++)
        {
            Grid g = Grids[i];
            // The site grids delete row a and the super grids row b, so by the end both chapters,
            // and with them both text files, are deleted.
            long id = d.Rows[g.Table][g.Super ? 1 : 0];
            Assert.Contains("删除成功", Command(g, d, "del", id.ToString()));
            Assert.True(site.Num($"select count(*) from {g.Table} where {g.Key}=@id", "@id", id) == 0, g.Page);
        }
        Assert.False(File.Exists(Path.Combine(site.SiteDir, "novel", d.Files[0])));
        Assert.False(File.Exists(Path.Combine(site.SiteDir, "novel", d.Files[1])));

        // book a keeps a new chapter; the super manager's grid deletes it with the book
        long book = d.Rows["wap_novel"][0];
        // A chapter named x is added to book a, which the super book grid's delete must remove
        // with the book.
        site.Exec("insert into wap_novel_sections (Siteid,BookId,SectionTitle) values (@s,@book,'x')", "@s", d.Site, "@book", book);
        // The site grid deletes book b and the super grid book a, so the site ends with no books.
        Command(Grids[0], d, "del", d.Rows["wap_novel"][1].ToString());
        Command(Grids[1], d, "del", book.ToString());
        Assert.Equal(0, site.Num("select count(*) from wap_novel where siteid=@s", "@s", d.Site));
        Assert.Equal(0, site.Num("select count(*) from wap_novel_sections where bookid=@book", "@book", book));
    }

    [Fact]
    public void MyitemMovesTheTickedBooksToTheColumnChosen()
    {
        Data d = NewSite();
        long[] books = d.Rows["wap_novel"];
        // DropDownList2 names the target column; only book a is ticked.
        string html = Command(Grids[0], d, "myitem", books[0].ToString(), null, ("DropDownList2", d.Class2.ToString()));
        // The result text reports one row moved, and the column list shows the second column as
        // id_name.
        Assert.Contains("成功转移：1条记录", html);
        Assert.Contains($"value=\"{d.Class2}\">{d.Class2}_c2</option>", html);
        Assert.Equal(d.Class2, site.Num("select book_classid from wap_novel where id=@id", "@id", books[0]));
        Assert.Equal(d.Class1, site.Num("select book_classid from wap_novel where id=@id", "@id", books[1]));
    }

    [Fact]
    public void SaverankStoresTheRanksOfTheTickedChapters()
    {
        Data d = NewSite();
        long[] s = d.Rows["wap_novel_sections"];
        // myrank values pair with the ticked ids in order: the first id gets 20 and the second 10.
        Assert.Contains("更新成功", Command(Grids[4], d, "saverank", $"{s[0]},{s[1]}", null, ("myrank", "20,10")));
        Assert.Equal(20, Rank(s[0]));
        Assert.Equal(10, Rank(s[1]));
        // The super chapter grid stores a rank the same way, here 30 for chapter b.
        Command(Grids[5], d, "saverank", s[1].ToString(), null, ("myrank", "30"));
        Assert.Equal(30, Rank(s[1]));
    }

    private long Rank(long section) => site.Num("select rank from wap_novel_sections where sectionid=@id", "@id", section);

    [Fact]
    public void GoBoxesRefuseWhatIsNotANumber()
    {
        Data d = NewSite();
        foreach (Grid g in Grids)
        {
            string url = Url(g, d);
            string html = site.Get(url);
            // userlist4.aspx answers with its own alert wording; every other grid shares the other
            // pair.
            bool resources = g.Page == "userlist4.aspx";
            // Both bad inputs are posted from the same loaded page, one box at a time.
            Assert.Contains(resources ? "alert('请输入正确的页码！')" : "alert('请在转到处输入数值！')", Postback(url, html, ("tb_page", "x"), ("bt_go", "GO")));
            Assert.Contains(resources ? "alert('请输入正确的每页条数！')" : "alert('请在页数处输入数值！')", Postback(url, html, ("tb_pagecount", "y"), ("bt_go", "GO")));
        }
    }

    [Fact]
    public void ReviewedSiteRefusesTheSiteManagersUncheckAndCheck()
    {
        Data d = NewSite(isCheckSite: 1);
        foreach (Grid g in Grids.Where(g => !g.Super))
        {
            long id = d.Rows[g.Table][0];
            // Each row is first set to 0, so uncheck would have a state to change if it were
            // allowed.
            site.Exec($"update {g.Table} set ischeck=0 where {g.Key}=@id", "@id", id);
            Assert.Contains("alert('超级管理员设置您网站内容需要审核，请联系超级管理员审核！')", Command(g, d, "uncheck", id.ToString()));
            // The refused uncheck leaves the row at 0.
            Assert.True(State(g, id) == 0, g.Page);
        }
        // Book b is still at 1, so a refused check keeps it there.
        long book = d.Rows["wap_novel"][1];
        Assert.Contains("超级管理员设置您网站内容需要审核", Command(Grids[0], d, "check", book.ToString()));
        Assert.Equal(1, State(Grids[0], book));
        // the super manager may
        Command(Grids[1], d, "check", book.ToString());
        Assert.Equal(0, State(Grids[1], book));
    }

    [Fact]
    public void VisitorBelowThePagesLevelIsRefused()
    {
        Data d = NewSite();
        // The member is below the site book grid's level, and the level 03 manager is below the
        // super book grid's level.
        Assert.Contains(Denied, site.Get(Url(Grids[0], d, d.Sid["02"])));
        Assert.Contains(Denied, site.Get(Url(Grids[1], d, d.Sid["03"])));
        // a level 03 manager sees the site's grids but may not review
        Grid chapters = Grids[4];
        long id = d.Rows[chapters.Table][0];
        // Level 03 may open the chapter grid, but its check command is refused and the chapter
        // stays at 1.
        Assert.Contains(Denied, Command(chapters, d, "check", id.ToString(), d.Sid["03"]));
        Assert.Equal(1, State(chapters, id));
    }

    [Fact]
    public void PostbackOfAVisitorBelowThePagesLevelIsRefused()
    {
        Data d = NewSite();
        // a manager's grid posted back with the del command by a member (the super manager's, by a level 01 manager)
        foreach (Grid g in Grids)
        {
            // The form is loaded by an allowed sign-in but posted to a URL carrying a lower one:
            // 01 for the super grids, the member for the site grids.
            long id = d.Rows[g.Table][g.Super ? 1 : 0];
            string html = Postback(Url(g, d, d.Sid[g.Super ? "01" : "02"]), site.Get(Url(g, d)), ("CommandType", "del"), ("hidHangBiaoShis", id.ToString()));
            Assert.True(html.Contains(Denied), g.Page);
            // The refusal holds on the postback itself: the ticked row is still there.
            Assert.True(site.Num($"select count(*) from {g.Table} where {g.Key}=@id", "@id", id) == 1, g.Page);
        }
    }

    [Fact]
    public void SearchTakesTheBookTypedInTheBox()
    {
        Data d = NewSite();
        long other = d.Rows["wap_novel"][1];
        foreach (Grid g in Grids.Skip(2))
        {
            // Row b is moved to book b, while the grid's URL still filters by book a.
            site.Exec($"update {g.Table} set bookid=@book where {g.Key}=@id", "@book", other, "@id", d.Rows[g.Table][1]);
            string url = Url(g, d);
            // TextBox4 takes the book id; searching book b shows only row b, now its only row on
            // this grid.
            string html = Postback(url, site.Get(url), ("TextBox4", other.ToString()), ("bt_DoSearch", "搜索"));
            Assert.True(Shown(html, d) == "b", g.Page);
            // sorting the result keeps the book typed
            string link = Regex.Match(html, "__doPostBack\\(&#39;([^&]+)&#39;,&#39;&#39;\\)\">" + g.Header + "<").Groups[1].Value;
            // The sort postback comes from the search result's page, so it keeps the book typed
            // and still shows only b.
            Assert.True(Shown(Postback(url, html, ("__EVENTTARGET", link)), d) == "b", g.Page);
        }
    }
}
