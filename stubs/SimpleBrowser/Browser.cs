// Stand-in for SimpleBrowser (Browser and the results of Select/Find, as Helpers/DnnSiteAuthenticator.cs
// uses them): a small browser on HttpClient. It reads start tags out of the page, selects by "tag",
// "#id" or "tag#id" or by tag and attribute values, sets input values and submits a form as
// application/x-www-form-urlencoded (inputs only), following redirects and keeping cookies in Cookies.
// Every request goes to the stand-in server (setting DALVINOR_SERVER_URL, default
// http://127.0.0.1:5080) with its path and query kept and its host in the Host header; Url and the
// cookies stay on the page's own address.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace SimpleBrowser
{
    public class Browser
    {
        static readonly HttpClient Http = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false, UseCookies = false }) { Timeout = System.Threading.Timeout.InfiniteTimeSpan };
        static readonly Regex StartTag = new Regex(@"<([a-zA-Z][\w-]*)((?:\s+[^\s=>/]+(?:\s*=\s*(?:""[^""]*""|'[^']*'|[^\s>]+))?)*)\s*/?>");
        static readonly Regex Attribute = new Regex(@"([^\s=>/]+)(?:\s*=\s*(?:""([^""]*)""|'([^']*)'|([^\s>]+)))?");

        List<Element> _elements = new List<Element>();

        public string UserAgent { get; set; }
        public CookieContainer Cookies { get; set; } = new CookieContainer();
        public int Timeout { get; set; } = 30000;
        public Uri Url { get; private set; }
        public string CurrentHtml { get; private set; } = string.Empty;
        public WebException LastWebException { get; private set; }

        public bool Navigate(string url) => Request(new Uri(url), HttpMethod.Get, null);

        public HtmlResult Select(string selector) => new HtmlResult(this, Match(selector, null));

        public HtmlResult Find(string tagName, object elementAttributes)
        {
            var wanted = elementAttributes.GetType().GetProperties().Select(p => (p.Name, Value: Convert.ToString(p.GetValue(elementAttributes)))).ToList();
            return new HtmlResult(this, _elements.Where(e => e.Tag.Equals(tagName, StringComparison.OrdinalIgnoreCase)
                && wanted.All(w => e.Attributes.TryGetValue(w.Name, out var v) && v == w.Value)).ToList());
        }

        public bool ContainsText(string text) => WebUtility.HtmlDecode(Regex.Replace(CurrentHtml, "<[^>]*>", " ")).Contains(text);

        internal List<Element> Match(string selector, Element within)
        {
            var parts = selector.Split('#');
            return _elements.Where(e => (within == null || (e.Start > within.Start && e.Start < within.End))
                && (parts[0].Length == 0 || e.Tag.Equals(parts[0], StringComparison.OrdinalIgnoreCase))
                && (parts.Length < 2 || (e.Attributes.TryGetValue("id", out var id) && id == parts[1]))).ToList();
        }

        internal bool Submit(Element element)
        {
            var form = element.Tag == "form" ? element : _elements.LastOrDefault(f => f.Tag == "form" && f.Start < element.Start && element.Start < f.End);
            if (form == null)
                return false;
            var fields = _elements.Where(e => e.Tag == "input" && e.Start > form.Start && e.Start < form.End && e.Attributes.ContainsKey("name"))
                .Where(e =>
                {
                    var type = e.Attributes.TryGetValue("type", out var t) ? t.ToLowerInvariant() : "text";
                    return type == "checkbox" || type == "radio" ? e.Attributes.ContainsKey("checked") : !new[] { "submit", "button", "image", "reset", "file" }.Contains(type);
                })
                .Select(e => WebUtility.UrlEncode(e.Attributes["name"]) + "=" + WebUtility.UrlEncode(e.Attributes.TryGetValue("value", out var v) ? v : string.Empty));
            var body = string.Join("&", fields);
            var action = form.Attributes.TryGetValue("action", out var a) && a.Length > 0 ? new Uri(Url, a) : Url;
            if (form.Attributes.TryGetValue("method", out var method) && method.Equals("get", StringComparison.OrdinalIgnoreCase))
                return Request(new UriBuilder(action) { Query = body }.Uri, HttpMethod.Get, null);
            return Request(action, HttpMethod.Post, body);
        }

        bool Request(Uri url, HttpMethod method, string form)
        {
            LastWebException = null;
            var server = Environment.GetEnvironmentVariable("DALVINOR_SERVER_URL");
            if (string.IsNullOrEmpty(server))
                server = "http://127.0.0.1:5080";
            try
            {
                for (var redirects = 0; ; redirects++)
                {
                    using (var request = new HttpRequestMessage(method, new Uri(new Uri(server), url.PathAndQuery)))
                    using (var cancel = new CancellationTokenSource(Timeout))
                    {
                        if (form != null)
                            request.Content = new StringContent(form, Encoding.UTF8, "application/x-www-form-urlencoded");
                        if (!string.IsNullOrEmpty(UserAgent))
                            request.Headers.TryAddWithoutValidation("User-Agent", UserAgent);
                        request.Headers.Host = url.Authority;
                        var cookieHeader = Cookies.GetCookieHeader(url);
                        if (cookieHeader.Length > 0)
                            request.Headers.Add("Cookie", cookieHeader);

                        using (var response = Http.SendAsync(request, cancel.Token).GetAwaiter().GetResult())
                        {
                            if (response.Headers.TryGetValues("Set-Cookie", out var setCookies))
                                foreach (var setCookie in setCookies)
                                    try { Cookies.SetCookies(url, setCookie); } catch (CookieException) { }

                            var status = (int)response.StatusCode;
                            if (status >= 300 && status < 400 && response.Headers.Location != null && redirects < 20)
                            {
                                url = new Uri(url, response.Headers.Location);
                                if (status != 307 && status != 308)
                                {
                                    method = HttpMethod.Get;
                                    form = null;
                                }
                                continue;
                            }

                            Url = url;
                            CurrentHtml = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                            _elements = Parse(CurrentHtml);
                            if (response.IsSuccessStatusCode)
                                return true;
                            LastWebException = new WebException($"The remote server returned an error: ({status}) {response.ReasonPhrase}.", WebExceptionStatus.ProtocolError);
                            return false;
                        }
                    }
                }
            }
            catch (HttpRequestException ex)
            {
                LastWebException = new WebException(ex.Message, ex, WebExceptionStatus.ConnectFailure, null);
                return false;
            }
        }

        static List<Element> Parse(string html)
        {
            return StartTag.Matches(html).Cast<Match>().Select(m =>
            {
                var element = new Element { Tag = m.Groups[1].Value.ToLowerInvariant(), Start = m.Index, End = m.Index + m.Length };
                foreach (Match a in Attribute.Matches(m.Groups[2].Value))
                    element.Attributes[a.Groups[1].Value] = WebUtility.HtmlDecode(a.Groups[2].Success ? a.Groups[2].Value : a.Groups[3].Success ? a.Groups[3].Value : a.Groups[4].Value);
                if (element.Tag == "form")
                {
                    var close = html.IndexOf("</form", m.Index, StringComparison.OrdinalIgnoreCase);
                    element.End = close < 0 ? html.Length : close;
                }
                return element;
            }).ToList();
        }
    }

    class Element
    {
        public string Tag;
        public int Start;
        public int End;
        public Dictionary<string, string> Attributes = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
    }

    public class HtmlResult
    {
        readonly Browser _browser;
        readonly List<Element> _elements;

        internal HtmlResult(Browser browser, List<Element> elements)
        {
            _browser = browser;
            _elements = elements;
        }

        public bool Exists => _elements.Count > 0;

        public string Value
        {
            get => _elements.Count > 0 && _elements[0].Attributes.TryGetValue("value", out var value) ? value : null;
            set => _elements.ForEach(e => e.Attributes["value"] = value);
        }

        public HtmlResult Select(string selector) => new HtmlResult(_browser, _elements.Count > 0 ? _browser.Match(selector, _elements[0]) : new List<Element>());

        public bool SubmitForm() => _elements.Count > 0 && _browser.Submit(_elements[0]);
    }
}
