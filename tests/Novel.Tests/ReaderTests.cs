/*
 * Tests the reader pages by driving the shared running site through SiteFixture and checking both
 * the returned pages or files and the rows they leave in the site's database. All tests in the
 * "site" collection share one fixture, so counts are read before an action and compared after it,
 * and posted texts carry a random suffix. Posts, downloads and favourites are throttled per
 * address, so WaitOut runs before each of them. Download fetches a file and checks its status and
 * media type. ZipEntry and PdfStreams open the returned archives and PDF streams so their text can
 * be searched.
 */
using System.IO.Compression;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using Xunit;

namespace Novel.Tests;

/// <summary>The reader's pages: chapter list votes, reading, the short link, comments, e-book downloads.</summary>
[Collection("site")]
public class ReaderTests(SiteFixture site)
{
    /// <summary>
    /// Site 1, column 10, book 1: the seeded book that most tests read.
    /// </summary>
    private const string Book1 = "siteid=1&classid=10&bookid=1";

    /// <summary>Posts, e-books and favourites wait KL_CheckIPTime (1 s in the tests) after the last one of the page.</summary>
    private static void WaitOut() => Thread.Sleep(1100);

    /// <summary>
    /// Waits first so an earlier throttled request does not refuse this one. It compares only the
    /// media type, so a charset parameter is ignored, and it blocks on Result.
    /// </summary>
    private byte[] Download(string url, string contentType)
    {
        WaitOut();
        HttpResponseMessage response = site.Send(url);
        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        Assert.Equal(contentType, response.Content.Headers.ContentType.MediaType);
        return response.Content.ReadAsByteArrayAsync().Result;
    }

    /// <summary>
    /// GetEntry returns null for a missing name, so a missing entry fails the test with an
    /// exception from Open.
    /// </summary>
    private static string ZipEntry(byte[] zip, string name)
    {
        using var archive = new ZipArchive(new MemoryStream(zip));
        using var reader = new StreamReader(archive.GetEntry(name).Open());
        return reader.ReadToEnd();
    }

    /// <summary>The PDF's compressed streams, inflated.</summary>
    private static string PdfStreams(string pdf)
    {
        var text = new StringBuilder();
        // Matches each stream header that gives a Length and FlateDecode in this order; other
        // streams are skipped. The stream data starts right after the match.
        foreach (Match m in Regex.Matches(pdf, @"/Length (\d+) /Filter /FlateDecode >>\r?\nstream\r?\n"))
        {
            // Latin1 maps each byte to one char, so Length bytes equal Length chars of the
            // substring. ZLibStream is used because FlateDecode data carries a zlib header.
            using var z = new ZLibStream(new MemoryStream(Encoding.Latin1.GetBytes(pdf.Substring(m.Index + m.Length, int.Parse(m.Groups[1].Value)))), CompressionMode.Decompress);
            text.Append(new StreamReader(z, Encoding.Latin1).ReadToEnd());
        }
        return text.ToString();
    }

    /// <summary>A novel column of site 1 whose settings turn off anonymous comments and downloads.</summary>
    private long ClosedColumn() =>
        site.Num("insert into [class] (userid,typeid,classname,smallimg) values (1,16,'reader closed','0|0||0|0|0|') returning classid");

