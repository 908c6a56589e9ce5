/*
 * Checks that the flag bar switches the client's language, first to English and then back to
 * Czech. Each switch must retitle the calendar month in that culture and rename the navigation
 * buttons.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace MiviRia.Tests
{
    public class LanguageTests : AppTest
    {
        [Fact]
        public void FlagsSwitchTheTextsAndTheCalendarMonth()
        {
            var form = App.SignIn("jana", "<demo-password-family>", "Dcera Jana");
            App.Click(form, "Kalendář");
            // The flag bar holds one picture button a language, in the order of the language list.
            foreach (var lang in new[] { new[] { "4", "en-US", "📰 Wall", "💬 Messages", "🚨 SOS HELP", "Log out" }, new[] { "0", "cs-CZ", "📰 Zeď", "💬 Zprávy", "🚨 SOS POMOC", "Odhlásit" } })
            {
                // The flag bar is found as the only flow panel with exactly 25 controls, and
                // lang[0] is the flag's index in it.
                Ui.Run(() => ((Button)Ui.All(form).OfType<FlowLayoutPanel>().Single(p => p.Controls.Count == 25).Controls[int.Parse(lang[0])]).PerformClick());
                string month = DateTime.Today.ToString("MMMM yyyy", new CultureInfo(lang[1]));
                // Capitalises the first letter, because Czech month names come lowercase from the
                // culture.
                month = char.ToUpper(month[0]) + month.Substring(1);
                Assert.True(Ui.WaitFor(() => App.Shows(form, month)), "the month title is not " + month);
                Assert.True(Ui.Run(() => lang.Skip(2).All(text => Ui.All(form).OfType<Button>().Any(b => b.Text == text))), "the buttons are not in " + lang[1]);
            }
            App.SignOut(form);
            Ui.Run(() => form.Dispose());
        }
    }
}
