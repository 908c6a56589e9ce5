/*
 * Builds the chat thread and the contacts screen of the main form from JSON fetched from the
 * backend, recreating the WinForms controls from scratch on each load. LoadChatMessages fetches
 * one partner's messages, skips the rebuild when a fingerprint of the reply and the translation
 * count is unchanged, and stacks one absolutely positioned bubble per message using a running Y
 * offset. Per-message translations live in messageTranslations, keyed by message id; a bubble's
 * button adds or removes an entry through TranslateText, then clears the stored fingerprint and
 * reloads the thread. ShowContactsView replaces the main content with one card per contact from
 * FetchContacts, which falls back from the friends endpoint to the general contacts endpoint and
 * then to a fixed demo list. A card's button sets activeChatFriend, switches to the messages tab
 * and loads that thread scrolled to the bottom.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Web.Script.Serialization;
using System.Windows.Forms;
using Microsoft.Web.WebView2.WinForms;
using Microsoft.Web.WebView2.Core;

namespace MiviRia.Desktop
{
    public partial class MainForm : Form
    {
        /// <summary>
        /// Rebuilds chatStreamContainer for one conversation. With scrollBottom true it always
        /// rebuilds and then scrolls to the end; with false it rebuilds only when the fingerprint
        /// differs and leaves the scroll offset alone. Nothing happens without a live container, a
        /// partner email and a signed-in user, and any exception ends the load silently.
        /// </summary>
        private void LoadChatMessages(string friendEmail, bool scrollBottom)
        {
            if (chatStreamContainer == null || chatStreamContainer.IsDisposed) return;
            if (string.IsNullOrEmpty(friendEmail) || currentUser == null) return;

            try
            {
                // The partner email is escaped, so characters such as + or & in an address cannot
                // break the query string.
                string endpoint = $"/api/messages?partnerEmail={Uri.EscapeDataString(friendEmail)}";
                string replyJson = FetchApiJson(endpoint);
                if (string.IsNullOrEmpty(replyJson)) return;

                // Anti-flicker check: Only rebuild controls if message payload has changed
                string currentHash = friendEmail + "_" + replyJson.Length + "_" + replyJson.GetHashCode() + "_" + messageTranslations.Count;
                if (!scrollBottom && currentHash == lastChatJsonHash) return;
                // The fingerprint is stored before parsing, so a reply that fails further down is
                // not redrawn by a non-scrolling call until the reply or the translation count
                // changes.
                lastChatJsonHash = currentHash;

                JavaScriptSerializer serializer = new JavaScriptSerializer();
                var response = serializer.Deserialize<Dictionary<string, object>>(replyJson);
                // Only a reply with success true and a messages key is drawn; otherwise the
                // bubbles already on screen stay as they are.
                if (response != null && response.ContainsKey("success") && Convert.ToBoolean(response["success"]) && response.ContainsKey("messages"))
                {
                    var msgObj = response["messages"];
                    if (msgObj is IEnumerable enumerable)
                    {
                        // Layout stays suspended until ResumeLayout after the last bubble, so
                        // adding many controls does not trigger a relayout for each one.
                        chatStreamContainer.SuspendLayout();
                        // The previous bubbles are cleared, so the thread is always rebuilt from
                        // an empty container.
                        DisposeChildren(chatStreamContainer);

                        // The 420 px floor keeps the bubble arithmetic usable when the container
                        // is narrow or not yet laid out, such as at width 0.
                        int containerWidth = Math.Max(420, chatStreamContainer.Width);
                        int currentY = 10;
                        int count = 0;

                        // Messages are drawn top to bottom in the order the server returns them.
                        foreach (var item in enumerable)
                        {
                            // Items that are not objects are skipped and not counted, so they take
                            // no position key and do not prevent the empty-thread placeholder.
                            if (item is Dictionary<string, object> msgDict)
                            {
                                count++;
                                // A message without an id gets a key from its position, such as
                                // msg_3. A translation stored under that key follows whichever
                                // message sits at that position on the next load. A null field
                                // reads as empty and a timestamp that is not a number as 0, so one
                                // bad message cannot stop the rebuild halfway.
                                string msgId = msgDict.ContainsKey("id") && msgDict["id"] != null ? msgDict["id"].ToString() : $"msg_{count}";
                                string senderEmail = msgDict.ContainsKey("senderEmail") ? Convert.ToString(msgDict["senderEmail"]) : "";
                                string senderName = msgDict.ContainsKey("senderName") ? Convert.ToString(msgDict["senderName"]) : "";
                                string content = msgDict.ContainsKey("content") ? Convert.ToString(msgDict["content"]) : "";
                                long timeVal = 0;
                                // Only a FormatException is absorbed here; any other conversion
                                // failure reaches the outer catch and ends the whole load.
                                try { if (msgDict.ContainsKey("timestamp")) timeVal = Convert.ToInt64(msgDict["timestamp"]); } catch (FormatException) { }

                                // This case-insensitive match decides the bubble's side, its
                                // colours, its border and whether the header shows the "me" label
                                // or the sender's name.
                                bool isMe = string.Equals(senderEmail, currentUser.email, StringComparison.OrdinalIgnoreCase);

                                // Responsive bubble bounds
                                int bubbleWidth = Math.Min(620, Math.Max(320, (int)(containerWidth * 0.72)));
                                // The width is 72% of the container, clamped to 320–620. A 420 px
                                // container gives 302, which is raised to 320; a 1000 px container
                                // gives 720, which is cut to 620. Taking off 28 leaves 14 px on
                                // each side, matching the x offset of 14 used by every inner
                                // control.
                                int innerTextWidth = bubbleWidth - 28;

                                Panel bubble = new Panel
                                {
                                    Width = bubbleWidth,
                                    BackColor = isMe ? Color.FromArgb(37, 99, 235) : Color.White,
                                    BorderStyle = isMe ? BorderStyle.None : BorderStyle.FixedSingle,
                                    Padding = new Padding(12)
                                };

                                // innerHeight is the running Y inside the bubble. Each block is
                                // placed at it and then advances it, and the bubble's final height
                                // is taken from it.
                                int innerHeight = 10;
                                
                                // Header (Name & Time)
                                Label lblHeader = new Label
                                {
                                    Text = (isMe ? Translate("meLabel", "Já") : senderName) + " • " + FormatTimestamp(timeVal),
                                    Font = new Font("Segoe UI", 9f, FontStyle.Bold),
                                    ForeColor = isMe ? Color.FromArgb(224, 231, 255) : Color.FromArgb(22, 101, 52),
                                    Location = new Point(14, innerHeight),
                                    AutoSize = true
                                };
                                bubble.Controls.Add(lblHeader);
                                innerHeight += 22;

                                // Original Text Content
                                Label lblContent = new Label
                                {
                                    Text = content,
                                    Font = new Font("Segoe UI", 12f * currentFontScale, FontStyle.Regular),
                                    ForeColor = isMe ? Color.White : Color.FromArgb(30, 41, 59),
                                    Location = new Point(14, innerHeight),
                                    Size = new Size(innerTextWidth, 0),
                                    MaximumSize = new Size(innerTextWidth, 0)
                                };
                                // The label is as tall as its text wrapped to the bubble's width.
                                lblContent.Height = lblContent.GetPreferredSize(new Size(innerTextWidth, 0)).Height;
                                bubble.Controls.Add(lblContent);
                                // At least 26 px are reserved even for a short or empty text, plus
                                // an 8 px gap. For example, a 40 px label moves innerHeight from
                                // 32 to 80.
                                innerHeight += Math.Max(26, lblContent.Height) + 8;

                                // Inline Translation display (Beautiful highlighted section)
                                if (messageTranslations.ContainsKey(msgId))
                                {
                                    string translatedText = messageTranslations[msgId];
                                    
                                    // The panel starts at height 0 and gets its real height only
                                    // after its body label has been measured.
                                    Panel transPanel = new Panel
                                    {
                                        Location = new Point(14, innerHeight),
                                        Size = new Size(innerTextWidth, 0),
                                        BackColor = isMe ? Color.FromArgb(29, 78, 216) : Color.FromArgb(236, 253, 245),
                                        BorderStyle = BorderStyle.FixedSingle,
                                        Padding = new Padding(8)
                                    };

                                    Label lblTransTitle = new Label
                                    {
                                        Text = "🌐 PŘELOŽENO DO " + userPreferredLang.ToUpper() + ":",
                                        Font = new Font("Segoe UI", 8f, FontStyle.Bold),
                                        ForeColor = isMe ? Color.FromArgb(191, 219, 254) : Color.FromArgb(4, 120, 87),
                                        Dock = DockStyle.Top,
                                        Height = 16
                                    };

                                    Label lblTransBody = new Label
                                    {
                                        Text = translatedText,
                                        Font = new Font("Segoe UI", 11f * currentFontScale, FontStyle.Italic),
                                        ForeColor = isMe ? Color.White : Color.FromArgb(6, 78, 59),
                                        Dock = DockStyle.Top
                                    };
                                    // The body is as tall as its text wrapped inside the panel's
                                    // 8 px padding and 1 px border on each side.
                                    lblTransBody.Height = lblTransBody.GetPreferredSize(new Size(innerTextWidth - 18, 0)).Height;

                                    // Controls docked Top that are added later sit above earlier
                                    // ones, so adding the body first puts the title on top.
                                    transPanel.Controls.Add(lblTransBody);
                                    transPanel.Controls.Add(lblTransTitle);
                                    // The 34 px covers the 16 px title row plus the panel's
                                    // padding (2 x 8) and border (2 x 1) around the body text.
                                    transPanel.Height = lblTransBody.Height + 34;
                                    
                                    bubble.Controls.Add(transPanel);
                                    // The next block starts 8 px below the translation panel.
                                    innerHeight += transPanel.Height + 8;
                                }

                                // Click-to-translate button
                                Button btnTrans = new Button
                                {
                                    Text = messageTranslations.ContainsKey(msgId) ? "🌐 " + Translate("hideTranslation", "Skrýt překlad") : "🌐 " + Translate("translateBtn", "Přeložit"),
                                    UseMnemonic = false,
                                    Font = new Font("Segoe UI", 8.5f, FontStyle.Bold),
                                    ForeColor = isMe ? Color.FromArgb(191, 219, 254) : Color.FromArgb(37, 99, 235),
                                    BackColor = Color.Transparent,
                                    FlatStyle = FlatStyle.Flat,
                                    Size = new Size(130, 24),
                                    Location = new Point(14, innerHeight),
                                    Cursor = Cursors.Hand
                                };
                                // A flat style with no border makes the button look like a text
                                // link inside the bubble.
                                btnTrans.FlatAppearance.BorderSize = 0;

                                // Click Action
                                // The handler captures friendEmail, msgId and content
                                // from this pass. A later rebuild creates new buttons with new
                                // closures, so each button only ever acts on its own message.
                                btnTrans.Click += (s, e) =>
                                {
                                    // If a translation is already shown, the click hides it.
                                    // Otherwise the click fetches one.
                                    if (messageTranslations.ContainsKey(msgId))
                                    {
                                        messageTranslations.Remove(msgId);
                                    }
                                    else
                                    {
                                        btnTrans.Text = Translate("translatingTag", "Překládám...");
                                        // TranslateText runs synchronously on the UI thread, so
                                        // the pending events are processed first to let the
                                        // "translating" text paint before the request blocks.
                                        Application.DoEvents();
                                        
                                        // Call auto-translation using preferred language
                                        messageTranslations[msgId] = TranslateText(content, userPreferredLang);
                                    }
                                    // Force reload chat to paint inline translation
                                    lastChatJsonHash = "";
                                    // The reload uses scrollBottom false, so the view is not
                                    // jumped to the end. It disposes this button and creates a
                                    // fresh one that shows the new state.
                                    LoadChatMessages(friendEmail, false);
                                };
                                bubble.Controls.Add(btnTrans);
                                // This reserves the button's 24 px plus a 4 px gap.
                                innerHeight += 28;

                                // The extra 6 px is a bottom margin below the button.
                                bubble.Height = innerHeight + 6;

                                // Position: Left for others, Right for me
                                if (isMe)
                                {
                                    // Own messages are right-aligned. With a 1000 px container and
                                    // a 620 px bubble, x is 1000 − 620 − 14 = 366.
                                    bubble.Location = new Point(containerWidth - bubbleWidth - 14, currentY);
                                }
                                else
                                {
                                    bubble.Location = new Point(14, currentY);
                                }

                                chatStreamContainer.Controls.Add(bubble);
                                // Each bubble is followed by a 14 px gap before the next one.
                                currentY += bubble.Height + 14;
                            }
                        }

                        // The placeholder appears when no message objects were drawn. It shows
                        // activeChatFriend's name, which the contacts card sets before loading.
                        if (count == 0)
                        {
                            Panel emptyPanel = new Panel
                            {
                                Location = new Point(14, 20),
                                Size = new Size(containerWidth - 28, 140),
                                BackColor = Color.White,
                                BorderStyle = BorderStyle.FixedSingle,
                                Padding = new Padding(20)
                            };
                            Label lblEmpty = new Label
                            {
                                Text = "💬 " + Translate("noConversations", "Zatím nemáte žádné zprávy.") + "\n\n" + (activeChatFriend != null ? activeChatFriend.name : ""),
                                Font = new Font("Segoe UI", 12f),
                                ForeColor = Color.FromArgb(100, 116, 139),
                                TextAlign = ContentAlignment.MiddleCenter,
                                Dock = DockStyle.Fill
                            };
                            emptyPanel.Controls.Add(lblEmpty);
                            chatStreamContainer.Controls.Add(emptyPanel);
                            // The 160 px covers the placeholder's 20 px offset plus its 140 px
                            // height.
                            currentY += 160;
                        }

                        // The container is sized to the stacked content plus 40 px, so the
                        // scrolling parent can reach the last bubble. For example, two 100 px
                        // bubbles give 10 + 114 + 114 + 40 = 278.
                        chatStreamContainer.Height = currentY + 40;
                        chatStreamContainer.ResumeLayout();

                        // Anchor exactly to bottom on update
                        if (scrollBottom && chatMessagesPanel != null)
                        {
                            // Asking for the full container height scrolls as far down as the
                            // panel allows, since WinForms clamps the position to its scroll
                            // range.
                            chatMessagesPanel.AutoScrollPosition = new Point(0, chatStreamContainer.Height);
                        }
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Returns the backend's translation of text into targetLang. An empty input gives "", and
        /// any failure or missing field gives back the original text. The click handler stores
        /// whatever comes back, so a failure shows the untranslated text in the translation panel.
        /// </summary>
        private string TranslateText(string text, string targetLang)
        {
            if (string.IsNullOrEmpty(text)) return "";
            try
            {
                // Call our dedicated backend translation API route safely
                string reqJson = $"{{\"text\":\"{EscapeJson(text)}\",\"targetLang\":\"{EscapeJson(targetLang)}\"}}";
                string response = PostApiJson("/api/translate", reqJson);
                JavaScriptSerializer serializer = new JavaScriptSerializer();
                var dict = serializer.Deserialize<Dictionary<string, object>>(response);
                if (dict != null && dict.ContainsKey("translatedText"))
                {
                    // A null translatedText makes ToString throw; the catch then falls through to
                    // returning the original text.
                    return dict["translatedText"].ToString();
                }
            }
            catch { }
            return text;
        }

        /// <summary>
        /// Mounts the contacts page into mainContent with a header above a wrapping flow of
        /// fixed-size cards, one per contact from FetchContacts.
        /// </summary>
        private void ShowContactsView()
        {
            // Replacing the whole view disposes the previous one, so calling this again rebuilds
            // the cards from a fresh fetch.
            DisposeChildren(mainContent);

            // The wrapper scrolls, while the flow inside it only grows, so a long contact list
            // scrolls as one page.
            Panel contactsWrapper = new Panel { Dock = DockStyle.Fill, AutoScroll = true, Padding = new Padding(30, 20, 30, 40) };
            
            Panel headerPane = new Panel { Dock = DockStyle.Top, Height = 50 };
            Label lblTitle = new Label
            {
                Text = "👥 " + Translate("navFriends", "Rodina a přátelé"),
                Font = new Font("Segoe UI", 17f, FontStyle.Bold),
                ForeColor = Color.FromArgb(30, 58, 138),
                Location = new Point(0, 8),
                AutoSize = true
            };
            headerPane.Controls.Add(lblTitle);

            // contactsFlow is kept in a field. It grows and shrinks with its cards, and
            // WrapContents lets the cards form several columns when the width allows.
            contactsFlow = new FlowLayoutPanel
            {
                Dock = DockStyle.Top,
                AutoSize = true,
                AutoSizeMode = AutoSizeMode.GrowAndShrink,
                WrapContents = true,
                Padding = new Padding(0, 14, 0, 30)
            };

            contactsWrapper.Controls.Add(contactsFlow);
            // The header is added after the flow, so as a Top-docked control it sits above the
            // cards.
            contactsWrapper.Controls.Add(headerPane);
            mainContent.Controls.Add(contactsWrapper);

            // The cards are added after the empty view is already mounted in mainContent.
            var friends = FetchContacts();
            foreach (var c in friends)
            {
                Panel cCard = new Panel
                {
                    Size = new Size(520, 115),
                    BackColor = Color.White,
                    BorderStyle = BorderStyle.FixedSingle,
                    Margin = new Padding(10),
                    Padding = new Padding(14)
                };

                Label lblName = new Label
                {
                    Text = c.name,
                    Font = new Font("Segoe UI", 13f, FontStyle.Bold),
                    ForeColor = Color.FromArgb(30, 58, 138),
                    Location = new Point(14, 10),
                    AutoSize = true
                };

                // Localize relationship types instantly
                string rawRel = string.IsNullOrEmpty(c.relationship) ? c.role : c.relationship;
                // The relationship falls back to the role. Contacts from the friends endpoint
                // carry no role, so if their relationship is empty as well, a null value is passed
                // on.
                string locRel = GetLocalizedRelationship(rawRel);

                Label lblRelation = new Label
                {
                    Text = locRel,
                    Font = new Font("Segoe UI", 9.5f, FontStyle.Bold),
                    ForeColor = Color.FromArgb(22, 101, 52),
                    Location = new Point(14, 36),
                    AutoSize = true
                };

                // Without a phone number the line shows only the email, which is always the case
                // for contacts from the friends endpoint.
                Label lblPhone = new Label
                {
                    Text = string.IsNullOrEmpty(c.phoneNumber) ? c.email : "📞 " + c.phoneNumber + " (" + c.email + ")",
                    Font = new Font("Segoe UI", 9f),
                    ForeColor = Color.FromArgb(71, 85, 105),
                    Location = new Point(14, 62),
                    AutoSize = true
                };

                // At x 360 and 140 px wide, the button ends at 500, inside the 520 px card.
                Button btnChat = new Button
                {
                    Text = "💬 " + Translate("writeMessage", "Napsat zprávu"),
                    UseMnemonic = false,
                    Font = new Font("Segoe UI", 10f, FontStyle.Bold),
                    BackColor = Color.FromArgb(59, 130, 246),
                    ForeColor = Color.White,
                    FlatStyle = FlatStyle.Flat,
                    Size = new Size(140, 36),
                    Location = new Point(360, 20),
                    Cursor = Cursors.Hand
                };
                btnChat.FlatAppearance.BorderSize = 0;
                btnChat.Click += (s, e) =>
                {
                    // This is set before switching, so the messages view selects this contact
                    // (title, thread and block banner) and the empty-thread placeholder reads its
                    // name.
                    activeChatFriend = c;
                    SwitchTab("messages");
                    LoadChatMessages(c.email, true);
                };

                cCard.Controls.Add(btnChat);
                cCard.Controls.Add(lblPhone);
                cCard.Controls.Add(lblRelation);
                cCard.Controls.Add(lblName);

                contactsFlow.Controls.Add(cCard);
            }
        }

        /// <summary>
        /// Returns contacts from the first source that yields any: the user's friends, then the
        /// general contact list, then a fixed demo list. The list is never null, and every source
        /// leaves out the current user.
        /// </summary>
        private List<ContactItemData> FetchContacts()
        {
            var list = new List<ContactItemData>();
            // The friends endpoint is queried only when the signed-in user has an id.
            if (currentUser != null && !string.IsNullOrEmpty(currentUser.id))
            {
                try
                {
                    string friendsResponse = FetchApiJson($"/api/friends?userId={Uri.EscapeDataString(currentUser.id)}");
                    JavaScriptSerializer serializer = new JavaScriptSerializer();
                    var result = serializer.Deserialize<Dictionary<string, object>>(friendsResponse);
                    if (result != null && result.ContainsKey("friends") && result["friends"] is IEnumerable friends)
                    {
                        foreach (var item in friends)
                        {
                            if (item is Dictionary<string, object> d)
                            {
                                // A null friendEmail makes ToString throw into the catch below.
                                // Contacts already added are kept and the rest of that reply is
                                // dropped.
                                string email = d.ContainsKey("friendEmail") ? d["friendEmail"].ToString() : "";

                                // This fixed service address is skipped here and in the fallback
                                // source.
                                if (email.Equals("info@service-desk.example", StringComparison.OrdinalIgnoreCase)) continue;

                                var c = new ContactItemData();
                                if (d.ContainsKey("id")) c.id = d["id"].ToString();
                                if (d.ContainsKey("friendName")) c.name = d["friendName"].ToString();
                                c.email = email;
                                if (d.ContainsKey("relationship")) c.relationship = d["relationship"].ToString();
                                
                                // Secondary guard check
                                if (!string.IsNullOrEmpty(c.email) && !c.email.Equals(currentUser.email, StringComparison.OrdinalIgnoreCase))
                                {
                                    list.Add(c);
                                }
                            }
                        }
                    }
                }
                catch { }
            }

            // The general contact list is consulted only when the friends endpoint yielded
            // nothing.
            if (list.Count == 0)
            {
                try
                {
                    string adminContactsResponse = FetchApiJson("/api/contacts");
                    JavaScriptSerializer serializer = new JavaScriptSerializer();
                    var result = serializer.Deserialize<Dictionary<string, object>>(adminContactsResponse);
                    if (result != null && result.ContainsKey("data") && result["data"] is IEnumerable data)
                    {
                        foreach (var item in data)
                        {
                            if (item is Dictionary<string, object> d)
                            {
                                string email = d.ContainsKey("email") ? d["email"].ToString() : "";
                                string role = d.ContainsKey("role") ? d["role"].ToString() : "";

                                if (email.Equals("info@service-desk.example", StringComparison.OrdinalIgnoreCase)) continue;
                                // Accounts with the ADMIN role, in any letter case, never appear
                                // as contacts.
                                if (role.Equals("ADMIN", StringComparison.OrdinalIgnoreCase)) continue;

                                var c = new ContactItemData();
                                if (d.ContainsKey("id")) c.id = d["id"].ToString();
                                if (d.ContainsKey("name")) c.name = d["name"].ToString();
                                c.email = email;
                                c.role = role;
                                if (d.ContainsKey("relationship")) c.relationship = d["relationship"].ToString();
                                if (d.ContainsKey("phoneNumber")) c.phoneNumber = d["phoneNumber"].ToString();

                                // Without a signed-in user no entry passes this check, so the demo
                                // list is used.
                                if (!string.IsNullOrEmpty(c.email) && currentUser != null && !c.email.Equals(currentUser.email, StringComparison.OrdinalIgnoreCase))
                                {
                                    list.Add(c);
                                }
                            }
                        }
                    }
                }
                catch { }
            }

            // Demo contacts when nothing could be loaded
            if (list.Count == 0)
            {
                // The email is lowercased so that it matches the lowercase demo addresses
                // regardless of case. With no user all five demo contacts are returned; a user
                // whose address is one of them gets the other four.
                string myEmail = currentUser != null ? currentUser.email.ToLowerInvariant() : "";
                if (myEmail != "babicka@family-demo.example")
                {
                    list.Add(new ContactItemData { name = "Babička Eva Kovářová", email = "babicka@family-demo.example", role = "SENIOR", relationship = "Babička", phoneNumber = "+420 700 000 001" });
                }
                if (myEmail != "lenka@family-demo.example")
                {
                    list.Add(new ContactItemData { name = "Dcera Lenka", email = "lenka@family-demo.example", role = "FAMILY", relationship = "Dcera", phoneNumber = "+420 700 000 002" });
                }
                if (myEmail != "tomas@family-demo.example")
                {
                    list.Add(new ContactItemData { name = "Syn Tomáš", email = "tomas@family-demo.example", role = "FAMILY", relationship = "Syn", phoneNumber = "+420 700 000 003" });
                }
                if (myEmail != "lekar@family-demo.example")
                {
                    list.Add(new ContactItemData { name = "MUDr. Karel Svoboda", email = "lekar@family-demo.example", role = "FAMILY", relationship = "Lékař", phoneNumber = "+420 700 000 004" });
                }
                if (myEmail != "horak@family-demo.example")
                {
                    list.Add(new ContactItemData { name = "Soused pan Horák", email = "horak@family-demo.example", role = "FAMILY", relationship = "Soused", phoneNumber = "+420 700 000 005" });
                }
            }

            // The list may come partly from one source if that source failed midway, because the
            // fallbacks run only on an empty list.
            return list;
        }
    }
}
