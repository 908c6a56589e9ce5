/*
 * Drives the messages and contacts views for several seeded accounts. The first test loads a
 * thread whose seeded sender name was nulled and sends by button and by Enter. It also checks that
 * whitespace is ignored, that translations show and hide, and how a long wrapped bubble is laid
 * out. The other tests cover how blocks disable the input on one side and allow a single apology
 * on the other, the list offered to a user without friends, and opening a chat from a contact
 * card. Each test signs in afresh and signs out before disposing its window.
 */
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using MiviRia.Desktop;
using Xunit;

namespace MiviRia.Tests
{
    public class MessagesTests : AppTest
    {
        /// <summary>
        /// Asserts that a list box shows, then returns it; Single fails if the view holds more than
        /// one.
        /// </summary>
        private static ListBox Conversations(MainForm form)
        {
            Assert.True(Ui.WaitFor(() => Ui.All(form).OfType<ListBox>().Any()), "Zprávy did not open");
            return Ui.Run(() => Ui.All(form).OfType<ListBox>().Single());
        }

        private static int OwnMessages(MainForm form)
        {
            // Counts labels starting with "Já • ", the prefix the whitespace check relies on to
            // recognise the user's own messages.
            return Ui.Run(() => Ui.All(form).OfType<Label>().Count(l => l.Text.StartsWith("Já • ")));
        }

