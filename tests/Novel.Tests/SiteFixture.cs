using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;
using Xunit;

namespace Novel.Tests;

/// <summary>
/// Starts the site as scripts/start.sh does, on a copy of site/ and a fresh database made from the seed,
/// on free loopback ports; one site for the whole run.
/// </summary>
public sealed class SiteFixture : IDisposable
{
    public static readonly string Root = FindRoot();
    public readonly string SiteDir;
    public readonly string DbPath;
    public readonly HttpClient Http;
    public readonly Uri Address;
    private readonly string work = Directory.CreateTempSubdirectory("novel-test.").FullName;
    private readonly Process server;

    public SiteFixture()
    {
        SiteDir = Path.Combine(work, "site");
        DbPath = Path.Combine(work, "novel.db");
        CopyDirectory(Path.Combine(Root, "site"), SiteDir);
        // one second between two posts of one address, so that the tests can both wait it out and meet it
        string config = Path.Combine(SiteDir, "web.config");
        File.WriteAllText(config, Regex.Replace(File.ReadAllText(config), "(key=\"KL_CheckIPTime\" value=\")\\d+", "${1}1"));
        int http = FreePort();
        var start = new ProcessStartInfo("bash", Path.Combine(Root, "scripts", "start.sh")) { RedirectStandardOutput = true, RedirectStandardError = true };
        start.Environment["NOVEL_HTTP_PORT"] = http.ToString();
        start.Environment["NOVEL_FCGI_PORT"] = FreePort().ToString();
        start.Environment["NOVEL_SQL_PORT"] = FreePort().ToString();
        start.Environment["NOVEL_SITE_DIR"] = SiteDir;
        start.Environment["NOVEL_DB"] = DbPath;
        server = Process.Start(start);
        server.ErrorDataReceived += (_, e) => { if (e.Data != null) Console.Error.WriteLine(e.Data); };
        server.BeginErrorReadLine();
        string line;
        while ((line = server.StandardOutput.ReadLine()) != null && !line.StartsWith("novel site:")) { }
        if (line == null) throw new InvalidOperationException("the site did not start");
        Http = new HttpClient(new AddressSignIn())
        {
            BaseAddress = Address = new Uri($"http://127.0.0.1:{http}/"),
            Timeout = TimeSpan.FromMinutes(3),
        };
        // the first request compiles the views; wait until the site answers
        for (int i = 0; ; i++)
        {
            try
            {
                if (Http.GetAsync("novel/view.aspx?id=0").Result.StatusCode != HttpStatusCode.BadGateway) break;
            }
            catch (AggregateException) { }
            if (i == 240) throw new InvalidOperationException("the site did not answer");
            Thread.Sleep(500);
        }
    }

    public string Get(string url) => Http.GetStringAsync(url).Result;

    public HttpResponseMessage Send(string url, IEnumerable<KeyValuePair<string, string>> form = null) =>
        form == null ? Http.GetAsync(url).Result : Http.PostAsync(url, new FormUrlEncodedContent(form)).Result;

    public string Post(string url, IEnumerable<KeyValuePair<string, string>> form) => Send(url, form).Content.ReadAsStringAsync().Result;

    /// <summary>The names and values a browser would post from the page's form (hidden fields, text boxes, selected options).</summary>
    public static Dictionary<string, string> FormFields(string html)
    {
        var fields = new Dictionary<string, string>();
        foreach (Match input in Regex.Matches(html, "<input[^>]*>", RegexOptions.IgnoreCase))
        {
            string name = Attr(input.Value, "name"), type = Attr(input.Value, "type")?.ToLower() ?? "text";
            if (name == null || type is "submit" or "button" or "image" or "file" || (type is "checkbox" or "radio" && !input.Value.Contains("checked"))) continue;
            fields[name] = WebUtility.HtmlDecode(Attr(input.Value, "value") ?? (type is "checkbox" ? "on" : ""));
        }
        foreach (Match select in Regex.Matches(html, "<select[^>]*name=\"([^\"]+)\"[^>]*>(.*?)</select>", RegexOptions.IgnoreCase | RegexOptions.Singleline))
        {
            Match option = Regex.Match(select.Groups[2].Value, "<option[^>]*selected[^>]*value=\"([^\"]*)\"|<option[^>]*value=\"([^\"]*)\"[^>]*selected");
            if (!option.Success) option = Regex.Match(select.Groups[2].Value, "<option[^>]*value=\"([^\"]*)\"");
            if (option.Success) fields[select.Groups[1].Value] = WebUtility.HtmlDecode(option.Groups[1].Value + option.Groups[2].Value);
        }
        return fields;
    }

