// Stand-in for the Edge WebView2 control (Microsoft.Web.WebView2.WinForms and .Core), which needs
// the Edge WebView2 runtime on Windows. It holds only the members that MiviRia calls. A page is
// loaded over HTTP(S) and shown as plain controls: its text, its links and its forms. Each
// redirect is a new navigation with its own NavigationStarting. It runs no JavaScript.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using System.Windows.Forms;
using Microsoft.Web.WebView2.Core;

namespace Microsoft.Web.WebView2.Core
{
    /// <summary>
    /// Imitates the WebView2 control and its core object closely enough for MiviRia to drive
    /// navigation. Navigate raises NavigationStarting, then fetches the page on a pool thread using
    /// the shared cookie container, and posts the result back to the UI thread. There a redirect
    /// starts a fresh Go, and a final page is parsed by regular expressions into labels, link
    /// labels, text boxes and buttons. A submit button gathers its form's fields into a query and
    /// navigates with it. Results of a superseded navigation are dropped by comparing navigation
    /// ids.
    /// </summary>
    public class CoreWebView2InitializationCompletedEventArgs : EventArgs
    {
        public bool IsSuccess { get; internal set; }
    }

    public class CoreWebView2NavigationStartingEventArgs : EventArgs
    {
        public string Uri { get; internal set; }
        public bool Cancel { get; set; }
    }

    public class CoreWebView2NavigationCompletedEventArgs : EventArgs
    {
        public bool IsSuccess { get; internal set; }
    }

    public class CoreWebView2NewWindowRequestedEventArgs : EventArgs
    {
        public string Uri { get; internal set; }
        public bool Handled { get; set; }
    }

    public class CoreWebView2Settings
    {
        public bool AreDevToolsEnabled { get; set; } = true;
        public bool IsStatusBarEnabled { get; set; } = true;
        public bool AreDefaultContextMenusEnabled { get; set; } = true;
    }

    public class CoreWebView2CookieManager
    {
        internal CookieContainer Cookies = new CookieContainer();
        public void DeleteAllCookies() { Cookies = new CookieContainer(); }
    }

    public class CoreWebView2CreationProperties
    {
        public string UserDataFolder { get; set; }
    }

    public class CoreWebView2Environment
    {
        private CoreWebView2Environment() { }
        /// <summary>
        /// Does nothing in this stub; the real method sets the folder that WebView2Loader.dll is
        /// loaded from.
        /// </summary>
        public static void SetLoaderDllFolderPath(string folderPath) { }
        public static string GetAvailableBrowserVersionString(string browserExecutableFolder, object options)
        {
            // Always gives this fixed string here, whereas the real method reports the installed
            // WebView2 runtime version and throws when no runtime is found.
            return "1.0.0.0 (stand-in)";
        }
    }

    public class CoreWebView2
    {
        private readonly Microsoft.Web.WebView2.WinForms.WebView2 owner;
        private int navigationId;

        public CoreWebView2Settings Settings { get; } = new CoreWebView2Settings();
        public CoreWebView2CookieManager CookieManager { get; } = new CoreWebView2CookieManager();
        public string Source { get; private set; } = "about:blank";
        public string DocumentTitle { get; private set; } = "";

        public event EventHandler<CoreWebView2NavigationStartingEventArgs> NavigationStarting;
        public event EventHandler<CoreWebView2NavigationCompletedEventArgs> NavigationCompleted;
        public event EventHandler<CoreWebView2NewWindowRequestedEventArgs> NewWindowRequested;
        public event EventHandler<object> DocumentTitleChanged;

        internal CoreWebView2(Microsoft.Web.WebView2.WinForms.WebView2 owner) { this.owner = owner; }

        public void Navigate(string uri) { Go(uri, "GET", null); }

        /// <summary>
        /// Runs nothing and always yields the JSON text null; the real control executes the script
        /// in the page and returns its result as JSON.
        /// </summary>
        public Task<string> ExecuteScriptAsync(string javaScript) { return Task.FromResult("null"); }

