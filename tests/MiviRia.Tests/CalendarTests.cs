/*
 * Exercises the calendar view of the signed-in desktop client against the seeded test server that
 * App starts. One test walks a single session through listing, adding, ticking, deleting,
 * filtering and paging reminders. The other nulls a seeded reminder's title, then stops the server
 * and expects a load error. AppTest's constructor stops any earlier server, so each test begins on
 * the untouched seed.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using MiviRia.Desktop;
using Xunit;

namespace MiviRia.Tests
{
    public class CalendarTests : AppTest
    {
        /// <summary>The buttons of the day card titled so.</summary>
        private static Button[] CardButtons(MainForm form, string title)
        {
            // Single requires the title to be unique on the window, and the buttons returned are
            // the label's siblings on the card.
            return Ui.Run(() => Ui.All(form).OfType<Label>().Single(l => l.Text == title).Parent.Controls.OfType<Button>().ToArray());
        }

        [Fact]
        public void DayListAddTickDeleteFilterAndMonths()
        {
            var form = App.SignIn("babicka", "<demo-password-senior>", "Babička Marie Nováková");
            App.Click(form, "Kalendář");
            Assert.True(Ui.WaitFor(() => App.Shows(form, "Vitamín D s večeří")));
            Assert.True(App.Shows(form, "Lék na tlak – ranní tableta") && App.Shows(form, "Odpolední káva s Petrem"));
            Assert.False(App.Shows(form, "Vyzvednout léky pro mámu v lékárně"));

            // The add dialog ignores an empty title and saves a filled one onto the selected day.
            App.Click(form, "Přidat novou upomínku");
            Form dialog = null;
            Assert.True(Ui.WaitFor(() => (dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Text == "Přidat novou upomínku / lék do kalendáře")) != null));
            Ui.Run(() => Ui.Find<Button>(dialog, "Uložit do kalendáře").PerformClick());
            // The dialog still being visible after save was pressed with an empty title means the
            // title was refused.
            Assert.True(Ui.Run(() => dialog.Visible));
            Ui.Run(() =>
            {
                dialog.Controls.OfType<TextBox>().OrderBy(t => t.Top).First().Text = "Zavolat Janě";
                Ui.Find<Button>(dialog, "Uložit do kalendáře").PerformClick();
            });
            Assert.True(Ui.WaitFor(() => !dialog.Visible && App.Shows(form, "Zavolat Janě")));

            // Ticking a reminder marks it done and takes it off the upcoming list; the old card is disposed.
            Assert.True(App.Shows(form, "💊 Vitamín D s večeří"));
            // The tick button is the card's only button with empty text.
            Button tick = CardButtons(form, "Vitamín D s večeří").Single(b => b.Text == "");
            Ui.Run(() => tick.PerformClick());
            Assert.True(Ui.WaitFor(() => CardButtons(form, "Vitamín D s večeří").Any(b => b.Text == "✔")));
            // The button captured before the click must be disposed, which shows the card was
            // replaced rather than updated.
            Assert.True(Ui.Run(() => tick.IsDisposed));
            Assert.False(App.Shows(form, "💊 Vitamín D s večeří"));

            // Delete, confirmed.
            Ui.MessageBoxAnswer = DialogResult.Yes;
            // The finally block puts the answer back to OK even if the wait fails, so later
            // confirmations are not left answered Yes.
            try
            {
                // Clicked through Ui.Start, as App.Click does for handlers that open a modal
                // dialog.
                Ui.Start(() => CardButtons(form, "Zavolat Janě").Single(b => b.Text.StartsWith("🗑")).PerformClick());
                Assert.True(Ui.WaitFor(() => !App.Shows(form, "Zavolat Janě")));
            }
            finally
            {
                Ui.MessageBoxAnswer = DialogResult.OK;
            }

            // The medicines filter keeps the medicines only.
            Ui.Run(() => Ui.Find<Button>(form, "Léky").PerformClick());
            Assert.True(App.Shows(form, "Vitamín D s večeří") && App.Shows(form, "Lék na tlak – ranní tableta"));
            Assert.False(App.Shows(form, "Odpolední káva s Petrem"));

            // Next and previous change the month.
            Label month = Ui.Run(() => Ui.Find<Button>(form, "◀").Parent.Controls.OfType<Label>().Single());
            string thisMonth = Ui.Run(() => month.Text);
            Label firstDay = Ui.Run(() => Ui.All(form).OfType<Label>().First(l => l.Text == "1"));
            Ui.Run(() => Ui.Find<Button>(form, "▶").PerformClick());
            Assert.NotEqual(thisMonth, Ui.Run(() => month.Text));
            Assert.True(Ui.Run(() => firstDay.IsDisposed), "the old month's cells were not disposed");
            // Comparing only the year still holds across December, where the next month's year is
            // one higher.
            Assert.EndsWith(DateTime.Today.AddMonths(1).Year.ToString(), Ui.Run(() => month.Text));
            Ui.Run(() => Ui.Find<Button>(form, "◀").PerformClick());
            Assert.Equal(thisMonth, Ui.Run(() => month.Text));

            // Today has no doctor's visit: the empty day offers its add button centred under the texts.
            Ui.Run(() => Ui.Find<Button>(form, "Lékař").PerformClick());
            Assert.True(Ui.Run(() =>
            {
                Button add = Ui.Find<Button>(form, "Přidat upomínku na tento den");
                // The add button must sit at Top 100 and be centred using integer division. For
                // example, a 500-wide parent and a 201-wide button give Left 149.
                return add.Top == 100 && add.Left == (add.Parent.ClientSize.Width - add.Width) / 2;
            }), "the add button is not under the texts");
            App.SignOut(form);
            Ui.Run(() => form.Dispose());
        }

        [Fact]
        public void AReminderWithoutATitleStillLoadsAndAnUnreachableServerIsReported()
        {
            var form = App.SignIn("babicka", "<demo-password-senior>", "Babička Marie Nováková");
            // Nulls the title field of the first reminder in the server's seed by reflection,
            // which the client itself cannot send.
            App.SetSeeded("reminders", 0, "title", null);
            App.Click(form, "Kalendář");
            Assert.True(Ui.WaitFor(() => App.Shows(form, "Vitamín D s večeří")), "the reminders after the one without a title are missing");

            // The server stays down for the rest of the test, since App.Start is not called again.
            App.StopServer();
            lock (Ui.MessageBoxTexts) Ui.MessageBoxTexts.Clear();
            // Leaving for the wall and coming back makes the calendar load again, this time from
            // the stopped server.
            App.Click(form, "Zeď");
            App.Click(form, "Kalendář");
            Assert.True(Ui.WaitFor(() => Ui.MessageBoxTexts.Any(t => t.StartsWith("Upomínky se nepodařilo načíst ze serveru"))), "the calendar does not say that it could not load");
            Ui.Run(() => form.Dispose());
        }
    }
}
