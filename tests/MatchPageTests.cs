/*
 * Starts the page's server once for the whole class, then fetches the page and posts pairs of
 * templates to its Match button, checking the reply text. The templates come from two captures of
 * the same image and one of a different image. An empty first template must give the matcher's
 * error 103.
 */
using System;
using System.Collections.Specialized;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

/// <summary>Serves the page (002) with its README start, on port 18461, for the tests of this class.</summary>
public class PageServer : IDisposable
{
    public const string Url = "http://127.0.0.1:18461/";
    readonly Process server;

    public PageServer()
    {
        // Goes four levels up from the test binaries' folder to reach the page project's serve.sh.
        string script = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../SecugenActivexOnWeb/serve.sh"));
        ProcessStartInfo start = new ProcessStartInfo("bash", "\"" + script + "\"") { UseShellExecute = false };
        start.EnvironmentVariables["PORT"] = "18461";
        server = Process.Start(start);
        // Polls every 500 ms for up to 120 tries, about a minute. If the page never answers, the
        // constructor still returns and the tests fail on their own downloads.
        for (int tries = 0; tries < 120; tries++, Thread.Sleep(500))
        {
            try { new WebClient().DownloadString(Url); return; }
            catch (WebException) { }
        }
    }

    public void Dispose()
    {
        // The kill command sends bash its default termination signal, and WaitForExit then blocks
        // until bash has exited.
        Process.Start("kill", server.Id.ToString()).WaitForExit();
        server.WaitForExit();
    }
}

public class MatchPageTests : IClassFixture<PageServer>
{
    [Fact]
    public void PageLoadsWithoutError()
    {
        string page = new WebClient().DownloadString(PageServer.Url);
        Assert.StartsWith("<!DOCTYPE html>", page);
        Assert.Contains("name=\"min1\"", page);
    }

    [Fact]
    public void MatchesPostedTemplates()
    {
        string first = Scanner.Run(Scanner.SecuGen, Scanner.Rings(150, 170, 10), "7")[2];
        string again = Scanner.Run(Scanner.SecuGen, Scanner.Rings(150, 170, 10), "7")[2];
        string other = Scanner.Run(Scanner.SecuGen, Scanner.Rings(90, 250, 14), "7")[2];

        Assert.StartsWith("*********Two templates match", Post(first, again));
        Assert.StartsWith("******** Two templates don't match", Post(first, other));
        Assert.StartsWith("MatchIsoTemplate Error103", Post("", first));
    }

    static string Post(string min1, string min2)
    {
        WebClient client = new WebClient();
        NameValueCollection form = new NameValueCollection { { "min1", min1 }, { "min2", min2 }, { "Button1", "Match" } };
        // The page's hidden ASP.NET fields, named with two leading underscores, are fetched fresh
        // and sent back with the form so that the post is taken as that page's postback.
        foreach (Match field in Regex.Matches(client.DownloadString(PageServer.Url), "name=\"(__\\w+)\" id=\"\\w+\" value=\"([^\"]*)\""))
            form.Add(field.Groups[1].Value, field.Groups[2].Value);
        return Encoding.UTF8.GetString(client.UploadValues(PageServer.Url + "Default.aspx", form));
    }
}
