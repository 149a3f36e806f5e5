/*
 * Drives plugins as the hotkey runner would and checks what each one shows or does. This covers
 * typed macro keys, a maximized window, the volume and brightness steps reported through Runner's
 * static progress fields, and the display text of Media and Shutdown.
 */
using System.Windows.Forms;
using Xunit;
using ZenbeDex.HotkeyControl;

namespace Hotkeycontrol.Tests
{
    public class PluginTests
    {
        [Fact]
        public void MacroIsShownAndTypedIntoTheFocusedWindow()
        {
            // Each entry is a key name with its key code in parentheses; Display drops the codes
            // and joins the names with a comma.
            string[] macro = { "Shift + H (72)", "I (73)" };
            KeyPress kp = new KeyPress();
            Assert.Equal("Shift + H, I", kp.Display(macro));

            Form form = new Form();
            TextBox box = new TextBox();
            form.Controls.Add(box);
            form.Show();
            box.Focus();
            Helpers.FocusX(form);
            Helpers.PumpUntil(() => box.Focused);

            kp.Run(macro);
            Assert.True(Helpers.PumpUntil(() => box.Text == "Hi"), "typed: " + box.Text);

            // The focused window is the foreground window that Window acts on.
            new Window().Run(new[] { "Maximize window" });
            Assert.True(Helpers.PumpUntil(() => form.ClientSize == Screen.PrimaryScreen.Bounds.Size));
            form.Dispose();
        }

        [Fact]
        public void VolumeStepsWithinItsRange()
        {
            Volume volume = new Volume();
            // Fifteen steps down are expected to reach zero, and two steps up then show 2, so each
            // step moves the level by one.
            for (int i = 0; i < 15; ++i)
                volume.Run(new[] { "Volume down" });
            Assert.Equal("0", Runner.showProgress);
            volume.Run(new[] { "Volume up" });
            volume.Run(new[] { "Volume up" });
            Assert.Equal("2", Runner.showProgress);
            Assert.Same(Runner.imgVol, Runner.imgProgress);
            // The progress text is static and shared by all tests, so it is cleared for the next
            // one.
            Runner.showProgress = "";
        }

        [Fact]
        public void BrightnessMovesOneLevelAndStopsAtTheEnds()
        {
            Brightness brightness = new Brightness();
            brightness.Load(new string[0]);
            // Twelve steps are more than the eleven entries of BrightnessMonitor.Levels, so the
            // bottom is reached whatever level an earlier run left.
            for (int i = 0; i < 12; ++i)
                brightness.Run(new[] { "Brightness down" });
            Assert.Equal("0", Runner.showProgress);
            brightness.Run(new[] { "Brightness up" });
            Assert.Equal("1", Runner.showProgress);
            for (int i = 0; i < 12; ++i)
                brightness.Run(new[] { "Brightness up" });
            Assert.Equal("14", Runner.showProgress);
            Assert.Same(Runner.imgBri, Runner.imgProgress);
            brightness.UnLoad();
            Runner.showProgress = "";
        }

        [Fact]
        public void MediaAndShutdownShowTheirActionAndShutdownOnlyAsksTheStandIn()
        {
            Assert.Equal("Play/Pause", new Media().Display(new[] { "Play/Pause" }));
            new Media().Run(new[] { "Play/Pause" });
            Assert.Equal("Restart", new Shutdown().Display(new[] { "Restart" }));
            new Shutdown().Run(new[] { "Restart" });
        }
    }
}