    [Fact]
    public void ChapterListVotesOncePerVisitorCountsClicksFiltersVolumesAndPages()
    {
        // Baselines, since other tests may already have voted or clicked.
        long flowers = site.Num("select flowerclick from wap_novel where id=1"), clicks = site.Num("select book_click from wap_novel where id=1");
        site.Get($"novel/book_listsect.aspx?{Book1}&flower=1&sid=sid01");
        // The same sid twice: the flower vote counts once per visitor, while each request adds a
        // click, giving +1 and +2.
        site.Get($"novel/book_listsect.aspx?{Book1}&flower=1&sid=sid01");
        Assert.Equal(flowers + 1, site.Num("select flowerclick from wap_novel where id=1"));
        Assert.Equal(clicks + 2, site.Num("select book_click from wap_novel where id=1"));
        // The vote is remembered per user as a "NOVFL1," marker in SubMoneyFlag.
        Assert.Contains("NOVFL1,", (string)site.Scalar("select SubMoneyFlag from [fcount] where userid=2"));

        // Volume 2 leaves out volume 1's first chapter, and ordertype=1 lists chapter six before
        // chapter three.
        string html = site.Get($"novel/book_listsect.aspx?{Book1}&volumeid=2&ordertype=1");
        Assert.DoesNotContain("第一章 少年离乡", html);
        Assert.True(html.IndexOf("第六章 龙宫秘宝") < html.IndexOf("第三章 渡口相逢"));

        // two chapters a page in the book's column: a chapter opened from page 2 links back to page 2
        site.Exec("update [class] set ismodel=2 where classid=10");
        // The column setting is restored in finally, so a failure here does not leave two-per-page
        // lists for other tests on the shared column.
        try
        {
            string page2 = site.Get($"novel/book_listsect.aspx?{Book1}&page=2");
            string chapter = site.Get(SiteFixture.Link(page2, "book_view.aspx"));
            Assert.Equal(Sections(page2), Sections(site.Get(SiteFixture.Link(chapter, "book_listsect.aspx"))));
        }
        finally
        {
            site.Exec("update [class] set ismodel=0 where classid=10");
        }
    }

    /// <summary>
    /// Lazy match with Singleline, so it spans lines and stops at the first closing tag.
    /// </summary>
    private static string Sections(string html) => Regex.Match(html, "<ul class=\"sections\">.*?</ul>", RegexOptions.Singleline).Value;

    [Fact]
    public void ChapterReadsPageByPageWithNeighboursAndComments()
    {
        // Chapter 1 opens on its first page: text after the first page break and unapproved
        // comments are left out.
        string first = site.Get($"novel/book_view.aspx?{Book1}&id=1");
        Assert.Contains("青石镇坐落在群山脚下", first);
        Assert.DoesNotContain("王伯笑了笑", first); // after the first [next]
        Assert.Contains("开篇很吸引人", first); // the chapter's comments
        Assert.DoesNotContain("这条评论还在审核中", first);
        Assert.Contains("王伯笑了笑", site.Get($"novel/book_view.aspx?{Book1}&id=1&vpage=2"));
        string all = site.Get($"novel/book_view.aspx?{Book1}&id=1&view=all");
        Assert.Contains("青石镇坐落在群山脚下", all);
        Assert.Contains("那天傍晚", all);

        // From rank 4, next lands on chapter six because chapter five is still under review.
        Assert.Contains("<title>第六章 龙宫秘宝</title>", site.Get($"novel/book_view.aspx?{Book1}&rank=4&pn=next")); // skips chapter 5
        // Rank 2 is the last chapter of volume 1, so next ends the volume.
        Assert.Contains("本分卷的文章已读完", site.Get($"novel/book_view.aspx?{Book1}&volumeid=1&rank=2&pn=next"));
        Assert.Contains("正在审核中", site.Get($"novel/book_view.aspx?{Book1}&id=5"));
    }

    [Fact]
    public void ShortLinkShowsTheChapterOrNotFound()
    {
        Assert.Contains("<title>第三章 渡口相逢</title>", site.Get("novel/view.aspx?id=3"));
        Assert.Contains("找不到ID=999", site.Get("novel/view.aspx?id=999"));
    }

    [Fact]
    public void PaidChapterAsksSignInRefusesTooLittleMoneyAndSells()
    {
        string url = $"novel/book_view.aspx?{Book1}&id=6";
        // Without a sid, the paid chapter sends the reader to sign in.
        Assert.Contains("waplogin.aspx?siteid=1", site.Get(url));
        // The member has 5 coins, less than the 10 the chapter costs.
        Assert.Contains("你当前只有:5个金币", site.Get(url + "&sid=sidmember"));

        long money = site.Num("select money from [user] where userid=3");
        // a browser keeps the sid of the address, so the page's own buy link is followed signed in
        using var browser = new HttpClient { BaseAddress = site.Address };
        string offer = browser.GetStringAsync(url + "&sid=sid03").Result;
        Assert.DoesNotContain("传说东海的最深处", offer);
        Assert.Contains("传说东海的最深处", browser.GetStringAsync(SiteFixture.Link(offer, "buy=yes")).Result);
        // A third view after buying shows the text again, and the money below drops by 10 only
        // once.
        Assert.Contains("传说东海的最深处", site.Get(url + "&sid=sid03")); // bought: no second charge
        Assert.Equal(money - 10, site.Num("select money from [user] where userid=3"));
        // Exactly one bank log row records the purchase.
        Assert.Equal(1, site.Num("select count(*) from wap_bankLog where userid=3 and money=-10 and remark='阅读小说[6]'"));
        Assert.Contains("NOVEL6,", (string)site.Scalar("select SubMoneyFlag from [fcount] where userid=3"));
    }

