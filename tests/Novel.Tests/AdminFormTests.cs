/*
 * Drives the novel module's admin pages end to end through the shared site fixture. Each test
 * posts forms or multipart uploads as one of the seeded session ids, then checks the page's
 * message text, the rows read back with site.Num or Str, and the chapter text files under the site
 * folder. Post and Upload always target site 1, so the cross-site cases call site.Post directly
 * with siteid=5. Titles from Tag keep each run's rows apart, so counts filtered by title stay
 * exact however often the suite runs against the same database.
 */
using System.Text;
using System.Text.RegularExpressions;
using Xunit;

namespace Novel.Tests;

/// <summary>
/// The mobile admin forms (books, cover upload, member submission, volumes, chapters, appending, rank,
/// comments, TXT import, column settings, ads), signed in as the seed managers of site 1. Rows are made with
/// titles of their own; the column settings and ads of site 1 are put back as they were.
/// </summary>
[Collection("site")]
public class AdminFormTests(SiteFixture site)
{
    /// <summary>
    /// The permission-denied text; the tests expect it whenever the signed-in user lacks the right
    /// for a page, such as sid03 on the ads form or sidmember on TXT import.
    /// </summary>
    private const string Denied = "您没有权限操作此功能";
    private static readonly byte[] Png40x20 = Convert.FromBase64String(
        "iVBORw0KGgoAAAANSUhEUgAAACgAAAAUCAIAAABwJOjsAAAAI0lEQVR42mNgYGgYIDRq8ajFoxaPWjxq8ajFoxaPWjxiLAYAiCOQEFaNxx0AAAAASUVORK5CYII=");

    /// <summary>
    /// "t6" plus the first six hex digits of a fresh GUID, e.g. "t6" + "3f9a0c", so every call
    /// gives an eight-character title that no earlier run has used.
    /// </summary>
    private static string Tag() => "t6" + Guid.NewGuid().ToString("N")[..6];

    /// <summary>
    /// Gives null when the scalar is null, otherwise its text; the name/value pairs are passed on
    /// to site.Scalar unchanged.
    /// </summary>
    private string Str(string sql, params object[] nameValues) => site.Scalar(sql, nameValues)?.ToString();
    /// <summary>
    /// The column's settings live in class.smallimg as one '|'-separated string, which the column
    /// test compares whole.
    /// </summary>
    private string Config(int classid) => Str("select smallimg from [class] where classid=@classid", "@classid", classid);
    /// <summary>
    /// ContentURL values are relative to the site's novel folder, so this reads the chapter's text
    /// file as the pages wrote it.
    /// </summary>
    private string TextOf(string contentUrl) => File.ReadAllText(Path.Combine(site.SiteDir, "novel", contentUrl));

    /// <summary>Posts action=gomod and the fields to the page of site 1, column classid, signed in with sid.</summary>
    private string Post(string page, string sid, int classid, params string[] nameValues)
    {
        var form = new List<KeyValuePair<string, string>> { new("action", "gomod") };
        // nameValues is read in pairs of name then value, so callers pass an even number of
        // strings.
        for (int i = 0; i < nameValues.Length; i += 2) form.Add(new(nameValues[i], nameValues[i + 1]));
        return site.Post($"novel/{page}?siteid=1&classid={classid}&sid={sid}", form);
    }

    private string Upload(string page, string sid, (string Name, byte[] Bytes)[] files, params string[] nameValues)
    {
        using var form = new MultipartFormDataContent();
        form.Add(new StringContent("gomod"), "action");
        for (int i = 0; i < nameValues.Length; i += 2) form.Add(new StringContent(nameValues[i + 1]), nameValues[i]);
        // Files become the parts file1, file2, … in the order given, each keeping its own file
        // name.
        for (int i = 0; i < files.Length; i++) form.Add(new ByteArrayContent(files[i].Bytes), "file" + (i + 1), files[i].Name);
        // Uploads always go to site 1, column 10; the result is awaited by blocking, as the xUnit
        // facts here are synchronous.
        return site.Http.PostAsync($"novel/{page}?siteid=1&classid=10&sid={sid}", form).Result.Content.ReadAsStringAsync().Result;
    }

