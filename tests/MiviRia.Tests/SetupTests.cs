using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Win32;
using MiviRia.Installer;
using Xunit;

namespace MiviRia.Tests
{
    public class SetupTests
    {
        [Fact]
        public void InstallCopiesTheAppWritesItsSettingsAndRegistersIt()
        {
            // The payload travels inside the wizard, which is installed without the build folder.
            Assert.NotNull(typeof(SetupForm).Assembly.GetManifestResourceStream("MiviRia.Desktop.MiviRia.exe"));
            string dir = Path.Combine(Path.GetTempPath(), "miviria-install-" + Guid.NewGuid().ToString("N"));
            SetupForm form = null;
            Ui.Run(() =>
            {
                form = new SetupForm();
                form.Show();
                Ui.All(form).OfType<TextBox>().Single().Text = dir;
                Ui.Find<CheckBox>(form, "Spustit aplikaci").Checked = false;
                Ui.All(form).OfType<ComboBox>().Single().SelectedIndex = 4; // English
            });
            Ui.Start(() => Ui.Find<Button>(form, "Install MiviRia").PerformClick());
            Assert.True(Ui.WaitFor(() => form.IsDisposed), "the wizard did not close after the install");
            Assert.Contains(Ui.MessageBoxTexts, t => t.Contains("MiviRia v1.0.1"));

            Assert.True(File.Exists(Path.Combine(dir, "MiviRia.exe")));
            string config = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "MiviRia");
            Assert.Equal("https://family-network.example", File.ReadAllText(Path.Combine(config, "server.txt")));
            Assert.Equal("en", File.ReadAllText(Path.Combine(config, "language.txt")));
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Uninstall\MiviRia"))
            {
                Assert.Equal(dir, key.GetValue("InstallLocation"));
            }
        }
    }
}
