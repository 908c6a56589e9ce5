// Stand-in for the "Bezpečná síť" sign-in service (OpenID Connect, authorization code with PKCE),
// as far as the desktop app uses it: the discovery document, the authorize step with its login
// and registration pages, and the token endpoint. The id_token is a JWT signed with this
// stand-in's own key (HS256); the portal part checks it in the same process.
using System;
using System.Collections.Generic;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Web.Script.Serialization;

namespace MiviRia.Server
{
    internal class SignInService
    {
        private class AuthorizeRequest
        {
            public string Id, ClientId, RedirectUri, State, Nonce, Challenge, LoginHint;
            public bool Register;
        }

        private class Grant
        {
            public AuthorizeRequest Request;
            public Account Account;
        }

        private readonly StubServer server;
        private readonly byte[] key = new byte[32];
        private readonly Dictionary<string, AuthorizeRequest> requests = new Dictionary<string, AuthorizeRequest>();
        private readonly Dictionary<string, Grant> codes = new Dictionary<string, Grant>();
        /// <summary>access_token → the id_token issued with it.</summary>
        private readonly Dictionary<string, string> issued = new Dictionary<string, string>();

        public SignInService(StubServer server)
        {
            this.server = server;
            using (var rng = RandomNumberGenerator.Create()) rng.GetBytes(key);
        }

        private string Issuer { get { return server.BaseUrl + "/sso"; } }

        public void Handle(Call call, string path)
        {
            switch (path)
            {
                case "/.well-known/openid-configuration":
                    // This discovery document lists only the issuer and the two endpoints; OpenID
                    // Connect Discovery also requires fields such as jwks_uri,
                    // response_types_supported, subject_types_supported and
                    // id_token_signing_alg_values_supported, which this stub leaves out.
                    call.Json(200, new Dictionary<string, object>
                    {
                        { "issuer", Issuer },
                        { "authorization_endpoint", Issuer + "/authorize" },
                        { "token_endpoint", Issuer + "/token" }
                    });
                    return;
                case "/authorize": Authorize(call); return;
                case "/login":
                    if (call.Method == "POST") Login(call);
                    else ShowForm(call, Find(call.Query("request")), null, null);
                    return;
                case "/cancel": Cancel(call); return;
                case "/token": Token(call); return;
            }
            call.Html(404, "Bezpečná síť", "<p>Stránka nenalezena.</p>");
        }

        private void Authorize(Call call)
        {
            Uri redirect;
            string error = null;
            if (!server.Data.clients.Contains(call.Query("client_id") ?? ""))
                error = "Neznámá aplikace (client_id).";
            else if (call.Query("response_type") != "code")
                error = "Podporováno je jen response_type=code.";
            else if (!Uri.TryCreate(call.Query("redirect_uri") ?? "", UriKind.Absolute, out redirect) || redirect.Scheme != "http" || !redirect.IsLoopback)
                error = "Návratová adresa musí být http na tomto počítači.";
            else if (call.Query("code_challenge_method") != "S256" || string.IsNullOrEmpty(call.Query("code_challenge")))
                error = "Chybí code_challenge s metodou S256.";
            if (error != null)
            {
                call.Html(400, "Bezpečná síť – chyba", "<h1>Přihlášení nelze zahájit</h1><p>" + WebUtility.HtmlEncode(error) + "</p>");
                return;
            }
            var request = new AuthorizeRequest
            {
                Id = StubServer.RandomToken(16),
                ClientId = call.Query("client_id"),
                RedirectUri = call.Query("redirect_uri"),
                State = call.Query("state"),
                Nonce = call.Query("nonce"),
                Challenge = call.Query("code_challenge"),
                LoginHint = call.Query("login_hint"),
                Register = call.Query("prompt") == "create"
            };
            requests[request.Id] = request;
            call.Redirect(Issuer + "/login?request=" + request.Id);
        }

        private AuthorizeRequest Find(string id)
        {
            AuthorizeRequest request;
            return id != null && requests.TryGetValue(id, out request) ? request : null;
        }

        /// <summary>The login form, or the registration form for prompt=create.</summary>
        private void ShowForm(Call call, AuthorizeRequest request, string message, string login)
        {
            if (request == null)
            {
                call.Html(400, "Bezpečná síť – chyba", "<p>Přihlášení vypršelo. Zavřete okno a zkuste to znovu.</p>");
                return;
            }
            var html = new StringBuilder("<h1>Bezpečná síť</h1>");
            if (message != null) html.Append("<p><strong>").Append(WebUtility.HtmlEncode(message)).Append("</strong></p>");
            html.Append("<form method=\"post\" action=\"").Append(Issuer).Append("/login\">")
                .Append("<input type=\"hidden\" name=\"request\" value=\"").Append(request.Id).Append("\">");
            if (request.Register)
                html.Append("<p>Jméno a příjmení</p><input type=\"text\" name=\"name\">")
                    .Append("<p>E-mail</p><input type=\"email\" name=\"email\">")
                    .Append("<p>Heslo</p><input type=\"password\" name=\"password\">")
                    .Append("<button type=\"submit\">Založit účet</button>");
            else
                html.Append("<p>Jméno nebo e-mail</p><input type=\"text\" name=\"login\" value=\"")
                    .Append(WebUtility.HtmlEncode(login ?? request.LoginHint ?? "")).Append("\">")
                    .Append("<p>Heslo</p><input type=\"password\" name=\"password\">")
                    .Append("<button type=\"submit\">Přihlásit</button>");
            html.Append("</form><p><a href=\"").Append(Issuer).Append("/cancel?request=").Append(request.Id).Append("\">Zrušit</a></p>");
            call.Html(200, request.Register ? "Bezpečná síť – nový účet" : "Bezpečná síť – přihlášení", html.ToString());
        }