    private string[] BookFields(string title, string info, int toclassid)
    {
        // Every field the book form posts; the optional ones go as empty strings.
        var f = new List<string> { "toclassid", toclassid.ToString(), "book_title", title, "book_author", "作者", "book_img", "", "book_info", info,
            "Protagonists", "", "Process", "", "Nature", "", "Authorized", "", "Star", "" };
        // The click counters and FirstIssue are posted as "0".
        foreach (string c in "book_click book_re MonthClick WeekClick DayClick FlowerClick EggClick FirstIssue".Split(' ')) f.AddRange(new[] { c, "0" });
        return f.ToArray();
    }

    /// <summary>
    /// Inserts an unchecked book straight into site 1, column 10; the tests treat the value
    /// site.Exec returns as the new row's id.
    /// </summary>
    private long NewBook(string title) => site.Exec("insert into wap_novel (siteid,book_classid,book_title,book_info,ischeck) values (1,10,@title,'t6',0)", "@title", title);

    [Fact]
    public void BookForm_AddsEditsAndChecksTitles()
    {
        // The add form of column 10 offers that column preselected and column 11, but not column
        // 20, which belongs to site 5.
        string form = site.Get("novel/admin_WAPadd.aspx?siteid=1&classid=10&sid=sid01");
        Assert.Contains("<option value=\"10\" selected", form);
        Assert.Contains("<option value=\"11\"", form);
        Assert.DoesNotContain("<option value=\"20\"", form);

        string t = Tag();
        Assert.Contains("添加成功", Post("admin_WAPadd.aspx", "sid01", 10, BookFields(t, "简介", 10)));
        long id = site.Num("select id from wap_novel where book_title=@t", "@t", t);
        Assert.Equal(10, site.Num("select book_classid from wap_novel where id=@id and siteid=1", "@id", id));
        // The same title again in column 10 is refused, and the count below shows no second row
        // was written.
        Assert.Contains("请不要重复提交", Post("admin_WAPadd.aspx", "sid01", 10, BookFields(t, "简介", 10)));
        Assert.Equal(1, site.Num("select count(*) from wap_novel where book_title=@t", "@t", t));
        // An info of a single space counts as empty.
        Assert.Contains("书名和简介不能为空", Post("admin_WAPadd.aspx", "sid01", 10, BookFields(t + "x", " ", 10)));

        // Adding the id field turns the same form into an edit of that book.
        Assert.Contains("修改成功", Post("admin_WAPadd.aspx", "sid01", 10, BookFields(t + "改", "新简介", 10).Concat(new[] { "id", id.ToString() }).ToArray()));
        Assert.Equal("新简介", Str("select book_info from wap_novel where id=@id", "@id", id));
        Assert.Contains(t + "改", site.Get($"novel/book_listsect.aspx?siteid=1&classid=10&bookid={id}"));
    }

