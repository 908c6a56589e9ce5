using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.Web.WebView2.WinForms;
using Microsoft.Web.WebView2.Core;

namespace MiviRia.Desktop
{
    /// <summary>
    /// Vrstva pro <see cref="SsoLoginForm"/>: vložené knihovny WebView2
    /// a uložená složka pro přihlášení (Bezpečná síť).
    /// </summary>
    public static class WebViewSupport
    {
        /// <summary>
        /// Set by Prepare; the resolver and ApplyLoaderPath read it, so Prepare must run before
        /// either is used.
        /// </summary>
        private static string libDir;      // rozbalené WebView2 knihovny
        private static bool prepared = false;

        /// <summary>Složka aplikace v uživatelském profilu – místo pro vše, co aplikace potřebuje.</summary>
        public static string BaseDir
        {
            get
            {
                return Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                    "MiviRia");
            }
        }

        /// <summary>Data prohlížeče (přihlášení u sítí).</summary>
        public static string UserDataFolder
        {
            get { return Path.Combine(BaseDir, "webview2-data"); }
        }


        /// <summary>Připraví vložené WebView2 knihovny k načtení (volá se jednou při startu).</summary>
        public static void Prepare()
        {
            // The flag is set before unpacking, so a failed unpack is not retried and the resolver
            // is registered only once.
            if (prepared) return;
            prepared = true;

            libDir = Path.Combine(BaseDir, "webview2");
            // Unpack errors are swallowed; the WebView2 check later decides whether sign-in can be
            // offered.
            try
            {
                Directory.CreateDirectory(libDir);
                Unpack("Microsoft.Web.WebView2.Core.dll", "Microsoft.Web.WebView2.Core.dll");
                Unpack("Microsoft.Web.WebView2.WinForms.dll", "Microsoft.Web.WebView2.WinForms.dll");
                // The loader must match the process bitness and is saved under one fixed name for
                // SetLoaderDllFolderPath.
                Unpack(Environment.Is64BitProcess ? "WebView2Loader.x64.dll" : "WebView2Loader.x86.dll", "WebView2Loader.dll");
            }
            catch { }

            // když .NET Framework knihovnu sám nenajde, načte se z rozbalené složky
            AppDomain.CurrentDomain.AssemblyResolve += (sender, args) =>
            {
                string name = new AssemblyName(args.Name).Name;
                if (!name.StartsWith("Microsoft.Web.WebView2", StringComparison.OrdinalIgnoreCase)) return null;
                string path = Path.Combine(libDir, name + ".dll");
                return File.Exists(path) ? Assembly.LoadFrom(path) : null;
            };
        }

        /// <summary>Rozbalí vložený soubor do složky pro knihovny (nemění se-li velikost).</summary>
        private static void Unpack(string resource, string fileName)
        {
            using (Stream s = Assembly.GetExecutingAssembly().GetManifestResourceStream("MiviRia.Desktop.webview2." + resource))
            {
                // A missing resource is skipped silently, leaving any file already on disk in
                // place.
                if (s == null) return;
                byte[] data = new byte[s.Length];
                int read = 0, r;
                while (read < data.Length && (r = s.Read(data, read, data.Length - read)) > 0) read += r;

                string path = Path.Combine(libDir, fileName);
                // Equal length counts as already unpacked; the content is not compared.
                if (File.Exists(path) && new FileInfo(path).Length == data.Length) return; // rozbaleno už dříve
                try { File.WriteAllBytes(path, data); } catch { }
            }
        }

        /// <summary>Řekne knihovně, kde najde WebView2 Loader.</summary>
        public static void ApplyLoaderPath()
        {
            try { CoreWebView2Environment.SetLoaderDllFolderPath(libDir); }
            catch { }
        }

        /// <summary>True = na počítači je nainstalovaný WebView2 Runtime.</summary>
        public static bool RuntimeAvailable()
        {
            try
            {
                ApplyLoaderPath();
                // Null arguments ask about the installed runtime; an empty answer or an exception
                // both mean it is unavailable.
                string version = CoreWebView2Environment.GetAvailableBrowserVersionString(null, null);
                return !string.IsNullOrEmpty(version);
            }
            catch { return false; }
        }

        /// <summary>Vytvoří WebView2 ovladač s uloženou složkou pro přihlášení.</summary>
        public static WebView2 CreateView()
        {
            ApplyLoaderPath();
            return new WebView2
            {
                CreationProperties = new CoreWebView2CreationProperties { UserDataFolder = UserDataFolder },
                Dock = DockStyle.Fill,
                DefaultBackgroundColor = System.Drawing.Color.White
            };
        }

        /// <summary>Bezpečné zapsání textu do JavaScriptu (správný escaping).</summary>
        public static string JsString(string s)
        {
            // Serializing yields a quoted JavaScript string literal; null becomes "" rather than
            // null.
            return new System.Web.Script.Serialization.JavaScriptSerializer().Serialize(s ?? "");
        }
    }
}
