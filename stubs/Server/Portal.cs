// Stand-in for the MiviRia portal: its API under /api, as the desktop app calls it. Signing in
// trades the sign-in service's tokens for a session token (POST /api/auth/sso/desktop); every
// other /api call carries that token as "Authorization: Bearer" and is refused with 401 without it.
// The wall's pictures (/obrazky/…) and the web app's pages (Portal.Pages.cs) are loaded without a token.
using System;
using System.Collections.Generic;
using System.Linq;

namespace MiviRia.Server
{
    internal partial class Portal
    {
        private readonly StubServer server;
        /// <summary>Session token → its user.</summary>
        private readonly Dictionary<string, User> sessions = new Dictionary<string, User>();
        private int lastId = 1000;

        public Portal(StubServer server)
        {
            this.server = server;
            long now = Now();
            foreach (Message m in server.Data.messages) m.timestamp = now - m.minutesAgo * 60000L;
            foreach (Reminder r in server.Data.reminders) r.date = DateTime.Today.AddDays(r.days).ToString("yyyy-MM-dd");
            foreach (Post p in server.Data.posts)
            {
                p.timestamp = now - p.minutesAgo * 60000L;
                if (p.imageUrl != null && p.imageUrl.StartsWith("/")) p.imageUrl = server.BaseUrl + p.imageUrl;
                p.images = p.images.Select(i => i.StartsWith("/") ? server.BaseUrl + i : i).ToList();
            }
        }

        public void Handle(Call call, string path)
        {
            if (path == "/api/auth/sso/desktop" && call.Method == "POST")
            {
                SignIn(call);
                return;
            }
            if (path.StartsWith("/obrazky/") && call.Method == "GET")
            {
                Picture(call, path.Substring(9));
                return;
            }
            if (Page(call, path)) return;
            if (path.StartsWith("/api/"))
            {
                User user;
                string token = call.Bearer();
                if (token == null || !sessions.TryGetValue(token, out user))
                {
                    call.Json(401, Call.Fail("Nejste přihlášeni."));
                    return;
                }
                switch (call.Method + " " + path)
                {
                    case "GET /api/friends": Friends(call, user); return;
                    case "GET /api/contacts": Contacts(call, user); return;
                    case "GET /api/messages": Messages(call, user); return;
                    case "POST /api/messages": SendMessage(call, user); return;
                    case "GET /api/blocks": Blocks(call, user); return;
                    case "GET /api/reminders": Reminders(call, user); return;
                    case "POST /api/reminders": SaveReminder(call, user); return;
                    case "DELETE /api/reminders": DeleteReminder(call, user); return;
                    case "GET /api/posts": Posts(call, user); return;
                    case "POST /api/posts": CreatePost(call, user); return;
                    case "DELETE /api/posts": DeletePost(call, user); return;
                    case "POST /api/reports": Report(call, user); return;
                    case "POST /api/translate": Translate(call); return;
                    case "POST /api/sos": Sos(call, user); return;
                    case "PATCH /api/auth/me": UpdateMe(call, user); return;
                }
            }
            call.Json(404, Call.Fail("Nenalezeno."));
        }

        private static long Now()
        {
            return (long)(DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalMilliseconds;
        }

        /// <summary>A new id with the given prefix: m for messages, r for reminders, p for posts.</summary>
        private string NewId(string prefix)
        {
            return prefix + (++lastId);
        }

        /// <summary>E-mails are compared without regard to case.</summary>
        private static bool Same(string a, string b)
        {
            return string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
        }

        private User FindUser(string email)
        {
            return server.Data.users.Find(u => Same(u.email, email));
        }

        /// <summary>The sign-in service's tokens for a session; the user is made on first sign-in.</summary>
        private void SignIn(Call call)
        {
            var body = call.JsonBody();
            object idToken, accessToken, nonce;
            body.TryGetValue("id_token", out idToken);
            body.TryGetValue("access_token", out accessToken);
            body.TryGetValue("nonce", out nonce);
            var claims = server.SignIn.CheckTokens(idToken as string, accessToken as string);
            if (claims == null || !(nonce is string) || !Equals(claims["nonce"], nonce))
            {
                call.Json(401, Call.Fail("Přihlášení přes Bezpečnou síť se nepodařilo ověřit."));
                return;
            }
            string email = (string)claims["email"];
            User user = FindUser(email);
            if (user == null)
            {
                user = new User { id = "u" + (server.Data.users.Count + 1), email = email, name = (string)claims["name"], role = "FAMILY", phoneNumber = "" };
                server.Data.users.Add(user);
            }
            string token = StubServer.RandomToken(32);
            sessions[token] = user;
            call.Json(200, new Dictionary<string, object> { { "success", true }, { "token", token }, { "user", user } });
        }
    }
}
