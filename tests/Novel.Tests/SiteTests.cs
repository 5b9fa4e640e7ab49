using Xunit;

namespace Novel.Tests;

/// <summary>The site as a whole: a page read through the framework and the SQL Server stand-in, the page's tip for an unknown book, and the function check.</summary>
[Collection("site")]
public class SiteTests(SiteFixture site)
{
    [Fact]
    public void ChapterListShowsTheBooksApprovedChapters()
    {
        string html = site.Get("novel/book_listsect.aspx?siteid=1&classid=10&bookid=1");
        Assert.Contains("第一章 少年离乡", html);
        Assert.Contains("第四章 海上初程", html);
        Assert.DoesNotContain("第五章 孤岛来客", html); // under review
    }

    [Fact]
    public void UnknownBookShowsTheTipPage()
    {
        string html = site.Get("novel/book_listsect.aspx?siteid=1&classid=10&bookid=999");
        Assert.Contains("书本不存在", html);
        Assert.Contains("novel/book_list.aspx?siteid=1", html);
    }

    [Fact]
    public void SiteWithoutTheNovelFunctionIsRefused()
    {
        Assert.Contains("本站没有开通此功能", site.Get("novel/book_listsect.aspx?siteid=5&classid=20&bookid=3"));
    }
}
