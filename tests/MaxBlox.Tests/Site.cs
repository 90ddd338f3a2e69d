// Drives the running site as a browser does: GET, postbacks with the page's hidden fields and the session cookie.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Holds one browsing session: the HttpClient with its cookies, plus the last response, its HTML
/// and its URL. Each navigation replaces all of these, so Fields, Value, Options, Text and Report
/// always read the page loaded last.
/// </summary>
public class Browser
{
    /// <summary>
    /// P is the form-name prefix of controls in the content placeholder; Z adds wz_Report's own
    /// prefix for controls inside it.
    /// </summary>
    public const string P = "ctl00$ContentPlaceHolder3$";
    public const string Z = P + "wz_Report$";
    public const string TransDoc = "/TransDocCreate.aspx?pgs_id=transaction_document&mn=m_transdoc";
    public const string Wizard = "/SqlAudit/FlexAdmin/Report/ReportWizard.aspx?pgs_id=ps_report&mn=45";
    public const string List = "/DisplayGrid.aspx?pgs_id=transaction_document&mn=m_transdoc";
    public const string ReportList = "/SqlAudit/FlexAdmin/Report/DisplayGrid.aspx?pgs_id=ps_report&mn=45";
    /// <summary>
    /// Relative paths resolve against this. Without MAXBLOX_URL it points at port 8080 on the local
    /// machine.
    /// </summary>
    public static readonly string Base = Environment.GetEnvironmentVariable("MAXBLOX_URL") ?? "http://127.0.0.1:8080";
    readonly HttpClient client;

    public Uri Url;
    public string Html = "";
    public HttpResponseMessage Response;
    /// <summary>
    /// Null when the last response has no Location header, which is the case for any response that
    /// is not a redirect.
    /// </summary>
    public string Location { get { return Response.Headers.Location == null ? null : Response.Headers.Location.ToString(); } }

    public Browser()
    {
        // Auto-redirect is off so Send can stop at a 302 and let tests read Location. The cookie
        // container carries the session cookie across requests.
        HttpClientHandler handler = new HttpClientHandler { AllowAutoRedirect = false, CookieContainer = new CookieContainer() };
        client = new HttpClient(handler);
        client.DefaultRequestHeaders.UserAgent.ParseAdd("Mozilla/5.0 (X11; Linux aarch64) AppleWebKit/537.36 (KHTML, like Gecko) Chrome/156.0.0.0 Safari/537.36");
    }

    /// <summary>
    /// Shares the client and so its cookies, but starts with no Url, Html or Response.
    /// </summary>
    Browser(HttpClient client) { this.client = client; }

    // A window that the page opens (window.open), in the same session.
    public Browser Open(string url) { return new Browser(client).Get(new Uri(Url, url).ToString()); }

    /// <summary>
    /// The first Get is redirected to the sign-in page, and the redirect is followed. The sign-in
    /// is then posted with only userid, not with the page's other fields. The assertion requires
    /// the session to end on the requested path, e.g. Base + "/TransDocCreate.aspx" for TransDoc.
    /// </summary>
    public static Browser SignedIn(string user, string url)
    {
        Browser b = new Browser();
        b.Get(url);
        b.Submit(new Dictionary<string, string> { { "userid", user } });
        Assert.StartsWith(Base + url.Split('?')[0], b.Url.ToString());
        return b;
    }

