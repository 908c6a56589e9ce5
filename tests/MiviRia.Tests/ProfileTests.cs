/*
 * Checks the SOS flow and the profile settings of the desktop client. The SOS test confirms the
 * emergency dialog, expects the success message and finds the alert in a family member's thread.
 * It then stops the server and expects an error naming the emergency numbers. The settings test
 * refuses a short or unrepeated password, then saves a new name, phone and password into the
 * header and the session file. It signs in again with the new password and checks that a demo
 * account sees a notice instead of password fields.
 */
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using MiviRia.Desktop;
using Xunit;

namespace MiviRia.Tests
{
    public class ProfileTests : AppTest
    {
        [Fact]
        public void SosReachesTheFamilyOrShowsTheEmergencyNumbers()
        {
            var form = App.SignIn("babicka", "<demo-password-senior>", "Babička Marie Nováková");
            // Cleared under a lock on the list, so only texts raised by this SOS are matched.
            lock (Ui.MessageBoxTexts) Ui.MessageBoxTexts.Clear();
            App.Click(form, "SOS POMOC");
            // App.Dialog waits for the confirmation window by its exact title before the
            // confirming button is clicked.
            App.Click(App.Dialog("🚨 POTVRZENÍ TÍSŇOVÉHO SIGNÁLU"), "ANO, ZAVOLAT POMOC!");
            Assert.True(Ui.WaitFor(() => Ui.MessageBoxTexts.Contains("✅ TÍSŇOVÝ SIGNÁL BYL ODESLÁN!\n\nVaše rodina byla okamžitě vyrozuměna.")), "no success message");
            App.SignOut(form);
            Ui.Run(() => form.Dispose());

            // Jana's conversation with babička holds the alert.
            form = App.SignIn("jana", "<demo-password-family>", "Dcera Jana");
            App.Click(form, "Zprávy");
            Assert.True(Ui.WaitFor(() => App.Shows(form, "SOS tísňové volání ze MiviRiau!")), "the alert is not in the family's thread");

            // No server runs from here on, so the second SOS must fail and report it.
            App.StopServer();
            App.Click(form, "SOS POMOC");
            App.Click(App.Dialog("🚨 POTVRZENÍ TÍSŇOVÉHO SIGNÁLU"), "ANO, ZAVOLAT POMOC!");
            Assert.True(Ui.WaitFor(() => Ui.MessageBoxTexts.Any(t => t.StartsWith("Chyba při odesílání SOS: ") && t.EndsWith("Volejte ihned linku 112 nebo 155!"))), "no error with the emergency numbers");
            App.SignOut(form);
            Ui.Run(() => form.Dispose());
        }

        private static TextBox Box(MainForm form, System.Func<TextBox, bool> which)
        {
            // Single fails unless exactly one text box on the window passes the filter.
            return Ui.Run(() => Ui.All(form).OfType<TextBox>().Single(which));
        }

        [Fact]
        public void SettingsSaveNameAndPhoneAndCheckANewPasswordFirst()
        {
            var form = App.SignIn("lekar", "<demo-password-doctor>", "MUDr. Jan Novák");
            App.Click(form, "Nastavení");
            Assert.True(Ui.WaitFor(() => Ui.All(form).OfType<TextBox>().Any(t => t.Text == "MUDr. Jan Novák")), "the settings did not open");
            // The two password boxes differ only by position, so they are told apart by their
            // exact Top of 74 and 136. A layout change breaks this lookup.
            TextBox pass = Box(form, t => t.PasswordChar == '•' && t.Top == 74), confirm = Box(form, t => t.PasswordChar == '•' && t.Top == 136);
            TextBox name = Box(form, t => t.Text == "MUDr. Jan Novák"), phone = Box(form, t => t.Text == "+420 601 111 004");
            Ui.Run(() => { name.Text = "MUDr. Jan Novák st."; phone.Text = "+420 777 000 111"; });
            lock (Ui.MessageBoxTexts) Ui.MessageBoxTexts.Clear();

            // A short or unrepeated password is refused, and nothing is saved.
            foreach (var attempt in new[] { new[] { "abc12", "abc12", "Nové heslo musí mít alespoň 6 znaků." }, new[] { "noveheslo1", "noveheslo2", "Zadaná nová hesla se neshodují." } })
            {
                Ui.Run(() => { pass.Text = attempt[0]; confirm.Text = attempt[1]; });
                App.Click(form, "Uložit nastavení profilu");
                Assert.True(Ui.WaitFor(() => Ui.MessageBoxTexts.Contains(attempt[2])), "no warning: " + attempt[2]);
                // No header with the new name means the refusal also kept the name from being
                // saved.
                Assert.Null(Ui.Run(() => Ui.Find<Label>(form, "MiviRia  |  MUDr. Jan Novák st.")));
            }

            // Matching the first box's "noveheslo1", left from the last attempt, makes the pair
            // valid.
            Ui.Run(() => confirm.Text = "noveheslo1");
            App.Click(form, "Uložit nastavení profilu");
            App.AssertSignedIn(form, "MUDr. Jan Novák st.");
            Assert.True(App.Shows(form, "✅ Vaše nastavení a profil byly úspěšně uloženy!"));
            string session = Regex.Unescape(File.ReadAllText(App.SessionFile));
            Assert.Contains("\"name\":\"MUDr. Jan Novák st.\"", session);
            Assert.Contains("\"phoneNumber\":\"+420 777 000 111\"", session);
            App.SignOut(form);
            Ui.Run(() => form.Dispose());

            // The next sign-in takes the new password.
            form = App.SignIn("lekar", "noveheslo1", "MUDr. Jan Novák st.");
            App.SignOut(form);
            Ui.Run(() => form.Dispose());

            // A demo account gets the notice instead of the password fields.
            form = App.SignIn("alena", "<demo-password-family>", "Alena (demo)");
            App.Click(form, "Nastavení");
            Assert.True(Ui.WaitFor(() => App.Shows(form, "🔒 Změna hesla u demo účtu není povolena")), "no demo notice");
            Assert.False(Ui.Run(() => Ui.All(form).OfType<TextBox>().Any(t => t.PasswordChar == '•')));
            App.SignOut(form);
            Ui.Run(() => form.Dispose());
        }
    }
}