        /// <summary>
        /// The script is ignored and an empty id is returned; the real control returns an id and
        /// runs the script at the start of every new document.
        /// </summary>
        public Task<string> AddScriptToExecuteOnDocumentCreatedAsync(string javaScript) { return Task.FromResult(""); }

        /// <summary>One navigation: NavigationStarting, then the request off the UI thread.</summary>
        internal void Go(string uri, string method, string body)
        {
            var start = new CoreWebView2NavigationStartingEventArgs { Uri = uri };
            NavigationStarting?.Invoke(this, start);
            if (start.Cancel) return;
            int id = ++navigationId;
            if (uri.StartsWith("about:", StringComparison.OrdinalIgnoreCase))
            {
                Show(uri, "", true);
                return;
            }
            ThreadPool.QueueUserWorkItem(_ =>
            {
                string html, redirect = null;
                bool ok = true;
                try
                {
                    var req = (HttpWebRequest)WebRequest.Create(uri);
                    req.Method = method;
                    req.AllowAutoRedirect = false;
                    req.CookieContainer = CookieManager.Cookies;
                    if (body != null)
                    {
                        byte[] data = Encoding.UTF8.GetBytes(body);
                        req.ContentType = "application/x-www-form-urlencoded";
                        using (Stream s = req.GetRequestStream()) s.Write(data, 0, data.Length);
                    }
                    HttpWebResponse resp;
                    try { resp = (HttpWebResponse)req.GetResponse(); }
                    catch (WebException ex) when (ex.Response != null) { resp = (HttpWebResponse)ex.Response; ok = false; }
                    using (resp)
                    using (var reader = new StreamReader(resp.GetResponseStream(), Encoding.UTF8))
                    {
                        int code = (int)resp.StatusCode;
                        if (code >= 300 && code < 400 && resp.Headers["Location"] != null)
                            redirect = new Uri(new Uri(uri), resp.Headers["Location"]).AbsoluteUri;
                        html = reader.ReadToEnd();
                    }
                }
                catch (Exception ex)
                {
                    ok = false;
                    html = "<title>Chyba</title><p>" + HttpUtility.HtmlEncode(ex.Message) + "</p>";
                }
                owner.Post(() =>
                {
                    if (id != navigationId) return;
                    if (redirect != null) Go(redirect, "GET", null);
                    else Show(uri, html, ok);
                });
            });
        }

        private void Show(string uri, string html, bool ok)
        {
            Source = uri;
            Match t = Regex.Match(html, @"<title[^>]*>(.*?)</title>", RegexOptions.Singleline | RegexOptions.IgnoreCase);
            string title = t.Success ? HttpUtility.HtmlDecode(t.Groups[1].Value).Trim() : "";
            owner.Render(html, uri);
            if (title != DocumentTitle)
            {
                DocumentTitle = title;
                DocumentTitleChanged?.Invoke(this, null);
            }
            NavigationCompleted?.Invoke(this, new CoreWebView2NavigationCompletedEventArgs { IsSuccess = ok });
        }

        internal void OpenLink(string uri, bool newWindow)
        {
            if (newWindow)
            {
                var a = new CoreWebView2NewWindowRequestedEventArgs { Uri = uri };
                NewWindowRequested?.Invoke(this, a);
                if (a.Handled) return;
            }
            Navigate(uri);
        }
    }
}

namespace Microsoft.Web.WebView2.WinForms
{
    public class WebView2 : Control
    {
        private readonly SynchronizationContext ui = SynchronizationContext.Current ?? new WindowsFormsSynchronizationContext();
        private readonly FlowLayoutPanel page = new FlowLayoutPanel { Dock = DockStyle.Fill, AutoScroll = true, Padding = new Padding(16) };

