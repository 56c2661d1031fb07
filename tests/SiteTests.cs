// Runs each of the add-on's features through HTTP against the example site started by tests/run.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using Xunit;

/// <summary>
/// The tests share one running site, and settings saved through the plug-in manager stay on that
/// site until WithSettings saves the earlier values back.
/// </summary>
public class SiteTests
{
    /// <summary>
    /// The tests expect the site to report this agent as a mobile device and the Desktop agent as
    /// not mobile.
    /// </summary>
    const string Mobile = "Nokia6230/2.0 (04.44) Profile/MIDP-2.0 Configuration/CLDC-1.1";
    const string Desktop = "Mozilla/5.0 (X11; Linux x86_64) AppleWebKit/537.36 (KHTML, like Gecko) Chrome/120.0 Safari/537.36";

    /// <summary>
    /// With UseCookies off, a request carries only the Cookie header passed to Get, so a pc cookie
    /// set in one test never reaches another. With AllowAutoRedirect off, the 301 in the redirect
    /// test is returned instead of followed.
    /// </summary>
    static readonly HttpClient Client = new HttpClient(new HttpClientHandler { UseCookies = false, AllowAutoRedirect = false })
    {
        BaseAddress = new Uri(Environment.GetEnvironmentVariable("SITE_URL") ?? "http://127.0.0.1:8090/")
    };

    static HttpResponseMessage Get(string url, string agent, string cookie = null)
    {
        var request = new HttpRequestMessage(HttpMethod.Get, url);
        // The header is added as given, without the client parsing it first.
        request.Headers.TryAddWithoutValidation("User-Agent", agent);
        if (cookie != null)
            request.Headers.Add("Cookie", cookie);
        return Client.Send(request);
    }

    static string Body(HttpResponseMessage response) => response.Content.ReadAsStringAsync().Result;

    static string Page(string url, string agent, string cookie = null) => Body(Get(url, agent, cookie));

    /// <summary>
    /// A page with no h1 gives an empty string, because a failed match's group value is empty.
    /// </summary>
    static string Heading(string html) => Regex.Match(html, "<h1>(.*)</h1>").Groups[1].Value;

    /// <summary>
    /// The first anchor's href is HTML-decoded so that &amp;amp; compares as &amp;. An empty string
    /// means the page has no link, which is how the tests check that no switcher is shown.
    /// </summary>
    static string Link(string html) => WebUtility.HtmlDecode(Regex.Match(html, "<a href=\"([^\"]*)\"").Groups[1].Value);

    static string PreferenceCookie(HttpResponseMessage response) =>
        response.Headers.TryGetValues("Set-Cookie", out var cookies) ? cookies.FirstOrDefault(c => c.StartsWith("pc=")) : null;

    /// <summary>
    /// This needs a pc cookie with an expires attribute, since a missing cookie makes Regex.Match
    /// throw and a missing expires makes DateTime.Parse throw.
    /// </summary>
    static DateTime PreferenceCookieExpiry(HttpResponseMessage response) =>
        DateTime.Parse(Regex.Match(PreferenceCookie(response), "expires=([^;]*)").Groups[1].Value);

    // Fills the plug-in manager's form as a browser would, with the given fields changed
    // (null unchecks a checkbox), and saves it.
    static Dictionary<string, string> SaveSettings(IDictionary<string, string> changes)
    {
        var form = Page("Admin/PlugInManager.aspx", Desktop);
        var fields = new Dictionary<string, string>();
        foreach (Match input in Regex.Matches(form, "<input [^>]*>"))
        {
            string Attribute(string name) => WebUtility.HtmlDecode(Regex.Match(input.Value, name + "=\"([^\"]*)\"").Groups[1].Value);
            var type = Attribute("type");
            if (type != "submit")
                fields[Attribute("name")] = type != "checkbox" ? Attribute("value") : input.Value.Contains("checked=\"checked\"") ? "on" : null;
        }
        // The snapshot is taken before the changes and leaves out ASP.NET's "__" hidden fields,
        // which a later SaveSettings call reads fresh from its own form.
        var saved = fields.Where(field => !field.Key.StartsWith("__")).ToDictionary(field => field.Key, field => field.Value);
        foreach (var change in changes)
            fields[change.Key] = change.Value;
        // Posting the button's name makes the page raise the Save button's Click handler, which
        // writes the settings and adds "Saved.".
        fields["Save"] = "Save";
        var posted = Client.PostAsync("Admin/PlugInManager.aspx",
            new FormUrlEncodedContent(fields.Where(field => field.Value != null))).Result;
        Assert.Contains("Saved.", Body(posted));
        return saved;
    }

    static void WithSettings(IDictionary<string, string> changes, Action test)
    {
        // The finally block restores the earlier values even when the test's asserts fail.
        var saved = SaveSettings(changes);
        try
        {
            test();
        }
        finally
        {
            SaveSettings(saved);
        }
    }

    [Fact]
    public void MobileVisitorGetsTheMobileTemplate()
    {
        Assert.Equal("Mobile page", Heading(Page("Templates/Page.aspx?id=3", Mobile)));
        Assert.Equal("Desktop page", Heading(Page("Templates/Page.aspx?id=3", Desktop)));
    }

    [Fact]
    public void RewriteFollowsDefaultDocumentMissingFilesAndTheRequestValue()
    {
        // Default.aspx maps to the mobile start page, and Article.aspx has no mobile template, so
        // it stays desktop. The ismobiledevice value overrides the user agent in both directions.
        Assert.Equal("Mobile start page", Heading(Page("Templates/Default.aspx", Mobile)));
        Assert.Equal("Article, desktop only", Heading(Page("Templates/Article.aspx", Mobile)));
        Assert.Equal("Desktop page", Heading(Page("Templates/Page.aspx?ismobiledevice=false", Mobile)));
        Assert.Equal("Mobile page", Heading(Page("Templates/Page.aspx?ismobiledevice=true", Desktop)));
    }

