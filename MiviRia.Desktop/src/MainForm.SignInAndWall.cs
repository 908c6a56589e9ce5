/*
 * Handles sign-in, the saved session and the family wall feed for the main form. Demo cards start
 * an OAuth 2.0 authorization-code sign-in with PKCE. SsoSignIn reads the issuer's discovery
 * document, shows SsoLoginForm on the authorize URL and checks the returned state. It then swaps
 * the code for tokens and trades those tokens, plus the nonce, at the app's own API for a native
 * session token. The resulting UserProfile is saved (when remember is set) and passed to
 * SetCurrentUser; LoadSessionAndStart replays a saved profile at startup or falls back to
 * ShowLoginView. ShowWallView builds a centred container, RefreshFeedData fetches posts (caching
 * them and reading the cache when the fetch fails), and RenderWall stacks the info bar, composer
 * and post cards through shared fields such as currentUser, authToken, wallViewPanel and
 * feedCenterContainer.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Net;
using System.Runtime.InteropServices;
using System.Text;
using System.Web;
using System.Web.Script.Serialization;
using System.Windows.Forms;

namespace MiviRia.Desktop
{
    public partial class MainForm : Form
    {
        /// <summary>
        /// Builds one fixed 520x140 account card: three labels on the left and a green button on
        /// the right. Clicking the button starts SsoSignIn for that account with remember on and no
        /// error label, so any failure is shown in a message box, and the button itself serves as
        /// the busy indicator.
        /// </summary>
        private Panel CreateDemoCard(string name, string email, string role, string desc)
        {
            Panel card = new Panel
            {
                Size = new Size(520, 140),
                BackColor = Color.White,
                BorderStyle = BorderStyle.FixedSingle,
                Margin = new Padding(10),
                Padding = new Padding(14)
            };

            Label lblName = new Label
            {
                Text = name,
                Font = new Font("Segoe UI", 13f, FontStyle.Bold),
                ForeColor = Color.FromArgb(30, 58, 138),
                Location = new Point(14, 10),
                AutoSize = true
            };

            Label lblEmail = new Label
            {
                Text = email,
                Font = new Font("Segoe UI", 9.5f, FontStyle.Bold),
                ForeColor = Color.FromArgb(59, 130, 246),
                Location = new Point(14, 34),
                AutoSize = true
            };

            Label lblDesc = new Label
            {
                Text = desc,
                Font = new Font("Segoe UI", 9f),
                ForeColor = Color.FromArgb(71, 85, 105),
                Location = new Point(14, 58),
                Size = new Size(320, 70)
            };

            // The second text line is the part of name before its first space, or the whole name
            // if it has no space. UseMnemonic is off so an '&' in a name is shown literally
            // instead of becoming an access key.
            Button btn = new Button
            {
                Text = Translate("enterAsBtn", "Vstoupit jako") + "\n" + name.Split(' ')[0],
                UseMnemonic = false,
                Font = new Font("Segoe UI", 10.5f, FontStyle.Bold),
                BackColor = Color.FromArgb(22, 163, 74),
                ForeColor = Color.White,
                FlatStyle = FlatStyle.Flat,
                Size = new Size(150, 56),
                Location = new Point(346, 42),
                Cursor = Cursors.Hand
            };
            btn.FlatAppearance.BorderSize = 0;
            btn.Click += (s, e) =>
            {
                // The login hint is the part of the email before '@' (the whole string if there is
                // no '@'); for a hint such as "babicka" DemoPassword returns a password, so the
                // dialog opens prefilled. The closure captures btn, so only this card's button is
                // disabled during the flow.
                SsoSignIn(email.Split('@')[0], false, null, true, btn);
            };

            card.Controls.Add(btn);
            card.Controls.Add(lblDesc);
            card.Controls.Add(lblEmail);
            card.Controls.Add(lblName);
            return card;
        }

        /// <summary>
        /// Makes the given profile the active one. The name is first repaired with FixMojibake. For
        /// the built-in senior demo account only, a name that is empty or still contains 'Ä' or 'Ã'
        /// (leftovers of UTF-8 text read as a single-byte code page) is replaced with a fixed
        /// display name. A null user skips the repair and token steps.
        /// </summary>
        private void SetCurrentUser(UserProfile user)
        {
            // Opravíme případné poškozené (dvakrát zakódované / rozbité) diakritiky u
            // našich interních testovacích účtů už při loadu z default session.
            if (user != null)
            {
                user.name = FixMojibake(user.name);
                if (user.email == "demo.senior@family.example")
                {
                    if (string.IsNullOrEmpty(user.name) || user.name.Contains("Ä") || user.name.Contains("Ã"))
                    {
                        user.name = "Babička Eva Horáková";
                    }
                }
            }

            currentUser = user;
            // authToken is only overwritten by a non-empty token, so a profile without a token
            // leaves the previous token in place.
            if (user != null && !string.IsNullOrEmpty(user.token))
            {
                authToken = user.token;
            }

            // The null-forgiving operators require the header and tab row to exist before this
            // runs; bottomFlagBar is optional and only shown if it was created.
            topHeaderPanel!.Visible = true;
            navTabsRow!.Visible = true;
            if (bottomFlagBar != null) bottomFlagBar.Visible = true;
            // activeTab is set before ApplyLanguageToUI, so that call already sees the wall as the
            // active tab.
            activeTab = "wall";
            ApplyLanguageToUI();
        }

        // ---- Klientovská SSO (OAuth 2.0 Authorization Code + PKCE) -----------
        // Totéž přihlášení jako na webu: prohlížeč WebView2 na identitním serveru,
        // výměna kódu za tokeny a nativní relace.

        private static string SsoB64Url(byte[] data)
        {
            // Base64url without padding, which puts the value straight into a URL: bytes FB FF
            // give "+/8=" in Base64, which becomes "-_8".
            return Convert.ToBase64String(data).TrimEnd('=').Replace('+', '-').Replace('/', '_');
        }

        /// <summary>
        /// Returns a base64url string of fresh cryptographic random bytes; 48 bytes give 64
        /// characters and 24 bytes give 32, which puts the PKCE verifier inside the allowed 43–128
        /// character range.
        /// </summary>
        private static string SsoRandom(int bytes)
        {
            byte[] buf = new byte[bytes];
            using (System.Security.Cryptography.RNGCryptoServiceProvider rng = new System.Security.Cryptography.RNGCryptoServiceProvider())
            {
                rng.GetBytes(buf);
            }
            return SsoB64Url(buf);
        }

        /// <summary>
        /// Splits a query string into a dictionary. A leading '?' is dropped, empty segments are
        /// skipped and '+' becomes a space before percent-decoding. A segment without '=' gets an
        /// empty value, and a repeated name keeps its last value. Example:
        /// "?code=a%2Fb&amp;state=x+y&amp;flag" gives code "a/b", state "x y" and flag "". Null or
        /// empty input gives an empty dictionary.
        /// </summary>
        private static Dictionary<string, string> SsoParseQuery(string? query)
        {
            Dictionary<string, string> d = new Dictionary<string, string>();
            if (string.IsNullOrEmpty(query)) return d;
            foreach (string part in query!.TrimStart('?').Split('&'))
            {
                if (part.Length == 0) continue;
                int eq = part.IndexOf('=');
                string namePart = eq < 0 ? part : part.Substring(0, eq);
                string valuePart = eq < 0 ? "" : part.Substring(eq + 1);
                string n = Uri.UnescapeDataString(namePart.Replace('+', ' '));
                string v = Uri.UnescapeDataString(valuePart.Replace('+', ' '));
                d[n] = v;
            }
            return d;
        }

        /// <summary>
        /// Maps a server error text to a user message by case-insensitive substring tests, where
        /// the first match wins. The order matters: "grandparent" and "denied" must be tested
        /// before the broad "parent" test, otherwise "no_grandparent" or "parent_denied" would show
        /// the pending-approval text. Null or unmatched text gives the cancelled message.
        /// </summary>
        private string SsoErrorMessage(string description)
        {
            string d = (description ?? "").ToLowerInvariant();
            if (d.Contains("no_senior") || d.Contains("grandparent"))
                return Translate("ssoErrNoSenior", "Do MiviRiau můžeš, jen když tu máš babičku nebo dědu. Požádej rodiče, ať vás propojí v Bezpečné síti.");
            if (d.Contains("account_not_allowed"))
                return Translate("ssoErrNotAllowed", "S tímto typem účtu se do MiviRiau přihlásit nelze. Pokud jde o omyl, napište nám přes Podporu.");
            if (d.Contains("service_blocked"))
                return Translate("ssoErrBlocked", "MiviRia je pro váš účet vypnutý správcem. Pokud jde o omyl, napište nám přes Podporu.");
            if (d.Contains("parent_denied") || d.Contains("denied"))
                return Translate("ssoErrParentDenied", "Rodič zatím nepovolil, abys používal MiviRia. Zeptej se ho.");
            if (d.Contains("parent") || d.Contains("pending") || d.Contains("approval"))
                return Translate("ssoErrParentPending", "Poprosili jsme rodiče o svolení. Až to povolí, můžeš se přihlásit.");
            return Translate("ssoErrCancelled", "Přihlášení přes Bezpečnou síť bylo zrušeno.");
        }

        /// <summary>
        /// Returns the prefill password for a recognized demo login hint (matched
        /// case-insensitively); any other hint, including null or empty, gives null, and SsoSignIn
        /// then passes neither hint nor password to the dialog.
        /// </summary>
        private static string? DemoPassword(string user)
        {
            switch ((user ?? "").ToLowerInvariant())
            {
                case "babicka": return "<demo-password-senior>";
                case "alena": case "karel": return "<demo-password-family>";
                case "lekar": return "<demo-password-doctor>";
                case "svoboda": return "<demo-password-staff>";
            }
            return null;
        }

        /// <summary>
        /// Writes a complete HTTP/1.1 200 reply with a small HTML page to a raw TCP client, then
        /// always closes it. Title and text are HTML-encoded. Content-Length is the UTF-8 byte
        /// count, not the character count, so Czech diacritics are counted correctly. Write errors
        /// are ignored.
        /// </summary>
        private static void SsoRespond(System.Net.Sockets.TcpClient client, string title, string text)
        {
            try
            {
                string body = "<!doctype html><html lang='cs'><head><meta charset='utf-8'><title>MiviRia</title></head>" +
                              "<body style='font-family:Segoe UI,Arial,sans-serif;background:#f1f5f9;display:flex;align-items:center;justify-content:center;height:100vh;margin:0'>" +
                              "<div style='background:#fff;border-radius:16px;padding:32px 40px;max-width:520px;text-align:center;box-shadow:0 4px 20px rgba(0,0,0,.08)'>" +
                              "<h1 style='color:#1e3a8a;font-size:24px'>" + WebUtility.HtmlEncode(title) + "</h1>" +
                              "<p style='font-size:18px;color:#334155'>" + WebUtility.HtmlEncode(text) + "</p>" +
                              "</div></body></html>";
                byte[] b = Encoding.UTF8.GetBytes(body);
                string header = "HTTP/1.1 200 OK\r\nContent-Type: text/html; charset=utf-8\r\nContent-Length: " + b.Length + "\r\nConnection: close\r\nCache-Control: no-store\r\n\r\n";
                System.Net.Sockets.NetworkStream s = client.GetStream();
                byte[] hb = Encoding.ASCII.GetBytes(header);
                s.Write(hb, 0, hb.Length);
                s.Write(b, 0, b.Length);
                s.Flush();
            }
            catch { }
            finally
            {
                try { client.Close(); } catch { }
            }
        }

        /// <summary>
        /// Runs the whole sign-in synchronously on the UI thread. register adds prompt=create,
        /// lblErr receives inline messages, and remember controls whether the session is written to
        /// disk. busyButton is disabled during the flow and restored in the finally block, whatever
        /// the outcome.
        /// </summary>
        private void SsoSignIn(string loginHint, bool register, Label? lblErr, bool remember, Button? busyButton)
        {
            // The original caption is kept before it is replaced, so the finally block can put it
            // back.
            string? savedText = busyButton != null ? busyButton.Text : null;
            if (busyButton != null)
            {
                busyButton.Enabled = false;
                busyButton.Text = "⏳ " + Translate("ssoWaitingApp", "Přihlašuji…");
            }
            if (lblErr != null) lblErr.Text = "";
            // Lets the disabled button and its waiting text paint before the blocking network
            // calls start.
            Application.DoEvents();
            try
            {
                // This is a process-wide setting that affects every later request made with
                // ServicePointManager-based clients, not just these.
                ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls | System.Net.SecurityProtocolType.Tls12;
                JavaScriptSerializer json = new JavaScriptSerializer();

                Dictionary<string, object> discovery;
                using (WebClient wc = new WebClient())
                {
                    wc.Encoding = Encoding.UTF8;
                    wc.Headers[HttpRequestHeader.UserAgent] = "MiviRia-Desktop/1.0.2";
                    // A discovery document without authorization_endpoint or token_endpoint makes
                    // the indexers below throw, which the outer catch reports as a failed sign-in.
                    discovery = json.Deserialize<Dictionary<string, object>>(
                        wc.DownloadString(SsoIssuer + "/.well-known/openid-configuration"));
                }
                string authorizeEndpoint = discovery["authorization_endpoint"].ToString()!;
                string tokenEndpoint = discovery["token_endpoint"].ToString()!;
                // The end-session endpoint is stored only when it is present and not null;
                // otherwise the field keeps its previous value.
                if (discovery.ContainsKey("end_session_endpoint") && discovery["end_session_endpoint"] != null)
                    ssoEndSessionEndpoint = discovery["end_session_endpoint"].ToString()!;

                // Random.Next excludes its upper bound, so the port lies in 49152–65534. The same
                // redirectUri must be sent again in the token request, because the token endpoint
                // compares it with the one used at authorization.
                int port = new Random().Next(49152, 65535);
                string redirectUri = "http://127.0.0.1:" + port + "/callback";
                string verifier = SsoRandom(48);
                string challenge;
                using (System.Security.Cryptography.SHA256 sha = System.Security.Cryptography.SHA256.Create())
                {
                    // S256 challenge: the base64url form of SHA-256 over the ASCII verifier, which
                    // is always 43 characters for the 32-byte hash. The verifier itself stays
                    // local until the token request.
                    challenge = SsoB64Url(sha.ComputeHash(Encoding.ASCII.GetBytes(verifier)));
                }
                // state is compared with the callback below to tie the reply to this attempt;
                // nonce is sent later with the tokens to the app API.
                string state = SsoRandom(24);
                string nonce = SsoRandom(24);

                StringBuilder url = new StringBuilder(authorizeEndpoint);
                // Adds '&' instead of '?' when the discovered endpoint already carries a query
                // string.
                url.Append(authorizeEndpoint.Contains("?") ? "&" : "?");
                url.Append("response_type=code");
                url.Append("&client_id=").Append(Uri.EscapeDataString(SsoDesktopClientId));
                url.Append("&redirect_uri=").Append(Uri.EscapeDataString(redirectUri));
                url.Append("&scope=").Append(Uri.EscapeDataString("openid profile family rules"));
                // state, nonce and challenge are appended unescaped because base64url uses only
                // URL-safe characters.
                url.Append("&state=").Append(state);
                url.Append("&nonce=").Append(nonce);
                url.Append("&code_challenge=").Append(challenge);
                url.Append("&code_challenge_method=S256");
                if (!string.IsNullOrEmpty(loginHint)) url.Append("&login_hint=").Append(Uri.EscapeDataString(loginHint));
                if (register) url.Append("&prompt=create");

                // When the WebView2 runtime is missing, the message goes only to lblErr; the
                // finally block still restores the button.
                if (!MiviRia.Desktop.WebViewSupport.RuntimeAvailable())
                {
                    if (lblErr != null) lblErr.Text = Translate("ssoNoWebView", "Pro přihlášení chybí součást Microsoft Edge WebView2. Nainstalujte ji z webu Microsoftu (zdarma) a zkuste to znovu.");
                    return;
                }

                // Demo účty se v dialogu předvyplní.
                string? demoPassword = DemoPassword(loginHint);
                Dictionary<string, string>? query = null;
                // The dialog gets the title, authorize URL and redirect URI, and only for a
                // recognized demo hint the hint and password to prefill. query stays null unless
                // the dialog closes with OK and a result query.
                using (SsoLoginForm loginForm = new SsoLoginForm(
                    register ? Translate("ssoRegisterTitle", "Založení účtu – Bezpečná síť") : Translate("ssoLoginTitle", "Přihlášení – Bezpečná síť"),
                    url.ToString(),
                    redirectUri,
                    demoPassword != null ? loginHint : null,
                    demoPassword))
                {
                    if (loginForm.ShowDialog(this) == DialogResult.OK && loginForm.ResultQuery != null)
                    {
                        query = SsoParseQuery(loginForm.ResultQuery!);
                    }
                }
                // Brings the main form back to the front after the modal dialog closes; a null
                // query means the user cancelled, so the method returns without a message.
                Activate();
                if (query == null) return;

                if (query.ContainsKey("error"))
                {
                    // error_description is preferred over the bare error code as input for
                    // SsoErrorMessage.
                    if (lblErr != null) lblErr.Text = SsoErrorMessage(query.ContainsKey("error_description") ? query["error_description"] : query["error"]);
                    return;
                }
                // A missing or different state, or a missing code, is rejected with the timeout
                // message, so only a reply carrying this attempt's state reaches the token
                // exchange.
                if (!query.ContainsKey("state") || query["state"] != state || !query.ContainsKey("code"))
                {
                    if (lblErr != null) lblErr.Text = Translate("ssoTimeout", "Přihlášení vypršelo. Zkuste to prosím znovu.");
                    return;
                }

                // Výměna kódu za tokeny na identitním serveru.
                Dictionary<string, object> tokens;
                // Standard form-encoded code exchange with the verifier and the same redirect URI
                // and no client secret; a non-success status makes UploadValues throw, which the
                // outer catch handles.
                using (WebClient wc = new WebClient())
                {
                    wc.Encoding = Encoding.UTF8;
                    wc.Headers[HttpRequestHeader.UserAgent] = "MiviRia-Desktop/1.0.2";
                    System.Collections.Specialized.NameValueCollection form = new System.Collections.Specialized.NameValueCollection();
                    form.Add("grant_type", "authorization_code");
                    form.Add("code", query["code"]);
                    form.Add("redirect_uri", redirectUri);
                    form.Add("client_id", SsoDesktopClientId);
                    form.Add("code_verifier", verifier);
                    byte[] resp = wc.UploadValues(tokenEndpoint, "POST", form);
                    tokens = json.Deserialize<Dictionary<string, object>>(Encoding.UTF8.GetString(resp));
                }
                // Both tokens are required because both are forwarded to the app API below.
                if (tokens == null || !tokens.ContainsKey("id_token") || !tokens.ContainsKey("access_token"))
                {
                    if (lblErr != null) lblErr.Text = Translate("ssoErrFailed", "Přihlášení přes Bezpečnou síť se nepodařilo.");
                    return;
                }

                // Směna tokenu za nativní relaci (spolu s nonce).
                string body = json.Serialize(new Dictionary<string, object>
                {
                    { "id_token", tokens["id_token"].ToString()! },
                    { "access_token", tokens["access_token"].ToString()! },
                    { "nonce", nonce }
                });
                string exchanged;
                // Exchanges the identity tokens and nonce for the app's own session token and user
                // record.
                using (WebClient client = new WebClient())
                {
                    client.Encoding = Encoding.UTF8;
                    client.Headers[HttpRequestHeader.UserAgent] = "MiviRia-Desktop/1.0.2";
                    client.Headers[HttpRequestHeader.ContentType] = "application/json; charset=utf-8";
                    try
                    {
                        exchanged = client.UploadString(ApiBase + "/api/auth/sso/desktop", "POST", body);
                    }
                    catch (WebException webEx)
                    {
                        exchanged = "";
                        if (webEx.Response != null)
                        {
                            using (StreamReader sr = new StreamReader(webEx.Response.GetResponseStream(), Encoding.UTF8))
                            {
                                exchanged = sr.ReadToEnd();
                            }
                        }
                    }
                }
                Dictionary<string, object>? result = string.IsNullOrEmpty(exchanged)
                    ? null
                    : json.Deserialize<Dictionary<string, object>>(exchanged);
                // "success" must be present and convert to true. On failure the server's "error"
                // text is shown when there is one.
                if (result == null || !result.ContainsKey("success") || !Convert.ToBoolean(result["success"]))
                {
                    if (lblErr != null) lblErr.Text = (result != null && result.ContainsKey("error")) ? result["error"].ToString()! : Translate("ssoErrFailed", "Přihlášení přes Bezpečnou síť se nepodařilo.");
                    return;
                }

                // "user" with an "id" and a top-level "token" are required; if they are missing,
                // the indexers throw into the outer catch. Missing optional fields become "", and
                // a missing role becomes "SENIOR".
                Dictionary<string, object> userObj = (Dictionary<string, object>)result["user"];
                UserProfile profile = new UserProfile(
                    userObj["id"].ToString()!,
                    (userObj.ContainsKey("email") && userObj["email"] != null) ? userObj["email"].ToString()! : "",
                    (userObj.ContainsKey("name") && userObj["name"] != null) ? userObj["name"].ToString()! : "",
                    (userObj.ContainsKey("role") && userObj["role"] != null) ? userObj["role"].ToString()! : "SENIOR",
                    (userObj.ContainsKey("phoneNumber") && userObj["phoneNumber"] != null) ? userObj["phoneNumber"].ToString()! : "",
                    result["token"].ToString()!
                );
                authToken = profile.token;
                // The session is written to disk only when remember is set.
                if (remember) SaveSession(profile);
                // The view switches only after the exchange succeeded and the profile was built.
                SetCurrentUser(profile);
            }
            catch (Exception sx)
            {
                if (lblErr != null)
                    lblErr.Text = Translate("ssoErrFailed", "Přihlášení přes Bezpečnou síť se nepodařilo.") + " (" + sx.Message + ")";
                else
                    MessageBox.Show(
                        Translate("ssoErrFailed", "Přihlášení přes Bezpečnou síť se nepodařilo.") + "\n" + sx.Message,
                        "MiviRia", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            finally
            {
                // Skipped when the button was disposed during the flow, so only a live button gets
                // its caption back.
                if (busyButton != null && !busyButton.IsDisposed)
                {
                    busyButton.Enabled = true;
                    busyButton.Text = savedText;
                }
            }
        }

        private void SsoSignOutInBrowser()
        {
            // SsoSignOutInBrowser zůstává pro kompatibilitu volání v LogoutUser().
        }

        // --- OPEN EXTERNAL GAMES HUB & CLUBS ---
        private void OpenGamesHub()
        {
            // Opens the games hub as a modeless window owned by the main form, passing the session
            // token and API base. It does nothing when no one is signed in. The language defaults
            // to "cs" when no preference is set.
            if (currentUser == null || string.IsNullOrEmpty(authToken)) return;
            if (!MiviRia.Desktop.WebViewSupport.RuntimeAvailable())
            {
                MessageBox.Show(this,
                    Translate("ssoNoWebView", "Pro přihlášení chybí součást Microsoft Edge WebView2. Nainstalujte ji z webu Microsoftu (zdarma) a zkuste to znovu."),
                    "MiviRia", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }
            string lang = userPreferredLang ?? "cs";
            string url = ApiBase + "/hry?lang=" + Uri.EscapeDataString(lang);
            WebPageForm form = new WebPageForm(
                "🎮 " + Translate("navGames", "Hry a lekce") + " – MiviRia",
                url, authToken, null, userPreferredLang, ApiBase)
            {
                BackText = "← " + Translate("gamesBack", "Zpět na Hry a lekce")
            };
            form.Show(this);
        }

        /// <summary>
        /// Same checks and window type as the games hub, but the URL has no language parameter and
        /// no custom back text is set.
        /// </summary>
        private void OpenClubs()
        {
            if (currentUser == null || string.IsNullOrEmpty(authToken)) return;
            if (!MiviRia.Desktop.WebViewSupport.RuntimeAvailable())
            {
                MessageBox.Show(this,
                    Translate("ssoNoWebView", "Pro přihlášení chybí součást Microsoft Edge WebView2. Nainstalujte ji z webu Microsoftu (zdarma) a zkuste to znovu."),
                    "MiviRia", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }
            WebPageForm clubsForm = new WebPageForm("☕ " + Translate("navClubs", "Kluby") + " – MiviRia", ApiBase + "/kluby", authToken, null, userPreferredLang, ApiBase);
            clubsForm.Show(this);
        }

        private void LogoutUser()
        {
            // Nothing changes unless the user confirms with Yes.
            if (MessageBox.Show(Translate("logoutConfirmPrompt", "Opravdu se chcete odhlásit ze svého účtu?"), Translate("logout", "Odhlášení"), MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
            {
                currentUser = null;
                // Clearing the token and the chat hash with the user stops the next account from
                // inheriting them.
                authToken = "";
                lastChatJsonHash = "";
                // Deleting the session file makes the next start go to the login view; a failed
                // delete is ignored.
                try { if (File.Exists(sessionFile)) File.Delete(sessionFile); } catch { }

                SsoSignOutInBrowser();

                // Po odhlášení se uživatel ocitne zpět na úvodní obrazovce s přihlášením.
                ShowLoginView(false);
            }
        }

        // --- PERSISTENT SESSION HELPER METHODS ---
        private void SaveSession(UserProfile user)
        {
            // Serializes the whole profile, token included, as JSON and overwrites sessionFile.
            // Write errors are swallowed, so sign-in still completes without persistence.
            try
            {
                JavaScriptSerializer json = new JavaScriptSerializer();
                File.WriteAllText(sessionFile, json.Serialize(user), Encoding.UTF8);
            }
            catch { }
        }

        private void LoadSessionAndStart()
        {
            // A saved profile is used only when it has both an email and a token. A missing file,
            // unreadable JSON or an incomplete profile all fall through to the login view.
            try
            {
                if (File.Exists(sessionFile))
                {
                    string data = File.ReadAllText(sessionFile, Encoding.UTF8);
                    JavaScriptSerializer json = new JavaScriptSerializer();
                    UserProfile user = json.Deserialize<UserProfile>(data);
                    if (user != null && !string.IsNullOrEmpty(user.email) && !string.IsNullOrEmpty(user.token))
                    {
                        // Opravíme případné poškozené (dvakrát zakódované / rozbité) diakritiky u
                        // našich interních testovacích účtů načtených z default session (při startu).
                        user.name = FixMojibake(user.name);
                        if (user.email == "demo.senior@family.example")
                        {
                            if (string.IsNullOrEmpty(user.name) || user.name.Contains("Ä") || user.name.Contains("Ã"))
                            {
                                user.name = "Babička Eva Horáková";
                            }
                        }

                        // SetCurrentUser repeats the name repair and the token assignment.
                        if (!string.IsNullOrEmpty(user.token)) authToken = user.token;
                        // The return skips the login view once the saved user is active.
                        SetCurrentUser(user);
                        return;
                    }
                }
            }
            catch { }

            ShowLoginView(false);
        }

        // --- TABS ROUTING WITH CENTERED FEED ---
        private void ShowWallView()
        {
            // Replaces the current tab content with a scrollable wall panel that keeps the feed
            // column centred.
            mainContent.Controls.Clear();
            wallViewPanel = new Panel { Dock = DockStyle.Fill, AutoScroll = true, BackColor = Color.FromArgb(248, 250, 252) };

            // The column width is clamped to 650–920. Here ClientSize is still the new panel's
            // default size, so the real width comes from the Resize handler once the panel is
            // docked into mainContent.
            int centerWidth = Math.Min(920, Math.Max(650, wallViewPanel.ClientSize.Width - 40));
            feedCenterContainer = new Panel { Width = centerWidth, AutoSize = false, BackColor = Color.Transparent };

            // Example: client width 1200 gives min(920, 1160) = 920 and left (1200 − 920) / 2 =
            // 140. Width 500 gives 650 and left max(16, −75) = 16, and AutoScroll then allows
            // horizontal scrolling.
            Action centerFeed = () => {
                int newW = Math.Min(920, Math.Max(650, wallViewPanel.ClientSize.Width - 40));
                feedCenterContainer.Width = newW;
                int left = Math.Max(16, (wallViewPanel.ClientSize.Width - newW) / 2);
                feedCenterContainer.Location = new Point(left, 16);
            };
            centerFeed();
            wallViewPanel.Resize += (s, e) => centerFeed();

            wallViewPanel.Controls.Add(feedCenterContainer);
            mainContent.Controls.Add(wallViewPanel);

            RefreshFeedData(false);
        }

        private void RefreshFeedData(bool forceNetwork)
        {
            // The null-forgiving operator requires lblStatus to exist; DoEvents paints the syncing
            // text before the blocking fetch.
            lblStatus!.Text = "⏳ Synchronizace...";
            Application.DoEvents();

            List<PostItemData>? items = null;
            try
            {
                // currentUser must be set; email and id are escaped, and a null id is sent as
                // empty.
                string url = string.Format("/api/posts?viewerUserEmail={0}&viewerUserId={1}",
                    System.Uri.EscapeDataString(currentUser!.email),
                    System.Uri.EscapeDataString(currentUser.id ?? ""));
                var json = FetchApiJson(url);
                // A non-empty response is cached before parsing. An empty response leaves items
                // null, so the wall shows its empty message and the status text stays on syncing.
                if (!string.IsNullOrEmpty(json))
                {
                    System.IO.File.WriteAllText(feedCacheFile, json, System.Text.Encoding.UTF8);
                    items = ParsePosts(json);
                    lblStatus.Text = "🟢 family-portal.example";
                }
            }
            catch
            {
                if (System.IO.File.Exists(feedCacheFile))
                {
                    try { items = ParsePosts(System.IO.File.ReadAllText(feedCacheFile, System.Text.Encoding.UTF8)); } catch { }
                    lblStatus.Text = "⚠️ Režim offline";
                }
            }

            RenderWall(items);
        }

        private List<PostItemData> ParsePosts(string json)
        {
            // MaxJsonLength is raised so a large feed does not exceed the serializer's default
            // length limit.
            var serializer = new System.Web.Script.Serialization.JavaScriptSerializer { MaxJsonLength = Int32.MaxValue };
            var obj = serializer.Deserialize<Dictionary<string, object>>(json);
            var result = new List<PostItemData>();
            // Only an object with a "data" collection yields posts; any other shape gives an empty
            // list. A string is also IEnumerable, but its characters are not dictionaries, so it
            // yields nothing.
            if (obj != null && obj.ContainsKey("data") && obj["data"] is System.Collections.IEnumerable arr)
            {
                foreach (var item in arr)
                {
                    if (item is Dictionary<string, object> dict)
                    {
                        PostItemData post = new PostItemData();
                        // Absent or null fields keep PostItemData's defaults. Example:
                        // {"id":7,"content":"Hi","timestamp":1700000000000} gives id "7", content
                        // "Hi" and that timestamp; images and linkPreview are stored as raw
                        // deserialized objects.
                        if (dict.ContainsKey("id") && dict["id"] != null) post.id = dict["id"].ToString()!;
                        if (dict.ContainsKey("authorName") && dict["authorName"] != null) post.authorName = dict["authorName"].ToString()!;
                        if (dict.ContainsKey("authorEmail") && dict["authorEmail"] != null) post.authorEmail = dict["authorEmail"].ToString()!;
                        if (dict.ContainsKey("content") && dict["content"] != null) post.content = dict["content"].ToString()!;
                        if (dict.ContainsKey("imageUrl") && dict["imageUrl"] != null) post.imageUrl = dict["imageUrl"].ToString()!;
                        if (dict.ContainsKey("images")) post.images = dict["images"];
                        if (dict.ContainsKey("videoUrl") && dict["videoUrl"] != null) post.videoUrl = dict["videoUrl"].ToString()!;
                        if (dict.ContainsKey("linkPreview")) post.linkPreview = dict["linkPreview"];
                        if (dict.ContainsKey("isAnnouncement") && dict["isAnnouncement"] != null) post.isAnnouncement = Convert.ToBoolean(dict["isAnnouncement"]);
                        if (dict.ContainsKey("timestamp") && dict["timestamp"] != null) post.timestamp = Convert.ToInt64(dict["timestamp"]);
                        result.Add(post);
                    }
                }
            }
            return result;
        }

        private void RenderWall(List<PostItemData>? posts)
        {
            // Nothing is drawn until ShowWallView has created the container.
            if (feedCenterContainer == null) return;
            // Layout is suspended while the old controls are disposed and new ones built, so the
            // feed is laid out once at the end.
            feedCenterContainer.SuspendLayout();
            // The previous feed's controls are removed before the new ones are built.
            DisposeChildren(feedCenterContainer);

            int yPos = 0;
            // Every block gets the container's width at render time; a later resize changes only
            // the container, not cards already built.
            int pw = feedCenterContainer.Width;

            // 1. Top info bar
            Panel infoPanel = new Panel
            {
                Location = new Point(0, yPos),
                Size = new Size(pw, 40),
                BackColor = Color.FromArgb(239, 246, 255),
                BorderStyle = BorderStyle.FixedSingle,
                Padding = new Padding(10, 8, 10, 8)
            };
            // Requires a signed-in user.
            Label infoTxt = new Label
            {
                Text = "👤 " + currentUser!.name + " (" + currentUser.email + ") | 🔒 " + Translate("wallPrivacyNotice", "Zeď je soukromá pro rodinu a přátele"),
                Font = new Font("Segoe UI", 10f, FontStyle.Bold),
                ForeColor = Color.FromArgb(30, 58, 138),
                AutoSize = true,
                Location = new Point(8, 9)
            };
            infoPanel.Controls.Add(infoTxt);
            feedCenterContainer.Controls.Add(infoPanel);
            // The 40-pixel bar plus a 10-pixel gap.
            yPos += 50;

            // 2. Composer Box
            Panel composerBox = BuildComposerBox(pw);
            composerBox.Location = new Point(0, yPos);
            feedCenterContainer.Controls.Add(composerBox);
            yPos += composerBox.Height + 16;

            // 3. Posts List
            if (posts == null || posts.Count == 0)
            {
                Panel emptyPanel = new Panel
                {
                    Location = new Point(0, yPos),
                    Size = new Size(pw, 110),
                    BackColor = Color.White,
                    BorderStyle = BorderStyle.FixedSingle,
                    Padding = new Padding(20)
                };
                Label emptyTxt = new Label
                {
                    Text = Translate("noPosts", "Na vaší zdi zatím nejsou žádné vzkazy od rodiny.") + "\n" + Translate("writeFirstPost", "Napište první zprávu pro své blízké výše!"),
                    Font = new Font("Segoe UI", 13f, FontStyle.Italic),
                    ForeColor = Color.FromArgb(100, 116, 139),
                    TextAlign = ContentAlignment.MiddleCenter,
                    Dock = DockStyle.Fill
                };
                emptyPanel.Controls.Add(emptyTxt);
                feedCenterContainer.Controls.Add(emptyPanel);
                // The 110-pixel panel plus a 16-pixel gap.
                yPos += 126;
            }
            else
            {
                foreach (var post in posts)
                {
                    Panel postCard = BuildPostCard(post, pw);
                    postCard.Location = new Point(0, yPos);
                    feedCenterContainer.Controls.Add(postCard);
                    // Example: a composer of 180 and cards of 200 and 150 give yPos 50, then 246,
                    // 462 and 628.
                    yPos += postCard.Height + 16;
                }
            }

            // With yPos 628 the container is 668 high, leaving a 40-pixel bottom margin.
            feedCenterContainer.Height = yPos + 40;
            feedCenterContainer.ResumeLayout();
            // 688 for the example above, which covers the container's 16-pixel top offset plus its
            // height, so the last card can be scrolled fully into view.
            wallViewPanel!.AutoScrollMinSize = new Size(0, yPos + 60);
        }
    }
}
