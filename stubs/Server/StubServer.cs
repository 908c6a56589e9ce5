// Stand-in for the two outside servers that MiviRia talks to: the "Bezpečná síť" sign-in service
// (under /sso, SignInService.cs) and the MiviRia portal with its API (under /, Portal.cs). One
// HttpListener on 127.0.0.1; all state lives in memory, seeded at start from seed.json beside
// this assembly.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Web;
using System.Web.Script.Serialization;

namespace MiviRia.Server
{
    public class StubServer : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly object sync = new object();
        internal readonly Seed Data;
        internal readonly SignInService SignIn;
        internal readonly Portal Portal;

        public string BaseUrl { get; }

        public StubServer(int port)
        {
            BaseUrl = "http://127.0.0.1:" + port;
            string seed = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "seed.json");
            Data = new JavaScriptSerializer().Deserialize<Seed>(File.ReadAllText(seed, Encoding.UTF8));
            SignIn = new SignInService(this);
            Portal = new Portal(this);
            listener.Prefixes.Add(BaseUrl + "/");
            // The games, which lie off the web app's origin, are reached under localhost.
            listener.Prefixes.Add("http://localhost:" + port + "/");
        }

        public void Start()
        {
            listener.Start();
            new Thread(Loop) { IsBackground = true }.Start();
        }

        public void Dispose()
        {
            listener.Close();
        }

        private void Loop()
        {
            while (true)
            {
                HttpListenerContext context;
                try { context = listener.GetContext(); }
                catch { return; }
                ThreadPool.QueueUserWorkItem(_ => Handle(new Call(context)));
            }
        }

        /// <summary>One request at a time touches the state.</summary>
        private void Handle(Call call)
        {
            try
            {
                string path = call.Request.Url.AbsolutePath;
                lock (sync)
                {
                    if (path.StartsWith("/sso/")) SignIn.Handle(call, path.Substring(4));
                    else Portal.Handle(call, path);
                }
            }
            catch (Exception ex)
            {
                try { call.Json(500, Call.Fail(ex.Message)); } catch { }
            }
            finally
            {
                try { call.Response.Close(); } catch { }
            }
        }

        /// <summary>A random token of the given number of bytes, Base64url without padding.</summary>
        internal static string RandomToken(int bytes)
        {
            byte[] buf = new byte[bytes];
            using (var rng = RandomNumberGenerator.Create()) rng.GetBytes(buf);
            return B64Url(buf);
        }

        internal static string B64Url(byte[] data)
        {
            return Convert.ToBase64String(data).TrimEnd('=').Replace('+', '-').Replace('/', '_');
        }
    }

    /// <summary>One HTTP exchange: what was asked, and the ways to answer it.</summary>
    internal class Call
    {
        public readonly HttpListenerRequest Request;
        public readonly HttpListenerResponse Response;
        private readonly NameValueCollection query;
        private string body;

        public Call(HttpListenerContext context)
        {
            Request = context.Request;
            Response = context.Response;
            query = HttpUtility.ParseQueryString(Request.Url.Query);
        }

        public string Method { get { return Request.HttpMethod; } }

        public string Query(string name) { return query[name]; }

        public string Body()
        {
            if (body == null)
                using (var reader = new StreamReader(Request.InputStream, Encoding.UTF8)) body = reader.ReadToEnd();
            return body;
        }

        public NameValueCollection Form() { return HttpUtility.ParseQueryString(Body()); }

        public Dictionary<string, object> JsonBody()
        {
            return new JavaScriptSerializer { MaxJsonLength = int.MaxValue }.Deserialize<Dictionary<string, object>>(Body()) ?? new Dictionary<string, object>();
        }

        /// <summary>The token of "Authorization: Bearer …", or null.</summary>
        public string Bearer()
        {
            string h = Request.Headers["Authorization"];
            return h != null && h.StartsWith("Bearer ") ? h.Substring(7).Trim() : null;
        }

        public static Dictionary<string, object> Fail(string error)
        {
            return new Dictionary<string, object> { { "success", false }, { "error", error } };
        }

        public void Json(int status, object value)
        {
            // Posts carry their photos as data URIs, so the serializer's length limit is lifted.
            Send(status, "application/json; charset=utf-8", new JavaScriptSerializer { MaxJsonLength = int.MaxValue }.Serialize(value));
        }

        public void Html(int status, string title, string bodyHtml)
        {
            Send(status, "text/html; charset=utf-8",
                "<!doctype html><html lang=\"cs\"><head><meta charset=\"utf-8\"><title>" + WebUtility.HtmlEncode(title) +
                "</title></head><body>" + bodyHtml + "</body></html>");
        }

        public void Redirect(string url)
        {
            Response.StatusCode = 302;
            Response.AddHeader("Location", url);
        }

        private void Send(int status, string contentType, string text)
        {
            Send(status, contentType, Encoding.UTF8.GetBytes(text));
        }

        public void Send(int status, string contentType, byte[] data)
        {
            Response.StatusCode = status;
            Response.ContentType = contentType;
            Response.ContentLength64 = data.Length;
            Response.OutputStream.Write(data, 0, data.Length);
        }
    }

    /// <summary>The contents of seed.json.</summary>
    internal class Seed
    {
        /// <summary>client_id values the sign-in service accepts.</summary>
        public List<string> clients = new List<string>();
        /// <summary>Sign-in accounts of Bezpečná síť.</summary>
        public List<Account> accounts = new List<Account>();
        /// <summary>MiviRia users of the portal, found by e-mail.</summary>
        public List<User> users = new List<User>();
        /// <summary>One row a direction: what friendEmail is to userEmail.</summary>
        public List<Friendship> friendships = new List<Friendship>();
        /// <summary>Messages between two users; minutesAgo sets their time at start.</summary>
        public List<Message> messages = new List<Message>();
        /// <summary>Who has blocked whom, and whether the blocked one has sent the one apology.</summary>
        public List<Block> blocks = new List<Block>();
        /// <summary>Calendar reminders; days (from today) sets their date at start.</summary>
        public List<Reminder> reminders = new List<Reminder>();
        /// <summary>Posts on the wall; minutesAgo sets their time, and an image path from / is made absolute, at start.</summary>
        public List<Post> posts = new List<Post>();
    }

    internal class Account
    {
        public string login, email, name, password;
    }

    internal class User
    {
        public string id, email, name, role, phoneNumber;
    }

    internal class Friendship
    {
        public string userEmail, friendEmail, relationship;
    }

    internal class Message
    {
        public string id, senderEmail, senderName, receiverEmail, content;
        /// <summary>Epoch milliseconds (UTC).</summary>
        public long timestamp;
        [ScriptIgnore] public int minutesAgo;
    }

    internal class Block
    {
        public string blockerEmail, blockedEmail;
        public bool apologySent;
    }

    internal class Reminder
    {
        /// <summary>date is yyyy-MM-dd; category LEKY, LEKAR, RODINA or OSTATNI; targetType PERSONAL, FAMILY or MEMBER.</summary>
        public string id, title, description, date, time, category, creatorName, targetName;
        public bool completed;
        [ScriptIgnore] public string creatorEmail, targetEmail, targetType;
        [ScriptIgnore] public int days;
    }

    internal class Post
    {
        public string id, authorId, authorName, authorEmail, content, imageUrl, videoUrl, visibility;
        public List<string> images = new List<string>();
        /// <summary>url, title, isYouTube… as the composer sends them, or null.</summary>
        public Dictionary<string, object> linkPreview;
        public bool isAnnouncement;
        /// <summary>Epoch milliseconds (UTC).</summary>
        public long timestamp;
        [ScriptIgnore] public int minutesAgo;
    }
}
