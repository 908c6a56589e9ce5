using System;
using System.Collections;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Windows.Forms;
using MiviRia.Desktop;
using MiviRia.Server;
using Xunit;

namespace MiviRia.Tests
{
    /// <summary>
    /// The desktop client as the README starts it: the stand-in server on a free port, server.txt
    /// and sso.txt pointing at it, then the main window.
    /// </summary>
    public static class App
    {
        private static StubServer server;

        public static string SettingsDir
        {
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "MiviRia"); }
        }

        public static string SessionFile
        {
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "MiviRia", "session.json"); }
        }

        /// <summary>Points the app at the stand-in (started once) and opens the main window.</summary>
        public static MainForm Start(bool keepSession = false)
        {
            if (server == null)
            {
                var free = new TcpListener(IPAddress.Loopback, 0);
                free.Start();
                int port = ((IPEndPoint)free.LocalEndpoint).Port;
                free.Stop();
                server = new StubServer(port);
                server.Start();
            }
            Directory.CreateDirectory(SettingsDir);
            File.WriteAllText(Path.Combine(SettingsDir, "server.txt"), server.BaseUrl);
            File.WriteAllText(Path.Combine(SettingsDir, "sso.txt"), server.BaseUrl + "/sso");
            File.Delete(Path.Combine(SettingsDir, "language.txt"));
            if (!keepSession) File.Delete(SessionFile);
            return Ui.Run(() =>
            {
                WebViewSupport.Prepare();
                var form = new MainForm();
                form.Show();
                return form;
            });
        }

        /// <summary>Sets a field of an item in one of the stand-in's lists, for data that the client cannot send.</summary>
        public static void SetSeeded(string list, int index, string field, object value)
        {
            object data = typeof(StubServer).GetField("Data", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(server);
            object item = ((IList)data.GetType().GetField(list).GetValue(data))[index];
            item.GetType().GetField(field).SetValue(item, value);
        }

        /// <summary>
        /// Whether the controls, one parent's, stand top to bottom without overlapping, inside the
        /// parent, and each label is tall enough for its text wrapped to its width.
        /// </summary>
        public static bool Stacked(params Control[] controls)
        {
            controls = controls.OrderBy(c => c.Top).ToArray();
            for (int i = 0; i < controls.Length; i++)
            {
                Control c = controls[i];
                if (c is Label && c.Height < c.GetPreferredSize(new Size(c.Width, 0)).Height) return false;
                if (c.Right > c.Parent.ClientSize.Width || c.Bottom > c.Parent.ClientSize.Height || (i > 0 && controls[i - 1].Bottom > c.Top)) return false;
            }
            return true;
        }

        /// <summary>Stops the stand-in, as when the server cannot be reached; the next Start begins a fresh one.</summary>
        public static void StopServer()
        {
            if (server != null) server.Dispose();
            server = null;
        }

        /// <summary>The open window with this title, once it shows.</summary>
        public static Form Dialog(string title)
        {
            Form dialog = null;
            Assert.True(Ui.WaitFor(() => (dialog = Application.OpenForms.OfType<Form>().FirstOrDefault(f => f.Text == title)) != null), "no window " + title);
            return dialog;
        }

        /// <summary>Opens the main window and signs in through the login button.</summary>
        public static MainForm SignIn(string login, string password, string name)
        {
            var form = Start();
            Click(form, "Přihlásit přes Bezpečnou síť");
            Submit(SignInPage("login"), "Přihlásit", "login", login, "password", password);
            AssertSignedIn(form, name);
            return form;
        }

        /// <summary>Clicks a button whose handler may open a modal dialog.</summary>
        public static void Click(Control root, string text)
        {
            Button button = Ui.Run(() => Ui.Find<Button>(root, text));
            Assert.NotNull(button);
            Ui.Start(() => button.PerformClick());
        }

        /// <summary>Clicks a page's link as the mouse would.</summary>
        public static void ClickLink(Control root, string text)
        {
            Ui.Run(() =>
            {
                LinkLabel link = Ui.Find<LinkLabel>(root, text);
                typeof(LinkLabel).GetMethod("OnLinkClicked", BindingFlags.NonPublic | BindingFlags.Instance)
                    .Invoke(link, new object[] { new LinkLabelLinkClickedEventArgs(link.Links[0]) });
            });
        }

        /// <summary>The sign-in window, once its page shows the form with the given input.</summary>
        public static SsoLoginForm SignInPage(string inputName)
        {
            SsoLoginForm page = null;
            Assert.True(Ui.WaitFor(() =>
            {
                page = Application.OpenForms.OfType<SsoLoginForm>().FirstOrDefault();
                return page != null && Ui.All(page).OfType<TextBox>().Any(t => t.Name == inputName);
            }), "the sign-in page did not show its form");
            return page;
        }

        public static TextBox Input(SsoLoginForm page, string name)
        {
            return Ui.Run(() => Box(page, name));
        }

        private static TextBox Box(SsoLoginForm page, string name)
        {
            return Ui.All(page).OfType<TextBox>().Single(t => t.Name == name);
        }

        /// <summary>Fills the page's form (name, value pairs) and presses its submit button.</summary>
        public static void Submit(SsoLoginForm page, string button, params string[] fields)
        {
            Ui.Run(() =>
            {
                for (int i = 0; i < fields.Length; i += 2) Box(page, fields[i]).Text = fields[i + 1];
                Ui.Find<Button>(page, button).PerformClick();
            });
        }

        /// <summary>Whether a label with exactly this text is on the window.</summary>
        public static bool Shows(Control root, string text)
        {
            return Ui.Run(() => Ui.All(root).OfType<Label>().Any(l => l.Text == text));
        }

        /// <summary>Waits until the header, shown, names the signed-in user.</summary>
        public static void AssertSignedIn(MainForm form, string name)
        {
            Assert.True(Ui.WaitFor(() => Ui.Find<Label>(form, "MiviRia  |  " + name)?.Visible == true), "the header does not show " + name);
        }

        /// <summary>Logs out through the top bar, confirmed, and closes the window.</summary>
        public static void SignOut(MainForm form)
        {
            Ui.MessageBoxAnswer = DialogResult.Yes;
            try
            {
                Click(form, "Odhlásit");
                Assert.True(Ui.WaitFor(() => Ui.Find<Button>(form, "Přihlásit přes Bezpečnou síť") != null), "the login view did not come back");
            }
            finally
            {
                Ui.MessageBoxAnswer = DialogResult.OK;
            }
        }
    }

    /// <summary>Each test meets the seed as it is, whatever ran before it: the stand-in starts afresh.</summary>
    public abstract class AppTest
    {
        protected AppTest() { App.StopServer(); }
    }
}
