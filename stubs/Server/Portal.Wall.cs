// Stand-in for the MiviRia portal (continued): the wall and the calls around it – posts, reports
// to the administrators, translation, the SOS alert and the user's own profile. The pictures of
// the seeded posts are drawn here and served under /obrazky without a token, as the app loads them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;

namespace MiviRia.Server
{
    internal partial class Portal
    {
        /// <summary>The report categories and the prefixes of their ticket numbers.</summary>
        private static readonly Dictionary<string, string> TicketPrefixes = new Dictionary<string, string>
        {
            { "CHYBA", "CH" }, { "PROBLEM", "PR" }, { "SPAM", "SP" }, { "OBTEZOVANI", "OB" }, { "PODVOD", "PO" }, { "JINE", "JI" }
        };

        private readonly List<Dictionary<string, object>> reports = new List<Dictionary<string, object>>();
        private readonly List<Dictionary<string, object>> sosAlerts = new List<Dictionary<string, object>>();

        /// <summary>GET /api/posts: the user's own posts, those of everyone the user has a friendship with, and announcements; newest first.</summary>
        private void Posts(Call call, User user)
        {
            var friends = server.Data.friendships.Where(f => Same(f.userEmail, user.email)).Select(f => f.friendEmail).ToList();
            var data = server.Data.posts
                .Where(p => p.isAnnouncement || Same(p.authorEmail, user.email) || friends.Any(f => Same(f, p.authorEmail)))
                .OrderByDescending(p => p.timestamp).ToList();
            call.Json(200, new Dictionary<string, object> { { "data", data } });
        }

        /// <summary>POST /api/posts {content, visibility, isAnnouncement, images, imageUrl, linkPreview}; only an ADMIN may announce.</summary>
        private void CreatePost(Call call, User user)
        {
            var body = call.JsonBody();
            object content, visibility, announce, images, imageUrl, linkPreview;
            body.TryGetValue("content", out content);
            body.TryGetValue("visibility", out visibility);
            body.TryGetValue("isAnnouncement", out announce);
            body.TryGetValue("images", out images);
            body.TryGetValue("imageUrl", out imageUrl);
            body.TryGetValue("linkPreview", out linkPreview);
            var post = new Post
            {
                id = NewId("p"), authorId = user.id, authorName = user.name, authorEmail = user.email,
                content = (content as string ?? "").Trim(), visibility = visibility as string ?? "FAMILY",
                isAnnouncement = announce is bool && (bool)announce && user.role == "ADMIN",
                images = images is IEnumerable && !(images is string) ? ((IEnumerable)images).OfType<string>().ToList() : new List<string>(),
                imageUrl = imageUrl as string, linkPreview = linkPreview as Dictionary<string, object>, timestamp = Now()
            };
            if (post.content.Length == 0 && post.images.Count == 0)
            {
                call.Json(400, Call.Fail("Napište text vzkazu nebo přidejte fotky."));
                return;
            }
            server.Data.posts.Add(post);
            call.Json(200, new Dictionary<string, object> { { "success", true }, { "data", post } });
        }

        /// <summary>DELETE /api/posts?id=: the author, or a SENIOR, may delete a post.</summary>
        private void DeletePost(Call call, User user)
        {
            Post post = server.Data.posts.Find(p => p.id == call.Query("id"));
            if (post == null)
            {
                call.Json(404, Call.Fail("Vzkaz nebyl nalezen."));
                return;
            }
            if (!Same(post.authorEmail, user.email) && user.role != "SENIOR")
            {
                call.Json(403, Call.Fail("Tento vzkaz může smazat jen jeho autor."));
                return;
            }
            server.Data.posts.Remove(post);
            call.Json(200, new Dictionary<string, object> { { "success", true } });
        }

