using System;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.Web.WebView2.WinForms;
using Microsoft.Web.WebView2.Core;

namespace MiviRia.Desktop
{
    /// <summary>
    /// Okno s <b>Bezpečnou sítí</b> – přihlášení ve WebView2.
    ///
    /// Princip:
    ///  * smaže uložené cookies a otevře vstupní stránku přihlášení,
    ///  * u demo účtu na přihlašovací stránce sám vyplní a odešle formulář,
    ///  * jakmile web přesměruje na návratovou adresu, okno navigaci zastaví,
    ///    uloží query část výsledku a zavře se s výsledkem OK.
    /// </summary>
    public class SsoLoginForm : Form
    {
        private readonly WebView2 view;
        private readonly string startUrl;
        private readonly string redirectPrefix;
        private readonly string demoUser;
        private readonly string demoPassword;
        /// <summary>
        /// Ensures the demo form is filled at most once, even when the login page loads again after
        /// a failed attempt.
        /// </summary>
        private bool demoSent = false;

        private readonly Label status;

        /// <summary>Query část výsledku (<c>data=…</c>), nebo prázdné, nic-li.</summary>
        public string ResultQuery;

        /// <param name="title">Nadpis okna.</param>
        /// <param name="startUrl">Vstupní stránka přihlášení.</param>
        /// <param name="redirectUri">Návratová adresa; jakmile na ni web přesměruje, okno se zavře a vrátí výsledek.</param>
        /// <param name="demoUser">Demo účet – pro odzkoušení bez vlastního účtu.</param>
        /// <param name="demoPassword">Heslo demo účtu.</param>
        public SsoLoginForm(string title, string startUrl, string redirectUri,
                            string demoUser, string demoPassword)
        {
            this.startUrl = startUrl;
            this.redirectPrefix = redirectUri;
            this.demoUser = demoUser;
            this.demoPassword = demoPassword;

            Text = title;
            StartPosition = FormStartPosition.CenterParent;
            Size = new Size(560, 760);
            MinimumSize = new Size(420, 520);
            ShowInTaskbar = false;
            BackColor = Color.White;

            try { Icon = Icon.ExtractAssociatedIcon(Application.ExecutablePath); } catch { }

            status = new Label
            {
                Dock = DockStyle.Top,
                Height = 34,
                TextAlign = ContentAlignment.MiddleCenter,
                Font = new Font("Segoe UI", 10, FontStyle.Bold),
                ForeColor = Color.FromArgb(30, 58, 138),
                BackColor = Color.FromArgb(239, 246, 255)
            };

            view = WebViewSupport.CreateView();
            Controls.Add(view);
            Controls.Add(status);

            // Any non-null demoUser, including an empty one, selects demo mode.
            SetStatus(demoUser != null
                ? "⏳ Přihlašuji demo účet…"
                : "🔐 Bezpečná síť – jeden účet pro všechny sítě");

            view.CoreWebView2InitializationCompleted += OnReady;
            // Initialisation starts on Load, after the form has a handle; OnReady continues once
            // the browser is ready.
            Load += delegate { view.EnsureCoreWebView2Async(null); };
        }

        /// <summary>Text řádku s informací o okně.</summary>
        public void SetStatus(string text)
        {
            status.Text = text;
        }

        // ------------------------------------------------------------------ prohlížeč hotový
        private void OnReady(object sender, CoreWebView2InitializationCompletedEventArgs e)
        {
            // A failed start closes the window with Abort, so the caller can tell it apart from
            // Cancel.
            if (!e.IsSuccess)
            {
                SetStatus("Okno přihlášení se nepodařilo spustit.");
                DialogResult = DialogResult.Abort;
                Close();
                return;
            }

            CoreWebView2 core = view.CoreWebView2;

            // vždy čisté – zbylé sezení sítí by přeskočilo přihlášení na stránce autentizace
            try { core.CookieManager.DeleteAllCookies(); } catch { }

            core.Settings.AreDevToolsEnabled = false;
            core.Settings.IsStatusBarEnabled = false;
            core.Settings.AreDefaultContextMenusEnabled = false;

            // Přesměrování na návratovou adresu ukončí okno s výsledkem.
            core.NavigationStarting += (s, a) =>
            {
                // Prefix match ignoring case; cancelling stops the browser from loading the return
                // address itself.
                if (!a.Uri.StartsWith(redirectPrefix, StringComparison.OrdinalIgnoreCase)) return;
                a.Cancel = true;
                int q = a.Uri.IndexOf('?');
                // Everything after the first '?' is kept raw and unparsed, fragment included; with
                // no '?' the result is empty.
                ResultQuery = q >= 0 ? a.Uri.Substring(q + 1) : "";
                DialogResult = DialogResult.OK;
                Close();
            };

            // Pop-ups open in this same view, so redirects started from them are still caught
            // above.
            core.NewWindowRequested += (s, a) => { a.Handled = true; core.Navigate(a.Uri); };

            core.NavigationCompleted += (s, a) =>
            {
                Uri u;
                if (!Uri.TryCreate(core.Source, UriKind.Absolute, out u)) return;

                // Fills only on a path ending in /login, with or without a trailing slash; other
                // pages keep the waiting status.
                if (demoUser != null && !demoSent)
                {
                    string path = u.AbsolutePath.TrimEnd('/');
                    if (path.EndsWith("/login", StringComparison.OrdinalIgnoreCase))
                    {
                        demoSent = true;
                        core.ExecuteScriptAsync(DemoScript(demoUser, demoPassword));
                    }
                }
                else if (demoUser == null || demoSent)
                {
                    SetStatus("🔐 Bezpečná síť – jeden účet pro všechny sítě");
                }
            };

            core.Navigate(startUrl);
        }

        /// <summary>Skript, který vyplní přihlašovací formulář demo účtem a odešle ho.</summary>
        private static string DemoScript(string user, string password)
        {
            // Waits for the form for up to 60 tries 200 ms apart, about 12 seconds, then gives up
            // quietly.
            return "(function(){var n=0;var U=" + WebViewSupport.JsString(user) + ",P=" + WebViewSupport.JsString(password) + ";"
                 + "function go(){var f=document.querySelector('form');var u=f&&f.querySelector('input[type=text],input[type=email]');var p=f&&f.querySelector('input[type=password]');if(!u||!p){if(n++<60)setTimeout(go,200);return;}"
                 + "var set=Object.getOwnPropertyDescriptor(HTMLInputElement.prototype,'value').set;"
                 + "set.call(u,U);u.dispatchEvent(new Event('input',{bubbles:true}));set.call(p,P);p.dispatchEvent(new Event('input',{bubbles:true}));"
                 + "setTimeout(function(){if(f.requestSubmit)f.requestSubmit();else{var b=f.querySelector('button[type=submit]');if(b)b.click();}},250);}go();})();";
        }
    }
}
