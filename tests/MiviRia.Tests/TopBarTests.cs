/*
 * Signs in the senior demo account, opens the guides tab and checks its cards. Then it exercises
 * the top bar's toggles: text size, contrast, and full screen. Size is read from one guide label's
 * font after repeated clicks. The contrast and full-screen buttons are recognised by their
 * changing texts.
 */
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace MiviRia.Tests
{
    public class TopBarTests : AppTest
    {
        [Fact]
        public void GuidesShowTheirCardsAndTheTopBarSwitchesSizeContrastAndFullScreen()
        {
            var form = App.SignIn("babicka", "<demo-password-senior>", "Babička Marie Nováková");
            App.Click(form, "Návody");
            Assert.True(Ui.WaitFor(() => App.Shows(form, "🔒 Přísné soukromí rodinné zdi")));
            Assert.True(App.Shows(form, "🎬 Vkládání videí a odkazů") && App.Shows(form, "📷 Soukromá fotogalerie") && App.Shows(form, "🚨 Tísňové tlačítko SOS"));

            // The guide's text grows with A+ up to 1.6 times its 10 pt, and shrinks with A- down to 0.85 times.
            foreach (var press in new[] { new object[] { "A+", 16f }, new object[] { "A-", 8.5f } })
            {
                // Each direction gets six clicks, and the size must then sit on the bound: 10 ×
                // 1.6 = 16 after A+, then 10 × 0.85 = 8.5 after A-, which starts from 16.
                for (int i = 0; i < 6; i++) Ui.Run(() => Ui.Find<Button>(form, (string)press[0]).PerformClick());
                float size = Ui.Run(() => Ui.All(form).OfType<Label>().Single(l => l.Text.StartsWith("Velké červené tlačítko")).Font.Size);
                // The size is compared to two decimal places, so float rounding in the scaling
                // does not fail the test.
                Assert.Equal((float)press[1], size, 2);
            }

            // The contrast button's text flips between "🎨 Kontrast" and "🎨 Normální", so finding
            // the other text shows that the mode changed.
            Ui.Run(() => Ui.Find<Button>(form, "Kontrast").PerformClick());
            Assert.True(Ui.Run(() => Ui.Find<Button>(form, "🎨 Normální") != null));
            Ui.Run(() => Ui.Find<Button>(form, "🎨 Normální").PerformClick());
            Assert.True(Ui.Run(() => Ui.Find<Button>(form, "🎨 Kontrast") != null));

            // Full screen drops the frame; maximizing is up to a window manager, which Xvfb lacks.
            var border = Ui.Run(() => form.FormBorderStyle);
            Ui.Run(() => Ui.Find<Button>(form, "⛶ Celá").PerformClick());
            Assert.True(Ui.Run(() => form.FormBorderStyle == FormBorderStyle.None && Ui.Find<Button>(form, "⛶ Okno") != null));
            Ui.Run(() => Ui.Find<Button>(form, "⛶ Okno").PerformClick());
            Assert.True(Ui.Run(() => form.FormBorderStyle == border && Ui.Find<Button>(form, "⛶ Celá") != null));
            App.SignOut(form);
            Ui.Run(() => form.Dispose());
        }
    }
}