        public CoreWebView2CreationProperties CreationProperties { get; set; }
        public Color DefaultBackgroundColor { get { return page.BackColor; } set { page.BackColor = value; } }
        public CoreWebView2 CoreWebView2 { get; private set; }
        public event EventHandler<CoreWebView2InitializationCompletedEventArgs> CoreWebView2InitializationCompleted;

        public WebView2() { Controls.Add(page); }

        /// <summary>
        /// The environment argument is ignored here; the real method creates the browser with it,
        /// or with a default environment when it is null.
        /// </summary>
        public Task EnsureCoreWebView2Async(CoreWebView2Environment environment)
        {
            var done = new TaskCompletionSource<bool>();
            Post(() =>
            {
                if (CoreWebView2 == null)
                {
                    CoreWebView2 = new CoreWebView2(this);
                    CoreWebView2InitializationCompleted?.Invoke(this, new CoreWebView2InitializationCompletedEventArgs { IsSuccess = true });
                }
                done.SetResult(true);
            });
            return done.Task;
        }

        internal void Post(Action action) { ui.Post(_ => { if (!IsDisposed) action(); }, null); }

        private static readonly Regex Token = new Regex(
            @"<!--.*?-->|<![^>]*>|<(script|style)\b.*?</\1\s*>|<(/?)([a-zA-Z0-9]+)((?:[^>""']|""[^""]*""|'[^']*')*)>|[^<]+|<",
            RegexOptions.Singleline | RegexOptions.IgnoreCase);
        private static readonly Regex Attr = new Regex(@"([a-zA-Z_:-]+)\s*(?:=\s*(?:""([^""]*)""|'([^']*)'|([^\s""'>]+)))?");
        private static readonly HashSet<string> Blocks = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
            { "p", "div", "br", "h1", "h2", "h3", "h4", "h5", "h6", "li", "ul", "ol", "tr", "table", "form", "section", "header", "footer", "article", "hr" };

        /// <summary>Shows the page as labels, links, text boxes and submit buttons.</summary>
        internal void Render(string html, string baseUri)
        {
            page.SuspendLayout();
            var old = new Control[page.Controls.Count];
            page.Controls.CopyTo(old, 0);
            page.Controls.Clear();
            foreach (Control c in old) c.Dispose();
            HtmlForm form = null;
            string linkHref = null, linkTarget = null, buttonText = null, buttonType = null;
            var text = new StringBuilder();
            bool inTitle = false, inButton = false;

            foreach (Match m in Token.Matches(html))
            {
                if (m.Groups[3].Success)
                {
                    string tag = m.Groups[3].Value.ToLowerInvariant();
                    bool close = m.Groups[2].Value == "/";
                    var attrs = ParseAttrs(m.Groups[4].Value);
                    if (tag == "title") { inTitle = !close; continue; }
                    if (tag == "a")
                    {
                        if (!close && attrs.ContainsKey("href")) { Flush(text, null, null); linkHref = Resolve(baseUri, attrs["href"]); linkTarget = Get(attrs, "target"); }
                        else if (close && linkHref != null) { Flush(text, linkHref, linkTarget); linkHref = null; }
                        continue;
                    }
                    if (tag == "form")
                    {
                        Flush(text, null, null);
                        form = close ? null : new HtmlForm { Action = Resolve(baseUri, Get(attrs, "action") ?? baseUri), Method = (Get(attrs, "method") ?? "get").ToUpperInvariant() };
                        Break();
                        continue;
                    }
                    if (tag == "button")
                    {
                        if (!close) { Flush(text, null, null); inButton = true; buttonText = ""; buttonType = Get(attrs, "type"); }
                        else if (inButton) { inButton = false; if (buttonType != "button") AddSubmit(form, buttonText.Trim()); }
                        continue;
                    }
                    if (tag == "input" && !close) { Flush(text, null, null); AddInput(form, attrs); continue; }
                    if (Blocks.Contains(tag)) { Flush(text, linkHref, linkTarget); Break(); }
                    continue;
                }
                if (m.Value.StartsWith("<!") || m.Groups[1].Success || inTitle) continue;
                string t = Regex.Replace(HttpUtility.HtmlDecode(m.Value), @"\s+", " ");
                if (inButton) buttonText += t; else text.Append(t);
            }
            Flush(text, linkHref, linkTarget);
            page.ResumeLayout();
        }

