/*
 * Data classes for users, posts, chat messages, link previews, contacts and reminders, each a set
 * of public lowercase properties. Most need no logic. PostItemData is the exception: it keeps
 * images and linkPreview as untyped objects and converts them only when asked. GetImagesList turns
 * whatever images holds into a list of non-empty trimmed strings and falls back to imageUrl.
 * GetLinkPreview copies a string-keyed dictionary into a LinkPreviewInfo, or returns null for
 * anything else.
 */
using System;
using System.Collections.Generic;

namespace MiviRia.Desktop
{
    public class UserProfile
    {
        public string id { get; set; }
        public string email { get; set; }
        public string name { get; set; }
        public string role { get; set; }
        public string phoneNumber { get; set; }
        public string token { get; set; }

        /// <summary>
        /// With this constructor every property, token included, starts as null, whereas the
        /// five-argument constructor sets token to an empty string.
        /// </summary>
        public UserProfile() { }
        public UserProfile(string id, string email, string name, string role, string phone)
        {
            this.id = id;
            this.email = email;
            this.name = name;
            this.role = role;
            this.phoneNumber = phone;
            this.token = "";
        }

        public UserProfile(string id, string email, string name, string role, string phone, string token)
        {
            this.id = id;
            this.email = email;
            this.name = name;
            this.role = role;
            this.phoneNumber = phone;
            this.token = token;
        }
    }

    public class PostItemData
    {
        public string id { get; set; }
        public string authorId { get; set; }
        public string authorName { get; set; }
        public string authorEmail { get; set; }
        public string targetSeniorEmail { get; set; }
        public string visibility { get; set; }
        public string content { get; set; }
        
        public string imageUrl { get; set; }
        /// <summary>
        /// Declared as object so it can hold either one string or a collection of values;
        /// GetImagesList handles both.
        /// </summary>
        public object images { get; set; }
        public string videoUrl { get; set; }
        public string videoThumbnail { get; set; }
        /// <summary>
        /// Only a Dictionary&lt;string, object&gt; here is read by GetLinkPreview; any other value
        /// yields no preview.
        /// </summary>
        public object linkPreview { get; set; }
        
        public bool isAnnouncement { get; set; }
        public long timestamp { get; set; }

        /// <summary>
        /// Extrahuje indexovací pole obrázků s podporou zpětné kompatibility
        /// </summary>
        public List<string> GetImagesList()
        {
            // Example: images ["a.jpg", " ", null, " b.jpg "] gives ["a.jpg", "b.jpg"]; images
            // "x.jpg" gives ["x.jpg"]; images null with imageUrl "y.jpg" gives ["y.jpg"].
            List<string> list = new List<string>();
            
            // A string is itself IEnumerable, so a bare string in images (the older form, one URL)
            // is taken whole as a single entry rather than one entry per character.
            if (this.images is System.Collections.IEnumerable images)
            {
                var enumerable = images is string ? new[] { images } : images;
                foreach (var item in enumerable)
                {
                    if (item != null)
                    {
                        // Non-string items, such as numbers, contribute their ToString text;
                        // entries that are blank after trimming are dropped.
                        string val = item.ToString().Trim();
                        if (!string.IsNullOrEmpty(val))
                        {
                            list.Add(val);
                        }
                    }
                }
            }
            
            // imageUrl is used only when images yielded nothing, and it is added untrimmed.
            if (list.Count == 0 && !string.IsNullOrEmpty(this.imageUrl))
            {
                list.Add(this.imageUrl);
            }
            
            return list;
        }

        /// <summary>
        /// Převede JSON dictionary do silně typovaného LinkPreviewInfo
        /// </summary>
        public LinkPreviewInfo GetLinkPreview()
        {
            // Null or any other type falls through to return null, so callers must check the
            // result before use.
            if (this.linkPreview is Dictionary<string, object> dict)
            {
                LinkPreviewInfo info = new LinkPreviewInfo();
                // A missing key or a null value leaves the matching property at its default: null
                // for strings, false for isYouTube.
                if (dict.ContainsKey("url") && dict["url"] != null) info.url = dict["url"].ToString();
                if (dict.ContainsKey("title") && dict["title"] != null) info.title = dict["title"].ToString();
                if (dict.ContainsKey("description") && dict["description"] != null) info.description = dict["description"].ToString();
                if (dict.ContainsKey("image") && dict["image"] != null) info.image = dict["image"].ToString();
                if (dict.ContainsKey("domain") && dict["domain"] != null) info.domain = dict["domain"].ToString();
                // Convert.ToBoolean accepts booleans, numbers (non-zero is true) and the strings
                // "True" or "False"; any other string throws a FormatException out of this method.
                if (dict.ContainsKey("isYouTube") && dict["isYouTube"] != null) info.isYouTube = Convert.ToBoolean(dict["isYouTube"]);
                if (dict.ContainsKey("youtubeId") && dict["youtubeId"] != null) info.youtubeId = dict["youtubeId"].ToString();
                return info;
            }
            return null;
        }
    }

    public class ChatMessageData
    {
        public string id { get; set; }
        public string senderId { get; set; }
        public string senderName { get; set; }
        public string senderEmail { get; set; }
        public string receiverId { get; set; }
        public string receiverName { get; set; }
        public string receiverEmail { get; set; }
        public string content { get; set; }
        public long timestamp { get; set; }
    }

    public class LinkPreviewInfo
    {
        public string url { get; set; }
        public string title { get; set; }
        public string description { get; set; }
        public string image { get; set; }
        public string domain { get; set; }
        public bool isYouTube { get; set; }
        public string youtubeId { get; set; }
    }

    public class ContactItemData
    {
        public string id { get; set; }
        public string name { get; set; }
        public string email { get; set; }
        public string role { get; set; }
        public string relationship { get; set; }
        public string phoneNumber { get; set; }
    }

    /// <summary>
    /// date and time are kept as two separate strings and are not parsed or checked here.
    /// </summary>
    public class ReminderItemData
    {
        public string id { get; set; }
        public string title { get; set; }
        public string description { get; set; }
        public string date { get; set; }
        public string time { get; set; }
        public string category { get; set; }
        public bool completed { get; set; }
        public string creatorName { get; set; }
        public string targetName { get; set; }
    }
}
