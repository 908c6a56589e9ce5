/*
 * Builds the main window's two top rows and the two signed-out screens. BuildTwoRowTopBar creates
 * a header row with the title, the status and the right-aligned tool buttons, plus a row of
 * navigation tabs, and then RelayoutTopRows sizes each button to its text and places both rows.
 * Tab clicks go through SwitchTab, which needs a signed-in user. It records the active key,
 * recolours the tabs through UpdateTabButtonsHighlight and rebuilds mainContent. ShowLoginView and
 * ShowDemoAccountsScreen hide both rows and fill mainContent with a login card or a page of demo
 * cards, and each screen's buttons lead to the other screen or into SsoSignIn.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace MiviRia.Desktop
{
    public partial class MainForm : Form
    {
        /// <summary>
        /// Creates every top-bar control and assigns the shared fields that RelayoutTopRows and
        /// UpdateTabButtonsHighlight read later, so it must run before either of them. It builds
        /// topHeaderPanel and navTabsRow but does not add them to the form.
        /// </summary>
        private void BuildTwoRowTopBar()
        {
            // ROW 1: Title and Accessibility Tools
            topHeaderPanel = new Panel
            {
                Dock = DockStyle.Top,
                Height = 56,
                BackColor = Color.FromArgb(30, 58, 138),
                Padding = new Padding(12, 6, 12, 6)
            };

            // The title auto-sizes from x 14, and its Right edge decides where the status label
            // sits.
            lblAppTitle = new Label
            {
                Text = "MiviRia",
                ForeColor = Color.White,
                Font = new Font("Segoe UI", 17F, FontStyle.Bold),
                AutoSize = true,
                Location = new Point(14, 12)
            };

            // The x of 170 is also the floor used by the title's SizeChanged handler, so the
            // status never moves left of this starting point.
            lblStatus = new Label
            {
                Text = "🟢 server.example",
                ForeColor = Color.FromArgb(187, 247, 208),
                Font = new Font("Segoe UI", 9F, FontStyle.Bold),
                AutoSize = true,
                Location = new Point(170, 20)
            };
            // The title grows with the signed-in user's name; the status moves along so the title
            // does not cover it, and it lies under the buttons, so a long name never hides them.
            lblAppTitle.SizeChanged += (s, e) => { lblStatus.Left = Math.Max(170, lblAppTitle.Right + 12); lblStatus.SendToBack(); };

            // Right aligned buttons (positioned in RelayoutTopRows)
            btnSos = new Button
            {
                Text = "🚨 SOS POMOC",
                BackColor = Color.FromArgb(220, 38, 38),
                ForeColor = Color.White,
                Font = new Font("Segoe UI", 11F, FontStyle.Bold),
                FlatStyle = FlatStyle.Flat,
                Size = new Size(140, 42),
                Cursor = Cursors.Hand
            };
            // A flat button draws a border by default; size 0 leaves only the red fill.
            btnSos.FlatAppearance.BorderSize = 0;
            btnSos.Click += BtnSos_Click;

            // The widths passed here are only starting sizes. RelayoutTopRows replaces each one
            // with the larger of a per-button minimum and the measured text width plus 20. The two
            // font buttons pass opposite steps of 0.15 to the same scaling method.
            btnFontPlus = CreateToolButton("A+", 40, (s, e) => ChangeFontScale(0.15f));
            btnFontMinus = CreateToolButton("A-", 40, (s, e) => ChangeFontScale(-0.15f));
            btnContrast = CreateToolButton("🎨 Kontrast", 85, (s, e) => ToggleContrast());
            btnFullscreen = CreateToolButton("⛶ Celá", 70, (s, e) => ToggleFullscreen());
            // The label comes from Translate with a fallback, so its width depends on the
            // language, which is one reason sizing is left to RelayoutTopRows.
            btnSupport = CreateToolButton("🎧 " + Translate("supportBtn", "Podpora"), 100, (s, e) => ShowSupportDialog());
            // Overrides the shared blue set by CreateToolButton; the logout button does the same
            // two lines below.
            btnSupport.BackColor = Color.FromArgb(16, 185, 129);
            btnLogout = CreateToolButton("Odhlásit", 80, (s, e) => LogoutUser());
            btnLogout.BackColor = Color.FromArgb(71, 85, 105);

            // None of these children are docked; their places come from the Location values set
            // above and in RelayoutTopRows.
            topHeaderPanel.Controls.Add(lblAppTitle);
            topHeaderPanel.Controls.Add(lblStatus);
            topHeaderPanel.Controls.Add(btnSos);
            topHeaderPanel.Controls.Add(btnLogout);
            topHeaderPanel.Controls.Add(btnSupport);
            topHeaderPanel.Controls.Add(btnFullscreen);
            topHeaderPanel.Controls.Add(btnContrast);
            topHeaderPanel.Controls.Add(btnFontMinus);
            topHeaderPanel.Controls.Add(btnFontPlus);

            // ROW 2: Navigation Tab Panel (wide buttons left-to-right)
            navTabsRow = new Panel
            {
                Dock = DockStyle.Top,
                Height = 46,
                BackColor = Color.FromArgb(23, 37, 84),
                Padding = new Padding(12, 4, 12, 4)
            };

            // Five tabs route through SwitchTab with a key. The games and clubs tabs call their
            // own openers instead, so clicking them does not set activeTab here.
            btnTabWall = CreateNavTab("📰 Zeď", (s, e) => SwitchTab("wall"));
            btnTabMessages = CreateNavTab("💬 Zprávy", (s, e) => SwitchTab("messages"));
            btnTabContacts = CreateNavTab("👥 Kontakty", (s, e) => SwitchTab("contacts"));
            btnTabReminders = CreateNavTab("📅 Kalendář & léky", (s, e) => SwitchTab("reminders"));
            btnTabWiki = CreateNavTab("📖 Návody", (s, e) => SwitchTab("wiki"));
            btnTabGames = CreateNavTab("🎮 Hry a lekce", (s, e) => OpenGamesHub());
            btnTabClubs = CreateNavTab("☕ Kluby", (s, e) => OpenClubs());
            btnTabSettings = CreateNavTab("⚙\uFE0F Nastavení", (s, e) => SwitchTab("settings"));

            // The tabs are added in display order, but their x positions come from
            // RelayoutTopRows' own array, not from this collection order.
            navTabsRow.Controls.Add(btnTabWall);
            navTabsRow.Controls.Add(btnTabMessages);
            navTabsRow.Controls.Add(btnTabContacts);
            navTabsRow.Controls.Add(btnTabReminders);
            navTabsRow.Controls.Add(btnTabWiki);
            navTabsRow.Controls.Add(btnTabGames);
            navTabsRow.Controls.Add(btnTabClubs);
            navTabsRow.Controls.Add(btnTabSettings);

            // First sizing and placement pass; the right-side positions use topHeaderPanel's
            // client width as it is at this moment.
            RelayoutTopRows();
        }

        /// <summary>
        /// Shared factory for the small header buttons: 38 px tall, blue, flat with no border, with
        /// the given handler attached to Click. Callers change BackColor afterwards where a button
        /// needs another colour.
        /// </summary>
        private Button CreateToolButton(string text, int width, EventHandler onClick)
        {
            // With UseMnemonic off, an ampersand in the text shows as itself instead of marking an
            // access key.
            var btn = new Button
            {
                Text = text,
                UseMnemonic = false,
                Font = new Font("Segoe UI", 9.5F, FontStyle.Bold),
                BackColor = Color.FromArgb(59, 130, 246),
                ForeColor = Color.White,
                FlatStyle = FlatStyle.Flat,
                Size = new Size(width, 38),
                Cursor = Cursors.Hand
            };
            btn.FlatAppearance.BorderSize = 0;
            btn.Click += onClick;
            return btn;
        }

        /// <summary>
        /// Builds a transparent navigation tab whose width is fixed at creation from its text.
        /// Example: text measuring 80 px gives Math.Max(120, 100) = 120, and text measuring 150 px
        /// gives 170. Short labels share a 120 px floor and long ones get 10 px on each side.
        /// </summary>
        private Button CreateNavTab(string text, EventHandler onClick)
        {
            // The same Font instance is used for measuring and for the button, so the width
            // matches how the text is drawn.
            var font = new Font("Segoe UI", 11F, FontStyle.Bold);
            int measuredWidth = TextRenderer.MeasureText(text, font).Width;
            int btnWidth = Math.Max(120, measuredWidth + 20);

            var btn = new Button
            {
                Text = text,
                UseMnemonic = false,
                Font = font,
                BackColor = Color.Transparent,
                ForeColor = Color.FromArgb(224, 231, 255),
                FlatStyle = FlatStyle.Flat,
                Size = new Size(btnWidth, 38),
                Cursor = Cursors.Hand
            };
            btn.FlatAppearance.BorderSize = 0;
            btn.Click += onClick;
            return btn;
        }

        /// <summary>
        /// Recomputes the widths of the seven header buttons from their current text and font. It
        /// then places them right to left from the panel's right edge and places the tabs left to
        /// right. It attaches no resize handling, so positions reflect the client width at the time
        /// of each call. A change to button text or font needs another call to take effect.
        /// </summary>
        private void RelayoutTopRows()
        {
            Button[] controlsToSize = { btnSos, btnLogout, btnSupport, btnFullscreen, btnContrast, btnFontMinus, btnFontPlus };
            foreach (var ctrl in controlsToSize)
            {
                // The null checks let this run before some buttons exist. A skipped button leaves
                // no gap, because rightX moves only for placed buttons.
                if (ctrl != null)
                {
                    // Forced off here as well, which also covers btnSos, whose creation did not
                    // set it.
                    ctrl.UseMnemonic = false;
                    int measuredWidth = TextRenderer.MeasureText(ctrl.Text, ctrl.Font).Width;
                    // The minimums are 38 for A+ and A-, 130 for SOS and 80 for the rest. Example:
                    // SOS text measuring 125 px gives Math.Max(130, 145) = 145, and an A+
                    // measuring 14 px gives 38.
                    int fixedMin = ctrl == btnFontPlus || ctrl == btnFontMinus ? 38 : ctrl == btnSos ? 130 : 80;
                    ctrl.Width = Math.Max(fixedMin, measuredWidth + 20);
                }
            }

            // Position right side controls in row 1 (From right to left)
            int rightX = topHeaderPanel.ClientSize.Width - 10;
            // rightX is the right edge for the next button. Each placement moves it left by that
            // button's width plus this 6 px gap.
            int gap = 6;

            // SOS is placed first, at the far right. Its y of 7 centres the 42-px button in the
            // 56-px row, just as y 9 centres the 38-px tool buttons. Example: client width 1000
            // gives rightX 990, so a 145-px SOS lands at x 845 and rightX becomes 839.
            if (btnSos != null) { btnSos.Location = new Point(rightX - btnSos.Width, 7); rightX -= btnSos.Width + gap; }
            // The order of these statements is the visual order from right to left: SOS, logout,
            // support, fullscreen, contrast, A-, then A+.
            if (btnLogout != null) { btnLogout.Location = new Point(rightX - btnLogout.Width, 9); rightX -= btnLogout.Width + gap; }
            if (btnSupport != null) { btnSupport.Location = new Point(rightX - btnSupport.Width, 9); rightX -= btnSupport.Width + gap; }
            if (btnFullscreen != null) { btnFullscreen.Location = new Point(rightX - btnFullscreen.Width, 9); rightX -= btnFullscreen.Width + gap; }
            if (btnContrast != null) { btnContrast.Location = new Point(rightX - btnContrast.Width, 9); rightX -= btnContrast.Width + gap; }
            if (btnFontMinus != null) { btnFontMinus.Location = new Point(rightX - btnFontMinus.Width, 9); rightX -= btnFontMinus.Width + gap; }
            if (btnFontPlus != null) { btnFontPlus.Location = new Point(rightX - btnFontPlus.Width, 9); rightX -= btnFontPlus.Width + gap; }

            // Position Tab Buttons in row 2 left-to-right
            int tabX = 14;
            // Tabs are placed in this array's order, independent of how they were added to
            // navTabsRow.
            Button[] tabsToPosition = { btnTabWall, btnTabMessages, btnTabContacts, btnTabReminders, btnTabWiki, btnTabGames, btnTabClubs, btnTabSettings };
            foreach (var tab in tabsToPosition)
            {
                if (tab != null)
                {
                    tab.UseMnemonic = false;
                    // A y of 4 centres each 38-px tab in the 46-px row.
                    tab.Location = new Point(tabX, 4);
                    // Each tab advances x by its own width plus 8 px. Example: starting at 14 with
                    // widths 120 and 150, the tabs land at 14, 142 and 300.
                    tabX += tab.Width + 8;
                }
            }
        }

        /// <summary>
        /// Paints the tab whose key equals activeTab amber with dark text, and resets every other
        /// tab to transparent with pale text.
        /// </summary>
        private void UpdateTabButtonsHighlight()
        {
            // The two arrays are matched by index, so this button order must stay in step with the
            // key order on the next line. Entries are not null-checked, so BuildTwoRowTopBar must
            // have run first.
            Button[] navTabButtons = { btnTabWall, btnTabMessages, btnTabContacts, btnTabReminders, btnTabWiki, btnTabGames, btnTabClubs, btnTabSettings };
            string[] keys = { "wall", "messages", "contacts", "reminders", "wiki", "games", "clubs", "settings" };

            for (int i = 0; i < navTabButtons.Length; i++)
            {
                // If activeTab matches no key, including when it is null, every tab is drawn as
                // inactive.
                bool isActive = keys[i] == activeTab;
                navTabButtons[i].BackColor = isActive ? Color.FromArgb(245, 158, 11) : Color.Transparent;
                navTabButtons[i].ForeColor = isActive ? Color.FromArgb(30, 41, 59) : Color.FromArgb(224, 231, 255);
            }
        }

        private void SwitchTab(string newTab)
        {
            // With no signed-in user the method returns before anything changes, so tab clicks on
            // a signed-out form neither recolour tabs nor touch mainContent.
            if (currentUser == null) return;
            // activeTab is set before highlighting because UpdateTabButtonsHighlight reads the
            // field rather than a parameter.
            activeTab = newTab;
            UpdateTabButtonsHighlight();

            // The old view is removed and disposed before the new one is built. A key with no case
            // below leaves the content area empty.
            DisposeChildren(mainContent);
            // Only these six keys build a view. The games and clubs tabs reach their screens
            // through separate openers rather than this switch.
            switch (activeTab)
            {
                case "wall": ShowWallView(); break;
                case "messages": ShowMessagesView(); break;
                case "contacts": ShowContactsView(); break;
                case "reminders": ShowRemindersView(); break;
                case "wiki": ShowWikiView(); break;
                case "settings": ShowSettingsView(); break;
            }
        }

        /// <summary>
        /// Replaces mainContent with the login or registration screen. isRegistration picks the
        /// titles, texts and card height, which inner tab looks selected, and what the submit
        /// button passes on. Switching the inner tabs rebuilds the whole screen through this
        /// method, so the remember box returns to checked and the error label to empty.
        /// </summary>
        private void ShowLoginView(bool isRegistration)
        {
            DisposeChildren(mainContent);
            // Both top rows are hidden so only this screen shows; nothing in this method makes
            // them visible again.
            topHeaderPanel.Visible = false;
            navTabsRow.Visible = false;

            // Full background
            var outer = new Panel
            {
                Dock = DockStyle.Fill,
                BackColor = Color.FromArgb(241, 245, 249),
                AutoScroll = true
            };

            // Top bar inside login with the demo accounts button
            var headerBar = new Panel
            {
                Dock = DockStyle.Top,
                Height = 64,
                BackColor = Color.White,
                BorderStyle = BorderStyle.FixedSingle,
                Padding = new Padding(20, 10, 20, 10)
            };
            var lblLoginHeader = new Label
            {
                Text = "MiviRia",
                Font = new Font("Segoe UI", 18F, FontStyle.Bold),
                ForeColor = Color.FromArgb(30, 58, 138),
                AutoSize = true,
                Location = new Point(20, 16)
            };

            // Its Location is set only by headerBar's Resize handler below.
            var btnDemoPage = new Button
            {
                Text = "✨ " + Translate("demoAccounts", "Vyzkoušet demo účty"),
                Font = new Font("Segoe UI", 10.5F, FontStyle.Bold),
                BackColor = Color.FromArgb(254, 243, 199),
                ForeColor = Color.FromArgb(146, 64, 14),
                FlatStyle = FlatStyle.Flat,
                Size = new Size(220, 40),
                Cursor = Cursors.Hand
            };
            btnDemoPage.FlatAppearance.BorderColor = Color.FromArgb(252, 211, 77);
            btnDemoPage.Click += (s, e) => ShowDemoAccountsScreen();

            headerBar.Controls.Add(btnDemoPage);
            headerBar.Controls.Add(lblLoginHeader);
            // Runs whenever headerBar's size changes, including when docking first sizes it, and
            // puts the 220-px button 20 px from the right edge.
            headerBar.Resize += (s, e) => btnDemoPage.Location = new Point(headerBar.ClientSize.Width - 240, 12);

            // Form Card
            var card = new Panel
            {
                Size = new Size(500, isRegistration ? 540 : 530),
                BackColor = Color.White,
                BorderStyle = BorderStyle.FixedSingle,
                Padding = new Padding(24)
            };

            // Centres the card in outer, with floors of 20 px from the left and 80 px from the
            // top, so it clears the 64-px header and never gets a negative position. Example: an
            // outer area of 1200 by 700 with the 530-px card gives x 350 and y Math.Max(80, 85) =
            // 85. A width of 400 gives (400 - 500) / 2 = -50, clamped to 20.
            Action centerCard = () =>
            {
                card.Location = new Point(Math.Max(20, (outer.ClientSize.Width - card.Width) / 2), Math.Max(80, (outer.ClientSize.Height - card.Height) / 2));
            };
            // At this first call outer is not yet docked into mainContent, so its size is not
            // final; the Resize handler places the card once docking sizes outer.
            centerCard();
            outer.Resize += (s, e) => centerCard();

            var titleLbl = new Label
            {
                Text = isRegistration ? Translate("registerTab", "Nová registrace do MiviRiau") : Translate("loginTitle", "Vstup do rodinné sítě MiviRia"),
                Font = new Font("Segoe UI", 15F, FontStyle.Bold),
                ForeColor = Color.FromArgb(30, 58, 138),
                Dock = DockStyle.Top,
                Height = 34,
                TextAlign = ContentAlignment.MiddleCenter
            };

            var subLbl = new Label
            {
                Text = isRegistration ? Translate("loginSubtitle", "Založte si rodinný účet pro sebe nebo seniora.") : Translate("appTagline", "Bezpečný prostor spojující rodinu a seniory."),
                Font = new Font("Segoe UI", 10F),
                ForeColor = Color.FromArgb(100, 116, 139),
                Dock = DockStyle.Top,
                Height = 26,
                TextAlign = ContentAlignment.MiddleCenter
            };

            // Grey strip behind the two inner tabs; the selected one is painted white so it stands
            // out.
            var tabsBar = new Panel { Dock = DockStyle.Top, Height = 40, BackColor = Color.FromArgb(241, 245, 249), Padding = new Padding(3) };
            // The login and register tabs mirror each other: the active mode gets a white
            // background and dark blue text, the other a transparent background and grey text.
            // Both are 220 px wide, at x 3 and x 228, leaving a 5 px gap.
            var btnLoginTab = new Button
            {
                Text = Translate("loginTab", "Přihlášení"),
                Font = new Font("Segoe UI", 9.5F, FontStyle.Bold),
                BackColor = !isRegistration ? Color.White : Color.Transparent,
                ForeColor = !isRegistration ? Color.FromArgb(30, 58, 138) : Color.FromArgb(100, 116, 139),
                FlatStyle = FlatStyle.Flat,
                Size = new Size(220, 34),
                Location = new Point(3, 3),
                Cursor = Cursors.Hand
            };
            btnLoginTab.FlatAppearance.BorderSize = 0;
            // A click rebuilds the screen even when this tab is already selected.
            btnLoginTab.Click += (s, e) => ShowLoginView(false);

            var btnRegisterTab = new Button
            {
                Text = Translate("registerTab", "Nová registrace"),
                Font = new Font("Segoe UI", 9.5F, FontStyle.Bold),
                BackColor = isRegistration ? Color.White : Color.Transparent,
                ForeColor = isRegistration ? Color.FromArgb(30, 58, 138) : Color.FromArgb(100, 116, 139),
                FlatStyle = FlatStyle.Flat,
                Size = new Size(220, 34),
                Location = new Point(228, 3),
                Cursor = Cursors.Hand
            };
            btnRegisterTab.FlatAppearance.BorderSize = 0;
            btnRegisterTab.Click += (s, e) => ShowLoginView(true);

            tabsBar.Controls.Add(btnLoginTab);
            tabsBar.Controls.Add(btnRegisterTab);

            // Inputs Panel - Secure SSO Redirect flow
            var inputsPanel = new Panel { Dock = DockStyle.Fill, Padding = new Padding(0, 12, 0, 0) };
            // ty is a running y cursor: each control is placed at ty, then ty grows by its height
            // plus a small gap. Example: the info label at 10 (72 tall) moves ty to 90, the
            // checkbox at 90 moves it to 118, the error label at 118 moves it to 142, and the
            // submit button sits at 142.
            int ty = 10;

            var redirectInfoLbl = new Label
            {
                Text = isRegistration ? Translate("ssoRegisterInfoApp", "Účet si založíte jednou – platí ve všech sítích: MiviRia, hry i Bezpečná síť pro vnoučata. Formulář Bezpečné sítě se otevře přímo tady v aplikaci.") : Translate("ssoLoginInfoApp", "Přihlásíte se jedním účtem pro všechny sítě. Přihlášení Bezpečné sítě se otevře přímo tady v aplikaci."),
                Font = new Font("Segoe UI", 10.5F),
                ForeColor = Color.FromArgb(51, 65, 85),
                Location = new Point(0, ty),
                Size = new Size(450, 72)
            };
            ty += 80;
            inputsPanel.Controls.Add(redirectInfoLbl);

            // Checked by default on every build of this screen.
            var chkRemember = new CheckBox
            {
                Text = Translate("rememberMe", "Pamatovat si mě na tomto počítači"),
                Font = new Font("Segoe UI", 9F),
                Checked = true,
                Location = new Point(0, ty),
                Size = new Size(450, 24)
            };
            ty += 28;
            inputsPanel.Controls.Add(chkRemember);

            // Starts empty. Every sign-in button on this screen hands it to SsoSignIn.
            var lblErr = new Label
            {
                Text = "",
                Font = new Font("Segoe UI", 9F, FontStyle.Bold),
                ForeColor = Color.FromArgb(220, 38, 38),
                Location = new Point(0, ty),
                Size = new Size(450, 22),
                TextAlign = ContentAlignment.MiddleCenter
            };
            ty += 24;
            inputsPanel.Controls.Add(lblErr);

            var btnSubmit = new Button
            {
                Text = isRegistration ? "✨ " + Translate("ssoRegisterBtn", "Založit účet přes Bezpečnou síť") : "🔐 " + Translate("ssoLoginBtn", "Přihlásit přes Bezpečnou síť"),
                UseMnemonic = false,
                Font = new Font("Segoe UI", 12F, FontStyle.Bold),
                BackColor = Color.FromArgb(22, 163, 74),
                ForeColor = Color.White,
                FlatStyle = FlatStyle.Flat,
                Location = new Point(0, ty),
                Size = new Size(450, 46),
                Cursor = Cursors.Hand
            };
            btnSubmit.FlatAppearance.BorderSize = 0;
            inputsPanel.Controls.Add(btnSubmit);

            // Only login mode gets the quick demo panel. It sits at ty + 54 = 196, 8 px below the
            // 46-px submit button, which ends at 188.
            if (!isRegistration)
            {
                // Quick demo account launch panel
                var demoQuickPanel = new Panel
                {
                    Location = new Point(0, ty + 54),
                    Size = new Size(450, 75),
                    BackColor = Color.FromArgb(248, 250, 252),
                    BorderStyle = BorderStyle.FixedSingle,
                    Padding = new Padding(6)
                };
                var demoLbl = new Label
                {
                    Text = "⚡ " + Translate("demoFastNotice", "Vyzkoušet ihned bez zadávání hesla:"),
                    Font = new Font("Segoe UI", 8.5F, FontStyle.Bold),
                    ForeColor = Color.FromArgb(71, 85, 105),
                    Location = new Point(6, 6),
                    AutoSize = true
                };
                // The three demo buttons are 136 px wide at x 6, 152 and 298, so they are 10 px
                // apart.
                var btnGrandma = new Button
                {
                    Text = "👵 " + Translate("demoGrandma", "Babička"),
                    UseMnemonic = false,
                    Font = new Font("Segoe UI", 9F, FontStyle.Bold),
                    BackColor = Color.FromArgb(254, 243, 199),
                    ForeColor = Color.FromArgb(146, 64, 14),
                    FlatStyle = FlatStyle.Flat,
                    Size = new Size(136, 34),
                    Location = new Point(6, 28),
                    Cursor = Cursors.Hand
                };
                btnGrandma.FlatAppearance.BorderColor = Color.FromArgb(252, 211, 77);
                // chkRemember.Checked is read when the button is clicked, not when the view is
                // built, so the user's latest choice is passed.
                btnGrandma.Click += (s, e) => SsoSignIn("babicka", false, lblErr, chkRemember.Checked, btnGrandma);

                var btnDaughter = new Button
                {
                    Text = "👩 " + Translate("demoDaughter", "Dcera Jana"),
                    UseMnemonic = false,
                    Font = new Font("Segoe UI", 9F, FontStyle.Bold),
                    BackColor = Color.FromArgb(238, 242, 255),
                    ForeColor = Color.FromArgb(67, 56, 202),
                    FlatStyle = FlatStyle.Flat,
                    Size = new Size(136, 34),
                    Location = new Point(152, 28),
                    Cursor = Cursors.Hand
                };
                btnDaughter.FlatAppearance.BorderColor = Color.FromArgb(199, 210, 254);
                // Each demo button passes a fixed account key, false for registration, the box's
                // state at click time, and itself as the last argument.
                btnDaughter.Click += (s, e) => SsoSignIn("jana", false, lblErr, chkRemember.Checked, btnDaughter);

                var btnSon = new Button
                {
                    Text = "👨 " + Translate("demoSon", "Syn Petr"),
                    UseMnemonic = false,
                    Font = new Font("Segoe UI", 9F, FontStyle.Bold),
                    BackColor = Color.FromArgb(240, 253, 244),
                    ForeColor = Color.FromArgb(22, 101, 52),
                    FlatStyle = FlatStyle.Flat,
                    Size = new Size(136, 34),
                    Location = new Point(298, 28),
                    Cursor = Cursors.Hand
                };
                btnSon.FlatAppearance.BorderColor = Color.FromArgb(187, 247, 208);
                btnSon.Click += (s, e) => SsoSignIn("petr", false, lblErr, chkRemember.Checked, btnSon);

                demoQuickPanel.Controls.Add(btnSon);
                demoQuickPanel.Controls.Add(btnDaughter);
                demoQuickPanel.Controls.Add(btnGrandma);
                demoQuickPanel.Controls.Add(demoLbl);
                inputsPanel.Controls.Add(demoQuickPanel);
            }

            // The main button passes null instead of an account key and passes isRegistration
            // through, so one call serves both modes. It also reads chkRemember at click time.
            btnSubmit.Click += (s, e) => SsoSignIn(null, isRegistration, lblErr, chkRemember.Checked, btnSubmit);

            // Docked children are laid out from the last added to the first. titleLbl goes to the
            // top, then subLbl, then tabsBar, and inputsPanel, added first with Fill, takes the
            // remaining space. Reordering these Add calls changes the stacking.
            card.Controls.Add(inputsPanel);
            card.Controls.Add(tabsBar);
            card.Controls.Add(subLbl);
            card.Controls.Add(titleLbl);

            // The card is not docked and keeps its computed Location; headerBar docks to the top
            // of outer.
            outer.Controls.Add(card);
            outer.Controls.Add(headerBar);
            // outer is added after its Resize handler is attached, so docking it into mainContent
            // triggers the first real centring.
            mainContent.Controls.Add(outer);
        }

        /// <summary>
        /// Shows a scrollable page of demo account cards with a button back to the login screen. It
        /// empties mainContent with Controls.Clear and hides both top rows.
        /// </summary>
        private void ShowDemoAccountsScreen()
        {
            mainContent.Controls.Clear();
            topHeaderPanel.Visible = false;
            navTabsRow.Visible = false;

            var scrollPanel = new Panel
            {
                Dock = DockStyle.Fill,
                BackColor = Color.FromArgb(248, 250, 252),
                AutoScroll = true,
                Padding = new Padding(30, 20, 30, 40)
            };

            // Top nav row with back button
            var navRow = new Panel
            {
                Dock = DockStyle.Top,
                Height = 50,
                BackColor = Color.Transparent
            };
            var btnBack = new Button
            {
                Text = "⬅ " + Translate("backToLogin", "Zpět na přihlášení"),
                UseMnemonic = false,
                Font = new Font("Segoe UI", 10.5F, FontStyle.Bold),
                BackColor = Color.FromArgb(226, 232, 240),
                ForeColor = Color.FromArgb(30, 41, 59),
                FlatStyle = FlatStyle.Flat,
                Size = new Size(220, 40),
                Location = new Point(0, 4),
                Cursor = Cursors.Hand
            };
            btnBack.FlatAppearance.BorderSize = 0;
            // Always returns to login mode rather than registration.
            btnBack.Click += (s, e) => ShowLoginView(false);
            navRow.Controls.Add(btnBack);

            var lblHead = new Label
            {
                Text = Translate("demoHeaderTitle", "Vyzkoušejte MiviRia v roli vybraného uživatele"),
                Font = new Font("Segoe UI", 17F, FontStyle.Bold),
                ForeColor = Color.FromArgb(30, 58, 138),
                Dock = DockStyle.Top,
                Height = 36,
                TextAlign = ContentAlignment.MiddleCenter
            };
            var lblSub = new Label
            {
                Text = Translate("demoHeaderSubtitle", "Kliknutím se okamžitě přihlásíte do připraveného účtu pro rodinu a seniory."),
                Font = new Font("Segoe UI", 10F),
                ForeColor = Color.FromArgb(100, 116, 139),
                Dock = DockStyle.Top,
                Height = 38,
                TextAlign = ContentAlignment.MiddleCenter
            };

            // The FlowLayoutPanel wraps cards onto new lines when the width runs out. AutoSize
            // with GrowAndShrink lets its height follow the wrapped rows, so scrollPanel's
            // AutoScroll can reach the last card.
            var grid = new FlowLayoutPanel
            {
                Dock = DockStyle.Top,
                AutoSize = true,
                AutoSizeMode = AutoSizeMode.GrowAndShrink,
                WrapContents = true,
                Padding = new Padding(0, 16, 0, 30)
            };

            // Each call passes a display title, an account address, a role code and a description.
            // The first card uses SENIOR and the other four use FAMILY, and the cards appear in
            // the order added.
            grid.Controls.Add(CreateDemoCard("👵 Babička Marie Nováková", "babicka@miviria.example", "SENIOR", "Zjednodušené rozhraní, extra velké písmo, SOS tlačítko, vzkazy a fotky od rodiny."));
            grid.Controls.Add(CreateDemoCard("👩 Dcera Jana", "jana@miviria.example", "FAMILY", "Přidávání fotek a rodinných zpráv pro babičku, online chat, dohled nad SOS."));
            grid.Controls.Add(CreateDemoCard("👨 Syn Petr", "petr@miviria.example", "FAMILY", "Komunikace s maminkou, rodinná zeď a rychlé hovory."));
            grid.Controls.Add(CreateDemoCard("🩺 MUDr. Jan Novák", "lekar@miviria.example", "FAMILY", "Zdravotní kontakt, doporučení lékaře a zprávy pro seniora."));
            grid.Controls.Add(CreateDemoCard("🤝 Soused pan Dvořák", "dvorak@miviria.example", "FAMILY", "Sousedská výpomoc a sdílení vzkazů pro přátele."));

            // Same reverse docking as the login card: navRow ends up on top, then lblHead, then
            // lblSub, with the grid below them.
            scrollPanel.Controls.Add(grid);
            scrollPanel.Controls.Add(lblSub);
            scrollPanel.Controls.Add(lblHead);
            scrollPanel.Controls.Add(navRow);
            mainContent.Controls.Add(scrollPanel);
        }
    }
}
