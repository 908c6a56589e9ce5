using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Forms;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace MiviRia.Tests
{
    /// <summary>
    /// One UI thread with a message loop for all tests, as the programs have. Message boxes that
    /// the code shows are answered with the button the test chose, and their texts are kept.
    /// </summary>
    public static class Ui
    {
        private static readonly Control marshal;
        public static readonly List<string> MessageBoxTexts = new List<string>();
        public static DialogResult MessageBoxAnswer = DialogResult.OK;

        static Ui()
        {
            var ready = new ManualResetEvent(false);
            Control c = null;
            var thread = new Thread(() =>
            {
                c = new Control();
                c.CreateControl();
                var t = new System.Windows.Forms.Timer { Interval = 100 };
                t.Tick += (s, e) => AnswerMessageBoxes();
                t.Start();
                ready.Set();
                Application.Run();
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.IsBackground = true;
            thread.Start();
            ready.WaitOne();
            marshal = c;
            // The loop ends before the test domain unloads; a thread left waiting on X11 can hold
            // the unload, and with it the whole run, for good.
            AppDomain.CurrentDomain.DomainUnload += (s, e) =>
            {
                marshal.BeginInvoke(new Action(Application.ExitThread));
                thread.Join(5000);
            };
        }

        private static void AnswerMessageBoxes()
        {
            foreach (Form f in Application.OpenForms.Cast<Form>().ToList())
            {
                if (f.GetType().Name != "MessageBoxForm") continue;
                // The message text is drawn by the box itself; its field holds it.
                var field = f.GetType().GetField("msgbox_text", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
                lock (MessageBoxTexts) MessageBoxTexts.Add(field != null ? (string)field.GetValue(f) : f.Text);
                f.DialogResult = MessageBoxAnswer;
            }
        }

        public static T Run<T>(Func<T> f) { return (T)marshal.Invoke(f); }

        public static void Run(Action a) { marshal.Invoke(a); }

        /// <summary>Starts an action that may open a modal dialog, without waiting for it.</summary>
        public static void Start(Action a) { marshal.BeginInvoke(a); }

        public static bool WaitFor(Func<bool> condition, int seconds = 20)
        {
            DateTime end = DateTime.Now.AddSeconds(seconds);
            while (DateTime.Now < end)
            {
                if (Run(condition)) return true;
                Thread.Sleep(100);
            }
            return false;
        }

        public static IEnumerable<Control> All(Control root)
        {
            foreach (Control c in root.Controls)
            {
                yield return c;
                foreach (Control d in All(c)) yield return d;
            }
        }

        public static T Find<T>(Control root, string textPart) where T : Control
        {
            return All(root).OfType<T>().FirstOrDefault(c => c.Text.Contains(textPart));
        }
    }
}
