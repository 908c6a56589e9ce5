/*
 * Hosts a web page in a WebView2 window and, when a session token and origin are both given, seeds
 * that origin's localStorage and diverts off-origin http(s) navigations into a second view shown
 * as an overlay. The constructor only attaches handlers: Load starts core initialization, and the
 * completion handler sets up the page and navigates. OpenGame builds the overlay on first use and
 * hides the main view. CloseGame blanks the overlay and shows the main view again. pendingGameUri
 * carries a game address requested before the overlay's core has finished starting.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.WinForms;

namespace MiviRia.Desktop
{
    /// <summary>WebView tied to the trusted web app origin (with a preloaded user session)
    /// that docks a back-nav game panel on top when a game opens.</summary>
    public class WebPageForm : Form
    {
        /// <summary>
        /// Main view; it stays alive while hidden behind the overlay, so its page state survives a
        /// game.
        /// </summary>
        readonly WebView2 view;
        /// <summary>
        /// Null until the first OpenGame builds the overlay; CloseGame relies on that null check.
        /// </summary>
        Panel gamePanel;
        WebView2 gameView;
        Label gameTitle;
        /// <summary>
        /// Address waiting for the overlay's core to start; a later request before startup
        /// overwrites it, so only the last one loads.
        /// </summary>
        string pendingGameUri;
        /// <summary>
        /// Captured once, when the overlay is first built; every CloseGame restores that same
        /// value.
        /// </summary>
        string hubTitle;
        /// <summary>
        /// Read only when the back button is built, so changing it after the first OpenGame has no
        /// visible effect.
        /// </summary>
        public string BackText = "\u2190 Zp\u011bt na Hry a lekce";

        public WebPageForm(string title, string url, string token, string userJson, string lang, string allowedOrigin)
        {
            Text = title;
            StartPosition = FormStartPosition.CenterParent;
            Size = new Size(1200, 850);
            MinimumSize = new Size(700, 500);
            BackColor = System.Drawing.Color.White;
            // If icon extraction throws, the form keeps its default icon.
            try { Icon = Icon.ExtractAssociatedIcon(Application.ExecutablePath); } catch { }

            view = WebViewSupport.CreateView();
            Controls.Add(view);

            view.CoreWebView2InitializationCompleted += (s, e) =>
            {
                if (!e.IsSuccess) { MessageBox.Show(this, "Stránku se nepodařilo otevřít.", "MiviRia"); Close(); return; }
                var core = view.CoreWebView2;
                core.Settings.AreDevToolsEnabled = false;
                // Seeding needs both a token and an origin; otherwise the view acts as a plain
                // browser whose window title follows the page.
                bool seed = !string.IsNullOrEmpty(token) && !string.IsNullOrEmpty(allowedOrigin);
                if (seed)
                {
                    // Pre-stage the shared WebView2 session only for the trusted MiviRia web app.
                    core.AddScriptToExecuteOnDocumentCreatedAsync(
                        "try{if(location.origin===" + WebViewSupport.JsString(allowedOrigin) + "){localStorage.setItem('miviria_token'," + WebViewSupport.JsString(token) + ");" +
                        (string.IsNullOrEmpty(userJson) ? "" : "localStorage.setItem('miviria_user'," + WebViewSupport.JsString(userJson) + ");") +
                        (string.IsNullOrEmpty(lang) ? "" : "localStorage.setItem('miviria_lang'," + WebViewSupport.JsString(lang) + ");") +
                        "localStorage.setItem('miviria_splash_seen','1');}}catch(e){}"
                    );
                    core.NavigationStarting += (s3, a) =>
                    {
                        if (!a.Uri.StartsWith(allowedOrigin + "/", StringComparison.OrdinalIgnoreCase) &&
                            !a.Uri.Equals(allowedOrigin, StringComparison.OrdinalIgnoreCase) &&
                            (a.Uri.StartsWith("http://", StringComparison.OrdinalIgnoreCase) ||
                             a.Uri.StartsWith("https://", StringComparison.OrdinalIgnoreCase)))
                        { a.Cancel = true; OpenGame(a.Uri); }
                    };
                    // Only addresses under origin + "/" stay in the main view; the bare origin and
                    // any other scheme also go to the overlay.
                    core.NewWindowRequested += (s2, a) => { a.Handled = true; if (a.Uri.StartsWith(allowedOrigin + "/", StringComparison.OrdinalIgnoreCase)) core.Navigate(a.Uri); else OpenGame(a.Uri); };
                }
                else
                {
                    // New-window requests load in this same view rather than opening a separate
                    // window.
                    core.NewWindowRequested += (s2, a) => { a.Handled = true; core.Navigate(a.Uri); };
                    core.DocumentTitleChanged += (s2, a) => { if (!string.IsNullOrEmpty(core.DocumentTitle)) this.Text = core.DocumentTitle; };
                }
                // Navigation comes after the handlers and the document script are attached, so the
                // first page already gets them.
                core.Navigate(url);
            };
            // Started on Load, when the window handle exists; the task is not awaited, and the
            // completion event does the rest.
            Load += (s, e) => view.EnsureCoreWebView2Async(null);
        }

        /// <summary>Show a game on top with a back button; main view untouched.</summary>
        void OpenGame(string uri)
        {
            if (gamePanel == null)
            {
                hubTitle = this.Text;
                gamePanel = new Panel { Dock = DockStyle.Fill, BackColor = System.Drawing.Color.White, Visible = false };
                var bar = new Panel { Dock = DockStyle.Top, Height = 52, BackColor = System.Drawing.Color.FromArgb(23, 37, 84), Padding = new Padding(10, 8, 10, 8) };
                var back = new Button
                {
                    Text = BackText,
                    UseMnemonic = false,
                    Dock = DockStyle.Left,
                    AutoSize = true,
                    Font = new Font("Segoe UI", 11, FontStyle.Bold),
                    BackColor = System.Drawing.Color.FromArgb(245, 158, 11),
                    ForeColor = System.Drawing.Color.FromArgb(30, 41, 59),
                    FlatStyle = FlatStyle.Flat,
                    Cursor = Cursors.Hand
                };
                back.FlatAppearance.BorderSize = 0;
                back.Click += (s, e) => CloseGame();
                gameTitle = new Label
                {
                    Dock = DockStyle.Fill,
                    TextAlign = ContentAlignment.MiddleLeft,
                    Font = new Font("Segoe UI", 12, FontStyle.Bold),
                    ForeColor = System.Drawing.Color.White,
                    Padding = new Padding(16, 0, 0, 0)
                };
                // WinForms docks the control added last first, so the button takes the left edge
                // and the label fills what remains.
                bar.Controls.Add(gameTitle);
                bar.Controls.Add(back);
                gameView = WebViewSupport.CreateView();
                gamePanel.Controls.Add(gameView);
                // Same rule: the bar docks to the top before the game view fills the rest.
                gamePanel.Controls.Add(bar);
                Controls.Add(gamePanel);
                gamePanel.BringToFront();

                gameView.CoreWebView2InitializationCompleted += (s, e) =>
                {
                    // If the overlay's core fails to start, the hub view is shown again.
                    if (!e.IsSuccess) { CloseGame(); return; }
                    var g = gameView.CoreWebView2;
                    g.Settings.AreDevToolsEnabled = false;
                    g.NewWindowRequested += (s2, a) => { a.Handled = true; g.Navigate(a.Uri); };
                    g.DocumentTitleChanged += (s2, a) => { if (!string.IsNullOrEmpty(g.DocumentTitle)) gameTitle.Text = "\uD83C\uDFAE " + g.DocumentTitle; };
                    // Handles an OpenGame call that arrived before the core was ready.
                    if (pendingGameUri != null) { g.Navigate(pendingGameUri); pendingGameUri = null; }
                };
                gameView.EnsureCoreWebView2Async(null);
            }

            // Shows the raw address until the page reports its own title.
            gameTitle.Text = "\uD83C\uDFAE " + uri;
            view.Visible = false;
            gamePanel.Visible = true;
            // Before the core exists, Navigate is impossible, so the address waits for the
            // initialization handler.
            if (gameView.CoreWebView2 == null) pendingGameUri = uri;
            else gameView.CoreWebView2.Navigate(uri);
        }

        /// <summary>Hide the game panel and return to the hub (its view underneath untouched).</summary>
        void CloseGame()
        {
            // Nothing was ever opened, so there is nothing to hide.
            if (gamePanel == null) return;
            // Blanking the page stops game audio and scripts while the panel is hidden; the view
            // itself is kept for reuse by the next OpenGame.
            try { if (gameView.CoreWebView2 != null) gameView.CoreWebView2.Navigate("about:blank"); } catch { }
            gamePanel.Visible = false;
            view.Visible = true;
            // Keeps the current title if no hub title was captured.
            this.Text = hubTitle ?? this.Text;
        }
    }
}