    [Fact]
    public void ColumnSettings_ForOneColumnOrAllNovelColumns()
    {
        string seed = Config(11), site5 = Config(20);
        // par2 "1|_2" is stored as "1_2", with the separator inside the value dropped, and par5
        // "x" is stored as 0, which gives the string asserted below.
        Assert.Contains("保存成功", Post("ClassConfigAll.aspx", "sid03", 11, "par0", "1", "par1", "1", "par2", "1|_2", "par3", "0", "par4", "1", "par5", "x"));
        Assert.Equal("1|1|1_2|0|1|0|", Config(11));

        // the same title twice is taken where the column allows it; member submissions are closed there
        string t = Tag();
        Assert.Contains("添加成功", Post("admin_WAPadd.aspx", "sid03", 11, BookFields(t, "简介", 11)));
        Assert.Contains("添加成功", Post("admin_WAPadd.aspx", "sid03", 11, BookFields(t, "简介", 11)));
        Assert.Equal(2, site.Num("select count(*) from wap_novel where book_title=@t and book_classid=11", "@t", t));
        // With the new settings, column 11 denies member submissions.
        Assert.Contains(Denied, site.Get("novel/admin_WAPadd5.aspx?siteid=1&classid=11&sid=sidmember"));

        // all columns: only levels 00 and 01, only the novel columns of this site
        string[] p = seed.Split('|');
        string[] back = { "par0", p[0], "par1", p[1], "par2", p[2], "par3", p[3], "par4", p[4], "par5", p[5], "chkall", "yes" };
        // sid03 may not apply settings to all columns, so this post changes nothing, as the next
        // line shows.
        Post("ClassConfigAll.aspx", "sid03", 11, back);
        Assert.Equal("1|1|1_2|0|1|0|", Config(11));
        // sid01 may, and the seed values then land in columns 11 and 10, while site 5's column 20
        // keeps its own.
        Assert.Contains("保存成功", Post("ClassConfigAll.aspx", "sid01", 11, back));
        Assert.Equal(seed, Config(11));
        Assert.Equal(seed, Config(10));
        Assert.Equal(site5, Config(20));
    }

    [Fact]
    public void CoverUpload_MakesTheThumbnailAndGoesBackToTheBookForm()
    {
        // A 40×20 PNG is uploaded for book 1 with swidth 20 and sheight 10, asking for a 20×10
        // thumbnail.
        string html = Upload("upimage.aspx", "sid00", new[] { ("cover.png", Png40x20) }, "id", "1", "swidth", "20", "sheight", "10");
        string path = Regex.Match(html, @"upload/1/\d{8}/1_\w+\.png").Value;
        Assert.NotEqual("", path);
        byte[] png = File.ReadAllBytes(Path.Combine(site.SiteDir, "novel", path));
        // In a PNG, bytes 16–23 are the IHDR width and height as big-endian 32-bit numbers, so
        // this requires a thumbnail of 20 × 10.
        Assert.Equal(new byte[] { 0, 0, 0, 20, 0, 0, 0, 10 }, png[16..24]);
        // The upload log keeps the path with the "novel/" prefix, unlike the path in the page.
        Assert.Equal(1, site.Num("select count(*) from wap_upload_log where filepath=@path", "@path", "novel/" + path));

        // The link back to the book form is HTML-escaped in the page, so &amp; is turned back into
        // & before it is requested.
        string back = Regex.Match(html, "href=\"[^\"]*(novel/admin_WAPadd\\.aspx[^\"]*showimg=[^\"]*)\"").Groups[1].Value.Replace("&amp;", "&");
        Assert.Contains($"name=\"book_img\" value=\"{path}\"", site.Get(back));

        // A .exe name is refused whatever its bytes.
        Assert.Contains("不允许上传此类型的文件", Upload("upimage.aspx", "sid00", new[] { ("x.exe", new byte[] { 77, 90 }) }, "id", "1"));
    }