        /// <summary>POST /api/reports {category, description, …}: stored under a ticket number of the category's prefix and a running number.</summary>
        private void Report(Call call, User user)
        {
            var report = call.JsonBody();
            object category;
            string prefix;
            if (!report.TryGetValue("category", out category) || !TicketPrefixes.TryGetValue(category as string ?? "", out prefix))
            {
                call.Json(400, Call.Fail("Neznámý typ požadavku."));
                return;
            }
            string ticket = string.Format("{0}-{1:D4}", prefix, reports.Count + 1);
            report["ticketNumber"] = ticket;
            report["reporterEmail"] = user.email;
            reports.Add(report);
            call.Json(200, new Dictionary<string, object> { { "success", true }, { "ticketNumber", ticket } });
        }

        /// <summary>POST /api/translate {text, targetLang}. No machine translation here: the text comes back marked with the target language.</summary>
        private void Translate(Call call)
        {
            var body = call.JsonBody();
            object text, lang;
            body.TryGetValue("text", out text);
            body.TryGetValue("targetLang", out lang);
            call.Json(200, new Dictionary<string, object> { { "translatedText", "[" + (lang as string ?? "").ToUpperInvariant() + "] " + text } });
        }

        /// <summary>POST /api/sos {seniorName, message}: the alert is kept and sent as a message from the user to each of the user's family.</summary>
        private void Sos(Call call, User user)
        {
            var alert = call.JsonBody();
            alert["senderEmail"] = user.email;
            alert["timestamp"] = Now();
            sosAlerts.Add(alert);
            object message;
            alert.TryGetValue("message", out message);
            foreach (string email in Family(user))
            {
                User member = FindUser(email);
                if (member != null) Deliver(user, member, Convert.ToString(message));
            }
            call.Json(200, new Dictionary<string, object> { { "success", true } });
        }

        /// <summary>PATCH /api/auth/me {name, phoneNumber, password?}; a new password goes to the user's sign-in account.</summary>
        private void UpdateMe(Call call, User user)
        {
            var body = call.JsonBody();
            object name, phone, password;
            body.TryGetValue("name", out name);
            body.TryGetValue("phoneNumber", out phone);
            body.TryGetValue("password", out password);
            if (string.IsNullOrWhiteSpace(name as string))
            {
                call.Json(400, Call.Fail("Zadejte prosím své jméno."));
                return;
            }
            user.name = ((string)name).Trim();
            user.phoneNumber = (phone as string ?? "").Trim();
            Account account = server.Data.accounts.Find(a => Same(a.email, user.email));
            if (account != null && !string.IsNullOrEmpty(password as string)) account.password = (string)password;
            call.Json(200, new Dictionary<string, object> { { "success", true }, { "user", user } });
        }

        /// <summary>GET /obrazky/NAME.png: a drawn landscape with the picture's name on it.</summary>
        private void Picture(Call call, string file)
        {
            if (!file.EndsWith(".png"))
            {
                call.Json(404, Call.Fail("Nenalezeno."));
                return;
            }
            using (var bmp = new Bitmap(640, 420))
            using (var g = Graphics.FromImage(bmp))
            using (var ms = new MemoryStream())
            {
                // The sky's shade follows the name, so two pictures of a post differ.
                int shade = Math.Abs(file.GetHashCode()) % 120;
                g.Clear(Color.FromArgb(100 + shade / 2, 160 + shade / 3, 235));
                g.FillEllipse(Brushes.Gold, 470, 40, 90, 90);
                g.FillEllipse(Brushes.ForestGreen, -120, 250, 560, 300);
                g.FillEllipse(Brushes.SeaGreen, 260, 270, 520, 280);
                using (var font = new Font(FontFamily.GenericSansSerif, 22f, FontStyle.Bold))
                    g.DrawString(Path.GetFileNameWithoutExtension(file), font, Brushes.White, 24, 24);
                bmp.Save(ms, ImageFormat.Png);
                call.Send(200, "image/png", ms.ToArray());
            }
        }
    }
}
