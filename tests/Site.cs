/*
 * Site is an xUnit class fixture. It runs the repository's start script on fixed ports, polls the
 * page until it answers and sends SIGTERM on dispose. Browser keeps one cookie session and the
 * last full page. It posts that page back with the page's own __ hidden fields plus the given
 * fields, and it reads rows, pager and error text from the HTML by regex.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Threading;

namespace Aras.WebParts.Tests
{
    /// <summary>Runs the README's start command on ports of its own for all the tests.</summary>
    public sealed class Site : IDisposable
    {
        public const string Address = "http://127.0.0.1:18080/Default.aspx";
        public const string ServerUrl = "http://127.0.0.1:18081";
        private readonly Process _start;
        /// <summary>
        /// The script's output goes here so that a failed start can show it, and Dispose deletes
        /// the file.
        /// </summary>
        private readonly string _log = Path.GetTempFileName();

        public Site()
        {
            string root = AppContext.BaseDirectory;
            // This walks up from the test output folder to the folder that holds start.
            while (!File.Exists(Path.Combine(root, "start")))
                root = Path.GetDirectoryName(root);
            // exec replaces bash with start, so _start.Id is the script's own process and the
            // signal in Dispose reaches it.
            ProcessStartInfo info = new ProcessStartInfo("bash", new[] { "-c", $"exec ./start > '{_log}' 2>&1" }) { WorkingDirectory = root };
            info.Environment["PORT"] = "18080";
            info.Environment["SERVER_PORT"] = "18081";
            info.Environment["FCGI_PORT"] = "19000";
            _start = Process.Start(info);
            using HttpClient client = new HttpClient();
            // The loop polls once a second for up to three minutes.
            for (DateTime end = DateTime.Now.AddMinutes(3); ; Thread.Sleep(1000))
            {
                try
                {
                    if (client.GetAsync(Address).Result.IsSuccessStatusCode)
                        return;
                }
                catch (AggregateException) { }
                // It stops early if start exits, and the exception carries the captured log.
                if (DateTime.Now > end || _start.HasExited)
                    throw new Exception("The site did not start:\n" + File.ReadAllText(_log));
            }
        }

        [DllImport("libc")]
        private static extern int kill(int pid, int signal);

        public void Dispose()
        {
            // Signal 15 is SIGTERM, and the method waits for the script to end before deleting its
            // log.
            kill(_start.Id, 15);
            _start.WaitForExit();
            File.Delete(_log);
        }
    }

    /// <summary>One visitor: a session cookie, the last page and its postbacks.</summary>
    public sealed class Browser
    {
        /// <summary>
        /// The cookie container keeps the session across Open and Post of one Browser only.
        /// </summary>
        private readonly HttpClient _client = new HttpClient(new HttpClientHandler { CookieContainer = new CookieContainer() });
        private string _url;
        public string Html { get; private set; }

        public Browser Open(string query)
        {
            // The URL with its query is kept so that postbacks go to the same address.
            _url = Site.Address + "?" + query;
            Html = _client.GetStringAsync(_url).Result;
            return this;
        }

        /// <summary>Posts the page back with its hidden fields and the given ones. With a trigger it
        /// is the UpdatePanel's asynchronous postback, whose delta answer leaves the page as it was.</summary>
        public string Post(Dictionary<string, string> fields, string asyncTrigger = null)
        {
            // Defaults come first, then the page's hidden fields, then the given fields, so the
            // given values win.
            Dictionary<string, string> form = new Dictionary<string, string> { ["__EVENTTARGET"] = "", ["__EVENTARGUMENT"] = "" };
            // The pattern needs name, id and value in that order and a name that starts with __.
            // Values are decoded because the page HTML-encodes them.
            foreach (Match hidden in Regex.Matches(Html, "<input type=\"hidden\" name=\"(__\\w+)\" id=\"\\w+\" value=\"([^\"]*)\""))
                form[hidden.Groups[1].Value] = WebUtility.HtmlDecode(hidden.Groups[2].Value);
            foreach (KeyValuePair<string, string> field in fields)
                form[field.Key] = field.Value;
            if (asyncTrigger != null)
            {
                form["__ASYNCPOST"] = "true";
                // ctl02 is the script manager's field. Its value names the panel and the control
                // that triggered the asynchronous postback.
                form["ctl02"] = "ItemGrid$ctl00|" + asyncTrigger;
            }
            HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, _url) { Content = new FormUrlEncodedContent(form) };
            if (asyncTrigger != null)
                request.Headers.Add("X-MicrosoftAjax", "Delta=true");
            string answer = _client.SendAsync(request).Result.Content.ReadAsStringAsync().Result;
            // A delta is not a page, so Html stays the last full page for later posts.
            if (asyncTrigger == null)
                Html = answer;
            return answer;
        }

        public string Event(string target, string argument) =>
            Post(new Dictionary<string, string> { ["__EVENTTARGET"] = target, ["__EVENTARGUMENT"] = argument });

        public string Search(string text, bool async = false) =>
            Post(new Dictionary<string, string>
            {
                ["ItemGrid$ctl02$ArasFilterTxt"] = text,
                ["ItemGrid$ctl02$ArasRunQueryBtn.x"] = "5",
                ["ItemGrid$ctl02$ArasRunQueryBtn.y"] = "5",
            }, async ? "ItemGrid$ctl02$ArasRunQueryBtn" : null);

        /// <summary>The ids of the parts in the grid, in its order.</summary>
        public static string Rows(string html) =>
            string.Join(",", Regex.Matches(html, @"StartItem=Part:(PART-\d)").Select(m => m.Groups[1].Value));

        public string Rows() => Rows(Html);

        /// <summary>
        /// The text is empty when no pager is rendered.
        /// </summary>
        public string Pager => Regex.Match(Html, @"Page \d of \d").Value;

        /// <summary>
        /// This is the trimmed, decoded text of the element whose id ends in _ErrorContainer, or
        /// empty when it is absent.
        /// </summary>
        public string Errors => WebUtility.HtmlDecode(Regex.Match(Html, "_ErrorContainer\"[^>]*>(.*?)</div>", RegexOptions.Singleline).Groups[1].Value.Trim());
    }
}
