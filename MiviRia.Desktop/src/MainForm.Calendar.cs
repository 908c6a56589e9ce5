/*
 * Builds and refreshes the calendar and reminders screen: a header with an add button, a
 * Monday-first month grid on the left, and on the right the selected day's list with category
 * filter pills above an upcoming-events card. ShowRemindersView creates the controls and stores
 * the grid, month label, day title and flow panels in form fields, then calls
 * FetchAndRenderReminders. That method fills allReminders from the /api/reminders endpoint, or
 * from sample entries when nothing arrives, and redraws the grid, the day list and the upcoming
 * list. Navigation buttons, day cells and filter pills each change the shared state
 * (calendarMonthDate, selectedCalendarDate, reminderFilterCategory) and then rebuild only the
 * affected part. Reminder dates are matched as yyyy-MM-dd strings.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using System.Web.Script.Serialization;
using System.Timers;
using Microsoft.Web.WebView2.WinForms;
using Microsoft.Web.WebView2.Core;

namespace MiviRia.Desktop
{
    public partial class MainForm : Form
    {
        /// <summary>
        /// Lays out the whole reminders screen into mainContent and fills form fields that
        /// UpdateMonthCalendarGrid, BuildCategoryFilterPills and the render methods read later.
        /// Those fields must be set before the final FetchAndRenderReminders call, because the
        /// redraws it triggers return early or draw nothing while they are still null.
        /// </summary>
        private void ShowRemindersView()
        {
            // The previous contents of mainContent are passed to DisposeChildren before the new
            // layout is added, so switching views does not stack old panels under this one.
            DisposeChildren(mainContent);

            // AutoScroll lets the fixed-height split area below scroll when the window is shorter
            // than the header plus the 680 px split.
            Panel scrollPanel = new Panel { Dock = DockStyle.Fill, AutoScroll = true, BackColor = Color.FromArgb(248, 250, 252), Padding = new Padding(24, 16, 24, 30) };

            // Header card
            Panel headerCard = new Panel { Dock = DockStyle.Top, Height = 84, BackColor = Color.White, BorderStyle = BorderStyle.FixedSingle, Padding = new Padding(16) };
            // The 54 px badge at y 14 sits roughly centred in the 84 px header card.
            Panel iconBadge = new Panel { Size = new Size(54, 54), BackColor = Color.FromArgb(79, 70, 229), Location = new Point(16, 14) };
            Label iconLabel = new Label { Text = "📅", Font = new Font("Segoe UI", 20f), ForeColor = Color.White, Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleCenter };
            iconBadge.Controls.Add(iconLabel);

            Label title = new Label { Text = Translate("calendarTitle", "Kalendář a denní upomínky"), Font = new Font("Segoe UI", 16f, FontStyle.Bold), ForeColor = Color.FromArgb(15, 23, 42), Location = new Point(82, 14), AutoSize = true };
            Label sub = new Label { Text = Translate("calendarSub", "Sledujte léky, lékařské kontroly a rodinné události na jednom místě"), Font = new Font("Segoe UI", 9.5f), ForeColor = Color.FromArgb(100, 116, 139), Location = new Point(84, 44), AutoSize = true };

            // UseMnemonic is off so an ampersand in translated text is drawn literally instead of
            // becoming an underlined access key.
            Button btnAddReminder = new Button {
                Text = "➕ " + Translate("addReminderBtn", "Přidat novou upomínku"),
                UseMnemonic = false,
                Font = new Font("Segoe UI", 11f, FontStyle.Bold),
                BackColor = Color.FromArgb(22, 163, 74),
                ForeColor = Color.White,
                FlatStyle = FlatStyle.Flat,
                Size = new Size(250, 48),
                Cursor = Cursors.Hand
            };
            btnAddReminder.FlatAppearance.BorderSize = 0;
            // The dialog receives the currently selected calendar day as a yyyy-MM-dd string, the
            // same format used to match reminders to grid cells.
            btnAddReminder.Click += (sender, e) => OpenAddReminderDialog(selectedCalendarDate.ToString("yyyy-MM-dd"));

            // Docking handles the last-added control first, but none of these four children dock;
            // they use fixed locations, so the add order only decides which control is drawn on
            // top where they overlap.
            headerCard.Controls.Add(btnAddReminder);
            headerCard.Controls.Add(sub);
            headerCard.Controls.Add(title);
            headerCard.Controls.Add(iconBadge);

            // The button's Location is set only here, keeping it 16 px from the right edge
            // whenever the card width changes; with a 1000 px client width it lands at x = 1000 -
            // 250 - 16 = 734.
            headerCard.Resize += (sender, e) => {
                btnAddReminder.Location = new Point(headerCard.ClientSize.Width - btnAddReminder.Width - 16, 18);
            };

            // Main Split Content
            Panel splitContainer = new Panel {
                Dock = DockStyle.Top,
                Height = 680,
                Padding = new Padding(0, 16, 0, 0),
                BackColor = Color.Transparent
            };

            // LEFT COL: Calendar grid
            Panel leftColPanel = new Panel {
                Width = 560,
                Dock = DockStyle.Left,
                BackColor = Color.White,
                BorderStyle = BorderStyle.FixedSingle,
                Padding = new Padding(16)
            };

            // Month nav row
            Panel monthNavRow = new Panel { Dock = DockStyle.Top, Height = 44, Padding = new Padding(0, 0, 0, 8) };
            Button btnPrevMonth = new Button {
                Text = "◀",
                Font = new Font("Segoe UI", 10f, FontStyle.Bold),
                BackColor = Color.FromArgb(241, 245, 249),
                ForeColor = Color.FromArgb(51, 65, 85),
                FlatStyle = FlatStyle.Flat,
                Size = new Size(40, 36),
                Location = new Point(0, 0),
                Cursor = Cursors.Hand
            };
            btnPrevMonth.FlatAppearance.BorderColor = Color.FromArgb(226, 232, 240);
            // Moving the month changes only the shown month; selectedCalendarDate stays put, so
            // the day list keeps its day and the highlight appears only when that day falls in the
            // shown month.
            btnPrevMonth.Click += (sender, e) => {
                calendarMonthDate = calendarMonthDate.AddMonths(-1);
                UpdateMonthCalendarGrid();
            };

            // Stored in a field because UpdateMonthCalendarGrid writes the month title on every
            // redraw; the empty text is replaced on the first grid update.
            lblCalMonthTitle = new Label {
                Text = "",
                Font = new Font("Segoe UI", 13.5f, FontStyle.Bold),
                ForeColor = Color.FromArgb(15, 23, 42),
                Location = new Point(48, 6),
                AutoSize = true
            };

            Button btnNextMonth = new Button {
                Text = "▶",
                Font = new Font("Segoe UI", 10f, FontStyle.Bold),
                BackColor = Color.FromArgb(241, 245, 249),
                ForeColor = Color.FromArgb(51, 65, 85),
                FlatStyle = FlatStyle.Flat,
                Size = new Size(40, 36),
                Location = new Point(240, 0),
                Cursor = Cursors.Hand
            };
            btnNextMonth.FlatAppearance.BorderColor = Color.FromArgb(226, 232, 240);
            // AddMonths clamps to the end of a shorter month, but calendarMonthDate is set to day
            // 1 by the Today button, so stepping keeps it on the first of each month.
            btnNextMonth.Click += (sender, e) => {
                calendarMonthDate = calendarMonthDate.AddMonths(1);
                UpdateMonthCalendarGrid();
            };

            Button btnToday = new Button {
                Text = Translate("today", "Dnes"),
                UseMnemonic = false,
                Font = new Font("Segoe UI", 9.5f, FontStyle.Bold),
                BackColor = Color.FromArgb(241, 245, 249),
                ForeColor = Color.FromArgb(51, 65, 85),
                FlatStyle = FlatStyle.Flat,
                Size = new Size(80, 36),
                Cursor = Cursors.Hand
            };
            btnToday.FlatAppearance.BorderColor = Color.FromArgb(226, 232, 240);
            // Unlike the arrows, this resets both the shown month (to its first day) and the
            // selected day, so it also redraws the day list.
            btnToday.Click += (sender, e) => {
                calendarMonthDate = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1);
                selectedCalendarDate = DateTime.Today;
                UpdateMonthCalendarGrid();
                RenderDayReminders();
            };

            monthNavRow.Controls.Add(btnPrevMonth);
            monthNavRow.Controls.Add(lblCalMonthTitle);
            monthNavRow.Controls.Add(btnNextMonth);
            monthNavRow.Controls.Add(btnToday);

            // Keeps the 80 px Today button right-aligned with a 5 px gap: x = width - 85.
            monthNavRow.Resize += (sender, e) => {
                btnToday.Location = new Point(monthNavRow.ClientSize.Width - 85, 0);
            };

            // Weekday header row
            TableLayoutPanel weekHeaderRow = new TableLayoutPanel {
                Dock = DockStyle.Top,
                Height = 28,
                ColumnCount = 7,
                RowCount = 1,
                Margin = new Padding(0)
            };
            // Seven equal percentage columns, each about 100 / 7, so the header lines up with the
            // day grid that uses the same styles.
            for (int i = 0; i < 7; i++) {
                weekHeaderRow.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 14.28f));
            }
            // Column i is labelled weekDays[i], so the array needs at least seven names in the
            // Monday-first order the grid uses.
            string[] weekDays = GetWeekDayNames();
            for (int i = 0; i < 7; i++) {
                // Indices 5 and 6 are the last two Monday-first columns, Saturday and Sunday, and
                // get the accent colour.
                Label lblDay = new Label {
                    Text = weekDays[i],
                    Font = new Font("Segoe UI", 9f, FontStyle.Bold),
                    ForeColor = i >= 5 ? Color.FromArgb(225, 29, 72) : Color.FromArgb(100, 116, 139),
                    Dock = DockStyle.Fill,
                    TextAlign = ContentAlignment.MiddleCenter
                };
                // Each label goes into its own column of the single row.
                weekHeaderRow.Controls.Add(lblDay, i, 0);
            }

            // Main grid panel (6 rows x 7 columns)
            calDaysGrid = new TableLayoutPanel {
                Dock = DockStyle.Fill,
                ColumnCount = 7,
                RowCount = 6,
                Margin = new Padding(0, 4, 0, 0)
            };
            // Six rows are enough for any month: one starting on a Sunday has six padding cells
            // plus 31 days, 37 cells, filling rows 0 to 5.
            for (int i = 0; i < 7; i++) {
                calDaysGrid.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 14.28f));
            }
            for (int r = 0; r < 6; r++) {
                calDaysGrid.RowStyles.Add(new RowStyle(SizeType.Percent, 16.66f));
            }

            // Dock layout places the last-added control first, so the nav row takes the top, the
            // weekday header goes under it and the grid fills the rest.
            leftColPanel.Controls.Add(calDaysGrid);
            leftColPanel.Controls.Add(weekHeaderRow);
            leftColPanel.Controls.Add(monthNavRow);

            // RIGHT COL: Day details panel
            Panel rightColPanel = new Panel { Dock = DockStyle.Fill, Padding = new Padding(16, 0, 0, 0), BackColor = Color.Transparent };

            Panel dayDetailsCard = new Panel { Dock = DockStyle.Fill, BackColor = Color.White, BorderStyle = BorderStyle.FixedSingle, Padding = new Padding(18) };

            Panel dayHeaderBar = new Panel { Dock = DockStyle.Top, Height = 54, Padding = new Padding(0, 0, 0, 8) };
            Label lblSelHeader = new Label { Text = Translate("selectedDayHeader", "VYBRANÝ DEN"), Font = new Font("Segoe UI", 8f, FontStyle.Bold), ForeColor = Color.FromArgb(148, 163, 184), Location = new Point(0, 0), AutoSize = true };
            // Stored in a field so the day-list renderer can write the selected day's title into
            // it.
            lblSelectedDayTitle = new Label { Text = "", Font = new Font("Segoe UI", 13.5f, FontStyle.Bold), ForeColor = Color.FromArgb(15, 23, 42), Location = new Point(0, 16), AutoSize = true };

            Button btnQuickAddHeader = new Button {
                Text = "➕ " + Translate("addBtn", "Přidat"),
                UseMnemonic = false,
                Font = new Font("Segoe UI", 9.5f, FontStyle.Bold),
                BackColor = Color.FromArgb(238, 242, 255),
                ForeColor = Color.FromArgb(67, 56, 202),
                FlatStyle = FlatStyle.Flat,
                Size = new Size(110, 34),
                Cursor = Cursors.Hand
            };
            btnQuickAddHeader.FlatAppearance.BorderColor = Color.FromArgb(199, 210, 254);
            // Same action as the header button: opens the add dialog for the selected day.
            btnQuickAddHeader.Click += (sender, e) => OpenAddReminderDialog(selectedCalendarDate.ToString("yyyy-MM-dd"));

            dayHeaderBar.Controls.Add(btnQuickAddHeader);
            dayHeaderBar.Controls.Add(lblSelectedDayTitle);
            dayHeaderBar.Controls.Add(lblSelHeader);

            // Right-aligns the 110 px button with 5 px to spare: x = width - 115.
            dayHeaderBar.Resize += (sender, e) => {
                btnQuickAddHeader.Location = new Point(dayHeaderBar.ClientSize.Width - 115, 6);
            };

            // Category filter pills
            categoryFilterFlow = new FlowLayoutPanel {
                Dock = DockStyle.Top,
                Height = 36,
                FlowDirection = FlowDirection.LeftToRight,
                WrapContents = false,
                Padding = new Padding(0, 2, 0, 4)
            };
            // Runs right after categoryFilterFlow is assigned, because the method returns early
            // while that field is null.
            BuildCategoryFilterPills();

            // Daily list of reminders
            dayRemindersFlow = new FlowLayoutPanel {
                Dock = DockStyle.Fill,
                AutoScroll = true,
                FlowDirection = FlowDirection.TopDown,
                WrapContents = false,
                Padding = new Padding(0, 10, 0, 10)
            };

            // Reverse add order again: the header bar docks at the top, the pills under it, and
            // the reminder list fills what is left.
            dayDetailsCard.Controls.Add(dayRemindersFlow);
            dayDetailsCard.Controls.Add(categoryFilterFlow);
            dayDetailsCard.Controls.Add(dayHeaderBar);

            // Next Upcoming Card at bottom
            Panel upcomingCard = new Panel { Dock = DockStyle.Bottom, Height = 180, BackColor = Color.White, BorderStyle = BorderStyle.FixedSingle, Padding = new Padding(16), Margin = new Padding(0, 12, 0, 0) };
            Label upcomingTitle = new Label {
                Text = "⏰ " + Translate("upcomingEventsTitle", "Nejbližší naplánované události"),
                Font = new Font("Segoe UI", 11f, FontStyle.Bold),
                ForeColor = Color.FromArgb(15, 23, 42),
                Dock = DockStyle.Top,
                Height = 26
            };
            // Stored in a field for the upcoming-events renderer.
            upcomingRemindersFlow = new FlowLayoutPanel {
                Dock = DockStyle.Fill,
                AutoScroll = true,
                FlowDirection = FlowDirection.TopDown,
                WrapContents = false,
                Padding = new Padding(0, 6, 0, 0)
            };
            upcomingCard.Controls.Add(upcomingRemindersFlow);
            upcomingCard.Controls.Add(upcomingTitle);

            // The bottom-docked upcoming card is added last, so it is placed first and the day
            // card fills the space above it.
            rightColPanel.Controls.Add(dayDetailsCard);
            rightColPanel.Controls.Add(upcomingCard);

            // The left column is added last so it takes its 560 px on the left before the right
            // column fills the remaining width.
            splitContainer.Controls.Add(rightColPanel);
            splitContainer.Controls.Add(leftColPanel);

            // The header is added last so it docks above the split area.
            scrollPanel.Controls.Add(splitContainer);
            scrollPanel.Controls.Add(headerCard);
            mainContent.Controls.Add(scrollPanel);

            // Loads the data and draws the grid and lists into the fields set above.
            FetchAndRenderReminders();
        }

        /// <summary>
        /// Rebuilds every filter pill from scratch, highlighting the one whose key equals
        /// reminderFilterCategory; a value not in the list leaves no pill highlighted.
        /// </summary>
        private void BuildCategoryFilterPills()
        {
            // The pill panel exists only after ShowRemindersView has run.
            if (categoryFilterFlow == null) return;
            categoryFilterFlow.Controls.Clear();

            // cats and names are paired by index, so both arrays must keep the same length and
            // order.
            string[] cats = new[] { "ALL", "LEKY", "LEKAR", "RODINA", "OSTATNI" };
            string[] names = new[] {
                Translate("filterAll", "Vše"),
                "💊 " + Translate("filterMeds", "Léky"),
                "🩺 " + Translate("filterDoctor", "Lékař"),
                "👨‍👩‍👧 " + Translate("filterFamily", "Rodina"),
                "⏰ " + Translate("filterOther", "Ostatní")
            };

            for (int i = 0; i < cats.Length; i++)
            {
                // A copy made inside the loop, so each click handler keeps its own category key.
                string key = cats[i];
                bool isActive = reminderFilterCategory == key;
                Button b = new Button {
                    Text = names[i],
                    UseMnemonic = false,
                    Font = new Font("Segoe UI", 9f, FontStyle.Bold),
                    BackColor = isActive ? Color.FromArgb(79, 70, 229) : Color.FromArgb(241, 245, 249),
                    ForeColor = isActive ? Color.White : Color.FromArgb(71, 85, 105),
                    FlatStyle = FlatStyle.Flat,
                    AutoSize = true,
                    Height = 28,
                    Margin = new Padding(0, 0, 6, 0),
                    Cursor = Cursors.Hand
                };
                b.FlatAppearance.BorderSize = 0;
                // Redraws the pills to move the highlight and refreshes the day list; the month
                // grid is not redrawn, and its dots read allReminders directly, so they stay
                // unfiltered.
                b.Click += (sender, e) => {
                    reminderFilterCategory = key;
                    BuildCategoryFilterPills();
                    RenderDayReminders();
                };
                categoryFilterFlow.Controls.Add(b);
            }
        }

        /// <summary>
        /// Refills allReminders from the server, adds sample reminders when the list ends up empty,
        /// then redraws the grid, the day list and the upcoming list in that order.
        /// </summary>
        private void FetchAndRenderReminders()
        {
            // The list is emptied first so a repeated fetch never duplicates entries. If the
            // request throws partway through, any items already added are kept and the error is
            // shown, so the user knows the list is not their whole schedule. The sample entries
            // below are used only when the list ends up empty.
            allReminders.Clear();

            // Try fetching from web backend API
            try {
                string encodedQuery = string.Format("/api/reminders?userEmail={0}", Uri.EscapeDataString(currentUser.email));
                string raw = FetchApiJson(encodedQuery);
                var serializer = new JavaScriptSerializer();
                // JavaScriptSerializer turns JSON objects into Dictionary<string, object>, so each
                // reminder object arrives as a dictionary with its own keys.
                var resultDict = serializer.Deserialize<Dictionary<string, object>>(raw);
                // A response without a "data" entry, or with one that cannot be enumerated, adds
                // nothing and falls through to the sample entries. A string is itself enumerable,
                // but its characters fail the dictionary check below and are skipped.
                if (resultDict != null && resultDict.ContainsKey("data") && resultDict["data"] is System.Collections.IEnumerable data)
                {
                    foreach (var item in data)
                    {
                        // Entries that are not JSON objects are skipped; fields missing from an
                        // object keep the defaults of ReminderItemData.
                        if (item is Dictionary<string, object> m) {
                            ReminderItemData rem = new ReminderItemData();
                            if (m.ContainsKey("id") && m["id"] != null) rem.id = m["id"].ToString();
                            if (m.ContainsKey("title") && m["title"] != null) rem.title = m["title"].ToString();
                            if (m.ContainsKey("description") && m["description"] != null) rem.description = m["description"].ToString();
                            if (m.ContainsKey("date") && m["date"] != null) rem.date = m["date"].ToString();
                            if (m.ContainsKey("time") && m["time"] != null) rem.time = m["time"].ToString();
                            if (m.ContainsKey("category") && m["category"] != null) rem.category = m["category"].ToString();
                            // Convert.ToBoolean accepts both a JSON boolean and the strings "true"
                            // or "false". Any other value throws, ends the loop and is reported
                            // by the catch below.
                            if (m.ContainsKey("completed") && m["completed"] != null) rem.completed = Convert.ToBoolean(m["completed"]);
                            if (m.ContainsKey("creatorName") && m["creatorName"] != null) rem.creatorName = m["creatorName"].ToString();
                            if (m.ContainsKey("targetName") && m["targetName"] != null) rem.targetName = m["targetName"].ToString();
                            
                            // Every entry that is an object is added, with no deduplication by id.
                            allReminders.Add(rem);
                        }
                    }
                }
            } catch (Exception ex) {
                // The warning text is followed by the exception message; partial results are kept
                // and drawn.
                MessageBox.Show(Translate("remindersLoadError", "Upomínky se nepodařilo načíst ze serveru, zobrazený seznam nemusí odpovídat vašemu kalendáři: ") + ex.Message, Translate("errorTitle", "Chyba"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }

            // Fallback mock reminders to fully show full capabilities even if offline
            if (allReminders.Count == 0) {
                // The sample set also appears when the server answers with an empty list. Its
                // dates are relative to today (three reminders today, one tomorrow) and use the
                // yyyy-MM-dd format the grid matches against.
                allReminders.Add(new ReminderItemData {
                    id = "rem_1",
                    title = "Ranní léky na krevní tlak",
                    description = "Vzít tabletu Prestarium ráno nalačno a zapít sklenicí vody.",
                    date = DateTime.Today.ToString("yyyy-MM-dd"),
                    time = "08:00",
                    category = "LEKY",
                    completed = true,
                    creatorName = "Dcera Jana",
                    targetName = "Babička Marie"
                });
                allReminders.Add(new ReminderItemData {
                    id = "rem_2",
                    title = "Kontrola u očního lékaře",
                    description = "Vyšetření zraku a předpis nových brýlí, poliklinika 2. patro.",
                    date = DateTime.Today.AddDays(1).ToString("yyyy-MM-dd"),
                    time = "10:30",
                    category = "LEKAR",
                    completed = false,
                    creatorName = "MUDr. Jan Novák",
                    targetName = "Babička Marie"
                });
                allReminders.Add(new ReminderItemData {
                    id = "rem_3",
                    title = "Návštěva vnoučat a odpolední káva",
                    description = "Přijde dcera Jana s dětmi na odpolední bábovku.",
                    date = DateTime.Today.ToString("yyyy-MM-dd"),
                    time = "15:30",
                    category = "RODINA",
                    completed = false,
                    creatorName = "Syn Petr",
                    targetName = "Celá rodina"
                });
                allReminders.Add(new ReminderItemData {
                    id = "rem_4",
                    title = "Večerní lék na klouby",
                    description = "Jedna kapsle po večeři.",
                    date = DateTime.Today.ToString("yyyy-MM-dd"),
                    time = "19:00",
                    category = "LEKY",
                    completed = false,
                    creatorName = "Babička Marie",
                    targetName = "Babička Marie"
                });
            }

            // The grid comes first so the day cells reflect the new data before the lists are
            // redrawn.
            UpdateMonthCalendarGrid();
            RenderDayReminders();
            RenderUpcomingReminders();
        }

        /// <summary>
        /// Redraws the 6 x 7 day grid for calendarMonthDate: padding cells before the first day,
        /// then one clickable cell per day carrying highlight colours, a today badge and up to
        /// three category dots.
        /// </summary>
        private void UpdateMonthCalendarGrid()
        {
            // Does nothing until ShowRemindersView has built the grid and month label.
            if (calDaysGrid == null || lblCalMonthTitle == null) return;

            // Layout is suspended while dozens of cells are added and resumed once at the end, so
            // the panel lays out once instead of per cell.
            calDaysGrid.SuspendLayout();
            DisposeChildren(calDaysGrid);

            var culture = GetCultureForLang(userPreferredLang);
            // The month name follows the user's preferred language, not the system culture.
            lblCalMonthTitle.Text = calendarMonthDate.ToString("MMMM yyyy", culture);
            
            // Capitalize the first letter
            if (!string.IsNullOrEmpty(lblCalMonthTitle.Text)) {
                // Capitalises only the first character, for cultures that write month names in
                // lower case; the rest is left as formatted.
                lblCalMonthTitle.Text = char.ToUpper(lblCalMonthTitle.Text[0]) + lblCalMonthTitle.Text.Substring(1);
            }

            int year = calendarMonthDate.Year;
            int month = calendarMonthDate.Month;

            // 0=Mon, 1=Tue... 6=Sun
            DateTime firstDayOfMonth = new DateTime(year, month, 1);
            // Shifts DayOfWeek (Sunday = 0) to a Monday-first column: Monday (1) gives 0, Saturday
            // (6) gives 5 and Sunday (0) gives (0 + 6) % 7 = 6.
            int firstDayWeekday = ((int)firstDayOfMonth.DayOfWeek + 6) % 7;

            // DaysInMonth accounts for leap years, so February yields 28 or 29 cells.
            int daysInMonth = DateTime.DaysInMonth(year, month);
            // Today is compared as a yyyy-MM-dd string, while the selected day is compared as a
            // DateTime below; both give a same-day match.
            string todayStr = DateTime.Today.ToString("yyyy-MM-dd");

            int currentCol = 0;
            int currentRow = 0;

            // Padding cells before 1st of month
            for (int i = 0; i < firstDayWeekday; i++) {
                // For a month starting on a Wednesday, firstDayWeekday is 2, so two blank cells
                // fill columns 0 and 1 and day 1 lands in column 2.
                Panel emptyCell = new Panel {
                    Dock = DockStyle.Fill,
                    BackColor = Color.FromArgb(248, 250, 252),
                    Margin = new Padding(2)
                };
                calDaysGrid.Controls.Add(emptyCell, currentCol++, currentRow);
            }

            // Cells after the last day are not filled; the remaining grid slots stay empty.
            for (int day = 1; day <= daysInMonth; day++) {
                // Wraps to the next row after column 6; in the Wednesday example, day 6 (a Monday)
                // starts row 1 at column 0.
                if (currentCol >= 7) {
                    currentCol = 0;
                    currentRow++;
                }

                DateTime cellDate = new DateTime(year, month, day);
                string cellDateStr = cellDate.ToString("yyyy-MM-dd");

                bool isToday = cellDateStr == todayStr;
                // Selection wins over today in the colour choices below; when both hold, the badge
                // switches to inverted colours to stay visible on the indigo cell.
                bool isSelected = cellDate.Date == selectedCalendarDate.Date;

                // Filter reminders
                List<ReminderItemData> matches = allReminders.FindAll(r => r.date == cellDateStr);

                Panel dayCell = new Panel {
                    Dock = DockStyle.Fill,
                    BackColor = isSelected ? Color.FromArgb(79, 70, 229) : (isToday ? Color.FromArgb(254, 243, 199) : Color.FromArgb(248, 250, 252)),
                    BorderStyle = BorderStyle.FixedSingle,
                    Margin = new Padding(2),
                    Cursor = Cursors.Hand
                };

                // Day number label
                Label lblDayNum = new Label {
                    Text = day.ToString(),
                    Font = new Font("Segoe UI", 10.5f, FontStyle.Bold),
                    ForeColor = isSelected ? Color.White : (isToday ? Color.FromArgb(146, 64, 14) : Color.FromArgb(30, 41, 59)),
                    Location = new Point(4, 4),
                    AutoSize = true
                };

                // The badge has no click handler; only the cell and the number label select the
                // day.
                if (isToday) {
                    Label badgeToday = new Label {
                        Text = Translate("today", "Dnes"),
                        Font = new Font("Segoe UI", 7f, FontStyle.Bold),
                        BackColor = isSelected ? Color.White : Color.FromArgb(245, 158, 11),
                        ForeColor = isSelected ? Color.FromArgb(79, 70, 229) : Color.White,
                        Location = new Point(32, 6),
                        Size = new Size(38, 15),
                        TextAlign = ContentAlignment.MiddleCenter
                    };
                    dayCell.Controls.Add(badgeToday);
                }

                // Dots indicators for this day
                if (matches.Count > 0) {
                    // Show small colored dots based on categories (max 3 dots display)
                    FlowLayoutPanel dotsFlow = new FlowLayoutPanel {
                        Location = new Point(4, 38),
                        Size = new Size(64, 20),
                        FlowDirection = FlowDirection.LeftToRight,
                        WrapContents = false,
                        BackColor = Color.Transparent
                    };

                    // The counter is tested before it is incremented, so up to three dots are
                    // drawn; with 5 matches there are 3 dots plus a "+2" label.
                    int dotsDisplayed = 0;
                    foreach (var m in matches) {
                        if (dotsDisplayed++ >= 3) break;

                        // Unknown or empty categories keep this default colour.
                        Color dotColor = Color.FromArgb(245, 158, 11); // default for other categories
                        if (m.category == "LEKY") dotColor = Color.FromArgb(147, 51, 234);
                        else if (m.category == "LEKAR") dotColor = Color.FromArgb(225, 29, 72);
                        else if (m.category == "RODINA") dotColor = Color.FromArgb(37, 99, 235);

                        // On the selected cell all dots use one pale colour, so they stay visible
                        // on the indigo background regardless of category.
                        Panel dot = new Panel {
                            Size = new Size(8, 8),
                            BackColor = isSelected ? Color.FromArgb(254, 240, 138) : dotColor,
                            Margin = new Padding(0, 0, 3, 0)
                        };
                        dotsFlow.Controls.Add(dot);
                    }

                    // Reports how many reminders had no dot: matches.Count - 3.
                    if (matches.Count > 3) {
                        Label plusLabel = new Label {
                            Text = "+" + (matches.Count - 3).ToString(),
                            Font = new Font("Segoe UI", 7f, FontStyle.Bold),
                            ForeColor = isSelected ? Color.White : Color.FromArgb(100, 116, 139),
                            AutoSize = true
                        };
                        dotsFlow.Controls.Add(plusLabel);
                    }

                    dayCell.Controls.Add(dotsFlow);
                }

                // The number label is added after the badge and dots; as none of them dock, this
                // only affects which is drawn on top.
                dayCell.Controls.Add(lblDayNum);

                // Click handler
                EventHandler clickHandler = (sender, e) => {
                    // cellDate is a fresh local each iteration, so every handler selects its own
                    // day. The whole grid is then rebuilt to move the highlight, and the day list
                    // is refreshed.
                    selectedCalendarDate = cellDate;
                    UpdateMonthCalendarGrid();
                    RenderDayReminders();
                };
                // Both the cell and its number label get the handler, since a click on the label
                // does not reach the panel beneath it.
                dayCell.Click += clickHandler;
                lblDayNum.Click += clickHandler;

                // The column is post-incremented so the next day goes in the next column, and the
                // wrap check above fires once it reaches 7.
                calDaysGrid.Controls.Add(dayCell, currentCol++, currentRow);
            }

            // Matches the SuspendLayout above so the new cells are laid out in one pass.
            calDaysGrid.ResumeLayout();
        }
    }
}
