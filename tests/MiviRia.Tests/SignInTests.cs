/*
 * Tests the sign-in paths of the main window: the login button, with the session saved until
 * logout and skipped when "Pamatovat si mě" is cleared, the demo buttons and demo cards,
 * registration, and cancelling on the login page. Each test drives the window through the App
 * helpers. Each control is touched inside Ui.Run or Ui.Start, because the controls belong to the
 * single UI thread that Ui keeps. Each test disposes its window at the end, and the ones that sign
 * in also sign out first.
 */
using System.IO;
using System.Linq;
using System.Windows.Forms;
using MiviRia.Desktop;
using Xunit;

namespace MiviRia.Tests
{
    public class SignInTests : AppTest
    {
        [Fact]
        public void LoginButtonSignsInAndTheSessionSurvivesARestartUntilLogout()
        {
            // The file check looks only for a JSON token key followed by an opening quote, so any
            // token value passes.
            var form = App.SignIn("jana", "<demo-password-family>", "Dcera Jana");
            Assert.Contains("\"token\":\"", File.ReadAllText(App.SessionFile));
            // Ui.Run blocks until the disposal has finished on the UI thread, so the restart below
            // starts without the old window.
            Ui.Run(() => form.Dispose());

            // A restart opens the wall straight from session.json.
            form = App.Start(keepSession: true);
            App.AssertSignedIn(form, "Dcera Jana");
            Assert.True(Ui.Run(() => Ui.Find<Button>(form, "Zeď").Visible));
            App.SignOut(form);
            // Logging out deletes session.json, so the next test starts without a saved session.
            Assert.False(File.Exists(App.SessionFile));

            // With "Pamatovat si mě" off, the session is not written.
            Ui.Run(() => Ui.Find<CheckBox>(form, "Pamatovat si mě").Checked = false);
            App.Click(form, "Přihlásit přes Bezpečnou síť");
            // After the button text, the arguments come in field name and value pairs; the
            // demo-button test passes only the password pair, because the login is already filled
            // in there.
            App.Submit(App.SignInPage("login"), "Přihlásit", "login", "jana", "password", "<demo-password-family>");
            App.AssertSignedIn(form, "Dcera Jana");
            Assert.False(File.Exists(App.SessionFile));
            App.SignOut(form);
            Ui.Run(() => form.Dispose());
        }

        [Fact]
        public void AMisDecodedNameIsRepaired()
        {
            // FixMojibake must turn the garbled form of the name back into the proper accented
            // name.
            Assert.Equal("Věra Nováková", MainForm.FixMojibake("VÄ›ra NovÃ¡kovÃ¡"));
        }

        [Fact]
        public void DemoButtonsBringTheirLoginToTheForm()
        {
            var form = App.Start();
            App.Click(form, "Babička");
            var page = App.SignInPage("login");
            // Clicking a demo button must put that account's login into the login field before
            // anything is typed.
            Assert.Equal("babicka", App.Input(page, "login").Text);
            App.Submit(page, "Přihlásit", "password", "<demo-password-senior>");
            App.AssertSignedIn(form, "Babička Marie Nováková");
            App.SignOut(form);

            // The demo accounts screen: five cards, each entering with its own login.
            App.Click(form, "Vyzkoušet demo účty");
            // WaitFor polls every 100 ms for up to 20 s until exactly five buttons start with
            // "Vstoupit jako".
            Assert.True(Ui.WaitFor(() => Ui.All(form).OfType<Button>().Count(b => b.Text.StartsWith("Vstoupit jako")) == 5));
            // Each card is found through its address label, and Single requires exactly one button
            // in that card. Ui.Start does not wait for the click, so a modal window that the click
            // opens cannot block the test.
            Ui.Start(() => Ui.All(form).OfType<Label>().Single(l => l.Text == "lekar@miviria.example").Parent.Controls.OfType<Button>().Single().PerformClick());
            page = App.SignInPage("login");
            Assert.Equal("lekar", App.Input(page, "login").Text);
            App.Submit(page, "Přihlásit", "password", "<demo-password-doctor>");
            App.AssertSignedIn(form, "MUDr. Jan Novák");
            App.SignOut(form);
            Ui.Run(() => form.Dispose());
        }

        [Fact]
        public void RegistrationCreatesTheAccountAndSignsItIn()
        {
            var form = App.Start();
            Button login = Ui.Run(() => Ui.Find<Button>(form, "Přihlásit přes Bezpečnou síť"));
            App.Click(form, "Nová registrace");
            App.Click(form, "Založit účet přes Bezpečnou síť");
            // The login view that the registration replaced is disposed.
            Assert.True(Ui.Run(() => login.IsDisposed));
            App.Submit(App.SignInPage("name"), "Založit účet", "name", "Věra Malá", "email", "vera.mala@example.org", "password", "tajne-heslo");
            App.AssertSignedIn(form, "Věra Malá");
            App.SignOut(form);
            Ui.Run(() => form.Dispose());
        }

        [Fact]
        public void CancelOnTheLoginPageShowsTheCancelledMessage()
        {
            var form = App.Start();
            App.Click(form, "Přihlásit přes Bezpečnou síť");
            App.ClickLink(App.SignInPage("login"), "Zrušit");
            // The cancel message is checked by its full text, and WaitFor allows up to 20 s for it
            // to appear.
            Assert.True(Ui.WaitFor(() => Ui.Find<Label>(form, "Přihlášení přes Bezpečnou síť bylo zrušeno.") != null));
            Assert.False(File.Exists(App.SessionFile));
            Ui.Run(() => form.Dispose());
        }
    }
}