    public Browser Get(string url, bool follow = true, string referer = null)
    {
        // Before any page has loaded, url resolves against Base; after that it resolves against
        // the current page.
        HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Get, new Uri(Url ?? new Uri(Base), url));
        if (referer != null) request.Headers.Referrer = new Uri(new Uri(Base), referer);
        return Send(request, follow);
    }

    /// <summary>
    /// The body is read even for a redirect. When follow is true, each 302 is followed with a GET
    /// through recursion, so a redirected POST ends as a GET. With follow false, Url is the request
    /// that produced the 302.
    /// </summary>
    Browser Send(HttpRequestMessage request, bool follow)
    {
        Response = client.Send(request);
        Html = Response.Content.ReadAsStringAsync().Result;
        if (follow && (int)Response.StatusCode == 302)
            return Get(new Uri(request.RequestUri, Location).ToString());
        Url = request.RequestUri;
        return this;
    }

    // The values a browser would post: inputs, checked boxes, selected options, text areas.
    public Dictionary<string, string> Fields()
    {
        Dictionary<string, string> f = new Dictionary<string, string>();
        // An input with no type counts as text. A tag containing "disabled=" is skipped, like the
        // inputs a browser would not post. A checkbox or radio is posted only if "checked" appears
        // in its tag, with value "on" when it has no value attribute.
        foreach (Match m in Regex.Matches(Html, "<input[^>]*>"))
        {
            string name = Attr(m.Value, "name"), type = Attr(m.Value, "type") ?? "text";
            if (name == null || type == "submit" || type == "button" || type == "image" || m.Value.Contains("disabled=")) continue;
            if ((type == "checkbox" || type == "radio") && !m.Value.Contains("checked")) continue;
            f[name] = Attr(m.Value, "value") ?? "on";
        }
        foreach (Match m in Regex.Matches(Html, "<select([^>]*)>(.*?)</select>", RegexOptions.Singleline))
        {
            if (m.Groups[1].Value.Contains("disabled=")) continue;
            List<Match> options = Regex.Matches(m.Groups[2].Value, "<option[^>]*>").Cast<Match>().ToList();
            Match selected = options.FirstOrDefault(o => o.Value.Contains("selected"));
            // A select with no selected option posts its first option, unless it is a listbox
            // (size=) or has no options. In those cases it posts nothing.
            if (selected == null && (m.Groups[1].Value.Contains("size=") || options.Count == 0)) continue;
            f[Attr(m.Groups[1].Value, "name")] = Attr((selected ?? options[0]).Value, "value");
        }
        foreach (Match m in Regex.Matches(Html, "<textarea[^>]*name=\"([^\"]*)\"[^>]*>(.*?)</textarea>", RegexOptions.Singleline))
            f[WebUtility.HtmlDecode(m.Groups[1].Value)] = WebUtility.HtmlDecode(m.Groups[2].Value.Trim());
        return f;
    }

    static string Attr(string tag, string name)
    {
        // The leading \s stops "name" from matching inside "data-name". Only double-quoted values
        // are found.
        Match m = Regex.Match(tag, "\\s" + name + "=\"([^\"]*)\"");
        return m.Success ? WebUtility.HtmlDecode(m.Groups[1].Value) : null;
    }

    // Posts the form back: a control's event (target), a clicked button (button; name.x for an image button), changed values.
    public Browser Post(string target = null, Dictionary<string, string> values = null, string button = null, bool follow = true)
    {
        Dictionary<string, string> f = Fields();
        foreach (var v in values ?? new Dictionary<string, string>()) f[v.Key] = v.Value;
        // A control event is sent the way a postback script would send it: the control's name in
        // __EVENTTARGET with an empty __EVENTARGUMENT.
        if (target != null) { f["__EVENTTARGET"] = target; f["__EVENTARGUMENT"] = ""; }
        // For an image button, "btn.x" sends both btn.x=1 and btn.y=1. An ordinary button sends
        // its name with the value "x".
        if (button != null && button.EndsWith(".x")) { f[button] = "1"; f[button.Substring(0, button.Length - 1) + "y"] = "1"; }
        else if (button != null) f[button] = "x";
        return Submit(f, follow);
    }

    public Browser Submit(Dictionary<string, string> f, bool follow = true)
    {
        // Posts to the first form's action, resolved against the current page URL.
        string action = Attr(Regex.Match(Html, "<form[^>]*>").Value, "action");
        HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, new Uri(Url, action));
        request.Content = new FormUrlEncodedContent(f);
        return Send(request, follow);
    }

    /// <summary>
    /// Null when the control would not be posted, for example when it is disabled, or is a listbox
    /// with no selection.
    /// </summary>
    public string Value(string name) { string v; return Fields().TryGetValue(name, out v) ? v : null; }

    public List<string> Options(string name)
    {
        // Returns every option value in order, including empty ones. If there is no select with
        // that name, the list is empty.
        Match m = Regex.Match(Html, "<select[^>]*name=\"" + Regex.Escape(name) + "\"[^>]*>(.*?)</select>", RegexOptions.Singleline);
        return Regex.Matches(m.Groups[1].Value, "value=\"([^\"]*)\"").Select(o => WebUtility.HtmlDecode(o.Groups[1].Value)).ToList();
    }

    public string Text(string id)
    {
        // Captures raw, undecoded HTML up to the first closing tag, so nested markup is cut at its
        // first "</".
        Match m = Regex.Match(Html, "id=\"" + Regex.Escape(id) + "\"[^>]*>(.*?)</", RegexOptions.Singleline);
        return m.Success ? m.Groups[1].Value : null;
    }

    // The report viewer's table: cells joined by ",", rows by ";".
    public string Report()
    {
        Match m = Regex.Match(Html, "<table class=\"Report\".*?</table>", RegexOptions.Singleline);
        if (!m.Success) return null;
        // Two rows "<th>A</th><th>B</th>" and "<td>1</td><td>2</td>" give "A,B;1,2". A row is
        // matched only if its <tr> and </tr> are on the same line.
        return string.Join(";", Regex.Matches(m.Value, "<tr>(.*?)</tr>").Select(r =>
            string.Join(",", Regex.Matches(r.Groups[1].Value, "<t[hd]>(.*?)</t[hd]>").Select(c => WebUtility.HtmlDecode(c.Groups[1].Value)))));
    }
}

/// <summary>
/// Reads the site's SQLite database, so tests can check what the site wrote.
/// </summary>
public static class Db
{
    /// <summary>
    /// The default path is relative to the test run's working directory.
    /// </summary>
    static readonly string File = Environment.GetEnvironmentVariable("MAXBLOX_DB") ?? "../../../../../run/maxblox.db";

    public static List<object[]> Rows(string sql)
    {
        // Each call opens its own read-only connection and runs the SQL text as given.
        using (SqliteConnection con = new SqliteConnection("Data Source=" + File + ";Mode=ReadOnly"))
        {
            con.Open();
            SqliteCommand cmd = new SqliteCommand(sql, con);
            List<object[]> rows = new List<object[]>();
            using (SqliteDataReader r = cmd.ExecuteReader())
                while (r.Read()) { object[] row = new object[r.FieldCount]; r.GetValues(row); rows.Add(row); }
            return rows;
        }
    }

    public static string Value(string sql)
    {
        List<object[]> rows = Rows(sql);
        // Returns the first column of the first row as a string, or null when there are no rows.
        return rows.Count == 0 ? null : Convert.ToString(rows[0][0]);
    }
}
