using System.IO;
using System.Windows.Forms;
using MiviRia.Desktop;
using Xunit;

namespace MiviRia.Tests
{
    public class StartTests
    {
        [Fact]
        public void WithoutSavedSessionTheLoginViewIsShown()
        {
            // No session, and the language that the setup test may have chosen is dropped.
            File.Delete(App.SessionFile);
            File.Delete(Path.Combine(App.SettingsDir, "language.txt"));
            Ui.Run(() =>
            {
                // As Program.Main does: the browser support is prepared before the main window.
                WebViewSupport.Prepare();
                using (var form = new MainForm())
                {
                    form.Show();
                    Button login = Ui.Find<Button>(form, "Přihlásit přes Bezpečnou síť");
                    Assert.NotNull(login);
                    Assert.True(login.Visible);
                    // The header rows (tabs, SOS) are hidden on the login view.
                    Assert.False(Ui.Find<Button>(form, "Zeď").Visible);
                    Assert.False(Ui.Find<Button>(form, "SOS").Visible);
                }
            });
        }
    }
}
