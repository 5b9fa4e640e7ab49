using Xunit;

namespace Novel.Tests;

/// <summary>The site as a whole: a page read through the framework and the SQL Server stand-in, and the framework's own checks.</summary>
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

    [Fact]
    public void UnknownSiteShowsTheTipPage()
    {
        Assert.Contains("站点不存在", site.Get("novel/book_listsect.aspx?siteid=77&classid=10&bookid=1"));
    }

    [Fact]
    public void SignInCarriesOverToLinksThatLeaveTheSidOut()
    {
        using var browser = new HttpClient { BaseAddress = site.Address };
        browser.GetStringAsync("novel/book_listsect.aspx?siteid=1&classid=10&bookid=1&sid=sid03").Wait();
        // the paid chapter offers the signed-in reader to buy it, where an anonymous one is asked to sign in
        string html = browser.GetStringAsync("novel/book_view.aspx?siteid=1&classid=10&bookid=1&id=6").Result;
        Assert.Contains("buy=yes", html);
    }
}
