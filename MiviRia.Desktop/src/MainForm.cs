/*
 * Builds the main window's frame, reads connection and language settings, prepares the local cache
 * folders and handles the interface language. The constructor runs the steps in a fixed order:
 * create the folders, build the two top rows and the bottom flag bar, dock them around the content
 * panel, load the session, then start the chat and wall polling timers. The translations JSON is
 * loaded once into a static dictionary. Translate looks a key up in the chosen language, then
 * English, then Czech. Clicking a flag button changes userPreferredLang and calls
 * ApplyLanguageToUI, which rewrites every caption and rebuilds the current view.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using System.Web.Script.Serialization;
using System.Text;

namespace MiviRia.Desktop
{
    public partial class MainForm : Form
    {
        // Adresa portálu (server.txt od instalátoru) a přihlašovací služby (sso.txt) z %APPDATA%\MiviRia; bez souboru platí výchozí.
        private readonly string ApiBase = ReadSetting("server.txt", "https://portal.example");
        private const string AppTitle = "MiviRia - Bezpečná digitální síť pro rodinu a seniory";
        /// <summary>
        /// Like ApiBase, this is read once per form instance when the fields are initialised, so
        /// editing sso.txt has no effect until a new MainForm is created.
        /// </summary>
        private readonly string SsoIssuer = ReadSetting("sso.txt", "https://sso.example");
        private const string SsoDesktopClientId = "YOUR_SSO_CLIENT_ID";

        /// <summary>
        /// These four paths stay null until the constructor calls InitDirectories.
        /// </summary>
        private string cacheDir;
        private string imagesDir;
        private string sessionFile;
        private string feedCacheFile;

        private UserProfile currentUser;
        private float currentFontScale = 1.0f;
        private bool highContrast = false;
        private bool isFullscreen = false;
        private FormWindowState prevWindowState;
        private FormBorderStyle prevBorderStyle = FormBorderStyle.Sizable;

        /// <summary>
        /// Key of the visible view. The timers and the switch in ApplyLanguageToUI compare it with
        /// the literals "wall", "messages", "contacts", "reminders", "wiki" and "settings".
        /// </summary>
        private string activeTab = "wall";

        // Hlavičkové ovládací panely
        private Panel topHeaderPanel;
        private Panel navTabsRow;
        private Label lblAppTitle;
        private Label lblStatus;

        // Tlačítka navigační lišty
        private Button btnTabWall;
        private Button btnTabMessages;
        private Button btnTabContacts;
        private Button btnTabReminders;
        private Button btnTabWiki;
        private Button btnTabGames;
        private Button btnTabClubs;
        private Button btnTabSettings;

        // Utilitní ovládací prvky
        private Button btnFontPlus;
        private Button btnFontMinus;
        private Button btnContrast;
        private Button btnFullscreen;
        private Button btnSupport;
        private Button btnSos;
        private Button btnLogout;

        // Hlavní kontejner aplikace
        private Panel mainContent;

        // Pohled na feed příspěvků
        private Panel wallViewPanel;
        private Panel feedCenterContainer;
        private TextBox txtPostContent;
        private Panel previewPanel;
        private Label lblPreviewInfo;
        private FlowLayoutPanel galleryPreviewPanel;
        /// <summary>
        /// Photos waiting in the post composer. While this list is not empty, the background wall
        /// refresh is skipped.
        /// </summary>
        private List<string> selectedImagesBase64 = new List<string>();
        private Button btnAddPhotos;
        private Button btnClearPhotos;
        private Button btnSendPost;
        private string detectedUrl;

        // Prvky chatu a zpráv
        private ListBox lstChatFriends;
        private Panel chatMessagesPanel;
        private Panel chatStreamContainer;
        private Label lblActiveChatTitle;
        private Label lblActiveChatStatus;
        private TextBox txtChatMessage;
        private Button btnSendChatMessage;
        private ContactItemData activeChatFriend;
        private string authToken = "";
        private Timer chatPollingTimer;
        private string lastChatJsonHash = "";

        // Pole překladu v dolní stavové liště
        private Panel bottomFlagBar;
        private FlowLayoutPanel flowFlagButtons;
        private List<Button> flagButtonsList = new List<Button>();
        /// <summary>
        /// Read from language.txt when the fields are initialised, with "cs" as the default.
        /// Translate looks this up case-insensitively, but UpdateFlagButtonsHighlight compares it
        /// with LangDef.Code using an exact, case-sensitive match.
        /// </summary>
        private string userPreferredLang = ReadSetting("language.txt", "cs");
        private Dictionary<string, string> messageTranslations = new Dictionary<string, string>();
        private Dictionary<string, string> postTranslations = new Dictionary<string, string>();

        // Prvky přátel a kontaktů
        private FlowLayoutPanel contactsFlow;
        private Timer backgroundSyncTimer;

        // SLO logout
        private string ssoEndSessionEndpoint = "";

        // Prvky kalendáře a připomínek
        private DateTime calendarMonthDate = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1);
        private DateTime selectedCalendarDate = DateTime.Today;
        /// <summary>
        /// "ALL" is the filter value for the reminder category list.
        /// </summary>
        private string reminderFilterCategory = "ALL";
        private List<ReminderItemData> allReminders = new List<ReminderItemData>();
        private Label lblCalMonthTitle;
        private TableLayoutPanel calDaysGrid;
        private Label lblSelectedDayTitle;
        private FlowLayoutPanel dayRemindersFlow;
        private FlowLayoutPanel upcomingRemindersFlow;
        private FlowLayoutPanel categoryFilterFlow;

        /// <summary>
        /// The order of these steps matters: the folder paths must exist before the session is
        /// loaded, and the bars must exist before they are added to Controls.
        /// </summary>
        public MainForm()
        {
            this.Text = AppTitle;
            this.Size = new Size(1200, 820);
            this.MinimumSize = new Size(960, 680);
            this.StartPosition = FormStartPosition.CenterScreen;
            this.BackColor = Color.FromArgb(248, 250, 252);

            // Any failure while loading the icon is ignored, and the window keeps the default
            // icon.
            try {
                string icoPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "MiviRia.ico");
                if (File.Exists(icoPath)) {
                    this.Icon = new Icon(icoPath);
                }
            } catch { }

            // Must run before LoadSessionAndStart, because that step depends on sessionFile and
            // feedCacheFile.
            InitDirectories();

            BuildTwoRowTopBar();
            BuildBottomFlagBar();

            mainContent = new Panel();
            mainContent.Dock = DockStyle.Fill;
            mainContent.BackColor = Color.FromArgb(248, 250, 252);

            // Důležité pořadí pro přichycení horních a dolních lišt podle pravidel Docking v Windows Forms
            this.Controls.Add(mainContent);
            this.Controls.Add(bottomFlagBar);
            // Docking is processed from the last added control back to the first. So
            // topHeaderPanel takes the very top, navTabsRow goes below it, bottomFlagBar takes the
            // bottom, and mainContent, added first, fills whatever space is left.
            this.Controls.Add(navTabsRow);
            this.Controls.Add(topHeaderPanel);

            LoadSessionAndStart();

            // Timer pro aktualizaci chatu
            chatPollingTimer = new Timer();
            // The chat is polled every 3 seconds, but only while the messages tab is open, a user
            // is signed in and a chat partner is selected.
            chatPollingTimer.Interval = 3000;
            chatPollingTimer.Tick += delegate {
                if (currentUser != null && activeTab == "messages" && activeChatFriend != null) {
                    LoadChatMessages(activeChatFriend.email, false);
                }
            };
            chatPollingTimer.Start();

            // Timer pro synchronizaci příspěvků na zdi
            backgroundSyncTimer = new Timer();
            // The wall is refreshed every 25 s, and only while the wall tab is visible, a user
            // is signed in and the composer holds no unsent text or photos, which the refresh
            // would discard by rebuilding the composer.
            backgroundSyncTimer.Interval = 25000;
            backgroundSyncTimer.Tick += delegate {
                if (currentUser != null && activeTab == "wall" && txtPostContent.Text.Length == 0 && selectedImagesBase64.Count == 0) {
                    RefreshFeedData(false);
                }
            };
            backgroundSyncTimer.Start();

            // On every resize the header rows are laid out again, so the tab buttons fit the new
            // width.
            this.Resize += delegate {
                RelayoutTopRows();
            };
        }

        /// <summary>Obsah souboru nastavení z %APPDATA%\MiviRia, nebo výchozí hodnota, když soubor chybí.</summary>
        private static string ReadSetting(string fileName, string fallback)
        {
            // Any I/O or permission error is swallowed. A missing file, an unreadable file, or one
            // that holds only whitespace all return the fallback.
            try {
                string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "MiviRia", fileName);
                if (File.Exists(path)) {
                    string value = File.ReadAllText(path).Trim();
                    if (value.Length > 0) return value;
                }
            } catch { }
            return fallback;
        }

        /// <summary>
        /// Cache, image and session files live under %LOCALAPPDATA%\MiviRia. This method must run
        /// before anything reads or writes sessionFile or feedCacheFile.
        /// </summary>
        private void InitDirectories()
        {
            // For example, sessionFile ends up as <LocalApplicationData>\MiviRia\session.json, and
            // the images go in the Images subfolder under it.
            string local = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            cacheDir = Path.Combine(local, "MiviRia");
            imagesDir = Path.Combine(cacheDir, "Images");
            sessionFile = Path.Combine(cacheDir, "session.json");
            feedCacheFile = Path.Combine(cacheDir, "cache_posts.json");

            if (!Directory.Exists(cacheDir)) Directory.CreateDirectory(cacheDir);
            if (!Directory.Exists(imagesDir)) Directory.CreateDirectory(imagesDir);
        }

        /// <summary>
        /// Returns one shared 32×22 bitmap per flag code, cached in flagImages. The same instance
        /// is given to every caller, so callers must not dispose it. The embedded resource
        /// "MiviRia.Desktop.flags.&lt;code&gt;.png" is tried first, then flags\&lt;code&gt;.png
        /// next to the executable. The result is cached even when it is null, so a missing flag is
        /// looked for only once.
        /// </summary>
        private static Image GetFlagImage(string flagCode)
        {
            if (string.IsNullOrEmpty(flagCode)) return null;
            // Normalising first lets " CZ" and "cz" share one cache entry and one resource name.
            flagCode = flagCode.ToLowerInvariant().Trim();

            if (flagImages.ContainsKey(flagCode)) {
                return flagImages[flagCode];
            }

            Image img = null;
            try {
                System.Reflection.Assembly asm = System.Reflection.Assembly.GetExecutingAssembly();
                string resourceName = "MiviRia.Desktop.flags." + flagCode + ".png";
                using (Stream stream = asm.GetManifestResourceStream(resourceName)) {
                    if (stream != null) {
                        // The source bitmap is disposed after it has been drawn into the scaled
                        // copy. Only the 32×22 copy is kept.
                        using (Bitmap bmp = new Bitmap(stream)) {
                            Bitmap scaled = new Bitmap(32, 22);
                            using (Graphics g = Graphics.FromImage(scaled)) {
                                g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                                g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
                                g.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.HighQuality;
                                g.DrawImage(bmp, 0, 0, 32, 22);
                            }
                            img = scaled;
                        }
                    }
                }

                // Fallback pro případ načtení ze souboru vedle spustitelného EXE
                if (img == null) {
                    // Example: the code "de" is looked for at <exe folder>\flags\de.png.
                    string diskPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "flags", flagCode + ".png");
                    if (File.Exists(diskPath)) {
                        using (Bitmap bmp = new Bitmap(diskPath)) {
                            Bitmap scaled = new Bitmap(32, 22);
                            using (Graphics g = Graphics.FromImage(scaled)) {
                                g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                                g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
                                g.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.HighQuality;
                                g.DrawImage(bmp, 0, 0, 32, 22);
                            }
                            img = scaled;
                        }
                    }
                }
            } catch { }

            // A null result is stored too, so later calls skip both lookups.
            flagImages[flagCode] = img;
            return img;
        }

        private void BuildBottomFlagBar()
        {
            // The bar is 44 px high and docked to the bottom, so mainContent loses that height.
            bottomFlagBar = new Panel();
            bottomFlagBar.Dock = DockStyle.Bottom;
            bottomFlagBar.Height = 44;
            bottomFlagBar.BackColor = Color.FromArgb(241, 245, 249);
            bottomFlagBar.BorderStyle = BorderStyle.FixedSingle;
            bottomFlagBar.Padding = new Padding(6, 4, 6, 4);

            flowFlagButtons = new FlowLayoutPanel();
            flowFlagButtons.Dock = DockStyle.Fill;
            flowFlagButtons.WrapContents = false;
            flowFlagButtons.AutoScroll = true;
            flowFlagButtons.BackColor = Color.Transparent;
            flowFlagButtons.Padding = new Padding(4, 1, 4, 1);

            // One ToolTip instance serves all the flag buttons.
            ToolTip toolTip = new ToolTip();

            // The buttons are added in the same order as AllLanguages, and
            // UpdateFlagButtonsHighlight pairs them by index, so the list must be emptied before
            // it is refilled.
            flagButtonsList.Clear();

            foreach (LangDef lang in AllLanguages) {
                Button btn = new Button();
                btn.Text = "";
                btn.Image = GetFlagImage(lang.FlagCode);
                btn.Size = new Size(42, 30);
                btn.Margin = new Padding(3, 1, 3, 1);
                btn.FlatStyle = FlatStyle.Flat;
                btn.Cursor = Cursors.Hand;
                btn.BackColor = Color.White;
                btn.FlatAppearance.BorderSize = 2;
                btn.FlatAppearance.BorderColor = Color.FromArgb(203, 213, 225);

                toolTip.SetToolTip(btn, lang.NativeName + " (" + lang.Name + ")");

                // Each lambda captures its own lang, because C# creates a new foreach variable on
                // every iteration. A click therefore selects that button's language.
                btn.Click += (s, e) => {
                    SetUserLanguage(lang.Code);
                };

                flowFlagButtons.Controls.Add(btn);
                flagButtonsList.Add(btn);
            }

            bottomFlagBar.Controls.Add(flowFlagButtons);
            UpdateFlagButtonsHighlight();
        }

        /// <summary>
        /// The expected JSON is an object keyed by language, with each value an object of key →
        /// text, for example {"cs":{"logout":"Odhlásit"}}. Language entries that are not objects
        /// are skipped. Null texts are dropped, and other values are turned into strings with
        /// ToString. Both levels are looked up case-insensitively.
        /// </summary>
        private static void LoadAllTranslations()
        {
            // The dictionary is assigned before any loading starts. If parsing fails, it stays
            // empty or partly filled and is never loaded again.
            if (allTranslations != null) return;
            allTranslations = new Dictionary<string, Dictionary<string, string>>(StringComparer.OrdinalIgnoreCase);
            try {
                string jsonText = null;
                try {
                    // A translations.json file next to the executable takes precedence over the
                    // embedded copy.
                    string diskPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "translations.json");
                    if (File.Exists(diskPath)) {
                        jsonText = File.ReadAllText(diskPath, Encoding.UTF8);
                    }
                } catch { }

                // The embedded resource is used only when the disk file is missing, unreadable or
                // empty.
                if (string.IsNullOrEmpty(jsonText)) {
                    System.Reflection.Assembly asm = System.Reflection.Assembly.GetExecutingAssembly();
                    using (Stream stream = asm.GetManifestResourceStream("MiviRia.Desktop.translations.json")) {
                        if (stream != null) {
                            using (StreamReader reader = new StreamReader(stream, Encoding.UTF8)) {
                                jsonText = reader.ReadToEnd();
                            }
                        }
                    }
                }

                if (!string.IsNullOrEmpty(jsonText)) {
                    JavaScriptSerializer serializer = new JavaScriptSerializer();
                    // The serializer's default length limit would reject a large translations
                    // file, so it is raised to the maximum.
                    serializer.MaxJsonLength = Int32.MaxValue;
                    Dictionary<string, object> wrapped = serializer.Deserialize<Dictionary<string, object>>(jsonText);
                    if (wrapped != null) {
                        foreach (KeyValuePair<string, object> langPair in wrapped) {
                            Dictionary<string, object> innerDict = langPair.Value as Dictionary<string, object>;
                            if (innerDict != null) {
                                Dictionary<string, string> cleanDict = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                                foreach (KeyValuePair<string, object> kv in innerDict) {
                                    if (kv.Value != null) {
                                        cleanDict[kv.Key] = kv.Value.ToString();
                                    }
                                }
                                allTranslations[langPair.Key] = cleanDict;
                            }
                        }
                    }
                }
            } catch { }
        }

        /// <summary>
        /// Example: the language is "sk" and "logout" is missing from the sk dictionary. If "en"
        /// has "logout", the English text is returned. If no dictionary has it and fallback is
        /// null, the key "logout" itself is returned.
        /// </summary>
        public string Translate(string key, string fallback = null)
        {
            // Translations are loaded lazily on first use. Any later call finds them already
            // loaded.
            if (allTranslations == null) LoadAllTranslations();
            if (allTranslations != null) {
                if (allTranslations.ContainsKey(userPreferredLang)) {
                    Dictionary<string, string> dict = allTranslations[userPreferredLang];
                    if (dict.ContainsKey(key)) return dict[key];
                }
                if (allTranslations.ContainsKey("en")) {
                    Dictionary<string, string> dictEn = allTranslations["en"];
                    if (dictEn.ContainsKey(key)) return dictEn[key];
                }
                if (allTranslations.ContainsKey("cs")) {
                    Dictionary<string, string> dictCs = allTranslations["cs"];
                    if (dictCs.ContainsKey(key)) return dictCs[key];
                }
            }
            return fallback != null ? fallback : key;
        }

        /// <summary>
        /// Only the in-memory choice changes here. The whole interface is then redrawn in the new
        /// language.
        /// </summary>
        private void SetUserLanguage(string code)
        {
            userPreferredLang = code;
            ApplyLanguageToUI();
        }

        /// <summary>
        /// Maps language codes to a specific culture, including aliases that look like country
        /// codes, such as "cz", "ua", "se", "dk", "gr", "si", "ee" and "ie". An empty code gives
        /// cs-CZ, and any unknown code gives en-US. If a culture cannot be created, the invariant
        /// culture is returned.
        /// </summary>
        private static System.Globalization.CultureInfo GetCultureForLang(string langCode)
        {
            try {
                if (string.IsNullOrEmpty(langCode)) return new System.Globalization.CultureInfo("cs-CZ");
                switch (langCode.ToLowerInvariant()) {
                    case "cs": case "cz": return new System.Globalization.CultureInfo("cs-CZ");
                    case "sk": return new System.Globalization.CultureInfo("sk-SK");
                    case "de": return new System.Globalization.CultureInfo("de-DE");
                    case "pl": return new System.Globalization.CultureInfo("pl-PL");
                    case "ua": case "uk": return new System.Globalization.CultureInfo("uk-UA");
                    case "fr": return new System.Globalization.CultureInfo("fr-FR");
                    case "es": return new System.Globalization.CultureInfo("es-ES");
                    case "it": return new System.Globalization.CultureInfo("it-IT");
                    case "nl": return new System.Globalization.CultureInfo("nl-NL");
                    case "pt": return new System.Globalization.CultureInfo("pt-PT");
                    case "se": case "sv": return new System.Globalization.CultureInfo("sv-SE");
                    case "dk": case "da": return new System.Globalization.CultureInfo("da-DK");
                    case "fi": return new System.Globalization.CultureInfo("fi-FI");
                    case "gr": case "el": return new System.Globalization.CultureInfo("el-GR");
                    case "hu": return new System.Globalization.CultureInfo("hu-HU");
                    case "ro": return new System.Globalization.CultureInfo("ro-RO");
                    case "bg": return new System.Globalization.CultureInfo("bg-BG");
                    case "hr": return new System.Globalization.CultureInfo("hr-HR");
                    case "si": case "sl": return new System.Globalization.CultureInfo("sl-SI");
                    case "ee": case "et": return new System.Globalization.CultureInfo("et-EE");
                    case "lv": return new System.Globalization.CultureInfo("lv-LV");
                    case "lt": return new System.Globalization.CultureInfo("lt-LT");
                    case "ie": case "ga": return new System.Globalization.CultureInfo("ga-IE");
                    case "mt": return new System.Globalization.CultureInfo("mt-MT");
                    default: return new System.Globalization.CultureInfo("en-US");
                }
            } catch { return System.Globalization.CultureInfo.InvariantCulture; }
        }

        /// <summary>
        /// Returns seven names starting with Monday, in the order the calendar grid uses. If
        /// anything fails, Czech abbreviations are returned instead.
        /// </summary>
        private string[] GetWeekDayNames()
        {
            try {
                System.Globalization.CultureInfo culture = GetCultureForLang(userPreferredLang);
                string[] res = new string[7];
                res[0] = culture.DateTimeFormat.GetShortestDayName(DayOfWeek.Monday);
                res[1] = culture.DateTimeFormat.GetShortestDayName(DayOfWeek.Tuesday);
                res[2] = culture.DateTimeFormat.GetShortestDayName(DayOfWeek.Wednesday);
                res[3] = culture.DateTimeFormat.GetShortestDayName(DayOfWeek.Thursday);
                res[4] = culture.DateTimeFormat.GetShortestDayName(DayOfWeek.Friday);
                res[5] = culture.DateTimeFormat.GetShortestDayName(DayOfWeek.Saturday);
                res[6] = culture.DateTimeFormat.GetShortestDayName(DayOfWeek.Sunday);
                // Only the first letter is upper-cased. For example, a culture's "po" becomes
                // "Po".
                for (int i = 0; i < 7; i++) {
                    if (!string.IsNullOrEmpty(res[i])) {
                        res[i] = char.ToUpper(res[i][0]) + (res[i].Length > 1 ? res[i].Substring(1) : "");
                    }
                }
                return res;
            } catch { return new string[] { "Po", "Út", "St", "Čt", "Pá", "So", "Ne" }; }
        }

        /// <summary>
        /// Recognises Czech labels, with or without diacritics, and English labels. "senior" is
        /// treated as grandmother. Matching uses the trimmed, lower-case form, but an unrecognised
        /// label is returned as it was passed in. Null or empty input gives "".
        /// </summary>
        private string GetLocalizedRelationship(string rel)
        {
            if (string.IsNullOrEmpty(rel)) return "";
            string normal = rel.Trim().ToLowerInvariant();
            if (normal == "babička" || normal == "babicka" || normal == "senior") return Translate("relGrandmother", "Babička");
            if (normal == "dcera" || normal == "daughter") return Translate("relDaughter", "Dcera");
            if (normal == "syn" || normal == "son") return Translate("relSon", "Syn");
            if (normal == "lékař" || normal == "lekar" || normal == "doctor") return Translate("relDoctor", "Lékař");
            if (normal == "soused" || normal == "neighbor") return Translate("relNeighbor", "Soused");
            if (normal == "rodina" || normal == "family") return Translate("relFamily", "Rodina");
            if (normal == "přítel" || normal == "pritel" || normal == "friend") return Translate("relFriend", "Přítel");
            return rel;
        }

        private void ApplyLanguageToUI()
        {
            // The window title joins the translated app name and tagline with " - ".
            this.Text = string.Format("{0} - {1}", Translate("appTitle", "MiviRia"), Translate("appTagline", "Bezpečná digitální síť pro rodinu a seniory"));
            
            if (lblAppTitle != null) {
                lblAppTitle.Text = currentUser != null ? String.Format("{0}  |  {1}", Translate("appTitle", "MiviRia"), currentUser.name) : Translate("appTitle", "MiviRia");
            }
            // UseMnemonic is turned off so that an "&" in a translated caption is shown as a
            // literal character and not turned into a keyboard underline.
            if (btnSos != null) { btnSos.Text = "🚨 " + Translate("sosButton", "SOS POMOC"); btnSos.UseMnemonic = false; }
            if (btnLogout != null) { btnLogout.Text = Translate("logout", "Odhlásit"); btnLogout.UseMnemonic = false; }
            if (btnSupport != null) { btnSupport.Text = "🎧 " + Translate("supportBtn", "Podpora"); btnSupport.UseMnemonic = false; }
            if (btnContrast != null) { btnContrast.Text = highContrast ? "🎨 " + Translate("normalContrast", "Normální") : "🎨 " + Translate("contrast", "Kontrast"); btnContrast.UseMnemonic = false; }
            if (btnFullscreen != null) { btnFullscreen.Text = isFullscreen ? "⛶ " + Translate("windowed", "Okno") : "⛶ " + Translate("fullscreen", "Celá"); btnFullscreen.UseMnemonic = false; }

            if (btnTabWall != null) { btnTabWall.Text = "📰 " + Translate("navWall", "Zeď"); btnTabWall.UseMnemonic = false; }
            if (btnTabMessages != null) { btnTabMessages.Text = "💬 " + Translate("navMessages", "Zprávy"); btnTabMessages.UseMnemonic = false; }
            if (btnTabContacts != null) { btnTabContacts.Text = "👥 " + Translate("navFriends", "Kontakty"); btnTabContacts.UseMnemonic = false; }
            if (btnTabReminders != null) { btnTabReminders.Text = "📅 " + Translate("navReminders", "Kalendář & léky"); btnTabReminders.UseMnemonic = false; }
            if (btnTabWiki != null) { btnTabWiki.Text = "📖 " + Translate("navWiki", "Návody"); btnTabWiki.UseMnemonic = false; }
            if (btnTabGames != null) { btnTabGames.Text = "🎮 " + Translate("navGames", "Hry a lekce"); btnTabGames.UseMnemonic = false; }
            if (btnTabClubs != null) { btnTabClubs.Text = "☕ " + Translate("navClubs", "Kluby"); btnTabClubs.UseMnemonic = false; }
            if (btnTabSettings != null) { btnTabSettings.Text = "⚙\uFE0F " + Translate("navProfile", "Nastavení"); btnTabSettings.UseMnemonic = false; }

            // Each tab is sized to its translated text plus 20 px, with at least 100 px of width.
            // For example, a text 130 px wide gives a 150 px button, and a text 60 px wide gives
            // 100 px.
            Button[] tabsArr = new Button[] { btnTabWall, btnTabMessages, btnTabContacts, btnTabReminders, btnTabWiki, btnTabGames, btnTabClubs, btnTabSettings };
            foreach (Button t in tabsArr) {
                if (t != null) {
                    t.UseMnemonic = false;
                    Size textSize = TextRenderer.MeasureText(t.Text, t.Font);
                    t.Size = new Size(Math.Max(100, textSize.Width + 20), 38);
                }
            }

            // Relayout comes after resizing, so the rows are arranged using the new button widths.
            RelayoutTopRows();
            UpdateTabButtonsHighlight();
            UpdateFlagButtonsHighlight();

            // With no user signed in, the login view is shown again. Otherwise mainContent is
            // cleared and the current tab is rebuilt, so its texts appear in the new language.
            if (currentUser == null) {
                ShowLoginView(false);
            } else {
                DisposeChildren(mainContent);
                switch (activeTab) {
                    case "wall": ShowWallView(); break;
                    case "messages": ShowMessagesView(); break;
                    case "contacts": ShowContactsView(); break;
                    case "reminders": ShowRemindersView(); break;
                    case "wiki": ShowWikiView(); break;
                    case "settings": ShowSettingsView(); break;
                }
            }
        }

        /// <summary>
        /// A button is highlighted in blue only when its language code exactly matches
        /// userPreferredLang. All other buttons go back to white with a grey border.
        /// </summary>
        private void UpdateFlagButtonsHighlight()
        {
            for (int i = 0; i < AllLanguages.Length && i < flagButtonsList.Count; i++) {
                LangDef lang = AllLanguages[i];
                Button fb = flagButtonsList[i];
                bool active = (lang.Code == userPreferredLang);
                if (active) {
                    fb.BackColor = Color.FromArgb(219, 234, 254);
                    fb.FlatAppearance.BorderColor = Color.FromArgb(37, 99, 235);
                } else {
                    fb.BackColor = Color.White;
                    fb.FlatAppearance.BorderColor = Color.FromArgb(203, 213, 225);
                }
            }
        }

        /// <summary>
        /// Replaces known mis-decoded character sequences with the intended Czech text. Whole-word
        /// patterns come first and single characters last. This order matters, because replacing a
        /// lone "Ä" early would break the longer sequences that begin with it, such as "Ä›". Null
        /// or empty input is returned unchanged.
        /// </summary>
        public static string FixMojibake(string s)
        {
            if (string.IsNullOrEmpty(s)) return s;
            return s.Replace("BabiÄ ka", "Babička")
                    .Replace("BabiÄka", "Babička")
                    .Replace("KrÃ¡lovÃ¡", "Králová")
                    .Replace("KrÃ¡l", "Král")
                    .Replace("pÅ™Ã\u00ADspÄ›v", "příspěv")
                    .Replace("zprÃ¡v", "zpráv")
                    .Replace("ÄŒeÅ¡tina", "Čeština")
                    .Replace("SlovenÄ ina", "Slovenčina")
                    .Replace("Ä›", "ě")
                    .Replace("Ä", "č")
                    .Replace("Ã¡", "á")
                    .Replace("Ã©", "é")
                    .Replace("Ã\u00AD", "í")
                    .Replace("Ã½", "ý")
                    .Replace("Å¡", "š")
                    .Replace("Å¾", "ž")
                    .Replace("Å™", "ř")
                    .Replace("Å¯", "ů")
                    .Replace("Ãº", "ú");
        }
    }
}