    /// <summary>A link of the page (by its text or a part of its address) as a path below the site root.</summary>
    public static string Link(string html, string pattern)
    {
        Match m = Regex.Match(html, "href=\"([^\"]*)\">" + pattern + "<|href=\"([^\"]*" + pattern + "[^\"]*)\"");
        Assert.True(m.Success, html);
        return new Uri(WebUtility.HtmlDecode(m.Groups[1].Value + m.Groups[2].Value)).PathAndQuery.TrimStart('/');
    }

    private static string Attr(string tag, string name)
    {
        Match m = Regex.Match(tag, "\\s" + name + "=\"([^\"]*)\"", RegexOptions.IgnoreCase);
        return m.Success ? m.Groups[1].Value : null;
    }

    /// <summary>The first column of the first row of a query on the site's database; nameValues: "@name", value, ...</summary>
    public object Scalar(string sql, params object[] nameValues)
    {
        using var conn = new SqliteConnection($"Data Source={DbPath}");
        conn.Open();
        using var cmd = conn.CreateCommand();
        cmd.CommandText = sql;
        for (int i = 0; i < nameValues.Length; i += 2) cmd.Parameters.AddWithValue((string)nameValues[i], nameValues[i + 1]);
        return cmd.ExecuteScalar();
    }

    public long Num(string sql, params object[] nameValues) => Convert.ToInt64(Scalar(sql, nameValues));

    /// <summary>Runs a statement on the site's database and returns the id of the last row it inserted.</summary>
    public long Exec(string sql, params object[] nameValues) => (long)Scalar(sql + ";select last_insert_rowid()", nameValues);

    public void Dispose()
    {
        Http?.Dispose();
        try { server.Kill(entireProcessTree: true); server.WaitForExit(10000); } catch (InvalidOperationException) { }
        try { Directory.Delete(work, true); } catch (IOException) { }
    }

    private static int FreePort()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    private static void CopyDirectory(string from, string to)
    {
        foreach (string dir in Directory.GetDirectories(from, "*", SearchOption.AllDirectories))
            Directory.CreateDirectory(dir.Replace(from, to));
        Directory.CreateDirectory(to);
        foreach (string file in Directory.GetFiles(from, "*", SearchOption.AllDirectories))
            File.Copy(file, file.Replace(from, to));
    }

    private static string FindRoot()
    {
        string dir = AppContext.BaseDirectory;
        while (!File.Exists(Path.Combine(dir, "scripts", "start.sh"))) dir = Path.GetDirectoryName(dir);
        return dir;
    }
}

/// <summary>
/// Keeps the session cookie, but signs each request in by the sid in its own address alone: the sid cookie
/// that a page gives the browser is dropped before the next request.
/// </summary>
sealed class AddressSignIn() : DelegatingHandler(new HttpClientHandler { AllowAutoRedirect = false, CookieContainer = new CookieContainer() })
{
    protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
    {
        foreach (Cookie cookie in ((HttpClientHandler)InnerHandler).CookieContainer.GetCookies(request.RequestUri))
            if (cookie.Name == "sid") cookie.Expired = true;
        return base.SendAsync(request, cancellationToken);
    }
}

[CollectionDefinition("site")]
public class SiteCollection : ICollectionFixture<SiteFixture> { }