    /// <summary>
    /// Posts a comment on chapter 1 of book 1 as the comment page's form would; an empty sid posts
    /// anonymously.
    /// </summary>
    private string PostComment(string classid, string sid, string content)
    {
        var form = new Dictionary<string, string>
        {
            ["action"] = "add", ["siteid"] = "1", ["classid"] = classid, ["bookid"] = "1", ["id"] = "1", ["sid"] = sid, ["content"] = content,
        };
        return site.Post("novel/book_re.aspx", form);
    }

    [Fact]
    public void CommentsListAndPostingWithItsRefusals()
    {
        string list = site.Get($"novel/book_re.aspx?{Book1}&id=1");
        Assert.Contains("写得真好，期待更新！", list);
        Assert.DoesNotContain("这条评论还在审核中", list);
        var fields = SiteFixture.FormFields(list);
        Assert.Equal("add", fields["action"]);
        Assert.Equal("1", fields["id"]);

        // Blank content is refused.
        Assert.Contains("内容不能为空", PostComment("10", "", "  "));
        // The wait lets the next post clear the throttle after any earlier post from this address.
        WaitOut();
        string text = "读者测试评论" + Guid.NewGuid().ToString("N")[..6];
        Assert.Contains(text, PostComment("10", "", text)); // anonymous, as the column allows
        // An anonymous comment is stored with userid 0.
        Assert.Equal(0, site.Num("select userid from wap_novel_comments where book_content=@text", "@text", text));
        // A second post within a second is refused and nothing is stored.
        Assert.Contains("发表太快了", PostComment("10", "", text + "又一条"));
        Assert.Equal(0, site.Num("select count(*) from wap_novel_comments where book_content=@text", "@text", text + "又一条"));
    }

    [Fact]
    public void AnonymousCommentsFollowTheColumnSetting()
    {
        // A new column is inserted on every run, and its settings refuse anonymous posts.
        string classid = ClosedColumn().ToString();
        WaitOut();
        Assert.Contains("请先登录", PostComment(classid, "", "匿名不可以"));
        string text = "会员评论" + Guid.NewGuid().ToString("N")[..6];
        Assert.Contains("发表成功", PostComment(classid, "sidmember", text));
        // User 4 is the member signed in by sidmember, as the favourites test also shows.
        Assert.Equal(4, site.Num("select userid from wap_novel_comments where book_content=@text", "@text", text));
    }

    [Fact]
    public void ChapterDownloadsAreRealFilesOfTheirKind()
    {
        string url = $"novel/share.aspx?{Book1}&id=2&action=";
        Assert.StartsWith("第二章 山中夜雨", Encoding.UTF8.GetString(Download(url + "txt", "application/octet-stream")));
        Assert.Contains("入夜以后", ZipEntry(Download(url + "jar", "application/java-archive"), "book.txt"));
        byte[] epub = Download(url + "epub", "application/epub+zip");
        Assert.Equal("application/epub+zip", ZipEntry(epub, "mimetype"));
        Assert.Contains("入夜以后", ZipEntry(epub, "OEBPS/chapter1.xhtml"));
        // A UMD file is checked only by its leading four bytes.
        Assert.Equal(new byte[] { 0x89, 0x9b, 0x9a, 0xde }, Download(url + "umd", "application/octet-stream")[..4]);
        string pdf = Encoding.Latin1.GetString(Download(url + "pdf", "application/pdf"));
        Assert.StartsWith("%PDF-", pdf);
        // The PDF writes the text as a hex string of big-endian UTF-16 bytes, which opens with
        // '<'.
        Assert.Contains("<" + Convert.ToHexString(Encoding.BigEndianUnicode.GetBytes("入夜以后")), PdfStreams(pdf)); // shown as UCS-2
        Assert.Contains("%%EOF", pdf);
        string eml = Encoding.UTF8.GetString(Download(url + "eml", "message/rfc822"));
        Assert.Contains("To: myfriends@", eml);
        Assert.Contains("Subject: =?utf-8?B?", eml);
        // CHM is not produced; a text/html notice comes back instead.
        Assert.Contains("生成CHM功能暂时不开放", Encoding.UTF8.GetString(Download(url + "chm", "text/html")));
    }