    [Fact]
    public void MemberSubmission_FindsOrCreatesTheBookAndVolume()
    {
        string t = Tag();
        // Book fields plus a volume, the chapter title and a text of the title followed by 正文, for
        // submitting one chapter as a member.
        string[] Fields(string chapter) => BookFields(t, "简介", 10).Concat(new[] { "volumename", t + "卷", "SectionTitle", chapter, "rank", "0", "needMoney", "0", "book_content", chapter + "正文" }).ToArray();
        Assert.Contains("投稿成功", Post("admin_WAPadd5.aspx", "sidmember", 10, Fields(t + "章1")));
        // The second submission finds the book by its title and the volume by its name instead of
        // making new ones, as the counts below check.
        Assert.Contains("投稿成功", Post("admin_WAPadd5.aspx", "sidmember", 10, Fields(t + "章2")));
        long book = site.Num("select id from wap_novel where book_title=@t", "@t", t);
        Assert.Equal(1, site.Num("select count(*) from wap_novel where book_title=@t", "@t", t));
        Assert.Equal(2, site.Num("select count(*) from wap_novel_sections s,wap_novel_volume v where s.BookId=@book and v.VolumeId=s.VolumeId and VolumeName=@name", "@book", book, "@name", t + "卷"));
        long id = site.Num("select SectionId from wap_novel_sections where SectionTitle=@title", "@title", t + "章2");
        // Member submissions store text under a "4_" file name, unlike the chapter form's
        // "3_{book}_" below.
        Assert.Matches(@"^upload/1/\d{8}/4_\d+_\d+\.txt$", Str("select ContentURL from wap_novel_sections where SectionId=@id", "@id", id));
        Assert.Contains(t + "章2正文", site.Get($"novel/book_view.aspx?siteid=1&classid=10&bookid={book}&id={id}"));

        // The same chapter title in the same book is refused.
        Assert.Contains("已有同名章节", Post("admin_WAPadd5.aspx", "sidmember", 10, Fields(t + "章2")));
        // the same title in another book is no repeat; "<" and ">" in a title or text stay text
        string[] Other(string chapter) => Fields(chapter).Select(v => v == t ? t + "乙" : v).ToArray();
        Assert.Contains("投稿成功", Post("admin_WAPadd5.aspx", "sidmember", 10, Other(t + "章2")));
        Assert.Contains("投稿成功", Post("admin_WAPadd5.aspx", "sidmember", 10, Other(t + "<章3>")));
        // The last-update link, the stored text and the chapter list all carry < and > as &lt; and
        // &gt;.
        Assert.Contains($">{t}&lt;章3&gt;</a>", Str("select lastupdatebook from wap_novel where book_title=@t", "@t", t + "乙"));
        Assert.Equal($"{t}&lt;章3&gt;正文", TextOf(Str("select ContentURL from wap_novel_sections where SectionTitle=@t", "@t", t + "<章3>")).TrimEnd());
        Assert.Contains($">{t}&lt;章3&gt;</a>", site.Get($"novel/book_listsect.aspx?siteid=1&classid=10&bookid={Str("select id from wap_novel where book_title=@t", "@t", t + "乙")}"));
        // An empty sid gets the sign-in prompt.
        Assert.Contains("请先登录", Post("admin_WAPadd5.aspx", "", 10, Fields(t + "章3")));
        // Only toclassid has the value "10", so this sends the submission to column 11, where
        // member submissions are closed.
        Assert.Contains("还没有开放会员投稿", Post("admin_WAPadd5.aspx", "sidmember", 10, Fields(t + "章3").Select(v => v == "10" ? "11" : v).ToArray()));
        // Neither refused post added a chapter to the first book.
        Assert.Equal(2, site.Num("select count(*) from wap_novel_sections where BookId=@book", "@book", book));
    }

    [Fact]
    public void VolumeForm_AddsAndEdits()
    {
        string t = Tag();
        long book = NewBook(t);
        Assert.Contains("添加成功", Post("admin_WAPadd2.aspx", "sid03", 10, "bookid", book.ToString(), "VolumeName", t, "OrderNum", "2"));
        // A second volume of the same name in the same book is refused.
        Assert.Contains("请不要重复提交", Post("admin_WAPadd2.aspx", "sid03", 10, "bookid", book.ToString(), "VolumeName", t, "OrderNum", "2"));
        Assert.Contains("分卷名不能为空", Post("admin_WAPadd2.aspx", "sid03", 10, "bookid", book.ToString(), "VolumeName", " ", "OrderNum", "2"));
        long vol = site.Num("select VolumeId from wap_novel_volume where BookId=@book", "@book", book);
        Assert.Contains("修改成功", Post("admin_WAPadd2.aspx", "sid03", 10, "bookid", book.ToString(), "id", vol.ToString(), "VolumeName", t + "改", "OrderNum", "5"));
        // One concatenated row checks name, order and site at once: "t…改|5|1".
        Assert.Equal($"{t}改|5|1", Str("select VolumeName||'|'||OrderNum||'|'||SiteId from wap_novel_volume where BookId=@book", "@book", book));
    }

