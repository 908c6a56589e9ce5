using System;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;

namespace MiviRia.Installer
{
    internal static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new SetupForm());
        }

        /// <summary>
        /// Returns the embedded image of this name (resource "MiviRia.Installer." + name), or null
        /// when the build holds none.
        /// </summary>
        public static Image LoadImageResource(string name)
        {
            try
            {
                using (Stream s = Assembly.GetExecutingAssembly().GetManifestResourceStream(typeof(Program), name))
                {
                    if (s == null) return null;
                    // The copy keeps the image valid after the resource stream is closed.
                    using (Bitmap b = new Bitmap(s)) return new Bitmap(b);
                }
            }
            catch { return null; }
        }
    }

    /// <summary>One entry of the language combo box: the language code and the text it shows.</summary>
    public class LanguageItem
    {
        public string Code { get; private set; }
        public string Text { get; private set; }

        public LanguageItem(string code, string text)
        {
            Code = code;
            Text = text;
        }

        public override string ToString()
        {
            return Text;
        }
    }
}
