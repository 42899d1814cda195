/*
 * Starts the program once for the whole test class by running the repository's start script with
 * tests/data.sql, and waits until the stub login page answers before any test runs. Browser then
 * signs in through that page with its own cookie-holding HttpClient. It drives Default.aspx by
 * reading values out of the HTML of the last response and posting them back, so every call works
 * on the page as most recently returned.
 */
global using Xunit;
using System.Diagnostics;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;

/// <summary>The program as the start script runs it, with tests/data.sql, for the whole test class.</summary>
public sealed class Site : IDisposable
{
    public static readonly Uri Root = new Uri("http://127.0.0.1:8080/");
    readonly Process start;
    readonly StringBuilder log = new StringBuilder();

    public Site()
    {
        string repo = AppContext.BaseDirectory;
        while (!File.Exists(Path.Combine(repo, "start"))) repo = Path.GetDirectoryName(repo);
        var info = new ProcessStartInfo(Path.Combine(repo, "start"), Path.Combine(repo, "tests", "data.sql"))
        {
            RedirectStandardOutput = true,
            RedirectStandardError = true,
        };
        start = Process.Start(info);
        // The output and error events arrive on other threads, so every append is made under the
        // lock. The log is only read for the failure message.
        start.OutputDataReceived += (_, e) => { lock (log) log.AppendLine(e.Data); };
        start.ErrorDataReceived += (_, e) => { lock (log) log.AppendLine(e.Data); };
        start.BeginOutputReadLine();
        start.BeginErrorReadLine();
        using var http = new HttpClient { BaseAddress = Root };
        // Polls once a second for up to five minutes. While the server is not up yet, .Result
        // throws an AggregateException, which only means "not ready" and leads to another try.
        for (var until = DateTime.Now.AddMinutes(5); ; Thread.Sleep(1000))
        {
            try
            {
                if (http.GetAsync("stubs/Login.aspx").Result.StatusCode == HttpStatusCode.OK) return;
            }
            catch (AggregateException) { }
            // Stops waiting as soon as the script has exited, so a failed start is reported at
            // once rather than after the full timeout.
            if (start.HasExited || DateTime.Now > until)
            {
                // A constructor that throws leaves no object for anyone to dispose, so the process
                // tree is killed here before throwing.
                Dispose();
                lock (log) throw new InvalidOperationException("the start script did not serve the page:\n" + log);
            }
        }
    }

    /// <summary>
    /// Kills the script together with every process it started, so no server outlives the test run.
    /// </summary>
    public void Dispose() => start.Kill(entireProcessTree: true);
}

/// <summary>A signed-in user's browser: the page as last returned, and its postbacks.</summary>
public sealed class Browser
{
    /// <summary>
    /// Each Browser has its own cookie container, so the cookies set by the login response go with
    /// all of that user's later postbacks and users do not share a session.
    /// </summary>
    readonly HttpClient http = new HttpClient(new HttpClientHandler { CookieContainer = new CookieContainer() }) { BaseAddress = Site.Root };
    public string Html { get; private set; }

    public static Browser SignIn(string user)
    {
        var browser = new Browser();
        browser.Receive(browser.http.PostAsync("stubs/Login.aspx", new FormUrlEncodedContent(new Dictionary<string, string> { ["user"] = user })).Result);
        return browser;
    }

    void Receive(HttpResponseMessage response)
    {
        Html = response.Content.ReadAsStringAsync().Result;
        // Passes the page body as the assertion message, so a failed status shows what the server
        // returned.
        Assert.True(response.IsSuccessStatusCode, Html);
    }

    /// <summary>Chooses a value in a list and posts the page back, as its onchange does.</summary>
    public Browser Choose(string list, string value)
    {
        // Copies the ASP.NET hidden fields, such as the view state, from the last page. The
        // pattern only matches when the attributes come in the order name, id, value.
        var fields = Regex.Matches(Html, "<input type=\"hidden\" name=\"(__\\w+)\" id=\"\\w+\" value=\"([^\"]*)\"")
            .ToDictionary(m => m.Groups[1].Value, m => WebUtility.HtmlDecode(m.Groups[2].Value));
        // Posts the current selection of all three lists, as a browser does. Each option's shown
        // text is sent as its value.
        foreach (var name in new[] { "DropDownList1", "DropDownList2", "DropDownList3" })
            fields[name] = Options(name).First(o => o.Selected).Text;
        fields[list] = value;
        // Names the changed list as the postback's event target, as the list's onchange does.
        fields["__EVENTTARGET"] = list;
        Receive(http.PostAsync("src/Default.aspx", new FormUrlEncodedContent(fields)).Result);
        return this;
    }

    public List<(string Text, bool Selected)> Options(string list)
    {
        var select = Regex.Match(Html, $"<select name=\"{list}\".*?</select>", RegexOptions.Singleline).Value;
        var options = Regex.Matches(select, "<option( selected=\"selected\")? value=\"[^\"]*\">([^<]*)</option>")
            .Select(m => (WebUtility.HtmlDecode(m.Groups[2].Value), m.Groups[1].Success)).ToList();
        // When no option carries selected, a browser submits the first one, so the first one is
        // marked as selected here as well.
        if (options.Count > 0 && !options.Any(o => o.Item2)) options[0] = (options[0].Item1, true);
        return options;
    }

    /// <summary>The rows of a grid as shown, by column name; null when the grid is not on the page.</summary>
    public List<Dictionary<string, string>> Grid(string id)
    {
        var table = Regex.Match(Html, $"<table[^>]*id=\"{id}\".*?</table>", RegexOptions.Singleline);
        if (!table.Success) return null;
        var rows = Regex.Matches(table.Value, "<tr.*?</tr>", RegexOptions.Singleline)
            .Select(row => Regex.Matches(row.Value, "<t[hd][^>]*>(.*?)</t[hd]>", RegexOptions.Singleline)
                .Select(cell => WebUtility.HtmlDecode(Regex.Replace(cell.Groups[1].Value, "<[^>]*>", "")).Trim()).ToArray())
            .ToList();
        // The first tr gives the column names. Each later row is zipped with them, for example
        // headers nom and datt with cells 101 and 07.05.2023 give nom=101 and datt=07.05.2023. Zip
        // stops at the shorter of the two.
        return rows.Skip(1).Select(row => rows[0].Zip(row).ToDictionary(c => c.First, c => c.Second)).ToList();
    }

    /// <summary>The document numbers that a grid shows, in its order; empty when it is not on the page.</summary>
    public string[] Numbers(string id) =>
        (Grid(id) ?? new()).Select(row => row.TryGetValue("nom", out var nom) ? nom : row["nomis"]).ToArray();
}
