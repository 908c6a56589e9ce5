using System.IO;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Web.WebView2.WinForms;
using MiviRia.Desktop;
using Xunit;

namespace MiviRia.Tests
{
    public class GamesTests : AppTest
    {
        /// <summary>The page window with this title, once its main view (the game panel's lies deeper) has loaded the given address.</summary>
        private static WebPageForm Page(string title, string address)
        {
            WebPageForm page = null;
            Assert.True(Ui.WaitFor(() => (page = Application.OpenForms.OfType<WebPageForm>().FirstOrDefault(f => f.Text == title)) != null
                && page.Controls.OfType<WebView2>().Single().CoreWebView2?.Source == address), "no window " + title + " on " + address);
            return page;
        }

        [Fact]
        public void HubAndClubsOpenOnTheAppsOriginAndGamesInTheirPanel()
        {
            var form = App.SignIn("babicka", "<demo-password-senior>", "Babička Marie Nováková");
            string apiBase = File.ReadAllText(Path.Combine(App.SettingsDir, "server.txt"));
            App.Click(form, "Hry a lekce");
            WebPageForm hub = Page("🎮 Hry a lekce – MiviRia", apiBase + "/hry?lang=cs");

            // A game lies off the app's origin: it opens in the panel above the hub, with the back button.
            Assert.True(Ui.WaitFor(() => Ui.Find<LinkLabel>(hub, "Pexeso") != null));
            App.ClickLink(hub, "Pexeso");
            Assert.True(Ui.WaitFor(() => App.Shows(hub, "🎮 Pexeso")), "the game panel has no game title");
            Button back = Ui.Run(() => Ui.Find<Button>(hub, "← Zpět na Hry a lekce"));
            Assert.True(Ui.Run(() => back.Visible && !hub.Controls.OfType<WebView2>().Single().Visible));
            Ui.Run(() => back.PerformClick());
            Assert.True(Ui.Run(() => !back.Visible && hub.Controls.OfType<WebView2>().Single().Visible && hub.Text == "🎮 Hry a lekce – MiviRia"));
            Ui.Run(() => hub.Close());

            // A club lies on the app's origin: it replaces the clubs page in the same view.
            App.Click(form, "Kluby");
            WebPageForm clubs = Page("☕ Kluby – MiviRia", apiBase + "/kluby");
            Assert.True(Ui.WaitFor(() => Ui.Find<LinkLabel>(clubs, "Čtenářský klub") != null));
            App.ClickLink(clubs, "Čtenářský klub");
            Page("☕ Kluby – MiviRia", apiBase + "/kluby/ctenari");
            Assert.Null(Ui.Run(() => Ui.Find<Button>(clubs, "← Zpět")));
            Ui.Run(() => clubs.Close());
            App.SignOut(form);
            Ui.Run(() => form.Dispose());
        }
    }
}