        private Account FindAccount(string login)
        {
            return server.Data.accounts.Find(a =>
                string.Equals(a.login, login, StringComparison.OrdinalIgnoreCase) ||
                string.Equals(a.email, login, StringComparison.OrdinalIgnoreCase));
        }

        private void Login(Call call)
        {
            var form = call.Form();
            AuthorizeRequest request = Find(form["request"]);
            if (request == null) { ShowForm(call, null, null, null); return; }
            string password = form["password"] ?? "";
            Account account;
            if (request.Register)
            {
                string name = (form["name"] ?? "").Trim(), email = (form["email"] ?? "").Trim();
                if (name.Length == 0 || !email.Contains("@") || password.Length == 0)
                {
                    ShowForm(call, request, "Vyplňte jméno, e-mail a heslo.", null);
                    return;
                }
                if (FindAccount(email) != null)
                {
                    ShowForm(call, request, "Účet s tímto e-mailem už existuje.", null);
                    return;
                }
                account = new Account { login = email, email = email, name = name, password = password };
                server.Data.accounts.Add(account);
            }
            else
            {
                account = FindAccount((form["login"] ?? "").Trim());
                if (account == null || account.password != password)
                {
                    ShowForm(call, request, "Nesprávné jméno nebo heslo.", form["login"]);
                    return;
                }
            }
            requests.Remove(request.Id);
            string code = StubServer.RandomToken(24);
            codes[code] = new Grant { Request = request, Account = account };
            call.Redirect(request.RedirectUri + "?code=" + code + "&state=" + Uri.EscapeDataString(request.State ?? ""));
        }

        private void Cancel(Call call)
        {
            AuthorizeRequest request = Find(call.Query("request"));
            if (request == null) { ShowForm(call, null, null, null); return; }
            requests.Remove(request.Id);
            call.Redirect(request.RedirectUri + "?error=access_denied&error_description=" +
                Uri.EscapeDataString("Uživatel přihlášení zrušil.") + "&state=" + Uri.EscapeDataString(request.State ?? ""));
        }

        private void Token(Call call)
        {
            var form = call.Form();
            string code = form["code"] ?? "";
            Grant grant;
            if (call.Method != "POST" || form["grant_type"] != "authorization_code" || !codes.TryGetValue(code, out grant))
            {
                call.Json(400, new Dictionary<string, object> { { "error", "invalid_grant" } });
                return;
            }
            // A code is good for one exchange only.
            codes.Remove(code);
            string challenge;
            using (var sha = SHA256.Create())
                challenge = StubServer.B64Url(sha.ComputeHash(Encoding.ASCII.GetBytes(form["code_verifier"] ?? "")));
            if (form["redirect_uri"] != grant.Request.RedirectUri || form["client_id"] != grant.Request.ClientId || challenge != grant.Request.Challenge)
            {
                call.Json(400, new Dictionary<string, object> { { "error", "invalid_grant" } });
                return;
            }
            long now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            string idToken = Sign(new Dictionary<string, object>
            {
                { "iss", Issuer },
                { "aud", grant.Request.ClientId },
                { "sub", grant.Account.login },
                { "email", grant.Account.email },
                { "name", grant.Account.name },
                { "nonce", grant.Request.Nonce },
                { "iat", now },
                { "exp", now + 3600 }
            });
            string accessToken = StubServer.RandomToken(32);
            issued[accessToken] = idToken;
            call.Json(200, new Dictionary<string, object>
            {
                { "access_token", accessToken },
                { "id_token", idToken },
                { "token_type", "Bearer" },
                { "expires_in", 3600 }
            });
        }

        /// <summary>
        /// The HS256 key is random bytes made when the service starts, unlike OpenID Connect, where
        /// HS256 tokens are keyed with the client's client_secret, so only this process can check
        /// the signature.
        /// </summary>
        private string Sign(Dictionary<string, object> claims)
        {
            var json = new JavaScriptSerializer();
            string content = StubServer.B64Url(Encoding.UTF8.GetBytes("{\"alg\":\"HS256\",\"typ\":\"JWT\"}")) + "." +
                             StubServer.B64Url(Encoding.UTF8.GetBytes(json.Serialize(claims)));
            using (var hmac = new HMACSHA256(key))
                return content + "." + StubServer.B64Url(hmac.ComputeHash(Encoding.ASCII.GetBytes(content)));
        }

        /// <summary>
        /// The id_token's claims when both tokens were issued together here and the token has not
        /// expired; otherwise null.
        /// </summary>
        public Dictionary<string, object> CheckTokens(string idToken, string accessToken)
        {
            string expected;
            if (idToken == null || accessToken == null || !issued.TryGetValue(accessToken, out expected) || expected != idToken)
                return null;
            string payload = idToken.Split('.')[1].Replace('-', '+').Replace('_', '/');
            payload += new string('=', (4 - payload.Length % 4) % 4);
            var claims = new JavaScriptSerializer().Deserialize<Dictionary<string, object>>(Encoding.UTF8.GetString(Convert.FromBase64String(payload)));
            return Convert.ToInt64(claims["exp"]) > DateTimeOffset.UtcNow.ToUnixTimeSeconds() ? claims : null;
        }
    }
}
