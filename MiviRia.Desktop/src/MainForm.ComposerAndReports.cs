/*
 * Builds the feed's post composer panel and two modal dialogs, one that files a support request
 * and one that reports a post. The composer stores its controls in form fields, and its handlers
 * share two pieces of state: detectedUrl, which is updated as the user types, and
 * selectedImagesBase64, which is filled when photos are picked. Sending turns both into one JSON
 * payload for /api/posts, then resets every composer control and refreshes the feed. Each dialog
 * collects a category key and some text, posts them to /api/reports and shows the ticketNumber
 * from the JSON reply, or "OK" if there is none. Every network call goes through PostApiJson, and
 * any exception it throws is shown in a message box, after which the submit button is enabled
 * again.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Web.Script.Serialization;
using System.Windows.Forms;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.WinForms;

namespace MiviRia.Desktop
{
    public partial class MainForm : Form
    {
        /// <summary>
        /// Returns a new composer panel but also assigns the txtPostContent, previewPanel,
        /// galleryPreviewPanel, btnAddPhotos, btnClearPhotos and btnSendPost fields, so each call
        /// replaces the controls that the rest of the form reads through those fields.
        /// </summary>
        private Panel BuildComposerBox(int width)
        {
            // isAdmin is false when no user is signed in, and the role must match "ADMIN" exactly,
            // with the same case.
            bool isAdmin = currentUser != null && currentUser.role == "ADMIN";
            // Admins get 30 px more height because the announcement checkbox takes a row at y =
            // 154, which pushes the button row down from 164 to 188.
            int boxHeight = isAdmin ? 250 : 220;

            Panel panel = new Panel()
            {
                Width = width,
                Height = boxHeight,
                BackColor = Color.White,
                BorderStyle = BorderStyle.FixedSingle,
                Padding = new Padding(16)
            };

            Label lbl = new Label()
            {
                Text = "✍️ " + Translate("writePostPrompt", "Napsat nový vzkaz rodině a přátelům:"),
                Font = new Font("Segoe UI", 11.5f, FontStyle.Bold),
                ForeColor = Color.FromArgb(30, 58, 138),
                Location = new Point(16, 12),
                AutoSize = true
            };

            // The text box's width is width - 32, which leaves the panel's 16 px padding on each
            // side; the same inset is used for both preview strips and the checkbox.
            txtPostContent = new TextBox()
            {
                Multiline = true,
                Font = new Font("Segoe UI", 11.5f),
                Location = new Point(16, 38),
                Size = new Size(width - 32, 72),
                ScrollBars = ScrollBars.Vertical
            };

            // The link preview strip and the gallery strip both start at y = 114 and overlap. The
            // gallery strip is added to panel.Controls first, so when both are visible it is drawn
            // on top.
            previewPanel = new Panel()
            {
                Location = new Point(16, 114),
                Size = new Size(width - 32, 28),
                BackColor = Color.FromArgb(240, 249, 255),
                BorderStyle = BorderStyle.FixedSingle,
                Visible = false
            };
            lblPreviewInfo = new Label()
            {
                Text = "",
                Font = new Font("Segoe UI", 9f, FontStyle.Bold),
                ForeColor = Color.FromArgb(3, 105, 161),
                Location = new Point(8, 5),
                AutoSize = true
            };
            previewPanel.Controls.Add(lblPreviewInfo);

            // Runs on every text change and checks the whole text again each time. detectedUrl
            // therefore always matches the current text and returns to null once no URL is found,
            // for example after the user deletes the link.
            txtPostContent.TextChanged += (s, e) =>
            {
                string input = txtPostContent.Text;
                string url = ExtractUrlFromText(input);
                if (!string.IsNullOrEmpty(url))
                {
                    detectedUrl = url;
                    previewPanel.Visible = true;
                    // Any URL that contains "youtu" anywhere, such as a youtube.com or youtu.be
                    // link, gets the video label. The send handler repeats the same substring test
                    // to fill isYouTube.
                    if (url.Contains("youtu")) lblPreviewInfo.Text = "🎬 Video rozpoznáno: " + url;
                    else lblPreviewInfo.Text = "🔗 Webový odkaz: " + url;
                }
                else
                {
                    detectedUrl = null;
                    previewPanel.Visible = false;
                }
            };

            // Gallery preview container
            galleryPreviewPanel = new FlowLayoutPanel()
            {
                Location = new Point(16, 114),
                Size = new Size(width - 32, 44),
                AutoScroll = true,
                Visible = false,
                BackColor = Color.FromArgb(248, 250, 252)
            };

            // Admin Announcement Checkbox
            CheckBox chkAnnouncement = null;
            // Sets the y position of the three-button row: 164 normally, or 188 when the
            // announcement checkbox occupies y = 154.
            int buttonsTop = 164;
            // chkAnnouncement is a local captured by the send handler. For non-admins it stays
            // null, and the handler reads null as "not an announcement".
            if (isAdmin)
            {
                chkAnnouncement = new CheckBox()
                {
                    Text = "📢 " + Translate("adminAnnouncementLabel", "Důležité oznámení pro všechny uživatele (zobrazí se na zdi všem)"),
                    Font = new Font("Segoe UI", 9.5f, FontStyle.Bold),
                    ForeColor = Color.FromArgb(180, 83, 9),
                    Location = new Point(16, 154),
                    Size = new Size(width - 32, 24),
                    Checked = false
                };
                panel.Controls.Add(chkAnnouncement);
                buttonsTop = 188;
            }

            btnAddPhotos = new Button()
            {
                Text = "📷 " + Translate("addPhotosBtn", "Přidat fotky (Vytvoří galerii)"),
                UseMnemonic = false,
                Font = new Font("Segoe UI", 10f, FontStyle.Bold),
                BackColor = Color.FromArgb(241, 245, 249),
                ForeColor = Color.FromArgb(51, 65, 85),
                FlatStyle = FlatStyle.Flat,
                Size = new Size(260, 42),
                Location = new Point(16, buttonsTop),
                Cursor = Cursors.Hand
            };
            btnAddPhotos.FlatAppearance.BorderColor = Color.FromArgb(203, 213, 225);

            // A new selection replaces the previous one instead of adding to it. The list and the
            // thumbnails are cleared only after the dialog returns OK, so cancelling keeps the
            // earlier photos.
            btnAddPhotos.Click += (s, e) =>
            {
                OpenFileDialog ofd = new OpenFileDialog()
                {
                    Title = Translate("selectPhotosTitle", "Vyberte fotografie k vzkazu"),
                    Filter = "Obrázky (*.jpg;*.png;*.jpeg)|*.jpg;*.png;*.jpeg|Všechny|*.*",
                    Multiselect = true
                };
                if (ofd.ShowDialog() == DialogResult.OK)
                {
                    selectedImagesBase64.Clear();
                    galleryPreviewPanel.Controls.Clear();

                    foreach (string file in ofd.FileNames)
                    {
                        // Each file has its own try block, so an unreadable file triggers one
                        // warning and is skipped while the remaining files are still processed.
                        try
                        {
                            // The source image is disposed at the end of this block, and a
                            // resized copy as soon as it is encoded.
                            using (Image img = Image.FromFile(file))
                            {
                                // ResizeImageIfNeeded can return either img itself or a new image.
                                // The reference comparison below relies on this so that the source
                                // image is not disposed twice.
                                Image resized = ResizeImageIfNeeded(img, 1024);
                                using (MemoryStream ms = new MemoryStream())
                                {
                                    // Every file, including PNGs, is re-encoded as JPEG, which
                                    // keeps the bytes consistent with the data:image/jpeg prefix
                                    // added next.
                                    resized.Save(ms, System.Drawing.Imaging.ImageFormat.Jpeg);
                                    // Each entry is a full data URI. Base64 grows the size by 4/3,
                                    // so a 300,000-byte JPEG becomes 400,000 characters plus the
                                    // prefix, and this is why the serializer limit is raised at
                                    // send time.
                                    string b64 = "data:image/jpeg;base64," + Convert.ToBase64String(ms.ToArray());
                                    selectedImagesBase64.Add(b64);
                                }
                                if (resized != img) resized.Dispose();
                            }

                            // The thumbnail loads from the file path through ImageLocation, not
                            // from the encoded copy, so it shows the original image rather than
                            // the resized one.
                            PictureBox pb = new PictureBox()
                            {
                                Size = new Size(50, 38),
                                SizeMode = PictureBoxSizeMode.Zoom,
                                ImageLocation = file,
                                Margin = new Padding(3)
                            };
                            // This line is reached only when encoding succeeded, because an
                            // exception above jumps to the catch. As a result, the thumbnail count
                            // always equals selectedImagesBase64.Count.
                            galleryPreviewPanel.Controls.Add(pb);
                        }
                        catch
                        {
                            MessageBox.Show(Translate("photoLoadError", "Fotografii nelze načíst: ") + Path.GetFileName(file), Translate("errorTitle", "Chyba"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        }
                    }

                    // If every chosen file failed, the earlier selection has already been cleared,
                    // so the strip, the clear button and the button caption are reset with it.
                    if (selectedImagesBase64.Count > 0)
                    {
                        galleryPreviewPanel.Visible = true;
                        btnClearPhotos.Visible = true;
                        btnAddPhotos.Text = "📷 " + Translate("selectedPhotos", "Vybrané fotografie") + " (" + selectedImagesBase64.Count + ")";
                    }
                    else
                    {
                        galleryPreviewPanel.Visible = false;
                        btnClearPhotos.Visible = false;
                        btnAddPhotos.Text = "📷 " + Translate("addPhotosBtn", "Přidat fotky (Vytvoří galerii)");
                    }
                }
                // The file dialog is disposed manually here, after all files have been read.
                ofd.Dispose();
            };

            // Stays hidden until at least one photo is encoded. Its x of 282 places it 6 px to the
            // right of the 260 px add button, which starts at x = 16.
            btnClearPhotos = new Button()
            {
                Text = "❌ " + Translate("removePhotos", "Zrušit fotky"),
                UseMnemonic = false,
                Font = new Font("Segoe UI", 9f),
                BackColor = Color.FromArgb(254, 226, 226),
                ForeColor = Color.FromArgb(185, 28, 28),
                FlatStyle = FlatStyle.Flat,
                Size = new Size(130, 42),
                Location = new Point(282, buttonsTop),
                Visible = false,
                Cursor = Cursors.Hand
            };
            btnClearPhotos.FlatAppearance.BorderSize = 0;
            // Resets the same four things as a selection in which every file failed: the list, the
            // thumbnails, the strip and the clear button's visibility, and the add button's
            // caption.
            btnClearPhotos.Click += (s, e) =>
            {
                selectedImagesBase64.Clear();
                galleryPreviewPanel.Controls.Clear();
                galleryPreviewPanel.Visible = false;
                btnClearPhotos.Visible = false;
                btnAddPhotos.Text = "📷 " + Translate("addPhotosBtn", "Přidat fotky (Vytvoří galerii)");
            };

            // An x of width - 196 lines the 180 px button's right edge up with the 16 px padding.
            btnSendPost = new Button()
            {
                Text = "✉️ " + Translate("sendPostBtn", "Odeslat vzkaz"),
                UseMnemonic = false,
                Font = new Font("Segoe UI", 11.5f, FontStyle.Bold),
                BackColor = Color.FromArgb(22, 163, 74),
                ForeColor = Color.White,
                FlatStyle = FlatStyle.Flat,
                Size = new Size(180, 42),
                Location = new Point(width - 196, buttonsTop),
                Cursor = Cursors.Hand
            };
            btnSendPost.FlatAppearance.BorderSize = 0;

            btnSendPost.Click += (s, e) =>
            {
                string text = txtPostContent.Text.Trim();
                // A post needs either non-blank text or at least one photo. Text made only of
                // spaces trims to empty, and a photo-only post is sent with content "".
                if (string.IsNullOrEmpty(text) && selectedImagesBase64.Count == 0) return;

                // Disabled while the post is sent so it cannot be clicked again; the finally block
                // enables it again whether the request succeeded or threw.
                btnSendPost.Enabled = false;
                try
                {
                    Dictionary<string, object> postPayload = new Dictionary<string, object>();
                    postPayload["authorName"] = currentUser.name;
                    postPayload["authorEmail"] = currentUser.email;
                    postPayload["content"] = text;
                    // Every post from this composer is sent with visibility "FAMILY"; nothing in
                    // the panel lets the user change it.
                    postPayload["visibility"] = "FAMILY";
                    postPayload["isAnnouncement"] = chkAnnouncement != null && chkAnnouncement.Checked;

                    if (selectedImagesBase64.Count > 0)
                    {
                        postPayload["images"] = selectedImagesBase64;
                        postPayload["imageUrl"] = selectedImagesBase64[0];
                    }
                    // A link preview is attached only when the text currently contains a URL. Its
                    // title is a fixed string chosen by the same "youtu" test used for the label.
                    if (!string.IsNullOrEmpty(detectedUrl))
                    {
                        Dictionary<string, object> lp = new Dictionary<string, object>();
                        lp["url"] = detectedUrl;
                        lp["title"] = detectedUrl.Contains("youtu") ? "Video na YouTube" : "Webový odkaz";
                        lp["isYouTube"] = detectedUrl.Contains("youtu");
                        postPayload["linkPreview"] = lp;
                    }

                    JavaScriptSerializer ser = new JavaScriptSerializer();
                    // Several Base64 photos can exceed the serializer's default maximum JSON
                    // length, so the limit is raised to int.MaxValue before serializing.
                    ser.MaxJsonLength = int.MaxValue;
                    string payloadJson = ser.Serialize(postPayload);
                    // The response body is not used. If the call throws, control skips the resets
                    // below, so the text, photos and link stay in place for another attempt.
                    PostApiJson("/api/posts", payloadJson);

                    // Runs only after a successful post and returns every composer control to its
                    // empty state, including the shared detectedUrl and the announcement checkbox.
                    txtPostContent.Clear();
                    selectedImagesBase64.Clear();
                    galleryPreviewPanel.Controls.Clear();
                    galleryPreviewPanel.Visible = false;
                    btnClearPhotos.Visible = false;
                    btnAddPhotos.Text = "📷 " + Translate("addPhotosBtn", "Přidat fotky (Vytvoří galerii)");
                    detectedUrl = null;
                    previewPanel.Visible = false;
                    if (chkAnnouncement != null) chkAnnouncement.Checked = false;

                    RefreshFeedData(true);
                }
                catch (Exception ex)
                {
                    // Failures from building, serializing or sending the payload all end up here,
                    // with the exception message added after the translated prefix.
                    MessageBox.Show(Translate("postSendError", "Chyba při odesílání: ") + ex.Message, Translate("errorTitle", "Chyba"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
                finally
                {
                    btnSendPost.Enabled = true;
                }
            };

            panel.Controls.Add(btnSendPost);
            panel.Controls.Add(btnClearPhotos);
            panel.Controls.Add(btnAddPhotos);
            panel.Controls.Add(galleryPreviewPanel);
            panel.Controls.Add(previewPanel);
            panel.Controls.Add(txtPostContent);
            panel.Controls.Add(lbl);

            return panel;
        }

        /// <summary>
        /// Shows a modal support-request form. The using block disposes the form and its controls
        /// once ShowDialog returns.
        /// </summary>
        private void ShowSupportDialog()
        {
            using (Form dlg = new Form())
            {
                dlg.Text = Translate("supportModalTitle", "Zákaznická podpora a nahlášení problému");
                dlg.StartPosition = FormStartPosition.CenterParent;
                dlg.FormBorderStyle = FormBorderStyle.FixedDialog;
                dlg.MaximizeBox = false;
                dlg.MinimizeBox = false;
                dlg.Size = new Size(540, 480);
                // High contrast changes only the form background and the label colors; the text
                // box and the buttons keep their fixed colors.
                dlg.BackColor = highContrast ? Color.FromArgb(15, 23, 42) : Color.White;

                Label lblCat = new Label() { Text = Translate("supportCategoryLabel", "Typ požadavku / problému:"), Font = new Font("Segoe UI", 10.5f, FontStyle.Bold), ForeColor = highContrast ? Color.White : Color.FromArgb(30, 41, 59), Location = new Point(24, 20), AutoSize = true };
                ComboBox cmbCat = new ComboBox() { DropDownStyle = ComboBoxStyle.DropDownList, Font = new Font("Segoe UI", 11f), Location = new Point(24, 48), Size = new Size(475, 32) };
                // Each item is a KeyValuePair: Key is the category code sent to the server, and
                // Value is the text shown in the list through DisplayMember.
                cmbCat.Items.Add(new KeyValuePair<string, string>("CHYBA", Translate("catBug", "🐞 Chyba v aplikaci (CH-)")));
                cmbCat.Items.Add(new KeyValuePair<string, string>("PROBLEM", Translate("catProblem", "❓ Problém / Technický dotaz (PR-)")));
                cmbCat.Items.Add(new KeyValuePair<string, string>("SPAM", Translate("catSpam", "🚫 Nahlásit spam (SP-)")));
                cmbCat.Items.Add(new KeyValuePair<string, string>("OBTEZOVANI", Translate("catHarass", "⚠️ Nahlásit obtěžování (OB-)")));
                cmbCat.Items.Add(new KeyValuePair<string, string>("PODVOD", Translate("catFraud", "🚨 Nahlásit podvod (PO-)")));
                cmbCat.Items.Add(new KeyValuePair<string, string>("JINE", Translate("catOther", "📝 Jiné (JI-)")));
                cmbCat.DisplayMember = "Value";
                cmbCat.ValueMember = "Key";
                // Selecting index 0 means a category, CHYBA, is always chosen, even if the user
                // never opens the list.
                cmbCat.SelectedIndex = 0;

                Label lblDesc = new Label() { Text = Translate("supportDescLabel", "Popis problému nebo dotazu:"), Font = new Font("Segoe UI", 10.5f, FontStyle.Bold), ForeColor = highContrast ? Color.White : Color.FromArgb(30, 41, 59), Location = new Point(24, 96), AutoSize = true };
                TextBox txtDesc = new TextBox() { Multiline = true, ScrollBars = ScrollBars.Vertical, Font = new Font("Segoe UI", 11f), Location = new Point(24, 124), Size = new Size(475, 200) };

                Button btnSubmit = new Button() { Text = "🚀 " + Translate("supportSubmitBtn", "Odeslat na podporu"), UseMnemonic = false, Font = new Font("Segoe UI", 11f, FontStyle.Bold), BackColor = Color.FromArgb(16, 185, 129), ForeColor = Color.White, FlatStyle = FlatStyle.Flat, Location = new Point(250, 350), Size = new Size(249, 44), Cursor = Cursors.Hand };
                btnSubmit.FlatAppearance.BorderSize = 0;

                Button btnCancel = new Button() { Text = Translate("cancel", "Zrušit"), UseMnemonic = false, Font = new Font("Segoe UI", 11f), BackColor = Color.FromArgb(241, 245, 249), ForeColor = Color.FromArgb(51, 65, 85), FlatStyle = FlatStyle.Flat, Location = new Point(24, 350), Size = new Size(210, 44), Cursor = Cursors.Hand };
                btnCancel.FlatAppearance.BorderSize = 0;
                btnCancel.Click += (s, e) => dlg.Close();

                btnSubmit.Click += (s, e) =>
                {
                    string desc = txtDesc.Text.Trim();
                    // Unlike the post report, a support request must have a description, and one
                    // made only of spaces is rejected after Trim.
                    if (string.IsNullOrEmpty(desc))
                    {
                        MessageBox.Show(Translate("fillAllFields", "Vyplňte prosím popis problému."), Translate("errorTitle", "Chyba"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        return;
                    }
                    // CHYBA is the fallback for when SelectedItem is not a KeyValuePair; with a
                    // preselected drop-down list, that case does not normally occur.
                    string cat = "CHYBA";
                    if (cmbCat.SelectedItem is KeyValuePair<string, string> selected)
                    {
                        cat = selected.Key;
                    }

                    try
                    {
                        // The button is enabled again only in the catch block, because a
                        // successful submission closes the dialog.
                        btnSubmit.Enabled = false;
                        Dictionary<string, object> payload = new Dictionary<string, object>();
                        payload["category"] = cat;
                        payload["description"] = desc;
                        // When no user is signed in, the reporter fields are left out of the
                        // payload completely rather than sent as null.
                        if (currentUser != null)
                        {
                            payload["reporterName"] = currentUser.name;
                            payload["reporterEmail"] = currentUser.email;
                        }

                        string responseJson = PostApiJson("/api/reports", new JavaScriptSerializer().Serialize(payload));
                        JavaScriptSerializer ser = new JavaScriptSerializer();
                        Dictionary<string, object> resp = ser.Deserialize<Dictionary<string, object>>(responseJson);
                        // If the reply is null or has no ticketNumber key, the confirmation shows
                        // "OK" where the ticket number would go.
                        string ticketNum = (resp != null && resp.ContainsKey("ticketNumber")) ? Convert.ToString(resp["ticketNumber"]) : "OK";

                        MessageBox.Show(Translate("supportTicketCreated", "Váš požadavek byl úspěšně zaznamenán pod číslem tiketu:") + " " + ticketNum + "\n\n" + Translate("supportTicketHelp", "Správci MiviRiau vám odpoví přímo do vašich zpráv."), Translate("supportModalTitle", "Zákaznická podpora"), MessageBoxButtons.OK, MessageBoxIcon.Information);
                        dlg.Close();
                    }
                    catch (Exception ex)
                    {
                        btnSubmit.Enabled = true;
                        MessageBox.Show(Translate("supportError", "Chyba při odesílání na podporu: ") + ex.Message, Translate("errorTitle", "Chyba"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                };

                dlg.Controls.Add(lblCat);
                dlg.Controls.Add(cmbCat);
                dlg.Controls.Add(lblDesc);
                dlg.Controls.Add(txtDesc);
                dlg.Controls.Add(btnCancel);
                dlg.Controls.Add(btnSubmit);
                dlg.ShowDialog(this);
            }
        }

        /// <summary>
        /// Shows a modal form that reports the given post. The post provides the quoted context and
        /// the reported user's id, name and email.
        /// </summary>
        private void ShowReportPostDialog(PostItemData post)
        {
            using (Form dlg = new Form())
            {
                dlg.Text = Translate("reportPostModalTitle", "Nahlásit příspěvek administrátorovi");
                dlg.StartPosition = FormStartPosition.CenterParent;
                dlg.FormBorderStyle = FormBorderStyle.FixedDialog;
                dlg.MaximizeBox = false;
                dlg.MinimizeBox = false;
                dlg.Size = new Size(520, 420);
                dlg.BackColor = highContrast ? Color.FromArgb(15, 23, 42) : Color.White;

                // The context line quotes the author, or "Uživatel" when there is none, plus at
                // most 80 characters of content. A 100-character post shows its first 80
                // characters followed by "...", and null content shows only the name and the
                // colon.
                Label lblContext = new Label() { Text = (post.authorName ?? "Uživatel") + ": " + (post.content != null && post.content.Length > 80 ? post.content.Substring(0, 80) + "..." : post.content), Font = new Font("Segoe UI", 9.5f, FontStyle.Italic), ForeColor = Color.FromArgb(100, 116, 139), Location = new Point(24, 16), Size = new Size(455, 36) };

                Label lblCat = new Label() { Text = Translate("reportReasonLabel", "Důvod nahlášení:"), Font = new Font("Segoe UI", 10.5f, FontStyle.Bold), ForeColor = highContrast ? Color.White : Color.FromArgb(30, 41, 59), Location = new Point(24, 60), AutoSize = true };
                ComboBox cmbCat = new ComboBox() { DropDownStyle = ComboBoxStyle.DropDownList, Font = new Font("Segoe UI", 11f), Location = new Point(24, 88), Size = new Size(455, 32) };
                // The list offers only the moderation categories, without CHYBA and PROBLEM, so
                // SPAM is the preselected default and also the fallback used in the click handler.
                cmbCat.Items.Add(new KeyValuePair<string, string>("SPAM", Translate("catSpam", "🚫 Nahlásit spam (SP-)")));
                cmbCat.Items.Add(new KeyValuePair<string, string>("OBTEZOVANI", Translate("catHarass", "⚠️ Nahlásit obtěžování (OB-)")));
                cmbCat.Items.Add(new KeyValuePair<string, string>("PODVOD", Translate("catFraud", "🚨 Nahlásit podvod (PO-)")));
                cmbCat.Items.Add(new KeyValuePair<string, string>("JINE", Translate("catOther", "📝 Jiné (JI-)")));
                cmbCat.DisplayMember = "Value";
                cmbCat.ValueMember = "Key";
                cmbCat.SelectedIndex = 0;

                Label lblDesc = new Label() { Text = Translate("reportDescLabel", "Doplňující informace (volitelné):"), Font = new Font("Segoe UI", 10.5f, FontStyle.Bold), ForeColor = highContrast ? Color.White : Color.FromArgb(30, 41, 59), Location = new Point(24, 136), AutoSize = true };
                TextBox txtDesc = new TextBox() { Multiline = true, ScrollBars = ScrollBars.Vertical, Font = new Font("Segoe UI", 11f), Location = new Point(24, 164), Size = new Size(455, 120) };

                Button btnSubmit = new Button() { Text = "🚩 " + Translate("reportPostBtn", "Nahlásit"), UseMnemonic = false, Font = new Font("Segoe UI", 11f, FontStyle.Bold), BackColor = Color.FromArgb(217, 119, 6), ForeColor = Color.White, FlatStyle = FlatStyle.Flat, Location = new Point(240, 310), Size = new Size(239, 42), Cursor = Cursors.Hand };
                btnSubmit.FlatAppearance.BorderSize = 0;

                Button btnCancel = new Button() { Text = Translate("cancel", "Zrušit"), UseMnemonic = false, Font = new Font("Segoe UI", 11f), BackColor = Color.FromArgb(241, 245, 249), ForeColor = Color.FromArgb(51, 65, 85), FlatStyle = FlatStyle.Flat, Location = new Point(24, 310), Size = new Size(200, 42), Cursor = Cursors.Hand };
                btnCancel.FlatAppearance.BorderSize = 0;
                btnCancel.Click += (s, e) => dlg.Close();

                btnSubmit.Click += (s, e) =>
                {
                    string cat = "SPAM";
                    if (cmbCat.SelectedItem is KeyValuePair<string, string> selected)
                    {
                        cat = selected.Key;
                    }
                    // The extra text is optional. When it is empty, the category key stands in for
                    // it; for example, post 17 by A reported as SPAM gives "Nahlášení příspěvku
                    // (ID: 17, Autor: A): SPAM".
                    string extraDesc = txtDesc.Text.Trim();
                    string finalDesc = string.Format("Nahlášení příspěvku (ID: {0}, Autor: {1}): {2}", post.id, post.authorName, string.IsNullOrEmpty(extraDesc) ? cat : extraDesc);

                    try
                    {
                        btnSubmit.Enabled = false;
                        Dictionary<string, object> payload = new Dictionary<string, object>();
                        payload["category"] = cat;
                        payload["description"] = finalDesc;
                        // The reported user's fields are copied directly from the post, so any of
                        // them that is null is serialized as a JSON null.
                        payload["reportedUserId"] = post.authorId;
                        payload["reportedUserName"] = post.authorName;
                        payload["reportedUserEmail"] = post.authorEmail;
                        if (currentUser != null)
                        {
                            payload["reporterName"] = currentUser.name;
                            payload["reporterEmail"] = currentUser.email;
                        }

                        string responseJson = PostApiJson("/api/reports", new JavaScriptSerializer().Serialize(payload));
                        JavaScriptSerializer ser = new JavaScriptSerializer();
                        Dictionary<string, object> resp = ser.Deserialize<Dictionary<string, object>>(responseJson);
                        // Handled the same way as the support dialog: a missing or null
                        // ticketNumber is shown as "OK".
                        string ticketNum = (resp != null && resp.ContainsKey("ticketNumber")) ? Convert.ToString(resp["ticketNumber"]) : "OK";

                        MessageBox.Show(Translate("reportPostSuccess", "Příspěvek byl nahlášen administrátorovi. Číslo tiketu:") + " " + ticketNum + "\n\n" + Translate("supportTicketHelp", "Správci MiviRiau vám odpoví přímo do vašich zpráv."), Translate("reportPostModalTitle", "Nahlášení příspěvku"), MessageBoxButtons.OK, MessageBoxIcon.Information);
                        dlg.Close();
                    }
                    catch (Exception ex)
                    {
                        // Only a failure enables the button again and keeps the dialog open, so
                        // the user can change the reason and submit once more.
                        btnSubmit.Enabled = true;
                        MessageBox.Show(Translate("supportError", "Chyba při hlášení: ") + ex.Message, Translate("errorTitle", "Chyba"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                };

                dlg.Controls.Add(lblContext);
                dlg.Controls.Add(lblCat);
                dlg.Controls.Add(cmbCat);
                dlg.Controls.Add(lblDesc);
                dlg.Controls.Add(txtDesc);
                dlg.Controls.Add(btnCancel);
                dlg.Controls.Add(btnSubmit);
                dlg.ShowDialog(this);
            }
        }

    }
}
