/*
 * Builds the reminder views of the main form: a card list for the selected calendar day, a short
 * list of open reminders, a modal dialog for adding a reminder, and a static page of guide cards.
 * Both reminder lists are rebuilt from the shared allReminders collection. The day list is
 * filtered by selectedCalendarDate and reminderFilterCategory, and the upcoming list keeps the
 * unfinished items in date order. Toggling, deleting and saving go to the server through
 * PostApiJson or DeleteApi. Afterwards the code either redraws both lists itself or calls
 * FetchAndRenderReminders. Clicking an upcoming entry moves the calendar to that entry's date and
 * redraws the day list. Each rebuild first disposes the old child controls and suspends layout
 * while the new cards are added.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.WinForms;

namespace MiviRia.Desktop
{
    public partial class MainForm : Form
    {
        /// <summary>
        /// Rebuilds the card list for selectedCalendarDate. It sets the heading, disposes the old
        /// cards and then shows either an empty-state panel with an add button or one card per
        /// matching reminder.
        /// </summary>
        private void RenderDayReminders()
        {
            // If either target control is null, the method returns without changing anything.
            if (dayRemindersFlow == null || lblSelectedDayTitle == null) return;
            // Reminders are matched by plain string equality against this yyyy-MM-dd text. A
            // stored date written in another form, such as a month without its leading zero, never
            // matches.
            string dateStr = selectedCalendarDate.ToString("yyyy-MM-dd");
            var culture = GetCultureForLang(userPreferredLang);
            // The heading uses the user's language, giving the weekday, the day number, the month
            // name and the year.
            lblSelectedDayTitle.Text = selectedCalendarDate.ToString("dddd, d. MMMM yyyy", culture);
            if (!string.IsNullOrEmpty(lblSelectedDayTitle.Text))
            {
                // Some cultures write weekday names in lower case. Only the first character is
                // raised, and the rest stays as the culture produced it. An empty result is left
                // alone, which also keeps Substring(1) from running on it.
                lblSelectedDayTitle.Text = char.ToUpper(lblSelectedDayTitle.Text[0]) + lblSelectedDayTitle.Text.Substring(1);
            }

            // Layout is suspended so that adding many cards causes one layout pass at the matching
            // ResumeLayout at the end, not one per card.
            dayRemindersFlow.SuspendLayout();
            DisposeChildren(dayRemindersFlow);
            // A reminder is kept only when its date equals dateStr and, unless the filter is
            // "ALL", its category equals the filter. For example, the filter "LEKY" keeps only
            // that day's LEKY items.
            List<ReminderItemData> dayList = allReminders.FindAll(r => {
                if (r.date != dateStr) return false;
                if (reminderFilterCategory != "ALL" && r.category != reminderFilterCategory) return false;
                return true;
            });

            if (dayList.Count == 0)
            {
                // The panel width follows the flow's client width minus 20, but never drops below
                // 420. A client width of 600 gives 580, and a width of 300 gives 420.
                var empty = new Panel() { Width = Math.Max(420, dayRemindersFlow.ClientSize.Width - 20), Height = 150, BackColor = Color.FromArgb(248, 250, 252), BorderStyle = BorderStyle.FixedSingle, Padding = new Padding(20), Margin = new Padding(0, 10, 0, 10) };
                var lblIcon = new Label() { Text = "📅", Font = new Font("Segoe UI", 22f), Location = new Point(0, 14), Dock = DockStyle.Top, Height = 36, TextAlign = ContentAlignment.MiddleCenter };
                var lblEmpty = new Label() { Text = Translate("noRemindersForDayTitle", "Na tento den není zapsána žádná upomínka."), Font = new Font("Segoe UI", 11f, FontStyle.Bold), ForeColor = Color.FromArgb(51, 65, 85), Dock = DockStyle.Top, Height = 24, TextAlign = ContentAlignment.MiddleCenter };
                var lblSub = new Label() { Text = Translate("noRemindersForDaySub", "Můžete přidat nový lék, návštěvu lékaře nebo vzkaz."), Font = new Font("Segoe UI", 9f), ForeColor = Color.FromArgb(100, 116, 139), Dock = DockStyle.Top, Height = 20, TextAlign = ContentAlignment.MiddleCenter };
                // At creation the x position comes from the panel's current client width. The
                // Resize handler below recomputes it later.
                var btnEmptyAdd = new Button() { Text = "+ " + Translate("addReminderForDayBtn", "Přidat upomínku na tento den"), UseMnemonic = false, Font = new Font("Segoe UI", 9.5f, FontStyle.Bold), BackColor = Color.FromArgb(79, 70, 229), ForeColor = Color.White, FlatStyle = FlatStyle.Flat, Size = new Size(260, 36), Location = new Point((empty.ClientSize.Width - 260) / 2, 100), Cursor = Cursors.Hand };
                btnEmptyAdd.FlatAppearance.BorderSize = 0;
                btnEmptyAdd.Click += (sender, args) => { OpenAddReminderDialog(dateStr); };
                // Docked controls are laid out starting from the last one added. Adding them in
                // reverse puts the icon at the top, then the title, then the subtitle. The button
                // is not docked, so its order has no effect on that layout.
                empty.Controls.Add(btnEmptyAdd);
                empty.Controls.Add(lblSub);
                empty.Controls.Add(lblEmpty);
                empty.Controls.Add(lblIcon);
                // The button is centred when it is made and again whenever the panel is resized,
                // and it sits at y = 100, below the docked labels. For example, a client width of
                // 418 gives x = (418 - 260) / 2 = 79.
                empty.Resize += (sender, args) => {
                    btnEmptyAdd.Location = new Point((empty.ClientSize.Width - 260) / 2, 100);
                };
                dayRemindersFlow.Controls.Add(empty);
            }
            else
            {
                // Every reminder that passes the filter becomes a fixed-height card of 100 px, in
                // the list's existing order.
                foreach (ReminderItemData item in dayList)
                {
                    // The card uses the same width rule as the empty panel. Completed items get a
                    // tinted background.
                    Panel card = new Panel() { Width = Math.Max(420, dayRemindersFlow.ClientSize.Width - 20), Height = 100, BackColor = item.completed ? Color.FromArgb(248, 250, 252) : Color.White, BorderStyle = BorderStyle.FixedSingle, Margin = new Padding(0, 0, 0, 10), Padding = new Padding(12) };
                    // The check button doubles as the completion indicator. It is green with a
                    // tick when done, and white and empty otherwise.
                    Button btnCheck = new Button() { Text = item.completed ? "✔" : "", Font = new Font("Segoe UI", 14f, FontStyle.Bold), BackColor = item.completed ? Color.FromArgb(16, 185, 129) : Color.White, ForeColor = Color.White, FlatStyle = FlatStyle.Flat, Size = new Size(34, 34), Location = new Point(12, 12), Cursor = Cursors.Hand };
                    btnCheck.FlatAppearance.BorderColor = item.completed ? Color.FromArgb(16, 185, 129) : Color.FromArgb(203, 213, 225);
                    btnCheck.Click += (sender, args) => {
                        // The local flag is flipped first; if the server call throws, it is
                        // flipped back and the user is told, so the view keeps the stored state.
                        item.completed = !item.completed;
                        // The payload carries only the id and toggle:true, not the new value. The
                        // doubled braces are String.Format escapes, so an id of abc yields
                        // {"id":"abc","toggle":true}.
                        try { PostApiJson("/api/reminders", String.Format("{{\"id\":\"{0}\",\"toggle\":true}}", item.id)); }
                        catch (Exception ex)
                        {
                            item.completed = !item.completed;
                            MessageBox.Show(Translate("reminderSaveError", "Chyba při ukládání: ") + ex.Message, Translate("errorTitle", "Chyba"), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                        }
                        // Both lists are redrawn, because the upcoming list shows only reminders
                        // that are not completed, so a toggle can add an entry to it or remove
                        // one.
                        RenderDayReminders();
                        RenderUpcomingReminders();
                    };
                    // The badge row starts at x = 54, right of the check button, and is card.Width
                    // - 110 wide, leaving room for the delete button. A 420-wide card gives a row
                    // 310 px wide.
                    Panel metaPanel = new Panel() { Location = new Point(54, 10), Size = new Size(card.Width - 110, 24), BackColor = Color.Transparent };
                    // When the reminder has no time, "--:--" is shown instead.
                    Label lblTimeBadge = new Label() { Text = "⏰ " + (!string.IsNullOrEmpty(item.time) ? item.time : "--:--"), Font = new Font("Segoe UI", 8.5f, FontStyle.Bold), BackColor = Color.FromArgb(238, 242, 255), ForeColor = Color.FromArgb(49, 46, 129), AutoSize = true, Padding = new Padding(4, 2, 4, 2), Location = new Point(0, 0) };
                    // These are the defaults for any category other than the three codes tested
                    // below, including OSTATNI and unknown values.
                    string catLabel = "⏰ " + Translate("filterOther", "Upomínka");
                    Color catBg = Color.FromArgb(254, 243, 199);
                    Color catFg = Color.FromArgb(146, 64, 14);
                    if (item.category == "LEKY") { catLabel = "💊 " + Translate("filterMeds", "Lék"); catBg = Color.FromArgb(243, 232, 255); catFg = Color.FromArgb(107, 33, 168); }
                    else if (item.category == "LEKAR") { catLabel = "🩺 " + Translate("filterDoctor", "Lékař"); catBg = Color.FromArgb(255, 228, 230); catFg = Color.FromArgb(159, 18, 57); }
                    else if (item.category == "RODINA") { catLabel = "👨\u200D👩\u200D👧 " + Translate("filterFamily", "Rodina"); catBg = Color.FromArgb(219, 234, 254); catFg = Color.FromArgb(30, 64, 175); }
                    // The badges are chained left to right. Each one starts 6 px after the
                    // previous badge's right edge, and AutoSize sets that edge from the badge's
                    // text.
                    Label lblCatBadge = new Label() { Text = catLabel, Font = new Font("Segoe UI", 8.5f, FontStyle.Bold), BackColor = catBg, ForeColor = catFg, AutoSize = true, Padding = new Padding(4, 2, 4, 2), Location = new Point(lblTimeBadge.Right + 6, 0) };
                    // A non-empty targetName shows as a target badge. Otherwise the reminder is
                    // labelled personal.
                    string targetStr = !string.IsNullOrEmpty(item.targetName) ? "🎯 " + Translate("forTarget", "Pro:") + " " + item.targetName : "👤 " + Translate("personalOnly", "Osobní");
                    Label lblTargetBadge = new Label() { Text = targetStr, Font = new Font("Segoe UI", 8.5f, FontStyle.Bold), BackColor = Color.FromArgb(241, 245, 249), ForeColor = Color.FromArgb(51, 65, 85), AutoSize = true, Padding = new Padding(4, 2, 4, 2), Location = new Point(lblCatBadge.Right + 6, 0) };
                    metaPanel.Controls.Add(lblTargetBadge);
                    metaPanel.Controls.Add(lblCatBadge);
                    metaPanel.Controls.Add(lblTimeBadge);
                    // Only the title font grows with currentFontScale. Its box stays 24 px high,
                    // so a large scale or a long title is cut off with an ellipsis.
                    Label lblTitle = new Label() { 
                        Text = item.title, 
                        Font = new Font("Segoe UI", 12f * currentFontScale, FontStyle.Bold), 
                        ForeColor = item.completed ? Color.FromArgb(148, 163, 184) : Color.FromArgb(15, 23, 42),
                        Location = new Point(54, 38),
                        Size = new Size(card.Width - 110, 24),
                        AutoEllipsis = true
                    };
                    // The description is shown when present. Otherwise a "created by" line is
                    // shown if creatorName is set, and otherwise the label is left empty.
                    Label lblDesc = new Label() { 
                        Text = !string.IsNullOrEmpty(item.description) ? item.description : (!string.IsNullOrEmpty(item.creatorName) ? Translate("createdBy", "Vložil/a:") + " " + item.creatorName : ""), 
                        Font = new Font("Segoe UI", 9f), 
                        ForeColor = Color.FromArgb(100, 116, 139), 
                        Location = new Point(54, 64),
                        Size = new Size(card.Width - 110, 22),
                        AutoEllipsis = true
                    };
                    // The x position is fixed from the card width at creation and is not anchored.
                    // A 420-wide card places the button at x = 372.
                    Button btnDel = new Button() { Text = "🗑\uFE0F", Font = new Font("Segoe UI", 11f), BackColor = Color.Transparent, ForeColor = Color.FromArgb(220, 38, 38), FlatStyle = FlatStyle.Flat, Size = new Size(36, 34), Location = new Point(card.Width - 48, 12), Cursor = Cursors.Hand };
                    btnDel.FlatAppearance.BorderSize = 0;
                    btnDel.Click += (sender, args) => {
                        // The user must confirm first. Any answer other than Yes leaves the
                        // reminder untouched.
                        var res = MessageBox.Show(Translate("confirmDeleteReminder", "Opravdu smazat tuto upomínku?"), Translate("delete", "Smazat"), MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                        if (res == DialogResult.Yes)
                        {
                            // After a delete, the full list is fetched again instead of removing
                            // the card locally, so both views reflect the server. On an error the
                            // user is told, and the card stays on screen.
                            try { DeleteApi(String.Format("/api/reminders?id={0}", Uri.EscapeDataString(item.id))); FetchAndRenderReminders(); }
                            catch (Exception ex) { MessageBox.Show(Translate("deleteError", "Chyba při mazání: ") + ex.Message, Translate("errorTitle", "Chyba"), MessageBoxButtons.OK, MessageBoxIcon.Warning); }
                        }
                    };
                    // Nothing on the card is docked, so this adding order only affects which
                    // control is drawn on top where they overlap.
                    card.Controls.Add(btnDel);
                    card.Controls.Add(lblDesc);
                    card.Controls.Add(lblTitle);
                    card.Controls.Add(metaPanel);
                    card.Controls.Add(btnCheck);
                    dayRemindersFlow.Controls.Add(card);
                }
            }
            dayRemindersFlow.ResumeLayout();
        }

        /// <summary>
        /// Shows up to four reminders that are not completed, earliest first, as small clickable
        /// rows. Each row jumps the calendar to its date.
        /// </summary>
        private void RenderUpcomingReminders()
        {
            if (upcomingRemindersFlow == null) return;
            upcomingRemindersFlow.SuspendLayout();
            DisposeChildren(upcomingRemindersFlow);
            // The only test is completion, so reminders with dates in the past stay in this list
            // until they are marked done.
            List<ReminderItemData> upcoming = allReminders.FindAll(r => {
                return !r.completed;
            });
            // The sort is by date string, then by time string. This matches time order for
            // yyyy-MM-dd and zero-padded HH:mm, so "08:00" comes before "14:30". A null time
            // compares lower than any string, so such reminders come first within their day.
            upcoming.Sort((a, b) => {
                int cmp = String.Compare(a.date, b.date);
                if (cmp == 0) return String.Compare(a.time, b.time);
                return cmp;
            });
            if (upcoming.Count == 0)
            {
                Label emptyLbl = new Label() { Text = Translate("noUpcomingReminders", "Žádné nadcházející upomínky. Vše máte splněno!"), Font = new Font("Segoe UI", 9.5f, FontStyle.Italic), ForeColor = Color.FromArgb(100, 116, 139), Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleCenter };
                upcomingRemindersFlow.Controls.Add(emptyLbl);
            }
            else
            {
                int count = 0;
                foreach (ReminderItemData r in upcoming)
                {
                    // The post-increment lets counts 0 to 3 through. On the fifth reminder count
                    // is 4, so the loop stops and at most four rows are shown.
                    if (count++ >= 4) break;
                    // Row width follows the flow's client width minus 10, with a minimum of 380.
                    Panel miniCard = new Panel() { Width = Math.Max(380, upcomingRemindersFlow.ClientSize.Width - 10), Height = 32, BackColor = Color.FromArgb(248, 250, 252), BorderStyle = BorderStyle.FixedSingle, Margin = new Padding(0, 0, 0, 4), Padding = new Padding(6, 4, 6, 4), Cursor = Cursors.Hand };
                    string emoji = "⏰";
                    if (r.category == "LEKY") emoji = "💊";
                    else if (r.category == "LEKAR") emoji = "🩺";
                    else if (r.category == "RODINA") emoji = "👨\u200D👩\u200D👧";
                    // The title width leaves 140 px on the right, where the date label is placed
                    // at Width - 130.
                    Label lblTitle = new Label() { Text = String.Format("{0} {1}", emoji, r.title), Font = new Font("Segoe UI", 9f, FontStyle.Bold), ForeColor = Color.FromArgb(30, 41, 59), Location = new Point(6, 6), Size = new Size(miniCard.Width - 140, 20), AutoEllipsis = true };
                    Label lblDate = new Label() { Text = String.Format("{0} {1}", r.date, r.time), Font = new Font("Segoe UI", 8.5f), ForeColor = Color.FromArgb(100, 116, 139), Location = new Point(miniCard.Width - 130, 6), Size = new Size(120, 20), TextAlign = ContentAlignment.MiddleRight };
                    // The same handler is attached to the panel and both labels, because a click
                    // on a child label does not raise the panel's Click event.
                    EventHandler clickHandler = (sender, args) => {
                        DateTime d;
                        // TryParse uses the current culture. If the date cannot be parsed, the
                        // click does nothing.
                        if (DateTime.TryParse(r.date, out d))
                        {
                            // The month view is set to the first day of the reminder's month and
                            // the selected day to its date. Then the grid is redrawn, followed by
                            // the day list.
                            calendarMonthDate = new DateTime(d.Year, d.Month, 1);
                            selectedCalendarDate = d.Date;
                            UpdateMonthCalendarGrid();
                            RenderDayReminders();
                        }
                    };
                    miniCard.Click += clickHandler;
                    lblTitle.Click += clickHandler;
                    lblDate.Click += clickHandler;
                    miniCard.Controls.Add(lblDate);
                    miniCard.Controls.Add(lblTitle);
                    upcomingRemindersFlow.Controls.Add(miniCard);
                }
            }
            upcomingRemindersFlow.ResumeLayout();
        }

        /// <summary>
        /// Builds and shows a modal form for a new reminder, with defaultDate pre-filled. On a
        /// successful save it posts the data and reloads the reminders.
        /// </summary>
        private void OpenAddReminderDialog(string defaultDate)
        {
            Form dlg = new Form() {
                Text = Translate("addReminderModalTitle", "Přidat novou upomínku / lék do kalendáře"),
                Size = new Size(520, 460),
                StartPosition = FormStartPosition.CenterParent,
                BackColor = Color.White,
                FormBorderStyle = FormBorderStyle.FixedDialog,
                MaximizeBox = false,
                MinimizeBox = false
            };
            // y is a running vertical cursor. Each label moves it down 22 px, each input 38 px,
            // and the description box 46 px before the buttons.
            int y = 16;
            Label lblTitle = new Label() { Text = Translate("reminderTaskPrompt", "Co je potřeba udělat / název léku:"), Font = new Font("Segoe UI", 9.5f, FontStyle.Bold), Location = new Point(20, y), AutoSize = true }; y += 22;
            TextBox txtTitle = new TextBox() { Font = new Font("Segoe UI", 11f), Location = new Point(20, y), Size = new Size(460, 30) }; y += 38;
            Label lblCategory = new Label() { Text = Translate("categoryLabel", "Kategorie:"), Font = new Font("Segoe UI", 9.5f, FontStyle.Bold), Location = new Point(20, y), AutoSize = true }; y += 22;
            ComboBox cmbCategory = new ComboBox() { Font = new Font("Segoe UI", 10.5f), DropDownStyle = ComboBoxStyle.DropDownList, Location = new Point(20, y), Size = new Size(460, 30) }; 
            cmbCategory.Items.Add("💊 " + Translate("medicationCategory", "Užít lék (LÉKY)")); 
            cmbCategory.Items.Add("🩺 " + Translate("doctorCategory", "Návštěva lékaře (LÉKAŘ)")); 
            cmbCategory.Items.Add("👨\u200D👩\u200D👧 " + Translate("familyCategory", "Rodina / Návštěva (RODINA)")); 
            cmbCategory.Items.Add("⏰ " + Translate("otherCategory", "Ostatní upomínka (OSTATNI)")); 
            // The category defaults to the first entry, and the target does the same further down.
            // Because of this, SelectedIndex is only -1 if a user clears it, which the guard in
            // the save handler covers.
            cmbCategory.SelectedIndex = 0; y += 38;
            Label lblTarget = new Label() { Text = Translate("targetUserLabel", "Komu je upomínka určena:"), Font = new Font("Segoe UI", 9.5f, FontStyle.Bold), Location = new Point(20, y), AutoSize = true }; y += 22;
            ComboBox cmbTarget = new ComboBox() { Font = new Font("Segoe UI", 10.5f), DropDownStyle = ComboBoxStyle.DropDownList, Location = new Point(20, y), Size = new Size(460, 30) }; 
            cmbTarget.Items.Add("👤 " + Translate("personalOnly", "Osobní (pouze pro mě)")); 
            cmbTarget.Items.Add("👨\u200D👩\u200D👧 " + Translate("forWholeFamily", "Pro celou rodinu")); 
            cmbTarget.Items.Add("👵 " + Translate("grandmaVera", "Babička Věra")); 
            cmbTarget.SelectedIndex = 0; y += 38;
            Label lblDate = new Label() { Text = Translate("dateLabel", "Datum (RRRR-MM-DD):"), Font = new Font("Segoe UI", 9.5f, FontStyle.Bold), Location = new Point(20, y), AutoSize = true };
            Label lblTime = new Label() { Text = Translate("timeLabel", "Čas (např. 08:00):"), Font = new Font("Segoe UI", 9.5f, FontStyle.Bold), Location = new Point(260, y), AutoSize = true }; y += 22;
            // The date box uses defaultDate when it is given. Otherwise it uses today's date in
            // the same yyyy-MM-dd form the day list matches on.
            TextBox txtDate = new TextBox() { Font = new Font("Segoe UI", 11f), Text = !string.IsNullOrEmpty(defaultDate) ? defaultDate : DateTime.Today.ToString("yyyy-MM-dd"), Location = new Point(20, y), Size = new Size(220, 30) };
            TextBox txtTime = new TextBox() { Font = new Font("Segoe UI", 11f), Text = "08:00", Location = new Point(260, y), Size = new Size(220, 30) }; y += 38;
            Label lblDesc = new Label() { Text = Translate("detailsOptionalLabel", "Poznámka / podrobnosti (nepovinné):"), Font = new Font("Segoe UI", 9.5f, FontStyle.Bold), Location = new Point(20, y), AutoSize = true }; y += 22;
            TextBox txtDesc = new TextBox() { Font = new Font("Segoe UI", 10.5f), Location = new Point(20, y), Size = new Size(460, 30) }; y += 46;
            Button btnSave = new Button() { Text = "💾 " + Translate("saveToCalendarBtn", "Uložit do kalendáře"), UseMnemonic = false, Font = new Font("Segoe UI", 11.5f, FontStyle.Bold), BackColor = Color.FromArgb(22, 163, 74), ForeColor = Color.White, FlatStyle = FlatStyle.Flat, Size = new Size(230, 44), Location = new Point(250, y), Cursor = Cursors.Hand }; btnSave.FlatAppearance.BorderSize = 0;
            btnSave.Click += (sender, args) => {
                string title = txtTitle.Text.Trim();
                // With an empty or whitespace-only title, the click does nothing and the dialog
                // stays open.
                if (String.IsNullOrEmpty(title)) return;
                // This array must keep the same order as the items added to cmbCategory. Index 0
                // maps to LEKY, and so on.
                string[] catCodes = new string[] { "LEKY", "LEKAR", "RODINA", "OSTATNI" };
                // Math.Max turns a missing selection (-1) into index 0.
                string selCatCode = catCodes[Math.Max(0, cmbCategory.SelectedIndex)];
                // Target index 1 sends FAMILY, index 2 sends MEMBER with the fixed name shown in
                // the third item, and any other index sends PERSONAL with the current user's name.
                string selTargetType = cmbTarget.SelectedIndex == 1 ? "FAMILY" : (cmbTarget.SelectedIndex == 2 ? "MEMBER" : "PERSONAL");
                string selTargetName = cmbTarget.SelectedIndex == 1 ? "Celá rodina" : (cmbTarget.SelectedIndex == 2 ? "Babička Věra" : currentUser.name);
                try
                {
                    var dict = new Dictionary<string, object>();
                    dict["title"] = title;
                    // Date and time are sent as typed, after trimming. Their format is not checked
                    // here.
                    dict["date"] = txtDate.Text.Trim();
                    dict["time"] = txtTime.Text.Trim();
                    dict["description"] = txtDesc.Text.Trim();
                    dict["category"] = selCatCode;
                    dict["targetType"] = selTargetType;
                    dict["targetName"] = selTargetName;
                    dict["creatorName"] = currentUser.name;
                    dict["creatorEmail"] = currentUser.email;
                    dict["targetEmail"] = currentUser.email;
                    // The dictionary is serialized with JavaScriptSerializer, which escapes quotes
                    // and other special characters in the typed text.
                    PostApiJson("/api/reminders", new System.Web.Script.Serialization.JavaScriptSerializer().Serialize(dict));
                    // The dialog is closed only after the post succeeds. If the post throws, the
                    // catch shows the error and the dialog stays open with its inputs intact.
                    dlg.Close();
                    FetchAndRenderReminders();
                }
                catch (Exception ex) { MessageBox.Show(Translate("reminderSaveError", "Chyba při ukládání: ") + ex.Message, Translate("errorTitle", "Chyba"), MessageBoxButtons.OK, MessageBoxIcon.Exclamation); }
            };
            Button btnCancel = new Button() { Text = Translate("cancel", "Zrušit"), UseMnemonic = false, Font = new Font("Segoe UI", 10.5f), BackColor = Color.FromArgb(226, 232, 240), ForeColor = Color.FromArgb(30, 41, 59), FlatStyle = FlatStyle.Flat, Size = new Size(120, 44), Location = new Point(120, y), Cursor = Cursors.Hand }; btnCancel.FlatAppearance.BorderSize = 0;
            btnCancel.Click += (sender, args) => { dlg.Close(); };
            dlg.Controls.Add(btnCancel); dlg.Controls.Add(btnSave); dlg.Controls.Add(txtDesc); dlg.Controls.Add(lblDesc); dlg.Controls.Add(txtTime); dlg.Controls.Add(txtDate); dlg.Controls.Add(lblTime); dlg.Controls.Add(lblDate); dlg.Controls.Add(cmbTarget); dlg.Controls.Add(lblTarget); dlg.Controls.Add(cmbCategory); dlg.Controls.Add(lblCategory); dlg.Controls.Add(txtTitle); dlg.Controls.Add(lblTitle);
            // ShowDialog blocks until Close is called by Save or Cancel or the window is closed.
            // Only then are the controls and the form disposed.
            dlg.ShowDialog(this);
            DisposeChildren(dlg);
            dlg.Dispose();
        }

        /// <summary>
        /// Replaces the main content area with a scrollable page that holds a heading and four
        /// fixed guide cards.
        /// </summary>
        private void ShowWikiView()
        {
            mainContent.Controls.Clear();
            Panel wikiPanel = new Panel() { Dock = DockStyle.Fill, AutoScroll = true, Padding = new Padding(30, 20, 30, 40) };
            Label lblTitle = new Label() { Text = "📖 " + Translate("navWiki", "Návody k použití a bezpečnost MiviRiau"), Font = new Font("Segoe UI", 17f, FontStyle.Bold), ForeColor = Color.FromArgb(30, 58, 138), Dock = DockStyle.Top, Height = 44 };
            // GrowAndShrink lets the flow take the full height of its wrapped cards, so the outer
            // panel's AutoScroll can scroll through them.
            FlowLayoutPanel cardsFlow = new FlowLayoutPanel() { Dock = DockStyle.Top, AutoSize = true, AutoSizeMode = AutoSizeMode.GrowAndShrink, WrapContents = true, Padding = new Padding(0, 10, 0, 30) };
            cardsFlow.Controls.Add(CreateGuideCard("🔒 " + Translate("wikiPrivacyTitle", "Přísné soukromí rodinné zdi"), Translate("wikiPrivacyText", "Vaše zeď je určena výhradně pro vás, vaše děti a přátele. Cizí lidé ani běžné příspěvky administrátora se na vaši zeď nikdy nedostanou.")));
            cardsFlow.Controls.Add(CreateGuideCard("🎬 " + Translate("wikiVideoTitle", "Vkládání videí a odkazů"), Translate("wikiVideoText", "Chcete-li ukázat video z YouTube, vložte odkaz přímo do textu vzkazu. Aplikace jej sama rozpozná a vytvoří přehrávač bez nutnosti vyplňovat další políčka.")));
            cardsFlow.Controls.Add(CreateGuideCard("📷 " + Translate("wikiGalleryTitle", "Soukromá fotogalerie"), Translate("wikiGalleryText", "Fotografie připojené k vzkazu vytvoří soukromou rodinnou galerii, ke které máte přístup jen vy a příjemci. Příspěvek můžete kdykoliv smazat.")));
            cardsFlow.Controls.Add(CreateGuideCard("🚨 " + Translate("wikiSosTitle", "Tísňové tlačítko SOS"), Translate("wikiSosText", "Velké červené tlačítko v záhlaví odešle okamžitou tísňovou notifikaci na telefon celé vaší rodině.")));
            // The heading is added last so that it is docked first and sits above the docked card
            // flow.
            wikiPanel.Controls.Add(cardsFlow);
            wikiPanel.Controls.Add(lblTitle);
            mainContent.Controls.Add(wikiPanel);
        }

        /// <summary>
        /// Builds one guide card of fixed size 520 by 180. Only the body font follows
        /// currentFontScale; the card itself does not grow.
        /// </summary>
        private Panel CreateGuideCard(string title, string text)
        {
            Panel card = new Panel() { Size = new Size(520, 180), BackColor = Color.White, BorderStyle = BorderStyle.FixedSingle, Margin = new Padding(10), Padding = new Padding(16) };
            Label lblTitle = new Label() { Text = title, Font = new Font("Segoe UI", 12.5f, FontStyle.Bold), ForeColor = Color.FromArgb(30, 58, 138), Dock = DockStyle.Top, Height = 28 };
            Label lblText = new Label() { Text = text, Font = new Font("Segoe UI", 10f * currentFontScale), ForeColor = Color.FromArgb(71, 85, 105), Dock = DockStyle.Fill };
            // The filling text label is added before the top-docked title. The title is therefore
            // laid out first and takes the top 28 px, and the text fills what remains.
            card.Controls.Add(lblText);
            card.Controls.Add(lblTitle);
            return card;
        }
    }
}