    [Fact]
    public void ChapterForm_SavesTheTextFileRankAndBookTotals()
    {
        string t = Tag();
        long book = NewBook(t);
        // Every chapter field; an empty id adds, an id edits that chapter.
        string[] Fields(string title, string text, string id) => new[] { "bookid", book.ToString(), "id", id, "VolumeId", "0", "rank", "0", "needMoney", "0", "SectionTitle", title, "book_content", text };
        Assert.Contains("添加成功", Post("admin_WAPadd3.aspx", "sid03", 10, Fields(t, "甲<乙>", "")));
        long id = site.Num("select SectionId from wap_novel_sections where BookId=@book", "@book", book);
        string url = Str("select ContentURL from wap_novel_sections where SectionId=@id", "@id", id);
        Assert.Matches(@"^upload/1/\d{8}/3_" + book + @"_\d+\.txt$", url);
        Assert.Equal("甲&lt;乙&gt;", TextOf(url).TrimEnd());
        // A posted rank of 0 is stored as the chapter's own SectionId.
        Assert.Equal(id, site.Num("select rank from wap_novel_sections where SectionId=@id", "@id", id));
        // CharNum counts the escaped text: 甲&lt;乙&gt; is 1 + 4 + 1 + 4 = 10 characters, while 甲<乙>
        // has 4.
        Assert.Equal(10, site.Num("select CharNum from wap_novel where id=@book", "@book", book));
        // The last-update link keeps a [sid] placeholder in place of a session id.
        Assert.Contains($"id={id}&amp;sid=[sid]\">{t}</a>", Str("select lastupdatebook from wap_novel where id=@book", "@book", book));

        Assert.Contains("修改成功", Post("admin_WAPadd3.aspx", "sid03", 10, Fields(t + "改", "新正文", id.ToString())));
        // The edit rewrites the same file; the ContentURL read earlier still points to the new
        // text.
        Assert.Equal("新正文", TextOf(url).TrimEnd());
        Assert.Contains("新正文", site.Get($"novel/book_view.aspx?siteid=1&classid=10&bookid={book}&id={id}"));
        // Saving the current title again, even with a new text, is refused as a repeat.
        Assert.Contains("请不要重复提交", Post("admin_WAPadd3.aspx", "sid03", 10, Fields(t + "改", "又一次", id.ToString())));
        Assert.Contains("章节标题不能为空", Post("admin_WAPadd3.aspx", "sid03", 10, Fields(" ", "x", "")));
        // VolumeId, rank and needMoney may be left out altogether.
        Assert.Contains("添加成功", Post("admin_WAPadd3.aspx", "sid03", 10, "bookid", book.ToString(), "SectionTitle", t + "无卷", "book_content", "x"));
    }

