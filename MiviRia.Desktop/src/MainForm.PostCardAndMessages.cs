/*
 * Builds one feed post as a self-sized card and builds the two-pane messaging view that replaces
 * the main content area. BuildPostCard stacks its controls top-down with a running y offset and
 * sets the card height from it at the end. Its buttons call the delete and translate helpers and
 * then RefreshFeedData, which rebuilds the cards. ShowMessagesView stores its input box, send
 * button, title labels and message panels in form fields. Selecting a contact sets
 * activeChatFriend, loads that thread through LoadChatMessages and asks UpdateChatBlockStatus
 * whether sending is allowed. TryGetWebUri lets the play button open only http and https
 * addresses.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Security.Cryptography;
using System.Web.Script.Serialization;
using System.Windows.Forms;

namespace MiviRia.Desktop
{
    public partial class MainForm : Form
    {
        /// <summary>
        /// Returns a panel exactly `width` wide whose height is the sum of its stacked rows. Each
        /// section adds its own height plus a gap to yPos, and the card ends 14 px below the last
        /// row. For example, a plain post with no translation, link or photos gives 14 + 32 + text
        /// height + 6 + 30 + 14.
        /// </summary>
        private Panel BuildPostCard(PostItemData post, int width)
        {
            Panel card = new Panel { Width = width, BackColor = highContrast ? Color.FromArgb(15, 23, 42) : Color.White, BorderStyle = BorderStyle.FixedSingle, Padding = new Padding(18) };
            // Top edge for the next row, measured from the card's top. Every section below places
            // itself here and then advances it.
            int yPos = 14;

            // The banner is 30 px tall and the row advances 36, so author and time sit 6 px below
            // it.
            if (post.isAnnouncement)
            {
                Panel banner = new Panel { Location = new Point(14, yPos), Size = new Size(width - 28, 30), BackColor = Color.FromArgb(254, 240, 138), BorderStyle = BorderStyle.FixedSingle };
                Label lblBnr = new Label { Text = "📢 " + Translate("adminAnnouncementBanner", "DŮLEŽITÉ OZNÁMENÍ PRO VŠECHNY UŽIVATELE"), Font = new Font("Segoe UI", 9, FontStyle.Bold), ForeColor = Color.FromArgb(133, 77, 14), Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleCenter };
                banner.Controls.Add(lblBnr);
                card.Controls.Add(banner);
                yPos += 36;
            }

            Label lblAuth = new Label { Text = post.authorName, Font = new Font("Segoe UI", 13.5f * currentFontScale, FontStyle.Bold), ForeColor = highContrast ? Color.FromArgb(250, 204, 21) : Color.FromArgb(30, 58, 138), Location = new Point(14, yPos), AutoSize = true };
            // Placed 8 px after the author label's right edge and 4 px lower than it, so it
            // follows the author name on the same row.
            Label lblTime = new Label { Text = "• " + FormatTimestamp(post.timestamp), Font = new Font("Segoe UI", 9.5f * currentFontScale), ForeColor = highContrast ? Color.FromArgb(203, 213, 225) : Color.FromArgb(100, 116, 139), Location = new Point(lblAuth.Right + 8, yPos + 4), AutoSize = true };
            card.Controls.Add(lblAuth);
            card.Controls.Add(lblTime);

            // Action buttons are laid out right to left from this x. Each shown button takes the
            // current slot, then the next one moves 105 px left.
            int btnX = width - 110;
            if (currentUser != null)
            {
                // Delete is offered to the post's author and to any user whose role is "SENIOR".
                // With width 600, delete sits at x 490 and a report button beside it at 385.
                if (post.authorEmail == currentUser.email || currentUser.role == "SENIOR")
                {
                    Button btnDel = new Button { Text = "🗑️ " + Translate("delete", "Smazat"), UseMnemonic = false, Font = new Font("Segoe UI", 9.0f), ForeColor = Color.FromArgb(220, 38, 38), BackColor = Color.Transparent, FlatStyle = FlatStyle.Flat, Size = new Size(95, 28), Location = new Point(btnX, yPos), Cursor = Cursors.Hand };
                    btnDel.FlatAppearance.BorderSize = 0;
                    btnDel.Click += (s, e) => {
                        if (MessageBox.Show(Translate("deletePostConfirm", "Opravdu smazat tento vzkaz a galerii?"), Translate("delete", "Smazat"), MessageBoxButtons.YesNo) == DialogResult.Yes)
                        {
                            // An error from the delete call is shown to the user, and the feed is
                            // refreshed only if the call returns.
                            try { DeleteApi("/api/posts?id=" + Uri.EscapeDataString(post.id)); RefreshFeedData(true); }
                            catch (Exception ex) { MessageBox.Show(Translate("deleteError", "Chyba při mazání: ") + ex.Message, Translate("errorTitle", "Chyba"), MessageBoxButtons.OK, MessageBoxIcon.Warning); }
                        }
                    };
                    card.Controls.Add(btnDel);
                    btnX -= 105;
                }
            }

            // Report is offered only on other users' posts. Both buttons appear together only when
            // a "SENIOR" user views someone else's post.
            if (currentUser != null && post.authorEmail != currentUser.email)
            {
                Button btnRepPost = new Button { Text = "🚩 " + Translate("reportPostBtn", "Nahlásit"), UseMnemonic = false, Font = new Font("Segoe UI", 9.0f, FontStyle.Bold), ForeColor = Color.FromArgb(180, 83, 9), BackColor = Color.FromArgb(254, 243, 199), FlatStyle = FlatStyle.Flat, Size = new Size(100, 28), Location = new Point(btnX, yPos), Cursor = Cursors.Hand };
                btnRepPost.FlatAppearance.BorderColor = Color.FromArgb(252, 211, 77);
                btnRepPost.Click += (s, e) => ShowReportPostDialog(post);
                card.Controls.Add(btnRepPost);
            }

            // The header row (author, time, buttons) is 32 px tall.
            yPos += 32;

            // A zero height in MaximumSize leaves height unbounded while width wraps text. The
            // label is as tall as its text wrapped to that width.
            Label lblText = new Label { Text = post.content, Font = new Font("Segoe UI", 11.5f * currentFontScale), ForeColor = highContrast ? Color.White : Color.FromArgb(30, 41, 59), Location = new Point(14, yPos), Size = new Size(width - 28, 0), MaximumSize = new Size(width - 28, 0) };
            // Explicit height from the wrapped preferred size, so the next row can start right
            // under the last line of text.
            lblText.Height = lblText.GetPreferredSize(new Size(width - 28, 0)).Height;
            card.Controls.Add(lblText);
            yPos += lblText.Height + 6;

            // postTranslations is a cache keyed by post id. An entry means the translation is
            // shown, and the button below removes or adds that entry.
            if (postTranslations.ContainsKey(post.id))
            {
                string translatedText = postTranslations[post.id];
                Panel transPanel = new Panel
                {
                    Location = new Point(14, yPos),
                    Size = new Size(width - 28, 0),
                    BackColor = Color.FromArgb(236, 253, 245),
                    BorderStyle = BorderStyle.FixedSingle,
                    Padding = new Padding(10)
                };
                Label lblTransHeader = new Label
                {
                    Text = "🌐 PŘELOŽENO DO " + userPreferredLang.ToUpper() + ":",
                    Font = new Font("Segoe UI", 8.5f, FontStyle.Bold),
                    ForeColor = Color.FromArgb(4, 120, 87),
                    Dock = DockStyle.Top,
                    Height = 18
                };
                Label lblTransContent = new Label { Text = translatedText, Font = new Font("Segoe UI", 11f * currentFontScale, FontStyle.Italic), ForeColor = Color.FromArgb(6, 78, 59), Dock = DockStyle.Top };
                // The content is as tall as its text wrapped inside the 10 px padding and 1 px
                // border on each side.
                lblTransContent.Height = lblTransContent.GetPreferredSize(new Size(width - 50, 0)).Height;
                // The content is added before the header because top-docked controls are laid out
                // starting from the last one added. This puts the header above the translated
                // text.
                transPanel.Controls.Add(lblTransContent);
                transPanel.Controls.Add(lblTransHeader);
                // 40 px covers the 18 px header plus padding (2 x 10) and border (2 x 1).
                transPanel.Height = lblTransContent.Height + 40;
                card.Controls.Add(transPanel);
                yPos += transPanel.Height + 8;
            }

            // The label reflects the cache, so after the rebuild the same button reads as hide or
            // translate.
            Button btnTransPost = new Button
            {
                Text = postTranslations.ContainsKey(post.id) ? "🌐 " + Translate("hideTranslation", "Skrýt překlad") : "🌐 " + Translate("translatePost", "Přeložit příspěvek"),
                UseMnemonic = false,
                Font = new Font("Segoe UI", 8.5f, FontStyle.Bold),
                ForeColor = Color.FromArgb(37, 99, 235),
                BackColor = Color.Transparent,
                FlatStyle = FlatStyle.Flat,
                Size = new Size(180, 24),
                Location = new Point(14, yPos),
                Cursor = Cursors.Hand
            };
            btnTransPost.FlatAppearance.BorderSize = 0;
            // The click handler works on these copies of the post's text and id.
            string postText = post.content;
            string postId = post.id;
            // Toggles the translation. TranslateText runs synchronously on the UI thread, and
            // DoEvents lets the "translating" text paint before that call blocks.
            // RefreshFeedData(false) then rebuilds the cards so the panel appears or disappears.
            btnTransPost.Click += (s, e) =>
            {
                if (postTranslations.ContainsKey(postId))
                {
                    postTranslations.Remove(postId);
                }
                else
                {
                    btnTransPost.Text = Translate("translatingTag", "Překládám...");
                    Application.DoEvents();
                    postTranslations[postId] = TranslateText(postText, userPreferredLang);
                }
                RefreshFeedData(false);
            };
            card.Controls.Add(btnTransPost);
            yPos += 30;

            // A link preview wins over videoUrl. When both exist, the preview's url is shown and
            // opened.
            LinkPreviewInfo linkPreview = post.GetLinkPreview();
            if (linkPreview != null || !string.IsNullOrEmpty(post.videoUrl))
            {
                string videoUrl = linkPreview != null ? linkPreview.url : post.videoUrl;
                Panel vidPanel = new Panel { Location = new Point(14, yPos), Size = new Size(width - 28, 54), BackColor = Color.FromArgb(239, 246, 255), BorderStyle = BorderStyle.FixedSingle, Padding = new Padding(10, 8, 10, 8) };
                Label vidTxt = new Label { Text = (linkPreview != null && linkPreview.isYouTube ? "🎬 YouTube: " : "🔗 Odkaz: ") + videoUrl, Font = new Font("Segoe UI", 10.5f, FontStyle.Bold), ForeColor = Color.FromArgb(37, 99, 235), Location = new Point(10, 14), AutoSize = true };
                // With a 160 px button, x = panel width - 175 leaves a 15 px right margin.
                Button btnVid = new Button { Text = "▶ " + Translate("playVideo", "Přehrát"), UseMnemonic = false, Font = new Font("Segoe UI", 9.5f, FontStyle.Bold), BackColor = Color.FromArgb(37, 99, 235), ForeColor = Color.White, FlatStyle = FlatStyle.Flat, Size = new Size(160, 32), Location = new Point(vidPanel.Width - 175, 10), Cursor = Cursors.Hand };
                btnVid.FlatAppearance.BorderSize = 0;
                btnVid.Click += (s, e) =>
                {
                    Uri webUri;
                    // Anything that is not an http or https address does nothing, and a failure to
                    // launch the browser is ignored.
                    if (!TryGetWebUri(videoUrl, out webUri)) return;
                    try { Process.Start(new ProcessStartInfo(webUri.AbsoluteUri) { UseShellExecute = true }); } catch { }
                };
                vidPanel.Controls.Add(btnVid);
                vidPanel.Controls.Add(vidTxt);
                card.Controls.Add(vidPanel);
                yPos += 62;
            }

            // Photos take a 24 px caption row plus a 130 px horizontal strip and a 10 px gap. The
            // strip scrolls instead of wrapping.
            List<string> imgList = post.GetImagesList();
            if (imgList.Count > 0)
            {
                Label lblGal = new Label { Text = string.Format("🔒 " + Translate("galleryNotice", "Fotogalerie ({0} fotografií - přístup pouze pro rodinu):"), imgList.Count), Font = new Font("Segoe UI", 9.5f, FontStyle.Bold), ForeColor = Color.FromArgb(22, 101, 52), Location = new Point(14, yPos), AutoSize = true };
                card.Controls.Add(lblGal);
                yPos += 24;

                FlowLayoutPanel pnlGal = new FlowLayoutPanel { Location = new Point(14, yPos), Size = new Size(width - 28, 130), AutoScroll = true, WrapContents = false };
                int imgIdx = 0;
                foreach (string imgPath in imgList)
                {
                    // Each thumbnail keeps its own index, so a click opens the viewer on that
                    // photo within the same list.
                    int capturedIdx = imgIdx++;
                    PictureBox thumb = new PictureBox { Size = new Size(150, 110), SizeMode = PictureBoxSizeMode.Zoom, BackColor = Color.FromArgb(226, 232, 240), BorderStyle = BorderStyle.FixedSingle, Margin = new Padding(0, 0, 10, 0), Cursor = Cursors.Hand };
                    LoadImageIntoBox(thumb, imgPath);
                    thumb.Click += (s, e) => OpenPhotoViewer(imgList, capturedIdx);
                    pnlGal.Controls.Add(thumb);
                }
                card.Controls.Add(pnlGal);
                yPos += 140;
            }

            card.Height = yPos + 14;
            return card;
        }



        private static bool TryGetWebUri(string url, out Uri uri)
        {
            uri = null;
            if (string.IsNullOrWhiteSpace(url)) return false;
            string candidate = url.Trim();
            if (!Uri.TryCreate(candidate, UriKind.Absolute, out uri))
            {
                if (!Uri.TryCreate("http://" + candidate, UriKind.Absolute, out uri)) return false;
            }
            return uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps;
        }

        /// <summary>
        /// Returns the first whitespace-separated token that starts with one of the four prefixes,
        /// compared case-insensitively but returned as written. Returns null for null, empty or no
        /// match. Trailing punctuation stays in the token.
        /// </summary>
        private string ExtractUrlFromText(string text)
        {
            if (string.IsNullOrEmpty(text)) return null;
            string[] words = text.Split(new[] { ' ', '\r', '\n', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            foreach (string word in words)
            {
                string lower = word.ToLower();
                if (lower.StartsWith("http://") || lower.StartsWith("https://") || lower.StartsWith("www.") || lower.StartsWith("youtu.be/"))
                {
                    return word;
                }
            }
            return null;
        }

        /// <summary>
        /// Shrinks an image to fit a maxDim square, keeping its aspect ratio. For 4000x3000 with
        /// maxDim 1600, the ratio is min(0.4, 0.533) = 0.4, giving 1600x1200. A small enough image
        /// comes back as the same object; otherwise a new Bitmap is returned and the input is not
        /// disposed here.
        /// </summary>
        private Image ResizeImageIfNeeded(Image img, int maxDim)
        {
            if (img.Width <= maxDim && img.Height <= maxDim) return img;
            float ratio = Math.Min((float)maxDim / img.Width, (float)maxDim / img.Height);
            int w = (int)(img.Width * ratio);
            int h = (int)(img.Height * ratio);
            Bitmap bmp = new Bitmap(w, h);
            using (Graphics g = Graphics.FromImage(bmp))
            {
                g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                g.DrawImage(img, 0, 0, w, h);
            }
            return bmp;
        }

        /// <summary>
        /// Rebuilds the messages screen from scratch with a contact list on the left and the thread
        /// on the right. The input, send button, title labels and message panels are kept in form
        /// fields for LoadChatMessages and later calls.
        /// </summary>
        private void ShowMessagesView()
        {
            mainContent.Controls.Clear();

            Panel splitter = new Panel { Dock = DockStyle.Fill, BackColor = Color.White };
            Panel contactsPanel = new Panel { Dock = DockStyle.Left, Width = 310, BackColor = Color.FromArgb(248, 250, 252), BorderStyle = BorderStyle.FixedSingle };
            Label contactsTitle = new Label { Text = "💬 " + Translate("conversations", "Konverzace") + ":", Font = new Font("Segoe UI", 11.5f, FontStyle.Bold), ForeColor = Color.FromArgb(30, 58, 138), Dock = DockStyle.Top, Height = 42, Padding = new Padding(12, 10, 10, 0) };
            lstChatFriends = new ListBox { Dock = DockStyle.Fill, Font = new Font("Segoe UI", 11f), BorderStyle = BorderStyle.None, ItemHeight = 44 };

            var fetchedContacts = FetchContacts();
            // The user's own entry is skipped, so list positions differ from positions in
            // fetchedContacts. indexMap maps each list index to its contact, and cItem counts only
            // added rows.
            Dictionary<int, ContactItemData> indexMap = new Dictionary<int, ContactItemData>();
            int cItem = 0;
            int selectIdx = 0;

            foreach (var c in fetchedContacts)
            {
                if (currentUser != null && c.email.Equals(currentUser.email, StringComparison.OrdinalIgnoreCase))
                    continue;
                string display = c.name + (!string.IsNullOrEmpty(c.relationship) ? " (" + c.relationship + ")" : "");
                lstChatFriends.Items.Add(display);
                indexMap[cItem] = c;
                // Preselects the previously active contact if present. With no active contact, it
                // preselects the one matching the fixed address below, and otherwise falls back to
                // index 0.
                if (activeChatFriend != null && c.email.Equals(activeChatFriend.email, StringComparison.OrdinalIgnoreCase))
                {
                    selectIdx = cItem;
                }
                else if (activeChatFriend == null && c.email.Equals("family.contact@mail.example", StringComparison.OrdinalIgnoreCase))
                {
                    selectIdx = cItem;
                }
                cItem++;
            }

            Panel chatThread = new Panel { Dock = DockStyle.Fill, Padding = new Padding(0) };
            Panel chatHeader = new Panel { Dock = DockStyle.Top, Height = 58, BackColor = Color.FromArgb(248, 250, 252), BorderStyle = BorderStyle.FixedSingle, Padding = new Padding(16, 8, 16, 8) };
            lblActiveChatTitle = new Label { Text = Translate("selectContact", "Vyberte kontakt"), Font = new Font("Segoe UI", 13.0f, FontStyle.Bold), ForeColor = Color.FromArgb(30, 58, 138), Location = new Point(14, 6), AutoSize = true };
            lblActiveChatStatus = new Label { Text = "🟢 " + Translate("onlineInNetwork", "Online v síti MiviRia"), Font = new Font("Segoe UI", 9.0f, FontStyle.Bold), ForeColor = Color.FromArgb(22, 101, 52), Location = new Point(14, 30), AutoSize = true };
            chatHeader.Controls.Add(lblActiveChatStatus);
            chatHeader.Controls.Add(lblActiveChatTitle);

            Panel blockStatusBanner = new Panel { Dock = DockStyle.Bottom, Height = 40, BackColor = Color.FromArgb(254, 243, 199), Visible = false, Padding = new Padding(14, 8, 14, 8) };
            Label lblBlockNotice = new Label { Dock = DockStyle.Fill, Font = new Font("Segoe UI", 9.5f, FontStyle.Bold), ForeColor = Color.FromArgb(146, 64, 14), TextAlign = ContentAlignment.MiddleLeft };
            blockStatusBanner.Controls.Add(lblBlockNotice);

            // Runs on every selection change. It makes the chosen contact active, sets the title,
            // resets the stored chat hash, loads the thread and then updates the block state.
            lstChatFriends.SelectedIndexChanged += (s, e) => {
                if (lstChatFriends.SelectedIndex < 0 || !indexMap.ContainsKey(lstChatFriends.SelectedIndex)) return;
                activeChatFriend = indexMap[lstChatFriends.SelectedIndex];
                lblActiveChatTitle.Text = activeChatFriend.name + (!string.IsNullOrEmpty(activeChatFriend.relationship) ? " • " + activeChatFriend.relationship : "");
                lastChatJsonHash = "";
                LoadChatMessages(activeChatFriend.email, true);
                UpdateChatBlockStatus(activeChatFriend.email, blockStatusBanner, lblBlockNotice, txtChatMessage, btnSendChatMessage);
            };

            contactsPanel.Controls.Add(lstChatFriends);
            contactsPanel.Controls.Add(contactsTitle);

            Panel messageBox = new Panel { Dock = DockStyle.Bottom, Height = 64, BackColor = Color.White, BorderStyle = BorderStyle.FixedSingle, Padding = new Padding(16, 12, 16, 12) };
            // chatThread has no real width yet, so these sizes are floors. The messageBox resize
            // handler sets the final layout.
            txtChatMessage = new TextBox { Font = new Font("Segoe UI", 12f), Location = new Point(16, 14), Size = new Size(Math.Max(300, chatThread.Width - 180), 36), Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right };
            btnSendChatMessage = new Button { Text = "✉️ " + Translate("sendMessage", "Odeslat"), UseMnemonic = false, Font = new Font("Segoe UI", 11.5f, FontStyle.Bold), BackColor = Color.FromArgb(22, 163, 74), ForeColor = Color.White, FlatStyle = FlatStyle.Flat, Size = new Size(135, 36), Anchor = AnchorStyles.Top | AnchorStyles.Right, Location = new Point(Math.Max(320, chatThread.Width - 155), 14), Cursor = Cursors.Hand };
            btnSendChatMessage.FlatAppearance.BorderSize = 0;

            // Ignores clicks with no contact or only whitespace. After a successful post, the box
            // is cleared, the thread is reloaded and the block state is queried again. Any failure
            // is shown to the user and leaves the text in the box.
            btnSendChatMessage.Click += (s, e) => {
                if (activeChatFriend == null) return;
                string txt = txtChatMessage.Text.Trim();
                if (string.IsNullOrEmpty(txt)) return;
                try
                {
                    var payload = new Dictionary<string, object> { { "receiverEmail", activeChatFriend.email }, { "content", txt } };
                    PostApiJson("/api/messages", new JavaScriptSerializer().Serialize(payload));
                    txtChatMessage.Clear();
                    LoadChatMessages(activeChatFriend.email, true);
                    UpdateChatBlockStatus(activeChatFriend.email, blockStatusBanner, lblBlockNotice, txtChatMessage, btnSendChatMessage);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(Translate("messageSendError", "Chyba při odesílání zprávy: ") + ex.Message, Translate("errorTitle", "Chyba"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
            };
            txtChatMessage.KeyDown += (s, e) => {
                // Enter sends the message. SuppressKeyPress keeps the key from reaching the text
                // box.
                if (e.KeyCode == Keys.Return) { e.SuppressKeyPress = true; btnSendChatMessage.PerformClick(); }
            };

            messageBox.Controls.Add(txtChatMessage);
            messageBox.Controls.Add(btnSendChatMessage);
            // The thread's width is not known while the view is built, so the send button is put
            // against the box's right edge by hand on every resize and the input takes the rest.
            messageBox.Resize += (s, e) => {
                btnSendChatMessage.Left = messageBox.ClientSize.Width - btnSendChatMessage.Width - 16;
                txtChatMessage.Width = btnSendChatMessage.Left - txtChatMessage.Left - 20;
            };

            chatMessagesPanel = new Panel { Dock = DockStyle.Fill, AutoScroll = true, BackColor = Color.FromArgb(241, 245, 249), Padding = new Padding(16) };
            // The message stream is kept at least 400 px wide and otherwise matches the panel
            // minus its 16 px padding on both sides.
            chatStreamContainer = new Panel { Location = new Point(16, 16), Width = Math.Max(400, chatMessagesPanel.ClientSize.Width - 32), BackColor = Color.Transparent };
            chatMessagesPanel.Controls.Add(chatStreamContainer);
            chatMessagesPanel.Resize += (s, e) => {
                if (chatStreamContainer != null) chatStreamContainer.Width = Math.Max(400, chatMessagesPanel.ClientSize.Width - 32);
            };

            // The fill panel is added first and the docked bars after it. Docking starts from the
            // last added control, so the bottom box, the banner and the header claim their edges
            // before the messages fill the rest. The same rule puts the contact list at the left
            // of the splitter.
            chatThread.Controls.Add(chatMessagesPanel);
            chatThread.Controls.Add(chatHeader);
            chatThread.Controls.Add(blockStatusBanner);
            chatThread.Controls.Add(messageBox);

            splitter.Controls.Add(chatThread);
            splitter.Controls.Add(contactsPanel);
            mainContent.Controls.Add(splitter);

            if (lstChatFriends.Items.Count > 0)
            {
                // Setting the index raises SelectedIndexChanged, which loads the thread and block
                // state. This happens only now, after the input and send button exist.
                lstChatFriends.SelectedIndex = selectIdx;
                if (indexMap.ContainsKey(selectIdx))
                {
                    UpdateChatBlockStatus(indexMap[selectIdx].email, blockStatusBanner, lblBlockNotice, txtChatMessage, btnSendChatMessage);
                }
            }
        }

        /// <summary>
        /// Asks the server about blocks between the user and partnerEmail and sets the banner and
        /// send controls to one of four states. The states are: you blocked them; they blocked you
        /// and one apology is allowed; they blocked you and it is used; or no block. Nothing
        /// happens without an email or a logged-in user.
        /// </summary>
        private void UpdateChatBlockStatus(string partnerEmail, Panel banner, Label lblNotice, TextBox txtMsg, Button btnSend)
        {
            if (string.IsNullOrEmpty(partnerEmail) || currentUser == null) return;
            try
            {
                string respJson = FetchApiJson("/api/blocks?targetEmail=" + Uri.EscapeDataString(partnerEmail));
                JavaScriptSerializer serializer = new JavaScriptSerializer();
                var doc = serializer.Deserialize<Dictionary<string, object>>(respJson);
                // A missing or false "success" leaves the banner and controls as they were. A
                // missing flag counts as false.
                if (doc != null && doc.ContainsKey("success") && Convert.ToBoolean(doc["success"]))
                {
                    bool isBlockedBySender = doc.ContainsKey("isBlockedBySender") && Convert.ToBoolean(doc["isBlockedBySender"]);
                    bool isBlockedByReceiver = doc.ContainsKey("isBlockedByReceiver") && Convert.ToBoolean(doc["isBlockedByReceiver"]);
                    bool canSendApology = doc.ContainsKey("canSendApology") && Convert.ToBoolean(doc["canSendApology"]);

                    // Your own block takes precedence. When it is set, the partner's block and
                    // apology flags are not consulted.
                    if (isBlockedBySender)
                    {
                        banner.Visible = true;
                        banner.BackColor = Color.FromArgb(254, 226, 226);
                        lblNotice.ForeColor = Color.FromArgb(153, 27, 27);
                        lblNotice.Text = "🔒 " + Translate("blockedByYouNotice", "Tento kontakt máte v seznamu zablokovaných.");
                        txtMsg.Enabled = false;
                        btnSend.Enabled = false;
                        btnSend.Text = "✉️ " + Translate("sendMessage", "Odeslat");
                    }
                    else if (isBlockedByReceiver && canSendApology)
                    {
                        banner.Visible = true;
                        banner.BackColor = Color.FromArgb(254, 243, 199);
                        lblNotice.ForeColor = Color.FromArgb(146, 64, 14);
                        lblNotice.Text = "⚠️ " + Translate("blockedApologyNotice", "Uživatel si vás zablokoval. Máte možnost odeslat jednu zprávu na vysvětlení nebo omluvu.");
                        txtMsg.Enabled = true;
                        btnSend.Enabled = true;
                        btnSend.BackColor = Color.FromArgb(217, 119, 6);
                        btnSend.Text = "✉️ " + Translate("sendApologyBtn", "Odeslat omluvu / vysvětlení");
                    }
                    else if (isBlockedByReceiver && !canSendApology)
                    {
                        banner.Visible = true;
                        banner.BackColor = Color.FromArgb(254, 226, 226);
                        lblNotice.ForeColor = Color.FromArgb(153, 27, 27);
                        lblNotice.Text = "🚫 " + Translate("blockedApologyExhausted", "Uživatel si vás zablokoval. Svou jednorázovou zprávu na vysvětlení/omluvu jste již vyčerpali.");
                        txtMsg.Enabled = false;
                        btnSend.Enabled = false;
                        btnSend.Text = "✉️ " + Translate("sendMessage", "Odeslat");
                    }
                    else
                    {
                        banner.Visible = false;
                        txtMsg.Enabled = true;
                        btnSend.Enabled = true;
                        btnSend.BackColor = Color.FromArgb(22, 163, 74);
                        btnSend.Text = "✉️ " + Translate("sendMessage", "Odeslat");
                    }
                }
            }
            catch
            {
                banner.Visible = false;
                txtMsg.Enabled = true;
                btnSend.Enabled = true;
            }
        }
    }
}
