/*
 * Tests the wall: which posts are shown to whom, and sending a post with a link and a photo. It
 * also covers deleting and reporting posts, the support dialog, on-demand translation, the photo
 * viewer, how an image list is read, and the offline cached feed. The helpers find a card through
 * its post label's parent and count cards by their translate buttons. They treat the only
 * multiline TextBox as the composer. Modal windows are opened with Ui.Start and answered through
 * Ui's message-box timer. Private members are reached by reflection where the test has to trigger
 * a timer tick or a picture click directly.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using MiviRia.Desktop;
using Xunit;

namespace MiviRia.Tests
{
    public class WallTests : AppTest
    {
        private static MainForm SignInBabicka()
        {
            // The helper fails the test unless at least one card appears within WaitFor's 20 s.
            var form = App.SignIn("babicka", "<demo-password-senior>", "Babička Marie Nováková");
            Assert.True(Ui.WaitFor(() => Cards(form) > 0), "the wall shows no posts");
            return form;
        }

        /// <summary>The number of post cards: each has a translate button.</summary>
        private static int Cards(MainForm form)
        {
            // Both texts are counted because a card whose translation is open shows "Skrýt
            // překlad" in place of "Přeložit příspěvek".
            return Ui.Run(() => Ui.All(form).OfType<Button>().Count(b => b.Text.Contains("Přeložit příspěvek") || b.Text.Contains("Skrýt překlad")));
        }

        /// <summary>A button on the post card whose text is this.</summary>
        private static Button CardButton(MainForm form, string postText, string button)
        {
            // The label must match the post text exactly, and its Parent is taken as the card; the
            // button text only has to be contained, so "Přeložit" also finds "Přeložit příspěvek".
            return Ui.Run(() => Ui.Find<Button>(Ui.All(form).OfType<Label>().First(l => l.Text == postText).Parent, button));
        }

        private static TextBox Composer(MainForm form)
        {
            // Single throws unless exactly one multiline TextBox exists, so a second multiline box
            // on the wall would break every composer step.
            return Ui.Run(() => Ui.All(form).OfType<TextBox>().Single(t => t.Multiline));
        }

        /// <summary>Writes a post through the composer and waits for its card.</summary>
        private static void Post(MainForm form, string text)
        {
            // Setting the text and clicking send happen in one UI call, so nothing on the UI
            // thread runs between the two.
            Ui.Run(() => { Composer(form).Text = text; Ui.Find<Button>(form, "Odeslat vzkaz").PerformClick(); });
            Assert.True(Ui.WaitFor(() => App.Shows(form, text)), "the new post is not on the wall");
        }

        [Fact]
        public void TheWallShowsTheFamilysPostsAndNotAStrangers()
        {
            var form = App.SignIn("jana", "<demo-password-family>", "Dcera Jana");
            Assert.True(Ui.WaitFor(() => App.Shows(form, "Děkuji všem za krásná přání k narozeninám!")), "babička's post is not on the wall");
            Assert.True(App.Shows(form, "🎬 YouTube: https://www.youtube.com/watch?v=q9Xb7bAbOvK"));
            Assert.True(App.Shows(form, "📢 DŮLEŽITÉ OZNÁMENÍ PRO VŠECHNY UŽIVATELE"));
            // The family account must not see this post, although the senior account sees it and
            // reports it in a later test.
            Assert.False(App.Shows(form, "Na zahradě mi letos krásně rozkvetly růže."));

            // Another tab disposes the wall that it replaces.
            Control wall = Ui.Run(() => Ui.Find<Label>(form, "Děkuji všem za krásná přání k narozeninám!"));
            App.Click(form, "Kontakty");
            Assert.True(Ui.WaitFor(() => wall.IsDisposed), "the wall was not disposed");
            App.SignOut(form);
            Ui.Run(() => form.Dispose());
        }

        [Fact]
        public void ANewPostWithALinkAndAPhotoAppearsAndTheComposerIsCleared()
        {
            string photo = Path.Combine(Path.GetTempPath(), "zahrada.jpg");
            // An 80 × 60 blank JPEG is written to the temp folder so the file chooser has a real
            // photo to pick.
            using (var bmp = new Bitmap(80, 60)) bmp.Save(photo, ImageFormat.Jpeg);
            var form = SignInBabicka();
            int cards = Cards(form);

            Ui.Run(() => Composer(form).Text = "Naše zahrada https://www.example.org/zahrada");
            // The link preview appears while typing, before sending, under the wording "Webový
            // odkaz"; the sent card uses "Odkaz".
            Assert.True(App.Shows(form, "🔗 Webový odkaz: https://www.example.org/zahrada"));
            App.Click(form, "Přidat fotky");
            Form chooser = App.Dialog("Vyberte fotografie k vzkazu");
            Ui.Run(() =>
            {
                // The editable box whose type is exactly ComboBox, not a subclass, is taken as the
                // file name field of the chooser.
                Ui.All(chooser).OfType<ComboBox>().First(c => c.GetType() == typeof(ComboBox) && c.DropDownStyle != ComboBoxStyle.DropDownList).Text = photo;
                Ui.Find<Button>(chooser, "Open").PerformClick();
            });
            // The add-photo button's text carries the chosen count, so "(1)" shows that the single
            // photo was taken.
            Assert.True(Ui.WaitFor(() => Ui.Find<Button>(form, "Vybrané fotografie (1)") != null), "the photo was not taken");
            // The wall's background sync leaves the unsent post as it is.
            var sync = (Timer)typeof(MainForm).GetField("backgroundSyncTimer", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
            Ui.Run(() => typeof(Timer).GetMethod("OnTick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(sync, new object[] { EventArgs.Empty }));
            Assert.Equal("Naše zahrada https://www.example.org/zahrada", Ui.Run(() => Composer(form).Text));

            Ui.Run(() => Ui.Find<Button>(form, "Odeslat vzkaz").PerformClick());
            Assert.True(Ui.WaitFor(() => App.Shows(form, "🔗 Odkaz: https://www.example.org/zahrada")), "the post has no link panel");
            // The gallery header states the photo count, here 1.
            Assert.True(App.Shows(form, "🔒 Fotogalerie (1 fotografií - přístup pouze pro rodinu):"));
            Assert.Equal(cards + 1, Cards(form));
            // After sending, the composer must be empty and the photo button must be back at its
            // default text, with no count.
            Assert.Equal("", Ui.Run(() => Composer(form).Text));
            Assert.NotNull(Ui.Run(() => Ui.Find<Button>(form, "Přidat fotky (Vytvoří galerii)")));

            // Whitespace only, with no photo, sends nothing.
            Ui.Run(() => { Composer(form).Text = "   "; Ui.Find<Button>(form, "Odeslat vzkaz").PerformClick(); });
            // The count is checked right after the click, with no wait, so it must still be cards
            // + 1.
            Assert.Equal(cards + 1, Cards(form));
            App.SignOut(form);
            Ui.Run(() => form.Dispose());
        }

        [Fact]
        public void ADeletedPostDisappearsAndAReportedOneGetsATicket()
        {
            var form = SignInBabicka();
            Post(form, "Tento vzkaz hned smažu.");
            Button delete = CardButton(form, "Tento vzkaz hned smažu.", "Smazat");
            // Ui's timer answers every message box with MessageBoxAnswer, so the delete
            // confirmation gets Yes. The value is static and shared, hence the reset to OK in
            // finally even when the assertion fails.
            Ui.MessageBoxAnswer = DialogResult.Yes;
            try
            {
                // Ui.Start is used because the confirmation box is modal, and Ui.Run would not
                // return until it closes.
                Ui.Start(() => delete.PerformClick());
                Assert.True(Ui.WaitFor(() => !App.Shows(form, "Tento vzkaz hned smažu.")), "the deleted post is still on the wall");
            }
            finally { Ui.MessageBoxAnswer = DialogResult.OK; }

            Button report = CardButton(form, "Na zahradě mi letos krásně rozkvetly růže.", "Nahlásit");
            Ui.Start(() => report.PerformClick());
            Form dialog = App.Dialog("Nahlásit příspěvek administrátorovi");
            // The list is cleared so only boxes from this report count. The lock matches the one
            // the UI timer takes when it adds texts.
            lock (Ui.MessageBoxTexts) Ui.MessageBoxTexts.Clear();
            App.Click(dialog, "Nahlásit");
            Assert.True(Ui.WaitFor(() => Ui.MessageBoxTexts.Any(t => t.Contains("Číslo tiketu: SP-"))), "no SP- ticket was shown");
            App.SignOut(form);
            Ui.Run(() => form.Dispose());
        }

        [Fact]
        public void TheSupportDialogWantsADescriptionAndGivesACHTicket()
        {
            var form = SignInBabicka();
            App.Click(form, "Podpora");
            Form dialog = App.Dialog("Zákaznická podpora a nahlášení problému");
            lock (Ui.MessageBoxTexts) Ui.MessageBoxTexts.Clear();
            App.Click(dialog, "Odeslat na podporu");
            // With an empty description the dialog must warn, and no ticket text may appear.
            Assert.True(Ui.WaitFor(() => Ui.MessageBoxTexts.Contains("Vyplňte prosím popis problému.")), "no warning on an empty description");
            Assert.DoesNotContain(Ui.MessageBoxTexts, t => t.Contains("tiketu"));

            // The dialog must hold exactly one TextBox, the description.
            Ui.Run(() => Ui.All(dialog).OfType<TextBox>().Single().Text = "Nejde mi zvětšit písmo.");
            App.Click(dialog, "Odeslat na podporu");
            Assert.True(Ui.WaitFor(() => Ui.MessageBoxTexts.Any(t => t.Contains("číslem tiketu: CH-"))), "no CH- ticket was shown");
            // After a successful send, the dialog has to leave Application.OpenForms.
            Assert.True(Ui.WaitFor(() => !Application.OpenForms.OfType<Form>().Contains(dialog)));
            App.SignOut(form);
            Ui.Run(() => form.Dispose());
        }

        [Fact]
        public void APostIsTranslatedOnDemandAndItsPhotosAreBrowsed()
        {
            var form = SignInBabicka();
            const string text = "Včera jsme byli s dětmi na výletě na Karlštejně. Posílám fotky!";
            Ui.Run(() => CardButton(form, text, "Přeložit příspěvek").PerformClick());
            // The translation is shown as "[CS] " followed by the post text.
            Assert.True(Ui.WaitFor(() => App.Shows(form, "[CS] " + text)), "no translation under the post");
            Assert.True(App.Shows(form, "🌐 PŘELOŽENO DO CS:"));
            Ui.Run(() => CardButton(form, text, "Skrýt překlad").PerformClick());
            Assert.True(Ui.WaitFor(() => !App.Shows(form, "[CS] " + text)), "the translation was not hidden");

            // A long post and its translation wrap whole, one under the other, above the button.
            const string longText = "Milá rodino, v sobotu odpoledne jsem byla s paní sousedkou na procházce v parku u rybníka, krmily jsme kachny, povídaly si o zahradě a cestou domů jsme se zastavily v cukrárně na kávu a větrník, který tam pečou podle starého receptu.";
            Post(form, longText);
            Ui.Run(() => CardButton(form, longText, "Přeložit příspěvek").PerformClick());
            Assert.True(Ui.WaitFor(() => App.Shows(form, "[CS] " + longText)), "no translation under the long post");
            Assert.True(Ui.Run(() =>
            {
                Label content = Ui.All(form).OfType<Label>().First(l => l.Text == longText);
                // The translation panel is the card's Panel that holds a "[CS] " label, a sibling
                // of the content label.
                Panel translation = content.Parent.Controls.OfType<Panel>().Single(p => Ui.Find<Label>(p, "[CS] ") != null);
                return App.Stacked(content, translation, Ui.Find<Button>(content.Parent, "Skrýt překlad")) && App.Stacked(translation.Controls.Cast<Control>().ToArray());
            }), "the long post or its translation is cut off or overlapped");

            // The first picture of the first post's card is clicked below to open the viewer.
            PictureBox first = Ui.Run(() => Ui.All(CardButton(form, text, "Přeložit").Parent).OfType<PictureBox>().First());
            // PictureBox has no PerformClick, so the protected OnClick is invoked by reflection.
            // Ui.Start keeps the modal viewer from blocking the test.
            Ui.Start(() => typeof(Control).GetMethod("OnClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(first, new object[] { EventArgs.Empty }));
            Form viewer = App.Dialog("MiviRia - Prohlížeč fotografií");
            Assert.True(App.Shows(viewer, "Fotografie 1 z 2"));
            Button next = Ui.Run(() => Ui.Find<Button>(viewer, "Další"));
            // The next button's right edge must stay within its parent's client width.
            Assert.True(Ui.Run(() => next.Right <= next.Parent.ClientSize.Width), "the next button is off the window");
            Ui.Run(() => next.PerformClick());
            Assert.True(App.Shows(viewer, "Fotografie 2 z 2"));
            Ui.Run(() => Ui.Find<Button>(viewer, "Předchozí").PerformClick());
            Assert.True(App.Shows(viewer, "Fotografie 1 z 2"));
            Ui.Run(() => viewer.Close());
            App.SignOut(form);
            Ui.Run(() => form.Dispose());
        }

        [Fact]
        public void ASinglePictureAddressInImagesIsOnePicture()
        {
            // When images holds one address, that address is the whole list, and imageUrl is left
            // out.
            Assert.Equal(new[] { "https://www.example.org/zahrada.jpg" }, new PostItemData { images = "https://www.example.org/zahrada.jpg", imageUrl = "https://www.example.org/jine.jpg" }.GetImagesList());
        }

        [Fact]
        public void OfflineTheWallShowsTheCachedFeed()
        {
            var form = SignInBabicka();
            // With the server stopped, opening the wall again has to fall back to the cached feed.
            App.StopServer();
            App.Click(form, "Zeď");
            Assert.True(Ui.WaitFor(() => App.Shows(form, "⚠️ Režim offline")), "the status does not say offline");
            // The status label must begin to the right of the title label's right edge.
            Assert.True(Ui.Run(() => Ui.Find<Label>(form, "Režim offline").Left > Ui.Find<Label>(form, "MiviRia  |").Right), "the title covers the status");
            Assert.True(App.Shows(form, "Děkuji všem za krásná přání k narozeninám!"));
            App.SignOut(form);
            Ui.Run(() => form.Dispose());
        }
    }
}