    [Fact]
    public void ChapterAppendAndRank_ChangeOnlyThisSitesChapter()
    {
        string t = Tag(), url = $"upload/1/{t}.txt";
        // The chapter file is written directly, so the append below has known text to extend.
        File.WriteAllText(Path.Combine(site.SiteDir, "novel", url), "开头\n");
        long book = NewBook(t);
        long id = site.Exec("insert into wap_novel_sections (Siteid,BookId,SectionTitle,ContentURL,rank) values (1,@book,@t,@url,1)", "@book", book, "@t", t, "@url", url);
        Assert.Contains("续传成功", Post("admin_WAPadd3_add.aspx", "sid01", 10, "bookid", book.ToString(), "id", id.ToString(), "book_content", "接着"));
        // The appended text follows the old one after a [br]; the pattern allows whitespace around
        // each part.
        Assert.Matches(@"^开头\s*\[br\]接着\s*$", TextOf(url));

        Assert.Contains("修改成功", Post("admin_WAPadd3_rank.aspx", "sid01", 10, "bookid", book.ToString(), "id", id.ToString(), "rank", "99"));
        Assert.Equal(99, site.Num("select rank from wap_novel_sections where SectionId=@id", "@id", id));
        var other = new Dictionary<string, string> { ["action"] = "gomod", ["id"] = id.ToString(), ["rank"] = "7" };
        // Site 5's manager, posting under site 5, cannot reach a site 1 chapter by its id, and the
        // rank stays 99.
        Assert.Contains("无效目录章节ID", site.Post("novel/admin_WAPadd3_rank.aspx?siteid=5&classid=20&sid=sid05", other));
        Assert.Equal(99, site.Num("select rank from wap_novel_sections where SectionId=@id", "@id", id));

        // site 5's manager, with book 3 of his site, can neither edit nor append to this chapter, nor add to this book
        other["bookid"] = "3"; other["VolumeId"] = "0"; other["SectionTitle"] = "x"; other["book_content"] = "x";
        Assert.Contains("无效目录章节ID", site.Post("novel/admin_WAPadd3.aspx?siteid=5&classid=20&sid=sid05", other));
        Assert.Contains("无效目录章节ID", site.Post("novel/admin_WAPadd3_add.aspx?siteid=5&classid=20&sid=sid05", other));
        other.Remove("id"); other["bookid"] = book.ToString();
        Assert.Contains("请先返回书本管理", site.Post("novel/admin_WAPadd3.aspx?siteid=5&classid=20&sid=sid05", other));
        // Still one chapter in the book, with its title unchanged.
        Assert.Equal($"{t}|{book}|1", Str("select SectionTitle||'|'||BookId||'|'||count(*) from wap_novel_sections where BookId=@book", "@book", book));
        Assert.Matches(@"^开头\s*\[br\]接着\s*$", TextOf(url));
        // The successful append at the start and the refused posts all leave lastupdatebook empty.
        Assert.Equal("", Str("select lastupdatebook from wap_novel where id=@book", "@book", book));

        // appending to a chapter whose text file cannot be read keeps the text it has
        long lost = site.Exec("insert into wap_novel_sections (Siteid,BookId,SectionTitle,ContentURL) values (1,@book,@t,@url)", "@book", book, "@t", t + "失", "@url", url + ".gone");
        // The chapter points at a file that does not exist; the append is not reported as done,
        // and no file is made at that path.
        Assert.DoesNotContain("续传成功", Post("admin_WAPadd3_add.aspx", "sid01", 10, "bookid", book.ToString(), "id", lost.ToString(), "book_content", "接着"));
        Assert.False(File.Exists(Path.Combine(site.SiteDir, "novel", url + ".gone")));
    }

    [Fact]
    public void CommentForm_AddsAndEdits()
    {
        string t = Tag();
        long book = NewBook(t);
        Assert.Contains("添加成功", Post("admin_WAPadd4.aspx", "sid00", 10, "bookid", book.ToString(), "book_content", t + "评"));
        Assert.Contains("请不要重复提交", Post("admin_WAPadd4.aspx", "sid00", 10, "bookid", book.ToString(), "book_content", t + "评"));
        // sid00 is signed in as user 1, so the comment is found by that userid.
        long id = site.Num("select id from wap_novel_comments where bookid=@book and siteid=1 and userid=1", "@book", book);
        Assert.Contains(t + "评", site.Get($"novel/book_re.aspx?siteid=1&classid=10&bookid={book}"));
        Assert.Contains("修改成功", Post("admin_WAPadd4.aspx", "sid00", 10, "bookid", book.ToString(), "id", id.ToString(), "book_content", t + "改"));
        Assert.Equal(t + "改", Str("select book_content from wap_novel_comments where id=@id", "@id", id));
        // Content of one space counts as empty.
        Assert.Contains("内容不能为空", Post("admin_WAPadd4.aspx", "sid00", 10, "bookid", book.ToString(), "book_content", " "));
    }

