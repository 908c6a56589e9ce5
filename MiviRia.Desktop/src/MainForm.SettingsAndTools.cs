/*
 * Builds the profile settings page inside mainContent and handles the SOS confirmation dialog,
 * text scaling, contrast, fullscreen and picture loading. ShowSettingsView keeps no controls in
 * fields: the save handler closes over the text boxes and the isDemo flag, so each call builds a
 * fresh, self-contained set. Saving validates input, sends a PATCH with the new profile, and only
 * after that call returns updates currentUser, the saved session and the window title.
 * ChangeFontScale and ToggleContrast change shared fields and then call SwitchTab(activeTab) when
 * a user is logged in. LoadImageIntoBox takes an image from an inline data URI, from a disk cache
 * named by the source's hash, or from a background download that fills that cache.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Web.Script.Serialization;
using System.Windows.Forms;
using System.Threading;

namespace MiviRia.Desktop
{
    public partial class MainForm : Form
    {
        /// <summary>
        /// Replaces whatever mainContent shows with a scrollable page of cards. The cards are
        /// stacked in a top-down FlowLayoutPanel, each one sized to cardWidth. Inside each card,
        /// controls are placed at absolute points: each label sits 22 px above its box, and rows
        /// are 62 px apart (52/74, 114/136, 176/198).
        /// </summary>
        private void ShowSettingsView()
        {
            // Clear only detaches the previous view's controls from the container; it does not
            // dispose them.
            mainContent.Controls.Clear();
            
            // The page scrolls because AutoScroll is on and controllerFlow, docked to the top and
            // auto-sized, can grow taller than the visible area.
            Panel scroll = new Panel { 
                Dock = DockStyle.Fill, AutoScroll = true, BackColor = Color.FromArgb(248, 250, 252),
                Padding = new Padding(30, 20, 30, 40)
            };

            // Title panel above FlowLayout
            Panel titlePanel = new Panel { Dock = DockStyle.Top, Height = 65, Padding = new Padding(0, 0, 0, 10) };
            Label lblTitle = new Label { 
                Text = "⚙️ " + Translate("settingsTitle", "Nastavení vašeho profilu"), Font = new Font("Segoe UI", 18f, FontStyle.Bold), 
                ForeColor = Color.FromArgb(30, 58, 138), Dock = DockStyle.Top, Height = 32
            };
            Label lblDesc = new Label { 
                Text = Translate("settingsSubtitle", "Upravte si osobní údaje, zabezpečení a přizpůsobení zobrazení aplikace"), Font = new Font("Segoe UI", 10f), 
                ForeColor = Color.FromArgb(100, 116, 139), Dock = DockStyle.Top, Height = 22
            };
            // With Dock = Top, the control added last is docked first and lands at the top edge.
            // lblTitle is added after lblDesc, so the title appears above the subtitle.
            titlePanel.Controls.Add(lblDesc);
            titlePanel.Controls.Add(lblTitle);

            // FLOW LAYOUT controller panel for categorized settings sections
            FlowLayoutPanel controllerFlow = new FlowLayoutPanel {
                Dock = DockStyle.Top,
                AutoSize = true,
                AutoSizeMode = AutoSizeMode.GrowAndShrink,
                FlowDirection = FlowDirection.TopDown,
                WrapContents = false,
                Padding = new Padding(0, 10, 0, 30)
            };

            // Card width is the content area's width minus 80, clamped to 520..680; the scroll
            // panel fills that area only once it is added, so its own width is not used. For
            // example, 700 gives 620, 500 gives 520 and 900 gives 680. Every field below is sized
            // cardWidth - 44 so it fits inside the card.
            int cardWidth = Math.Min(680, Math.Max(520, mainContent.ClientSize.Width - 80));

            // ---------------- 1. CARD: PERSONAL DETAILS ----------------
            Panel personalCard = new Panel {
                Width = cardWidth,
                BackColor = Color.White,
                BorderStyle = BorderStyle.FixedSingle,
                Margin = new Padding(0, 0, 0, 16),
                Padding = new Padding(20)
            };

            Label lblPersonalTitle = new Label {
                Text = "👤 " + Translate("personalDetailsTitle", "Osobní údaje profilu"), Font = new Font("Segoe UI", 13f, FontStyle.Bold),
                ForeColor = Color.FromArgb(30, 58, 138), Location = new Point(20, 16), AutoSize = true
            };
            Label lblEmailLabel = new Label {
                Text = Translate("emailLabel", "E-mail") + " (" + Translate("cannotBeChanged", "nelze měnit") + "):", Font = new Font("Segoe UI", 9.5f, FontStyle.Bold),
                ForeColor = Color.FromArgb(71, 85, 105), Location = new Point(20, 52), AutoSize = true
            };
            // The e-mail box is read-only and the save handler never reads it, so the address is
            // shown but never sent. With no logged-in user, all three boxes start empty.
            TextBox txtEmail = new TextBox {
                Text = currentUser != null ? currentUser.email : "",
                ReadOnly = true, Font = new Font("Segoe UI", 11f), BackColor = Color.FromArgb(241, 245, 249),
                Location = new Point(20, 74), Size = new Size(cardWidth - 44, 30)
            };

            Label lblNameLabel = new Label {
                Text = Translate("fullName", "Jméno a příjmení") + ":", Font = new Font("Segoe UI", 9.5f, FontStyle.Bold),
                ForeColor = Color.FromArgb(71, 85, 105), Location = new Point(20, 114), AutoSize = true
            };
            TextBox txtName = new TextBox {
                Text = currentUser != null ? currentUser.name : "",
                Font = new Font("Segoe UI", 11f), Location = new Point(20, 136), Size = new Size(cardWidth - 44, 30)
            };

            Label lblPhoneLabel = new Label {
                Text = Translate("phoneLabel", "Telefonní číslo") + ":", Font = new Font("Segoe UI", 9.5f, FontStyle.Bold),
                ForeColor = Color.FromArgb(71, 85, 105), Location = new Point(20, 176), AutoSize = true
            };
            TextBox txtPhone = new TextBox {
                Text = currentUser != null ? currentUser.phoneNumber : "",
                Font = new Font("Segoe UI", 11f), Location = new Point(20, 198), Size = new Size(cardWidth - 44, 30)
            };

            // A height of 246 leaves 18 px below the phone box, which runs from 198 to 228.
            personalCard.Height = 246;
            personalCard.Controls.Add(txtPhone);
            personalCard.Controls.Add(lblPhoneLabel);
            personalCard.Controls.Add(txtName);
            personalCard.Controls.Add(lblNameLabel);
            personalCard.Controls.Add(txtEmail);
            personalCard.Controls.Add(lblEmailLabel);
            personalCard.Controls.Add(lblPersonalTitle);


            // ---------------- 2. CARD: PASSWORD ----------------
            Panel passCard = new Panel {
                Width = cardWidth,
                BackColor = Color.White,
                BorderStyle = BorderStyle.FixedSingle,
                Margin = new Padding(0, 0, 0, 16),
                Padding = new Padding(20)
            };

            Label lblPassTitle = new Label {
                Text = "🔒 " + Translate("securityPasswordTitle", "Zabezpečení a heslo"), Font = new Font("Segoe UI", 13f, FontStyle.Bold),
                ForeColor = Color.FromArgb(30, 58, 138), Location = new Point(20, 16), AutoSize = true
            };
            passCard.Controls.Add(lblPassTitle);

            // Worked out once, when the view is built. The save handler uses this captured value,
            // so it does not change while the page stays open.
            bool isDemo = currentUser != null && IsDemoAccount(currentUser.email);
            // These placeholders are never added to a form, so their Text stays empty. The save
            // handler can read them in demo mode without a null check, and the empty text skips
            // the password branch.
            TextBox txtNewPass = new TextBox();
            TextBox txtConfirmPass = new TextBox();

            if (isDemo)
            {
                Panel infoPanel = new Panel {
                    Location = new Point(20, 50), Size = new Size(cardWidth - 44, 90),
                    BackColor = Color.FromArgb(254, 243, 199), BorderStyle = BorderStyle.FixedSingle,
                    Padding = new Padding(12)
                };
                Label lblInfoTitle = new Label {
                    Text = "🔒 " + Translate("demoPasswordNoticeTitle", "Změna hesla u demo účtu není povolena"), Font = new Font("Segoe UI", 10.5f, FontStyle.Bold),
                    ForeColor = Color.FromArgb(146, 64, 14), Dock = DockStyle.Top, Height = 22
                };
                Label lblInfoMsg = new Label {
                    Text = Translate("demoPasswordNoticeText", "Tento účet slouží jako ukázkový profil (babička, rodina, lékař). Aby zůstala zachována funkčnost rychlého zkušebního přihlášení, heslo zde nelze měnit. Pro možnost nastavení vlastního hesla se prosím zaregistrujte jako nový uživatel."), Font = new Font("Segoe UI", 9f),
                    ForeColor = Color.FromArgb(120, 53, 15), Dock = DockStyle.Fill
                };
                // The message label fills whatever height is left below the title. This works
                // because the Top-docked title is added last and is therefore docked first.
                infoPanel.Controls.Add(lblInfoMsg);
                infoPanel.Controls.Add(lblInfoTitle);
                passCard.Controls.Add(infoPanel);
                // A height of 160 gives the info panel (y 50 to 140) a 20 px margin below it.
                passCard.Height = 160;
            }
            else
            {
                Label lblNewPassLabel = new Label {
                    Text = Translate("newPasswordLabel", "Nové heslo (nechte prázdné pro zachování stávajícího):"), Font = new Font("Segoe UI", 9.5f, FontStyle.Bold),
                    ForeColor = Color.FromArgb(71, 85, 105), Location = new Point(20, 52), AutoSize = true
                };
                // This replaces the placeholder before the save handler is built. The handler
                // captures the variable, not the old instance, so it reads this visible box.
                txtNewPass = new TextBox {
                    Font = new Font("Segoe UI", 11f), PasswordChar = '•', Location = new Point(20, 74), Size = new Size(cardWidth - 44, 30)
                };

                Label lblConfirmLabel = new Label {
                    Text = Translate("confirmPasswordLabel", "Potvrzení nového hesla:"), Font = new Font("Segoe UI", 9.5f, FontStyle.Bold),
                    ForeColor = Color.FromArgb(71, 85, 105), Location = new Point(20, 114), AutoSize = true
                };
                txtConfirmPass = new TextBox {
                    Font = new Font("Segoe UI", 11f), PasswordChar = '•', Location = new Point(20, 136), Size = new Size(cardWidth - 44, 30)
                };
                passCard.Controls.Add(txtConfirmPass);
                passCard.Controls.Add(lblConfirmLabel);
                passCard.Controls.Add(txtNewPass);
                passCard.Controls.Add(lblNewPassLabel);
                // A height of 186 leaves 20 px below the confirm box, which spans 136 to 166.
                passCard.Height = 186;
            }


            // ---------------- 3. CARD: SENIOR CUSTOMIZATION ----------------
            Panel seniorCard = new Panel {
                Width = cardWidth, Height = 115,
                BackColor = Color.White,
                BorderStyle = BorderStyle.FixedSingle,
                Margin = new Padding(0, 0, 0, 16),
                Padding = new Padding(20)
            };

            Label lblSeniorTitle = new Label {
                Text = "👁️ " + Translate("seniorCustomizationTitle", "Přizpůsobení pro seniory"), Font = new Font("Segoe UI", 13f, FontStyle.Bold),
                ForeColor = Color.FromArgb(30, 58, 138), Location = new Point(20, 16), AutoSize = true
            };

            Button btnZoomIn = new Button {
                Text = "A+ " + Translate("enlargeText", "Zvětšit"), UseMnemonic = false, Font = new Font("Segoe UI", 10.5f, FontStyle.Bold),
                BackColor = Color.FromArgb(59, 130, 246), ForeColor = Color.White, FlatStyle = FlatStyle.Flat,
                Size = new Size(150, 42), Location = new Point(20, 50), Cursor = Cursors.Hand
            };
            btnZoomIn.FlatAppearance.BorderSize = 0;
            // Each press changes the scale by 0.15, within the limits set in ChangeFontScale.
            btnZoomIn.Click += (s, e) => ChangeFontScale(0.15f);

            Button btnZoomOut = new Button {
                Text = "A- " + Translate("shrinkText", "Zmenšit"), UseMnemonic = false, Font = new Font("Segoe UI", 10.5f, FontStyle.Bold),
                BackColor = Color.FromArgb(203, 213, 225), ForeColor = Color.FromArgb(30, 41, 59), FlatStyle = FlatStyle.Flat,
                Size = new Size(150, 42), Location = new Point(180, 50), Cursor = Cursors.Hand
            };
            btnZoomOut.FlatAppearance.BorderSize = 0;
            btnZoomOut.Click += (s, e) => ChangeFontScale(-0.15f);

            // The caption reflects highContrast only at the moment the page is built.
            // ToggleContrast updates the separate btnContrast, not this button.
            Button btnContrastSet = new Button {
                Text = highContrast ? "🎨 " + Translate("normalContrast", "Běžný") : "🎨 " + Translate("contrast", "Kontrast"), UseMnemonic = false,
                Font = new Font("Segoe UI", 10.5f, FontStyle.Bold),
                BackColor = Color.FromArgb(30, 41, 59), ForeColor = Color.White, FlatStyle = FlatStyle.Flat,
                Size = new Size(190, 42), Location = new Point(340, 50), Cursor = Cursors.Hand
            };
            btnContrastSet.FlatAppearance.BorderSize = 0;
            // This button and btnContrast both call the same toggle, so they share a single
            // highContrast state.
            btnContrastSet.Click += (s, e) => ToggleContrast();

            seniorCard.Controls.Add(btnContrastSet);
            seniorCard.Controls.Add(btnZoomOut);
            seniorCard.Controls.Add(btnZoomIn);
            seniorCard.Controls.Add(lblSeniorTitle);


            // ---------------- 4. SAVE BUTTON & CONFIRM NOTICE (separate) ----------------
            Label lblSavedMsg = new Label {
                Font = new Font("Segoe UI", 11f, FontStyle.Bold),
                ForeColor = Color.FromArgb(22, 101, 52), BackColor = Color.FromArgb(220, 252, 231),
                BorderStyle = BorderStyle.FixedSingle, Size = new Size(cardWidth, 42), TextAlign = ContentAlignment.MiddleCenter,
                Visible = false, Margin = new Padding(0, 0, 0, 12)
            };

            // lblSavedMsg starts hidden, so the save button sits directly under the language card
            // until the first successful save shows the notice.
            Button btnSaveSettings = new Button {
                Text = "💾 " + Translate("saveSettingsBtn", "Uložit nastavení profilu"), UseMnemonic = false, Font = new Font("Segoe UI", 12.5f, FontStyle.Bold),
                BackColor = Color.FromArgb(37, 99, 235), ForeColor = Color.White, FlatStyle = FlatStyle.Flat,
                Size = new Size(cardWidth, 50), Cursor = Cursors.Hand, Margin = new Padding(0, 0, 0, 16)
            };
            btnSaveSettings.FlatAppearance.BorderSize = 0;
            // Runs all checks before touching the button or the server. Each failed check shows a
            // warning and returns, leaving the form as it was.
            btnSaveSettings.Click += delegate (object sender, EventArgs e) {
                // The name is trimmed, so a name made only of spaces counts as empty and is
                // rejected.
                string newName = txtName.Text.Trim();
                if (string.IsNullOrEmpty(newName))
                {
                    MessageBox.Show(Translate("enterYourNamePrompt", "Zadejte prosím své jméno."), Translate("warningTitle", "Upozornění"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }
                string newPhone = txtPhone.Text.Trim();
                // Passwords are not trimmed: spaces count toward the length and must match exactly
                // in the confirm box.
                string newPass = txtNewPass.Text;
                string confirm = txtConfirmPass.Text;

                // Password rules apply only when a new password was typed. For example, "abc"
                // fails the six-character minimum, and "abcdef" with "abcdeg" in the confirm box
                // fails the match check. A blank box keeps the current password.
                if (!isDemo && !string.IsNullOrEmpty(newPass))
                {
                    if (newPass.Length < 6)
                    {
                        MessageBox.Show(Translate("passwordMinLengthError", "Nové heslo musí mít alespoň 6 znaků."), Translate("passwordErrorTitle", "Chyba hesla"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        return;
                    }
                    if (newPass != confirm)
                    {
                        MessageBox.Show(Translate("passwordMismatchError", "Zadaná nová hesla se neshodují."), Translate("passwordErrorTitle", "Chyba hesla"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        return;
                    }
                }

                // Disabling the button stops a second click from starting another save. The
                // finally block restores both the caption and the enabled state, whether the save
                // worked or failed.
                btnSaveSettings.Enabled = false;
                btnSaveSettings.Text = Translate("savingProgress", "Ukládám...");

                try {
                    // Name and phone are always sent, even when the phone is empty. The password
                    // key is added only when a new one passed the checks above.
                    var updates = new Dictionary<string, object>();
                    updates["name"] = newName;
                    updates["phoneNumber"] = newPhone;
                    if (!isDemo && !string.IsNullOrEmpty(newPass))
                    {
                        updates["password"] = newPass;
                    }
                    // JavaScriptSerializer escapes the string values, so quotes or backslashes in
                    // a name still produce valid JSON.
                    string bodyJson = new JavaScriptSerializer().Serialize(updates);
                    PatchApiJson("/api/auth/me", bodyJson);

                    // The local user and saved session change only after PatchApiJson returns. If
                    // it throws, control jumps to the catch and nothing local is touched. The session
                    // file is rewritten only if it exists, that is, if the user chose to be remembered.
                    currentUser.name = newName;
                    // If the session file is not there, the change lives only in memory and on the
                    // server.
                    currentUser.phoneNumber = newPhone;
                    if (File.Exists(sessionFile)) SaveSession(currentUser);

                    // Keeps the header in step with the saved name, using the same format the
                    // window title uses here.
                    lblAppTitle.Text = string.Format("MiviRia  |  {0}", currentUser.name);
                    lblSavedMsg.Text = "✅ " + Translate("profileSavedNotice", "Vaše nastavení a profil byly úspěšně uloženy!");
                    lblSavedMsg.Visible = true;
                    
                    // The password boxes are cleared only when they were real, visible fields, so
                    // a password is not left typed after it has been saved.
                    if (!isDemo)
                    {
                        txtNewPass.Clear();
                        txtConfirmPass.Clear();
                    }
                } catch (Exception ex) {
                    // The server's error text is appended to the translated prefix. The local
                    // user, the session and the header stay unchanged, because the failure happens
                    // before those updates.
                    MessageBox.Show(Translate("settingsSaveError", "Chyba při ukládání nastavení: ") + ex.Message, Translate("errorTitle", "Chyba"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                } finally {
                    btnSaveSettings.Enabled = true;
                    btnSaveSettings.Text = "💾 " + Translate("saveSettingsBtn", "Uložit nastavení profilu");
                }
            };

            // ---------------- 5. LOGOUT BUTTON ----------------
            Button btnLogoutLocal = new Button {
                Text = "🚪 " + Translate("logoutFromPc", "Odhlásit se z tohoto počítače"),
                UseMnemonic = false,
                Font = new Font("Segoe UI", 11f, FontStyle.Bold),
                BackColor = Color.FromArgb(254, 226, 226), ForeColor = Color.FromArgb(185, 28, 28),
                FlatStyle = FlatStyle.Flat, Size = new Size(cardWidth, 44), Cursor = Cursors.Hand
            };
            btnLogoutLocal.FlatAppearance.BorderSize = 0;
            btnLogoutLocal.Click += (s, e) => LogoutUser();

            // The order of adding sets the vertical order: personal details, password, senior
            // options, language, saved notice, save button, logout, then the delete button when it
            // applies.
            controllerFlow.Controls.Add(personalCard);
            controllerFlow.Controls.Add(passCard);
            controllerFlow.Controls.Add(seniorCard);

            // ---------------- 6. CARD: PREFERRED LANGUAGE & FLAG GRID ----------------
            Panel langCard = new Panel {
                Width = cardWidth, Height = 270,
                BackColor = Color.White, BorderStyle = BorderStyle.FixedSingle,
                Margin = new Padding(0, 0, 0, 16), Padding = new Padding(20)
            };
            Label lblLangTitle = new Label {
                Text = "🌐 " + Translate("preferredLangTitle", "Jazyk a překlady"), Font = new Font("Segoe UI", 13f, FontStyle.Bold),
                ForeColor = Color.FromArgb(30, 58, 138), Location = new Point(20, 16), AutoSize = true
            };
            Label lblLangSubtitle = new Label {
                Text = Translate("selectLangPrompt", "Kliknutím na vlaječku zvolte jazyk:"), Font = new Font("Segoe UI", 9.5f),
                ForeColor = Color.FromArgb(100, 116, 139), Location = new Point(20, 44),
                Size = new Size(cardWidth - 44, 24)
            };
            langCard.Controls.Add(lblLangSubtitle);
            langCard.Controls.Add(lblLangTitle);

            FlowLayoutPanel flagsGrid = new FlowLayoutPanel {
                Location = new Point(20, 72), Size = new Size(cardWidth - 44, 180),
                AutoScroll = true, WrapContents = true,
                BackColor = Color.FromArgb(248, 250, 252), Padding = new Padding(4)
            };

            // One button per language goes into a wrapping grid. Each button takes 146 px with its
            // margins. With cardWidth 620, the grid is 576 px wide, less 8 px of padding, so three
            // buttons fit per row. Rows beyond 180 px scroll inside the grid.
            foreach (var lang in AllLanguages)
            {
                // Only the button whose code equals userPreferredLang gets the blue fill and
                // border; the rest are white with a grey border.
                bool isSelected = (lang.Code == userPreferredLang);
                Button flagBtn = new Button {
                    Text = "  " + lang.NativeName,
                    UseMnemonic = false,
                    Image = GetFlagImage(lang.FlagCode),
                    ImageAlign = ContentAlignment.MiddleLeft,
                    TextAlign = ContentAlignment.MiddleLeft,
                    TextImageRelation = TextImageRelation.ImageBeforeText,
                    Font = new Font("Segoe UI", 9.5f, FontStyle.Bold),
                    Size = new Size(140, 36),
                    Margin = new Padding(3),
                    FlatStyle = FlatStyle.Flat,
                    Cursor = Cursors.Hand,
                    Padding = new Padding(6, 0, 4, 0),
                    BackColor = isSelected ? Color.FromArgb(219, 234, 254) : Color.White,
                    ForeColor = isSelected ? Color.FromArgb(30, 58, 138) : Color.FromArgb(30, 41, 59)
                };
                flagBtn.FlatAppearance.BorderSize = 2;
                flagBtn.FlatAppearance.BorderColor = isSelected ? Color.FromArgb(37, 99, 235) : Color.FromArgb(203, 213, 225);
                // Since C# 5, each foreach iteration has its own lang variable, so every button
                // passes its own language code rather than the last one in the list.
                flagBtn.Click += (s, e) => {
                    SetUserLanguage(lang.Code);
                };
                flagsGrid.Controls.Add(flagBtn);
            }
            langCard.Controls.Add(flagsGrid);
            controllerFlow.Controls.Add(langCard);

            // A hidden label takes no space in a FlowLayoutPanel, so the notice only pushes the
            // buttons down once it becomes visible.
            controllerFlow.Controls.Add(lblSavedMsg);
            controllerFlow.Controls.Add(btnSaveSettings);
            controllerFlow.Controls.Add(btnLogoutLocal);
            
            // The delete button appears only for a logged-in user with an auth token whose e-mail
            // lacks the fixed suffix checked below. A null e-mail counts as empty, so the button
            // is shown.
            if (currentUser != null && !string.IsNullOrEmpty(authToken))
            {
                string userEmail = currentUser.email ?? "";
                if (!userEmail.EndsWith("@deti.bezpecna-sit"))
                {
                    Button btnDeleteAccount = new Button {
                        Text = "🗑️ " + Translate("accountDeleteButton", "Smazat účet") + " – " + Translate("accountDeleteWhere", "v Bezpečné síti, se zálohou dat"),
                        UseMnemonic = false,
                        Font = new Font("Segoe UI", 10f, FontStyle.Bold),
                        BackColor = Color.White, ForeColor = Color.FromArgb(159, 18, 57),
                        FlatStyle = FlatStyle.Flat, Size = new Size(cardWidth, 40),
                        Margin = new Padding(0, 12, 0, 0), Cursor = Cursors.Hand
                    };
                    btnDeleteAccount.FlatAppearance.BorderColor = Color.FromArgb(253, 164, 175);
                    btnDeleteAccount.Click += delegate (object sender, EventArgs e) {
                        // Without the embedded browser runtime, the page opens through the shell's
                        // default handler. Any failure there is ignored and the user sees nothing.
                        if (!WebViewSupport.RuntimeAvailable())
                        {
                            try { Process.Start("https://account.example/smazat"); } catch { }
                            return;
                        }
                        // Shown modeless, with this form as its owner, so it stays above the main
                        // window while the settings page remains usable.
                        new WebPageForm("🗑️ " + Translate("accountDeleteButton", "Smazat účet"), "https://account.example/smazat", null, null, null, null).Show(this);
                    };
                    controllerFlow.Controls.Add(btnDeleteAccount);
                }
            }

            // controllerFlow is added before titlePanel, so the title, docked last, takes the top
            // edge and the cards follow below it.
            scroll.Controls.Add(controllerFlow);
            scroll.Controls.Add(titlePanel);
            mainContent.Controls.Add(scroll);
        }

        /// <summary>
        /// Opens a modal confirmation. Only the red button sends the signal; either button closes
        /// the dialog.
        /// </summary>
        private void BtnSos_Click(object sender, EventArgs e)
        {
            Form dlg = new Form { 
                Text = "🚨 " + Translate("sosConfirmModalTitle", "POTVRZENÍ TÍSŇOVÉHO SIGNÁLU"), Size = new Size(540, 320), StartPosition = FormStartPosition.CenterParent,
                BackColor = Color.FromArgb(254, 242, 242), FormBorderStyle = FormBorderStyle.FixedDialog, MaximizeBox = false, MinimizeBox = false
            };
            Label lblMsg = new Label {
                Text = Translate("sosConfirmModalPrompt", "OPRAVDU POTŘEBUJETE POMOC RODINY?\n\nStisknutím červeného tlačítka odešlete tísňový signál celé své rodině."),
                Font = new Font("Segoe UI", 12.5f, FontStyle.Bold),
                ForeColor = Color.FromArgb(153, 27, 27), TextAlign = ContentAlignment.MiddleCenter,
                Dock = DockStyle.Top, Height = 130, Padding = new Padding(14)
            };
            Button btnYes = new Button {
                Text = "🚨 " + Translate("sosConfirmCallBtn", "ANO, ZAVOLAT POMOC!"),
                UseMnemonic = false,
                Font = new Font("Segoe UI", 13f, FontStyle.Bold),
                BackColor = Color.FromArgb(220, 38, 38), ForeColor = Color.White,
                FlatStyle = FlatStyle.Flat, Size = new Size(240, 54), Location = new Point(20, 180), Cursor = Cursors.Hand
            };
            btnYes.FlatAppearance.BorderSize = 0;
            btnYes.Click += delegate (object sender2, EventArgs e2) {
                try {
                    string seniorName = currentUser != null ? currentUser.name : "Senior v nouzi";
                    // The JSON is built with string.Format: doubled braces become literal braces,
                    // and EscapeJson keeps quotes in the name from breaking the body. When no user
                    // is logged in, a fixed fallback name is sent.
                    PostApiJson("/api/sos", string.Format("{{\"seniorName\":\"{0}\",\"message\":\"SOS tísňové volání ze MiviRiau!\"}}", EscapeJson(seniorName)));
                    MessageBox.Show(Translate("sosSentSuccess", "✅ TÍSŇOVÝ SIGNÁL BYL ODESLÁN!\n\nVaše rodina byla okamžitě vyrozuměna."), "SOS", MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
                catch (Exception ex) {
                    // A failed send shows the error text followed by the translated
                    // emergency-number prompt.
                    MessageBox.Show(Translate("sosSendError", "Chyba při odesílání SOS: ") + ex.Message + Translate("sosEmergencyCallPrompt", "\n\nVolejte ihned linku 112 nebo 155!"), "SOS", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                // Runs after either message box, so the dialog closes whether the post succeeded
                // or threw.
                dlg.Close();
            };
            Button btnNo = new Button {
                Text = Translate("sosConfirmCancelBtn", "NE, TO BYL OMYL"),
                UseMnemonic = false,
                Font = new Font("Segoe UI", 11f, FontStyle.Bold),
                BackColor = Color.FromArgb(203, 213, 225), ForeColor = Color.FromArgb(30, 41, 59),
                FlatStyle = FlatStyle.Flat, Size = new Size(200, 54), Location = new Point(290, 180), Cursor = Cursors.Hand
            };
            btnNo.FlatAppearance.BorderSize = 0;
            btnNo.Click += delegate (object sender3, EventArgs e3) { dlg.Close(); };

            dlg.Controls.Add(btnNo);
            dlg.Controls.Add(btnYes);
            dlg.Controls.Add(lblMsg);
            // ShowDialog blocks here until one of the buttons calls Close.
            dlg.ShowDialog(this);
        }

        private void ChangeFontScale(float delta)
        {
            // The scale is clamped to the range 0.85 to 1.6. For example, 1.5 + 0.15 = 1.65
            // becomes 1.6, and 0.9 − 0.15 = 0.75 becomes 0.85, so extra presses at a limit change
            // nothing.
            currentFontScale = Math.Max(0.85f, Math.Min(1.6f, currentFontScale + delta));
            // The new scale is stored even with no user logged in; the current tab is only redrawn
            // for a logged-in user.
            if (currentUser != null) SwitchTab(activeTab);
        }

        private void ToggleContrast()
        {
            highContrast = !highContrast;
            // Updates the toolbar's contrast button, then lays out the top rows again after its
            // caption changes.
            btnContrast.Text = highContrast ? "🎨 " + Translate("normalContrast", "Normální") : "🎨 " + Translate("contrast", "Kontrast");
            RelayoutTopRows();
            if (currentUser != null) SwitchTab(activeTab);
        }

        private void ToggleFullscreen()
        {
            // The window state and border are saved only when entering fullscreen, and leaving
            // restores exactly those values. The border is removed before maximizing, so the
            // maximized window has no frame.
            if (!isFullscreen)
            {
                prevWindowState = this.WindowState;
                prevBorderStyle = this.FormBorderStyle;
                this.FormBorderStyle = FormBorderStyle.None;
                this.WindowState = FormWindowState.Maximized;
                btnFullscreen.Text = "⛶ " + Translate("windowed", "Okno");
                isFullscreen = true;
            }
            else
            {
                this.FormBorderStyle = prevBorderStyle;
                this.WindowState = prevWindowState;
                btnFullscreen.Text = "⛶ " + Translate("fullscreen", "Celá");
                isFullscreen = false;
            }
            // Runs in both directions, because the fullscreen button's caption and the window size
            // change either way.
            RelayoutTopRows();
        }

        private void LoadImageIntoBox(PictureBox box, string src)
        {
            // A null or empty source does nothing, and any image the box already has is kept.
            if (string.IsNullOrEmpty(src)) return;
            // Inline data URIs are decoded straight from the base64 after the first comma and are
            // never cached or downloaded. Any decode error is swallowed and the box keeps its
            // previous image. The stream stays open, as the image reads from it for its lifetime.
            if (src.StartsWith("data:image/"))
            {
                try {
                    // comma > 0 requires at least one character before the comma. Without a comma,
                    // nothing is assigned and the method returns.
                    int comma = src.IndexOf(',');
                    if (comma > 0) {
                        byte[] bytes = Convert.FromBase64String(src.Substring(comma + 1));
                        box.Image = Image.FromStream(new MemoryStream(bytes));
                    }
                } catch { }
                return;
            }

            // The cache file is named from the absolute value of the source string's hash, so
            // equal strings map to the same file. For example, a hash of -12345 gives "12345.img".
            string localPic = Path.Combine(imagesDir, Math.Abs(src.GetHashCode()).ToString() + ".img");
            if (File.Exists(localPic))
            {
                // If the cached file cannot be loaded as an image, the method falls through and
                // downloads the picture again.
                try { box.Image = Image.FromFile(localPic); return; } catch { }
            }
            // Downloading runs on a pool thread so the UI does not block. The file is written
            // before display, so later calls find it in the cache; a write that collides with
            // another box's download of the same address is skipped, and the picture still shows.
            ThreadPool.QueueUserWorkItem(delegate (object state) {
                try {
                    // The catch around this block also covers the WebClient, so a network or
                    // decode error is swallowed inside the pool thread.
                    using (WebClient wc = new WebClient()) {
                        byte[] bytes = wc.DownloadData(src);
                        // Only IOException is ignored here; any other write error ends up in the
                        // outer catch, and the picture is not shown.
                        try { File.WriteAllBytes(localPic, bytes); } catch (IOException) { }
                        // The stream is left open because the image reads from it for its
                        // lifetime.
                        Image img = Image.FromStream(new MemoryStream(bytes));
                        // PictureBox must be updated on the UI thread, so the assignment is
                        // marshalled with BeginInvoke. Any failure in the download or decode
                        // is swallowed and leaves the box empty.
                        this.BeginInvoke(new MethodInvoker(delegate () {
                            box.Image = img;
                        }));
                    }
                } catch { }
            });
        }
    }
}