        [Fact]
        public void ThreadOfAFriendLoadsAndMessagesAreSentByButtonAndByEnter()
        {
            var form = App.SignIn("babicka", "<demo-password-senior>", "Babička Marie Nováková");
            // Petr's message has lost its sender's name: the thread still shows whole.
            App.SetSeeded("messages", 3, "senderName", null);
            App.Click(form, "Zprávy");
            ListBox list = Conversations(form);
            // The conversation order is checked exactly: the seeded friends in this order, each
            // with the relationship in parentheses.
            Assert.Equal(new[] { "Dcera Jana (Dcera)", "Syn Petr (Syn)", "MUDr. Jan Novák (Lékař)", "Soused pan Dvořák (Soused)" }, Ui.Run(() => list.Items.Cast<string>().ToArray()));

            Ui.Run(() => list.SelectedIndex = 1);
            Assert.True(Ui.WaitFor(() => App.Shows(form, "Děkuji, Petře, Jana mě odveze.")));
            TextBox box = Ui.Run(() => Ui.All(form).OfType<TextBox>().Single());
            // The send button must end inside its parent and start to the right of the box.
            Assert.True(Ui.Run(() => { var send = Ui.Find<Button>(form, "Odeslat"); return send.Right <= send.Parent.ClientSize.Width && box.Right < send.Left; }), "the send button is off the box");
            Ui.Run(() => { box.Text = "Ahoj Petře"; Ui.Find<Button>(form, "Odeslat").PerformClick(); });
            Ui.Run(() =>
            {
                box.Text = "Přijedeš v sobotu?";
                // Enter is simulated by invoking the protected OnKeyDown through reflection, since
                // no real keystroke reaches the box.
                typeof(Control).GetMethod("OnKeyDown", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(box, new object[] { new KeyEventArgs(Keys.Return) });
            });
            Assert.True(App.Shows(form, "Ahoj Petře") && App.Shows(form, "Přijedeš v sobotu?"));
            // An empty box after both sends shows that each path clears the input.
            Assert.Equal("", Ui.Run(() => box.Text));

            // Whitespace only sends nothing.
            int sent = OwnMessages(form);
            Ui.Run(() => { box.Text = "   "; Ui.Find<Button>(form, "Odeslat").PerformClick(); });
            // An unchanged own-message count shows that a whitespace-only text sent nothing.
            Assert.Equal(sent, OwnMessages(form));

            // Translating a message shows its translation under it; a second click hides it.
            Ui.Run(() => Ui.Find<Button>(form, "Přeložit").PerformClick());
            Assert.True(Ui.WaitFor(() => App.Shows(form, "🌐 PŘELOŽENO DO CS:")));
            Ui.Run(() => Ui.Find<Button>(form, "Skrýt překlad").PerformClick());
            Assert.True(Ui.WaitFor(() => !App.Shows(form, "🌐 PŘELOŽENO DO CS:")));

            // A long message wraps: neither it nor its translation is cut off or overlapped, and
            // the bubbles that a rebuild drops are disposed.
            const string longText = "Petře, v sobotu ráno mě Jana odveze na polikliniku, potom se zastavíme v lékárně pro léky na tlak a odpoledne bych ráda upekla bábovku, kdybys přijel s dětmi na kávu.";
            Ui.Run(() => { box.Text = longText; Ui.Find<Button>(form, "Odeslat").PerformClick(); });
            Control bubble = Ui.Run(() => Ui.All(form).OfType<Label>().Single(l => l.Text == longText).Parent);
            Ui.Run(() => Ui.Find<Button>(bubble, "Přeložit").PerformClick());
            // Translating rebuilds the thread. The captured bubble must therefore be disposed, and
            // the translated text appears with its "[CS] " prefix.
            Assert.True(Ui.WaitFor(() => bubble.IsDisposed && App.Shows(form, "[CS] " + longText)));
            // Looked up again because the old bubble is gone.
            bubble = Ui.Run(() => Ui.All(form).OfType<Label>().Single(l => l.Text == longText).Parent);
            Assert.True(Ui.Run(() => App.Stacked(bubble.Controls.Cast<Control>().ToArray())), "the bubble's parts overlap or are cut off");
            // The translation sits in the bubble's only panel, whose own children are checked the
            // same way.
            Assert.True(Ui.Run(() => App.Stacked(bubble.Controls.OfType<Panel>().Single().Controls.Cast<Control>().ToArray())), "the translation is cut off");
            App.SignOut(form);
            Ui.Run(() => form.Dispose());
        }

        [Fact]
        public void BlocksDisableTheInputOrAllowOneApology()
        {
            var form = App.SignIn("babicka", "<demo-password-senior>", "Babička Marie Nováková");
            App.Click(form, "Zprávy");
            ListBox list = Conversations(form);
            // The fourth conversation is one the signed-in user has blocked.
            Ui.Run(() => list.SelectedIndex = 3);
            Assert.True(Ui.WaitFor(() => App.Shows(form, "🔒 Tento kontakt máte v seznamu zablokovaných.")));
            Assert.False(Ui.Run(() => Ui.All(form).OfType<TextBox>().Single().Enabled));
            App.SignOut(form);
            Ui.Run(() => form.Dispose());

            // Blocked by babička, the neighbour may send one apology, and then no more.
            form = App.SignIn("dvorak", "<demo-password-family>", "Soused pan Dvořák");
            App.Click(form, "Zprávy");
            Conversations(form);
            Assert.True(Ui.WaitFor(() => App.Shows(form, "⚠️ Uživatel si vás zablokoval. Máte možnost odeslat jednu zprávu na vysvětlení nebo omluvu.")));
            TextBox box = Ui.Run(() => Ui.All(form).OfType<TextBox>().Single());
            // On the blocked side the send button carries a different label.
            Ui.Run(() => { box.Text = "Omlouvám se za ten hluk."; Ui.Find<Button>(form, "Odeslat omluvu / vysvětlení").PerformClick(); });
            Assert.True(App.Shows(form, "Omlouvám se za ten hluk."));
            Assert.True(App.Shows(form, "🚫 Uživatel si vás zablokoval. Svou jednorázovou zprávu na vysvětlení/omluvu jste již vyčerpali."));
            // After the one message, the box is disabled and the exhausted notice shows.
            Assert.False(Ui.Run(() => box.Enabled));
            App.SignOut(form);
            Ui.Run(() => form.Dispose());
        }

        [Fact]
        public void WithoutFriendsTheNetworksUsersAreListedButNotAdmins()
        {
            var form = App.SignIn("alena", "<demo-password-family>", "Alena (demo)");
            App.Click(form, "Zprávy");
            var items = Ui.Run(() => Conversations(form).Items.Cast<string>().ToList());
            Assert.Contains("Babička Marie Nováková", items);
            Assert.Contains("Soused pan Dvořák", items);
            // Entries containing "Správce", "Alena" or "Kovářová" must be absent. Matching is by
            // substring, so any entry containing one of those parts fails the test.
            Assert.DoesNotContain(items, i => i.Contains("Správce") || i.Contains("Alena") || i.Contains("Kovářová"));
            App.SignOut(form);
            Ui.Run(() => form.Dispose());
        }

        [Fact]
        public void ContactCardsShowTheRelationshipAndOpenTheirChat()
        {
            var form = App.SignIn("jana", "<demo-password-family>", "Dcera Jana");
            App.Click(form, "Kontakty");
            Assert.True(Ui.WaitFor(() => App.Shows(form, "Syn Petr")));
            Label petr = Ui.Run(() => Ui.All(form).OfType<Label>().Single(l => l.Text == "Syn Petr"));
            // The relationship shows as a sibling label on the same card as the name.
            Assert.True(Ui.Run(() => petr.Parent.Controls.OfType<Label>().Any(l => l.Text == "Rodina")));
            Assert.True(App.Shows(form, "Babička"));

            // The card's only button opens the chat, whose header joins the name and the
            // relationship with " • ".
            Ui.Run(() => petr.Parent.Controls.OfType<Button>().Single().PerformClick());
            Assert.True(Ui.WaitFor(() => App.Shows(form, "Syn Petr • Rodina")));
            Assert.True(App.Shows(form, "Petře, promiň, že jsem zapomněla na tvé narozeniny. Zavolám ti."));
            Assert.True(App.Shows(form, "🚫 Uživatel si vás zablokoval. Svou jednorázovou zprávu na vysvětlení/omluvu jste již vyčerpali."));
            App.SignOut(form);
            Ui.Run(() => form.Dispose());
        }
    }
}