    [Fact]
    public void TxtImport_AddsChaptersAndRefusesOtherFiles()
    {
        // Makes GB2312 available to Encoding.GetEncoding, as .NET ships only a few encodings
        // without the code-pages provider.
        Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
        string t = Tag();
        long book = NewBook(t);
        long vol = site.Exec("insert into wap_novel_volume (SiteId,BookId,VolumeName) values (1,@book,@t)", "@book", book, "@t", t);
        string[] f = { "bookid", book.ToString(), "VolumeId", vol.ToString(), "needMoney", "0", "encodetxt", "GB2312" };
        // Two lines in GB2312 bytes; encodetxt tells the page which encoding to read them with.
        byte[] gb = Encoding.GetEncoding("GB2312").GetBytes("第一行\n第二行<>\n");
        // Each file becomes one chapter titled by its file name without ".txt", here "one" and
        // "two".
        Assert.Contains("导入成功", Upload("admin_wapaddfileTXT.aspx", "sid03", new[] { ("one.txt", gb), ("two.txt", gb) }, f));
        Assert.Equal(2, site.Num("select count(*) from wap_novel_sections where BookId=@book and VolumeId=@vol and SectionTitle in ('one','two')", "@book", book, "@vol", vol));
        // Line ends become [br] and < > become &lt; &gt; in the stored text.
        Assert.Equal("第一行[br]第二行&lt;&gt;[br]", TextOf(Str("select ContentURL from wap_novel_sections where BookId=@book and SectionTitle='one'", "@book", book)).TrimEnd());

        Assert.Contains("不是.txt文件", Upload("admin_wapaddfileTXT.aspx", "sid03", new[] { ("x.doc", gb) }, f));
        // 2100 KB of zeros is over the site's upload limit.
        Assert.Contains("文件超过网站允许的大小", Upload("admin_wapaddfileTXT.aspx", "sid03", new[] { ("big.txt", new byte[2100 * 1024]) }, f));
        Assert.Contains(Denied, Upload("admin_wapaddfileTXT.aspx", "sidmember", new[] { ("m.txt", gb) }, f));
        // Book 3 belongs to site 5, so the import into it is refused.
        Assert.Contains("请先返回书本管理", Upload("admin_wapaddfileTXT.aspx", "sid03", new[] { ("m.txt", gb) }, f.Select(v => v == book.ToString() ? "3" : v).ToArray()));
        // None of the refused uploads added a chapter.
        Assert.Equal(2, site.Num("select count(*) from wap_novel_sections where BookId=@book", "@book", book));
    }

    [Fact]
    public void Ads_ShownInTheReaderPages()
    {
        string t = Tag();
        // Pairs each of the four ad fields with the tag plus the field's name, or with an empty
        // string when tag is "", which clears them.
        string[] ads(string tag) => new[] { "secondShowTop", "secondShowDown", "threeShowTop", "threeShowDown" }.SelectMany(n => new[] { n, tag == "" ? "" : tag + n }).ToArray();
        // Lists, in page order, the word after each occurrence of t, e.g.
        // "secondShowTop,secondShowDown".
        string Shown(string url) => string.Join(",", Regex.Matches(site.Get(url), t + "(\\w+)").Select(m => m.Groups[1].Value));
        // sid03 may not save ads.
        Assert.Contains(Denied, Post("admin_WAPadvertise.aspx", "sid03", 10, ads(t)));
        try
        {
            Assert.Contains("保存成功", Post("admin_WAPadvertise.aspx", "sid01", 10, ads(t)));
            // The chapter list shows only the second* ads, the chapter page below only the three*
            // ones.
            Assert.Equal("secondShowTop,secondShowDown", Shown("novel/book_listsect.aspx?siteid=1&classid=10&bookid=1"));
            Assert.Equal("threeShowTop,threeShowDown", Shown("novel/book_view.aspx?siteid=1&classid=10&bookid=1&id=1"));
        }
        finally
        {
            // Clears the ads even when an assertion above failed, so other tests see site 1
            // without them.
            Post("admin_WAPadvertise.aspx", "sid01", 10, ads(""));
        }
    }
}