        private void Break()
        {
            if (page.Controls.Count > 0) page.SetFlowBreak(page.Controls[page.Controls.Count - 1], true);
        }

        private void Flush(StringBuilder text, string href, string target)
        {
            string t = text.ToString().Trim();
            text.Clear();
            if (t.Length == 0) return;
            if (href == null) { page.Controls.Add(new Label { Text = t, AutoSize = true, MaximumSize = new Size(900, 0), UseMnemonic = false }); return; }
            var link = new LinkLabel { Text = t, AutoSize = true, UseMnemonic = false };
            bool blank = string.Equals(target, "_blank", StringComparison.OrdinalIgnoreCase);
            link.LinkClicked += (s, e) => CoreWebView2.OpenLink(href, blank);
            page.Controls.Add(link);
        }

        private void AddInput(HtmlForm form, Dictionary<string, string> attrs)
        {
            string type = (Get(attrs, "type") ?? "text").ToLowerInvariant();
            string name = Get(attrs, "name") ?? "";
            string value = Get(attrs, "value") ?? "";
            if (type == "submit") { AddSubmit(form, value.Length > 0 ? value : "Odeslat"); return; }
            if (form == null) return;
            if (type == "hidden") { form.Fields.Add(() => new KeyValuePair<string, string>(name, value)); return; }
            if (type == "checkbox" || type == "radio" || type == "button") return;
            var box = new TextBox { Name = name, Text = value, Width = 320, UseSystemPasswordChar = type == "password" };
            form.Fields.Add(() => new KeyValuePair<string, string>(name, box.Text));
            page.Controls.Add(box);
            Break();
        }

        private void AddSubmit(HtmlForm form, string caption)
        {
            var button = new Button { Text = caption.Length > 0 ? caption : "Odeslat", AutoSize = true, UseMnemonic = false };
            if (form != null)
            {
                HtmlForm f = form;
                button.Click += (s, e) =>
                {
                    var parts = new List<string>();
                    foreach (var field in f.Fields)
                    {
                        var kv = field();
                        if (kv.Key.Length > 0) parts.Add(Uri.EscapeDataString(kv.Key) + "=" + Uri.EscapeDataString(kv.Value));
                    }
                    string query = string.Join("&", parts);
                    if (f.Method == "POST") CoreWebView2.Go(f.Action, "POST", query);
                    else CoreWebView2.Go(f.Action.Split('?')[0] + "?" + query, "GET", null);
                };
            }
            page.Controls.Add(button);
            Break();
        }

        private static Dictionary<string, string> ParseAttrs(string s)
        {
            var d = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (Match a in Attr.Matches(s))
            {
                string v = a.Groups[2].Success ? a.Groups[2].Value : a.Groups[3].Success ? a.Groups[3].Value : a.Groups[4].Value;
                d[a.Groups[1].Value] = HttpUtility.HtmlDecode(v);
            }
            return d;
        }

        private static string Get(Dictionary<string, string> d, string key)
        {
            string v;
            return d.TryGetValue(key, out v) ? v : null;
        }

        private static string Resolve(string baseUri, string href)
        {
            Uri b, r;
            if (Uri.TryCreate(baseUri, UriKind.Absolute, out b) && Uri.TryCreate(b, href, out r)) return r.AbsoluteUri;
            return href;
        }

        private class HtmlForm
        {
            public string Action;
            public string Method;
            public readonly List<Func<KeyValuePair<string, string>>> Fields = new List<Func<KeyValuePair<string, string>>>();
        }
    }
}