    [Fact]
    public void FavouriteIsStoredWithTheSiteIdAndRedirects()
    {
        long collected = site.Num("select collectionnum from wap_novel where id=1");
        WaitOut();
        // The unusual vpage 905 makes the stored row easy to find.
        HttpResponseMessage response = site.Send($"novel/share.aspx?{Book1}&id=2&vpage=905&action=fav&sid=sidmember");
        // The fixture's handler does not follow redirects, so the 302 itself can be checked.
        Assert.Equal(HttpStatusCode.Redirect, response.StatusCode);
        Assert.Contains("bbs/myfav.aspx?siteid=1", response.Headers.Location.ToString());
        // The stored address is HTML-encoded, so its ampersands read &amp;.
        Assert.Equal(1, site.Num("select count(*) from favdetail where userid=4 and url like 'novel/book_view.aspx?siteid=1&amp;%vpage=905%'"));
        Assert.Equal(collected + 1, site.Num("select collectionnum from wap_novel where id=1"));
        WaitOut();
        // Without a chapter id, the favourite points at the book's chapter list.
        site.Send($"novel/share.aspx?{Book1}&action=fav&sid=sidmember"); // the whole book
        Assert.Equal(1, site.Num("select count(*) from favdetail where userid=4 and url=@url", "@url", "novel/book_listsect.aspx?siteid=1&amp;classid=10&amp;bookid=1"));
    }

    [Fact]
    public void WholeBookDownloadsFromTheSharePageWithoutAChapterId()
    {
        string url = $"novel/share.aspx?{Book1}&action=", info = "山里少年林远离开家乡";
        // The whole book's text starts with the book's introduction.
        Assert.StartsWith(info, Encoding.UTF8.GetString(Download(url + "txt", "application/octet-stream")));
        Assert.Contains(info, ZipEntry(Download(url + "jar", "application/java-archive"), "book.txt"));
        // The other formats are checked only for status and media type.
        foreach (var (action, type) in new[] { ("umd", "application/octet-stream"), ("pdf", "application/pdf"), ("epub", "application/epub+zip"), ("eml", "message/rfc822") })
            Download(url + action, type);
    }

    [Fact]
    public void DownloadsClosedByTheColumnAreRefused()
    {
        long classid = ClosedColumn();
        // The column setting closes both download entry points.
        Assert.Contains("站长已关闭此功能", site.Get($"novel/share.aspx?siteid=1&classid={classid}&bookid=1&id=2&action=txt"));
        Assert.Contains("站长已关闭此功能", site.Get($"novel/book-ajax.aspx?siteid=1&classid={classid}&bookid=1&action=txt"));
    }

    [Fact]
    public void WholeBookRecommendsAndDownloadsAsTxtAndJar()
    {
        long recommended = site.Num("select recommendnum from wap_novel where id=1");
        WaitOut();
        // Recommending is throttled like posts, hence the wait before it.
        Assert.Contains("推荐成功", site.Get($"novel/book-ajax.aspx?{Book1}&action=up"));
        Assert.True(site.Num("select recommendnum from wap_novel where id=1") > recommended);

        string txt = Encoding.UTF8.GetString(Download($"novel/book-ajax.aspx?{Book1}&action=txt", "application/octet-stream"));
        Assert.StartsWith("书名:山海行记", txt);
        Assert.Contains("●第四章 海上初程", txt);
        // The chapter under review is left out of the whole book's text.
        Assert.DoesNotContain("第五章 孤岛来客", txt);
        // a chapter's jar made on the share page is not taken for the whole book's first page
        Download($"novel/share.aspx?{Book1}&id=1&action=jar", "application/java-archive");
        // vpage=1 asks for the first page of the whole book's jar, which must hold chapters one to
        // six.
        string jar = ZipEntry(Download($"novel/book-ajax.aspx?{Book1}&action=jar&vpage=1", "application/java-archive"), "book.txt");
        Assert.Contains("●第一章 少年离乡", jar);
        Assert.Contains("●第六章 龙宫秘宝", jar);
    }
}
