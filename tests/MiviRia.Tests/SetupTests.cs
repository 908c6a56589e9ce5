/*
 * Runs the installer wizard into a fresh folder that already holds a user file. It then checks the
 * copied app, the written settings and the per-user uninstall entry. Finally it replays that
 * entry's uninstall command and checks that the app, settings and entry are removed while the
 * user's file stays.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Microsoft.Win32;
using MiviRia.Installer;
using Xunit;

namespace MiviRia.Tests
{
    /// <summary>
    /// Unlike the client tests, this class does not derive from AppTest, as no server is involved.
    /// </summary>
    public class SetupTests
    {
        [Fact]
        public void InstallCopiesTheAppWritesItsSettingsAndRegistersIt()
        {
            // The payload travels inside the wizard, which is installed without the build folder.
            Assert.NotNull(typeof(SetupForm).Assembly.GetManifestResourceStream("MiviRia.Desktop.MiviRia.exe"));
            // A GUID in the name gives each run its own folder.
            string dir = Path.Combine(Path.GetTempPath(), "miviria-install-" + Guid.NewGuid().ToString("N"));
            // A folder of the user's own, chosen as the target.
            Directory.CreateDirectory(dir);
            // This file must survive the uninstall.
            File.WriteAllText(Path.Combine(dir, "dopis.txt"), "Milá Jano");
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
            // The message box texts are expected to name the installed version.
            Assert.Contains(Ui.MessageBoxTexts, t => t.Contains("MiviRia v1.0.1"));

            Assert.True(File.Exists(Path.Combine(dir, "MiviRia.exe")));
            string config = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "MiviRia");
            // The wizard writes its own server address, unlike App.Start, which writes the test
            // server's.
            Assert.Equal("https://family-network.example", File.ReadAllText(Path.Combine(config, "server.txt")));
            Assert.Equal("en", File.ReadAllText(Path.Combine(config, "language.txt")));
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Uninstall\MiviRia"))
            {
                Assert.Equal(dir, key.GetValue("InstallLocation"));
                Uninstall((string)key.GetValue("UninstallString"));
            }

            // Uninstalling takes the app, its settings and its entry, and leaves the user's file.
            Assert.False(File.Exists(Path.Combine(dir, "MiviRia.exe")));
            Assert.Equal("Milá Jano", File.ReadAllText(Path.Combine(dir, "dopis.txt")));
            Assert.False(File.Exists(Path.Combine(config, "server.txt")));
            Assert.Null(Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Uninstall\MiviRia"));
        }

        /// <summary>Carries out the entry's "cmd.exe /c" command step by step, as cmd does: a failing step does not stop the next.</summary>
        private static void Uninstall(string command)
        {
            // The 11 characters of "cmd.exe /c " are checked here and cut off below.
            Assert.StartsWith("cmd.exe /c ", command);
            foreach (string step in command.Substring(11).Split(new[] { " & " }, StringSplitOptions.None))
            {
                // Every double-quoted part of the step is taken as a path.
                string[] paths = Regex.Matches(step, "\"([^\"]*)\"").Cast<Match>().Select(m => m.Groups[1].Value).ToArray();
                try
                {
                    // Each step kind maps to a library call. del removes every path; rd removes
                    // its single path, recursively only with /s; reg delete drops the five
                    // characters "HKCU\" before deleting the key tree.
                    if (step.StartsWith("del /f /q ")) foreach (string path in paths) File.Delete(path);
                    else if (step.StartsWith("rd ")) Directory.Delete(paths.Single(), step.StartsWith("rd /s "));
                    else if (step.StartsWith("reg delete \"HKCU\\")) Registry.CurrentUser.DeleteSubKeyTree(paths.Single().Substring(5));
                    else Assert.Fail("unknown step " + step);
                }
                catch (IOException) { }
            }
        }
    }
}