    [Fact]
    public void VisitorsChoiceIsKeptInACookieUntilReversed()
    {
        // fdv=true forces the desktop template and sets a session cookie with no expires, so it is
        // dropped when the browser closes.
        var forced = Get("Templates/Page.aspx?id=3&fdv=true", Mobile);
        Assert.Equal("Desktop page", Heading(Body(forced)));
        Assert.Equal("pc=pcd; path=/", PreferenceCookie(forced));

        Assert.Equal("Desktop page", Heading(Page("Templates/Page.aspx?id=3", Mobile, "pc=pcd")));

        // fdv=false clears the choice: the cookie comes back with an expiry in the past, which
        // removes it from the browser.
        var reversed = Get("Templates/Page.aspx?id=3&fdv=false", Mobile, "pc=pcd");
        Assert.Equal("Mobile page", Heading(Body(reversed)));
        var expires = PreferenceCookieExpiry(reversed);
        Assert.True(expires < DateTime.Now);

        // With no cookie, a value other than true or false keeps the mobile template.
        Assert.Equal("Mobile page", Heading(Page("Templates/Page.aspx?id=3&fdv=yes", Mobile)));
    }

    [Fact]
    public void SwitcherLinksMobileVisitorsToTheOtherTemplate()
    {
        // A mobile visitor on the mobile template gets a link to the desktop URL with fdv=true. On
        // the forced desktop page the link points at MobileTemplates with fdv=false. Desktop
        // visitors and pages with no mobile template get no link.
        Assert.Equal("/Templates/Page.aspx?id=3&fdv=true", Link(Page("Templates/Page.aspx?id=3", Mobile)));
        Assert.Equal("/MobileTemplates/Page.aspx?id=3&fdv=false", Link(Page("Templates/Page.aspx?id=3&fdv=true", Mobile)));
        Assert.Equal("", Link(Page("Templates/Page.aspx?id=3", Desktop)));
        Assert.Equal("", Link(Page("Templates/Article.aspx", Mobile)));
    }

    [Fact]
    public void EditPanelPreviewsPagesThatHaveAMobileTemplate()
    {
        // The preview iframe points at the mobile template with ismobiledevice=true, so even a
        // desktop browser is shown the mobile page, and the switcher carries ismobiledevice into
        // its link.
        var panel = Page("Edit/EditPanel.aspx?url=" + Uri.EscapeDataString("/Templates/Page.aspx?id=3"), Desktop);
        var preview = Regex.Match(panel, "<iframe src=\"([^\"]*)\"").Groups[1].Value;
        Assert.Equal("/MobileTemplates/Page.aspx?id=3&ismobiledevice=true", preview);

        // The leading slash is trimmed so the path resolves under any path that SITE_URL includes.
        var shown = Page(preview.TrimStart('/'), Desktop);
        Assert.Equal("Mobile page", Heading(shown));
        Assert.Equal("/Templates/Page.aspx?id=3&ismobiledevice=true&fdv=true", Link(shown));

        Assert.DoesNotContain("<iframe", Page("Edit/EditPanel.aspx?url=" + Uri.EscapeDataString("/Templates/Article.aspx"), Desktop));
    }

    [Fact]
    public void SavedSettingsTakeEffectOnTheNextRequest()
    {
        // Null unchecks the EnableMobileRewrite box, and a mobile visitor then gets the desktop
        // page with no switcher.
        WithSettings(new Dictionary<string, string> { ["EnableMobileRewrite"] = null }, () =>
        {
            var page = Page("Templates/Page.aspx?id=3", Mobile);
            Assert.Equal("Desktop page", Heading(page));
            Assert.Equal("", Link(page));
        });
        // With the default template name set to Article.aspx, Default.aspx maps to the article,
        // and a 30-day setting should give an expiry 30 days ahead, checked with a day's margin
        // each side.
        WithSettings(new Dictionary<string, string> { ["MobileDefaultTemplateName"] = "Article.aspx", ["PreferredContentCookieExpirationDays"] = "30" }, () =>
        {
            Assert.Equal("Article, desktop only", Heading(Page("Templates/Default.aspx", Mobile)));
            var expires = PreferenceCookieExpiry(Get("Templates/Page.aspx?fdv=true", Mobile));
            Assert.InRange(expires, DateTime.Now.AddDays(29), DateTime.Now.AddDays(31));
        });
        // Once the settings are restored, the start page maps as before.
        Assert.Equal("Mobile start page", Heading(Page("Templates/Default.aspx", Mobile)));
    }

    [Fact]
    public void RedirectSettingAnswersMobileRequestsWithA301()
    {
        // Only mobile requests are redirected, with 301 and the saved URL as Location; desktop
        // requests still get 200.
        WithSettings(new Dictionary<string, string> { ["RedirectMobileRequests"] = "http://m.example.com/" }, () =>
        {
            var response = Get("Templates/Page.aspx?id=3", Mobile);
            Assert.Equal(HttpStatusCode.MovedPermanently, response.StatusCode);
            Assert.Equal("http://m.example.com/", response.Headers.Location.ToString());
            Assert.Equal(HttpStatusCode.OK, Get("Templates/Page.aspx?id=3", Desktop).StatusCode);
        });
    }
}
