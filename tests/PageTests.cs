/*
 * Drives the module's admin pages end to end. HostFixture starts the built host program once for
 * the test class, and each test fetches a page, then posts its hidden state back with chosen
 * fields, as a browser's postback would. HostFixture.Open carries every request. Its decoded text
 * serves most assertions, and its raw text checks escaping. Some tests also create or read
 * handlers directly through ServiceTests.NewHandler and AjaxHandlerService, to check what a
 * postback saved.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text.RegularExpressions;

using AjaxHelper;

using Xunit;

// The example host program, started on a free loopback port, serving the built site/.
public sealed class HostFixture : IDisposable
{
    private readonly Process mHost;
    /// <summary>
    /// Cookies are not kept between requests. Each request carries only the CMSUser cookie that
    /// Open adds, and without one the host falls back to its CMSDefaultUser setting.
    /// </summary>
    private readonly HttpClient mClient = new HttpClient(new HttpClientHandler { UseCookies = false });
    private readonly string mAddress;

    public HostFixture()
    {
        // Binding to port 0 lets the system pick a free loopback port. The listener is stopped at
        // once so the host can bind that port itself.
        var free = new TcpListener(IPAddress.Loopback, 0);
        free.Start();
        int port = ((IPEndPoint)free.LocalEndpoint).Port;
        free.Stop();
        string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../site/bin/Host.exe");
        // The host gets the port as its argument. Its first line of output must be 'Listening on '
        // followed by its base address, and the constructor blocks until that line arrives.
        mHost = Process.Start(new ProcessStartInfo("mono", exe + " " + port) { UseShellExecute = false, RedirectStandardOutput = true });
        mAddress = mHost.StandardOutput.ReadLine().Replace("Listening on ", "");
    }

    // GETs the page, or with a previous answer POSTs its hidden fields and the given name/value pairs;
    // answers the status, the decoded page and the page as sent.
    public Tuple<HttpStatusCode, string, string> Open(string url, string user = null, string form = null, params string[] fields)
    {
        var request = new HttpRequestMessage((form == null) ? HttpMethod.Get : HttpMethod.Post, mAddress + url);
        if (user != null)
        {
            request.Headers.Add("Cookie", "CMSUser=" + user);
        }
        if (form != null)
        {
            // Collects only hidden inputs written with name, id and value in that order, as
            // WebForms renders its view state and event fields, and decodes the entities in their
            // values.
            var values = Regex.Matches(form, "<input type=\"hidden\" name=\"([^\"]+)\" id=\"[^\"]*\" value=\"([^\"]*)\"").Cast<Match>()
                .ToDictionary(m => m.Groups[1].Value, m => WebUtility.HtmlDecode(m.Groups[2].Value));
            // fields holds name/value pairs that replace or add to the hidden values. An odd count
            // throws when the last name has no value after it.
            for (int i = 0; i < fields.Length; i += 2)
            {
                values[fields[i]] = fields[i + 1];
            }
            request.Content = new FormUrlEncodedContent(values);
        }
        HttpResponseMessage response = mClient.SendAsync(request).Result;
        string page = response.Content.ReadAsStringAsync().Result;
        // Item2 is decoded for plain-text assertions, and Item3 is kept raw for checks on what the
        // page escaped.
        return Tuple.Create(response.StatusCode, WebUtility.HtmlDecode(page), page);
    }

    public void Dispose()
    {
        mHost.Kill();
    }
}

// The pages and the listing through the host, as the seeded administrator unless a user is named.
public class PageTests : IClassFixture<HostFixture>
{
    private readonly HostFixture mHost;

    public PageTests(HostFixture host)
    {
        mHost = host;
    }

    [Fact]
    public void Security_SavesTheRecordOnEachChange()
    {
        var handler = ServiceTests.NewHandler("SQL", "api/secured", "SELECT 1");
        string url = "AjaxHandler_Security.aspx?objectid=" + handler.AjaxHandlerID;
        string page = mHost.Open(url).Item2;
        Assert.Contains("0 roles selected:", page);
        Assert.Contains("Readers", page);
        Assert.DoesNotContain("Group members", page);
        Assert.DoesNotContain("Everyone", page);

        // Setting __EVENTTARGET to a control's ID acts as that control's automatic postback.
        // Choosing the first radio option here makes the page save the security record at once.
        page = mHost.Open(url, null, page, "__EVENTTARGET", "rblPublic_0", "rblPublic", "true").Item2;
        var saved = new AjaxHandlerService(handler).GetHandlerSecurity();
        Assert.True(saved.AjaxHandlerIsPublic);

        page = mHost.Open(url, null, page, "__EVENTTARGET", "rblPublic_1", "rblPublic", "false").Item2;
        // Checking the boxes for the role IDs 2 and 3 should leave the record's allowed roles
        // stored as '2;3'.
        page = mHost.Open(url, null, page, "__EVENTTARGET", "usRoles$cblItems$1", "rblPublic", "false", "usRoles$cblItems$0", "2", "usRoles$cblItems$1", "3").Item2;
        Assert.Contains("2 roles selected:", page);
        var updated = new AjaxHandlerService(handler).GetHandlerSecurity();
        // An unchanged record ID shows that later changes update the existing record instead of
        // inserting another.
        Assert.Equal(saved.AjaxHandlerRolePermissionID, updated.AjaxHandlerRolePermissionID);
        Assert.False(updated.AjaxHandlerIsPublic);
        Assert.Equal("2;3", updated.AjaxHandlerAllowedRoles);

        // The global entry lists the global roles
        page = mHost.Open(url, null, page, "__EVENTTARGET", "siteSelector$drpSite", "siteSelector$drpSite", "0", "rblPublic", "false").Item2;
        Assert.Contains("Everyone", page);
        Assert.DoesNotContain("Readers", page);
    }

    [Fact]
    public void Preview_AsksForWildcardsAndShowsTheJson()
    {
        string url = "PreviewAjaxHandler.aspx?objectid=2";
        string page = mHost.Open(url).Item2;
        Assert.Contains("name=\"inputforvar_name\"", page);
        Assert.DoesNotContain("<textarea", page);

        // The {name} wildcard of seeded handler 2 is filled from its input box, and the JSON
        // echoes the user name given.
        string result = mHost.Open(url, null, page, "inputforvar_name", "editor", "btnRun", "Run").Item2;
        Assert.Contains("JSON", result);
        Assert.Contains("\"UserName\":\"editor\"", result);
        // An empty input is reported as a missing value, not run.
        Assert.Contains("Missing value for parameter 'name.'", mHost.Open(url, null, page, "inputforvar_name", "", "btnRun", "Run").Item2);
        Assert.Contains("Couldn't find handler with ID 999", mHost.Open("PreviewAjaxHandler.aspx?objectid=999").Item2);

        // Keys in the tree are text
        var markup = ServiceTests.NewHandler("SQL", "api/markup", "SELECT UserName, UserID<2 FROM CMS_User");
        // Item3 is the raw page, so this checks that the column name 'UserID<2' is HTML-encoded as
        // a key in the tree rather than emitted as markup.
        Assert.Contains("UserID&lt;2 - <i>", mHost.Open("PreviewAjaxHandler.aspx?objectid=" + markup.AjaxHandlerID).Item3);
    }

    [Fact]
    public void Dialog_ShowsTitleAndJson()
    {
        string page = mHost.Open("PreviewAjaxHandlerDialog.aspx?handlerid=1").Item2;
        // Seeded handler 1, 'User count', answers a single value, so IsScalar is true.
        Assert.Contains("<h1>'User count' preview</h1>", page);
        Assert.Contains("\"IsScalar\":true", page);
        Assert.Contains("<h1>Handler not found</h1>", mHost.Open("PreviewAjaxHandlerDialog.aspx?handlerid=999").Item2);
        Assert.Contains("Parameter 'handlerid' missing.", mHost.Open("PreviewAjaxHandlerDialog.aspx").Item2);
    }

    [Fact]
    public void Pages_DenyAPlainUser()
    {
        foreach (string url in new[] { "AjaxHandler_Security.aspx?objectid=1", "PreviewAjaxHandler.aspx?objectid=1", "PreviewAjaxHandlerDialog.aspx?handlerid=1" })
        {
            // The editor user lacks the global administrator privilege. The answer is a 403 whose
            // whole body is the message.
            var answer = mHost.Open(url, "editor");
            Assert.Equal(HttpStatusCode.Forbidden, answer.Item1);
            Assert.Equal("You must be a global administrator to access this resource.", answer.Item2);
        }
    }

    [Fact]
    public void Listing_FiltersByType()
    {
        string page = mHost.Open("Default.aspx").Item2;
        Assert.Contains("User count", page);
        // Posting the filter's type drop-down with 'Macro' keeps only macro handlers in the
        // listing.
        page = mHost.Open("Default.aspx", null, page, "filter$drpType", "Macro", "btnFilter", "Filter").Item2;
        Assert.Contains("Current user", page);
        Assert.DoesNotContain("User count", page);
        // An empty type clears the filter.
        Assert.Contains("User count", mHost.Open("Default.aspx", null, page, "filter$drpType", "", "btnFilter", "Filter").Item2);
    }

    [Fact]
    public void Listing_ShowsTheBreadcrumbs()
    {
        string page = mHost.Open("Default.aspx").Item2;
        // The first breadcrumb has no URL, so its link has no href. The separator is rendered as '
        // &gt; ' and appears decoded here, and a help icon follows the breadcrumbs.
        Assert.Matches("<a>Modules</a> > <a href=\"Default.aspx\">Request handlers</a>\\s*<span class=\"help-icon\"", page);
    }
}
