/*
 * Adds a modal photo viewer, timestamp formatting, a small JSON escaper, cleanup of child controls
 * and their fonts, timer and layout handlers, and the HTTP helpers behind every API call to the
 * main window. The fetch and upload helpers build each WebClient through CreateApiClient. On a 401
 * for a demo user, they clear authToken and repeat the request once. They read and write the
 * form's shared authToken and currentUser. The language table and the flag image cache are static,
 * so every MainForm instance shares them.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Text;
using System.Globalization;
using System.Net;
using System.Text;
using System.Web.Script.Serialization;
using System.Windows.Forms;

namespace MiviRia.Desktop
{
    // ---------------------------------------------------------------
    // Desktopový klient ekosystému MiviRia.
    // ---------------------------------------------------------------
    public partial class MainForm : Form
    {
        /// <summary>
        /// Fixed table of 25 interface languages. FlagCode is the country code for the flag and
        /// differs from Code in several entries, e.g. "cs" pairs with "cz", "en" with "gb" and "uk"
        /// with "ua".
        /// </summary>
        private static readonly LangDef[] AllLanguages = new LangDef[]
        {
            new LangDef("cs", "Czech", "Čeština", "🇨🇿", "cz"),
            new LangDef("sk", "Slovak", "Slovenčina", "🇸🇰", "sk"),
            new LangDef("de", "German", "Deutsch", "🇩🇪", "de"),
            new LangDef("pl", "Polish", "Polski", "🇵🇱", "pl"),
            new LangDef("en", "English", "English", "🇬🇧", "gb"),
            new LangDef("uk", "Ukrainian", "Українська", "🇺🇦", "ua"),
            new LangDef("fr", "French", "Français", "🇫🇷", "fr"),
            new LangDef("es", "Spanish", "Español", "🇪🇸", "es"),
            new LangDef("it", "Italian", "Italiano", "🇮🇹", "it"),
            new LangDef("nl", "Dutch", "Nederlands", "🇳🇱", "nl"),
            new LangDef("pt", "Portuguese", "Português", "🇵🇹", "pt"),
            new LangDef("sv", "Swedish", "Svenska", "🇸🇪", "se"),
            new LangDef("da", "Danish", "Dansk", "🇩🇰", "dk"),
            new LangDef("fi", "Finnish", "Suomi", "🇫🇮", "fi"),
            new LangDef("el", "Greek", "Ελληνικά", "🇬🇷", "gr"),
            new LangDef("hu", "Hungarian", "Magyar", "🇭🇺", "hu"),
            new LangDef("ro", "Romanian", "Română", "🇷🇴", "ro"),
            new LangDef("bg", "Bulgarian", "Български", "🇧🇬", "bg"),
            new LangDef("hr", "Croatian", "Hrvatski", "🇭🇷", "hr"),
            new LangDef("sl", "Slovenian", "Slovenščina", "🇸🇮", "si"),
            new LangDef("et", "Estonian", "Eesti", "🇪🇪", "ee"),
            new LangDef("lv", "Latvian", "Latviešu", "🇱🇻", "lv"),
            new LangDef("lt", "Lithuanian", "Lietuvių", "🇱🇹", "lt"),
            new LangDef("ga", "Irish", "Gaeilge", "🇮🇪", "ie"),
            new LangDef("mt", "Maltese", "Malti", "🇲🇹", "mt")
        };

        /// <summary>
        /// Keys ignore case, so "CZ" and "cz" find the same cached image.
        /// </summary>
        private static Dictionary<string, Image> flagImages = new Dictionary<string, Image>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Starts as null rather than empty, so a null check separates a table that was never built
        /// from one that is built but empty.
        /// </summary>
        private static Dictionary<string, Dictionary<string, string>> allTranslations = null;

        // Popis jednoho jazyka rozhraní.
        public class LangDef
        {
            /// <summary>
            /// Code identifies the language, while Flag holds the emoji form and FlagCode the
            /// country code of the same flag.
            /// </summary>
            public string Code;
            public string Name;
            public string NativeName;
            public string Flag;
            public string FlagCode;

            public LangDef(string code, string name, string nativeName, string flag, string flagCode)
            {
                Code = code;
                Name = name;
                NativeName = nativeName;
                Flag = flag;
                FlagCode = flagCode;
            }
        }

        /// <summary>
        /// Requires a non-empty list with 0 &lt;= initialIndex &lt; photos.Count, because update
        /// reads photos[active] before the dialog appears and would throw otherwise. The local
        /// active is captured by the update and click lambdas and is the only state they share.
        /// </summary>
        private void OpenPhotoViewer(List<string> photos, int initialIndex)
        {
            Form viewerForm = new Form
            {
                Text = "MiviRia - Prohlížeč fotografií",
                Size = new Size(1000, 750),
                StartPosition = FormStartPosition.CenterParent,
                BackColor = Color.FromArgb(15, 23, 42)
            };

            int active = initialIndex;
            PictureBox pb = new PictureBox
            {
                Dock = DockStyle.Fill,
                SizeMode = PictureBoxSizeMode.Zoom,
                BackColor = Color.Black
            };

            // The panel starts as wide as the window, so the right-anchored Next button keeps its
            // place when docking sizes the panel.
            Panel bottomPanel = new Panel { Dock = DockStyle.Bottom, Height = 60, Width = viewerForm.ClientSize.Width, BackColor = Color.FromArgb(30, 41, 59) };
            // This text is never seen, because update() replaces it with the translated counter
            // format before the dialog opens.
            Label lblCounter = new Label
            {
                Text = string.Format("{0} z {1}", active + 1, photos.Count),
                Font = new Font("Segoe UI", 12f, FontStyle.Bold),
                ForeColor = Color.White,
                Dock = DockStyle.Fill,
                TextAlign = ContentAlignment.MiddleCenter
            };

            // UseMnemonic is off so that an ampersand in a translated caption shows as itself
            // instead of turning into an access-key underline.
            Button btnPrev = new Button
            {
                Text = "◀ " + Translate("prevPhoto", "Předchozí"),
                UseMnemonic = false,
                Font = new Font("Segoe UI", 11f, FontStyle.Bold),
                BackColor = Color.FromArgb(59, 130, 246),
                ForeColor = Color.White,
                FlatStyle = FlatStyle.Flat,
                Size = new Size(140, 44),
                Location = new Point(16, 8),
                Cursor = Cursors.Hand
            };
            btnPrev.FlatAppearance.BorderSize = 0;

            // Placed 156 px from the right edge, which is its 140 px width plus the same 16 px
            // margin Prev keeps on the left. The right anchor then holds that gap when the window
            // is resized.
            Button btnNext = new Button
            {
                Text = Translate("nextPhoto", "Další") + " ▶",
                UseMnemonic = false,
                Font = new Font("Segoe UI", 11f, FontStyle.Bold),
                BackColor = Color.FromArgb(59, 130, 246),
                ForeColor = Color.White,
                FlatStyle = FlatStyle.Flat,
                Size = new Size(140, 44),
                Anchor = AnchorStyles.Top | AnchorStyles.Right,
                Location = new Point(viewerForm.ClientSize.Width - 156, 8),
                Cursor = Cursors.Hand
            };
            btnNext.FlatAppearance.BorderSize = 0;

            // The single place that syncs counter, image and button states. Example with 3 photos
            // and active = 2: the counter reads "Fotografie 3 z 3", Prev is enabled, and Next is
            // disabled because 2 is not below 3 - 1.
            Action update = () =>
            {
                lblCounter.Text = string.Format(Translate("photoCounterFormat", "Fotografie {0} z {1}"), active + 1, photos.Count);
                LoadImageIntoBox(pb, photos[active]);
                btnPrev.Enabled = (active > 0);
                btnNext.Enabled = (active < photos.Count - 1);
            };

            btnPrev.Click += (s, e) =>
            {
                // The guard keeps active within 0..Count-1 by itself, whatever the button's
                // Enabled state.
                if (active > 0)
                {
                    active--;
                    update();
                }
            };

            btnNext.Click += (s, e) =>
            {
                if (active < photos.Count - 1)
                {
                    active++;
                    update();
                }
            };

            // The buttons go in before the label so they sit above it in z-order. The label fills
            // the whole panel and would otherwise cover them.
            bottomPanel.Controls.Add(btnPrev);
            bottomPanel.Controls.Add(btnNext);
            bottomPanel.Controls.Add(lblCounter);

            // Docking lays out controls starting from the last one added. The bottom panel
            // therefore takes its 60 px strip first, and the picture box fills what remains.
            viewerForm.Controls.Add(pb);
            viewerForm.Controls.Add(bottomPanel);

            // Loads the initial photo before ShowDialog blocks until the viewer is closed. A closed
            // modal form is not disposed by itself, so the form, its controls, their fonts and the
            // photo shown last are freed here.
            update();
            viewerForm.ShowDialog(this);
            DisposeChildren(viewerForm);
            viewerForm.Dispose();
            if (pb.Image != null) pb.Image.Dispose();
        }

        // Formátuje epoch-ms časovou známku do lidsky čitelné podoby.
        private string FormatTimestamp(long ts)
        {
            try
            {
                // Reads ts as milliseconds since the Unix epoch in UTC and converts it to local
                // time. A value outside DateTime's range throws and ends in the catch, which
                // returns an empty string.
                DateTime time = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddMilliseconds(ts).ToLocalTime();
                TimeSpan age = DateTime.Now - time;
                // A timestamp in the future gives a negative age and also lands here.
                if (age.TotalMinutes < 1)
                    return Translate("justNow", "Před chvílí");
                // Example: an age of 45.7 minutes is truncated to 45 before formatting.
                if (age.TotalMinutes < 60)
                    return string.Format(Translate("minutesAgoFormat", "Před {0} minutami"), (int)age.TotalMinutes);
                // Both checks are needed. A timestamp from 23:30 viewed at 01:00 is under 24 hours
                // old but dated yesterday, so it skips this branch and gets the full date.
                if (age.TotalHours < 24 && time.Date == DateTime.Today)
                    return string.Format(Translate("todayAtFormat", "Dnes v {0:HH:mm}"), time);
                // The pattern itself is fixed, so the culture only supplies the time separator
                // that ':' stands for.
                CultureInfo culture = GetCultureForLang(userPreferredLang);
                return time.ToString("d. M. yyyy, HH:mm", culture);
            }
            catch
            {
                return "";
            }
        }

        // Demo účty se poznají podle domény e-mailu.
        private bool IsDemoAccount(string email)
        {
            if (string.IsNullOrEmpty(email))
                return false;
            string normalized = email.ToLowerInvariant().Trim();
            return normalized.EndsWith("@demo.example");
        }

        private void EnsureValidToken()
        {
        }

        // Připraví WebClient s hlavičkami pro API (identifikace klienta, JSON tělo, token).
        private WebClient CreateApiClient(bool jsonBody)
        {
            // The caller owns the returned client and must dispose it, and every caller here wraps
            // it in using.
            WebClient client = new WebClient();
            client.Encoding = Encoding.UTF8;
            client.Headers[HttpRequestHeader.UserAgent] = "MiviRia-Desktop/1.0.2";
            if (jsonBody)
                client.Headers[HttpRequestHeader.ContentType] = "application/json; charset=utf-8";
            // With an empty token no Authorization header is sent, so the demo retry goes out
            // without credentials.
            if (!string.IsNullOrEmpty(authToken))
                client.Headers[HttpRequestHeader.Authorization] = "Bearer " + authToken;
            return client;
        }

        // True, když server odmítl token přihlášeného demo účtu – dotaz se pak zopakuje.
        private bool ShouldRetryAsDemo(WebException ex)
        {
            // Response is null when no HTTP reply arrived, such as on a failed connection, so
            // those errors are never retried.
            HttpWebResponse response = ex.Response as HttpWebResponse;
            return response != null
                && response.StatusCode == HttpStatusCode.Unauthorized
                && currentUser != null
                && IsDemoAccount(currentUser.email);
        }

        // Načte JSON data z API serveru. Odmítne-li server token demo účtu, token se zahodí a dotaz se zopakuje.
        private string FetchApiJson(string relUrl)
        {
            EnsureValidToken();
            // ServicePointManager is static, so this protocol list applies to every connection the
            // process opens afterwards, not only this request.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls12;
            try
            {
                using (WebClient client = CreateApiClient(false))
                    return client.DownloadString(ApiBase + relUrl);
            }
            catch (WebException ex)
            {
                // A bare throw rethrows any other failure with its original stack trace.
                if (!ShouldRetryAsDemo(ex))
                    throw;
                // Clearing the field also affects later calls, which go out without a bearer token
                // from then on. The retry happens once, and an exception from it leaves the method
                // uncaught.
                authToken = "";
                EnsureValidToken();
                using (WebClient client = CreateApiClient(false))
                    return client.DownloadString(ApiBase + relUrl);
            }
        }

        // Odešle JSON tělo zadanou metodou; u demo účtu se při odmítnutí tokenu dotaz zopakuje.
        private string UploadApiJson(string relUrl, string method, string json)
        {
            EnsureValidToken();
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls12;
            try
            {
                // Sends the body as UTF-8 text through client.Encoding, matching the charset in
                // the Content-Type header.
                using (WebClient client = CreateApiClient(true))
                    return client.UploadString(ApiBase + relUrl, method, json);
            }
            catch (WebException ex)
            {
                if (!ShouldRetryAsDemo(ex))
                    throw;
                authToken = "";
                EnsureValidToken();
                using (WebClient client = CreateApiClient(true))
                    return client.UploadString(ApiBase + relUrl, method, json);
            }
        }

        // Odešle POST požadavek s obsahem.
        private string PostApiJson(string relUrl, string json)
        {
            return UploadApiJson(relUrl, "POST", json);
        }

        // Odešle PATCH požadavek.
        private string PatchApiJson(string relUrl, string json)
        {
            return UploadApiJson(relUrl, "PATCH", json);
        }

        // Odešle DELETE požadavek.
        private void DeleteApi(string relUrl)
        {
            EnsureValidToken();
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls12;
            // Unlike the fetch and upload paths, this one does not retry a rejected demo token.
            // Any WebException reaches the caller, and the response body is discarded.
            using (WebClient client = CreateApiClient(false))
            {
                client.UploadString(ApiBase + relUrl, "DELETE", "");
            }
        }

        // Escaping řetězce do JSONu.
        private string EscapeJson(string s)
        {
            if (string.IsNullOrEmpty(s))
                return "";
            // Backslashes are doubled first so the ones added for quotes and newlines are not
            // doubled again. Example: a"b followed by CR LF and c becomes a\"b\nc, because
            // carriage returns are dropped and each line feed becomes backslash plus n.
            return s.Replace("\\", "\\\\").Replace("\"", "\\\"").Replace("\r", "").Replace("\n", "\\n");
        }

        /// <summary>
        /// Removes the container's children and disposes them and the fonts they set, so a view
        /// that is rebuilt or replaced frees the window handles and fonts of the controls it drops.
        /// </summary>
        private static void DisposeChildren(Control container)
        {
            // An inherited font is the parent's own object, which may still be in use, so only a
            // font that a control set for itself goes with it.
            List<Font> fonts = new List<Font>();
            // An explicit stack walks the whole control tree without recursion, so fonts set
            // inside nested panels are collected too.
            Stack<Control> pending = new Stack<Control>();
            foreach (Control child in container.Controls) pending.Push(child);
            while (pending.Count > 0)
            {
                Control c = pending.Pop();
                // Font has no equality override, so this compares references. A control that never
                // set its own Font returns its parent's object and is skipped.
                if (c.Font != c.Parent.Font) fonts.Add(c.Font);
                foreach (Control child in c.Controls) pending.Push(child);
            }
            // Disposing a control also removes it from its parent.
            while (container.Controls.Count > 0) container.Controls[0].Dispose();
            // Fonts are freed only after every control that used them has been disposed.
            foreach (Font font in fonts) font.Dispose();
        }

        /// <summary>
        /// Timer tick that reloads the open chat only while a user is logged in, the messages tab
        /// is active and a friend is selected. Otherwise the tick does nothing.
        /// </summary>
        private void OnMessagesRefreshTick(object sender, EventArgs e)
        {
            if (currentUser != null && activeTab == "messages" && activeChatFriend != null)
            {
                LoadChatMessages(activeChatFriend.email, false);
            }
        }

        /// <summary>
        /// Refreshes the feed only while a user is logged in and the wall tab is active.
        /// </summary>
        private void OnWallRefreshTick(object sender, EventArgs e)
        {
            if (currentUser != null && activeTab == "wall")
            {
                RefreshFeedData(false);
            }
        }

        private void OnLayoutChanged(object sender, EventArgs e)
        {
            // Responsivní ustupování navigace MiviRiau při příliš malé šířce okna.
            RelayoutTopRows();
        }
    }
}
