/*
 * Starts the desktop application by calling WebViewSupport.Prepare first and then checking for a
 * running copy under the same process name. If such a copy has a main window, that window is
 * restored and brought to the front and this process exits. Otherwise the allowed TLS protocols
 * are set and MainForm runs on the STA thread. Errors raised inside the try block appear in an
 * error message box; WebViewSupport.Prepare runs before that block.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Net;

namespace MiviRia.Desktop
{
    internal static class Program
    {
        [DllImport("user32.dll")]
        private static extern bool SetForegroundWindow(IntPtr hWnd);

        [DllImport("user32.dll")]
        private static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);

        private const int SW_RESTORE = 9;

        [STAThread]
        static void Main(string[] args)
        {
            WebViewSupport.Prepare();

            try
            {
                // Kontrola duplicitního spuštění (Single instance kontrola)
                System.Diagnostics.Process current = System.Diagnostics.Process.GetCurrentProcess();
                // The match is by process name only, so any process started from an executable
                // with the same name counts as a running copy.
                System.Diagnostics.Process[] processes = System.Diagnostics.Process.GetProcessesByName(current.ProcessName);
                
                foreach (System.Diagnostics.Process process in processes)
                {
                    // A copy with no main window yet, such as one still starting, is skipped, so
                    // two instances can both continue.
                    if (process.Id != current.Id && process.MainWindowHandle != IntPtr.Zero)
                    {
                        ShowWindow(process.MainWindowHandle, SW_RESTORE);
                        SetForegroundWindow(process.MainWindowHandle);
                        // Leaving Main here means this process never creates a form.
                        return;
                    }
                }

                // The assignment replaces the default protocol set with TLS 1.0 and 1.2 for
                // ServicePointManager-based connections made afterwards.
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls12;

                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);
                Application.Run(new MainForm());
            }
            catch (Exception ex)
            {
                MessageBox.Show("Chyba při spuštění MiviRiau:\n" + ex.Message, "MiviRia", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
    }
}
