/*
 * Checks the program's settings, runner, hotkey editor, configuration form, hotkey panel and about
 * box. Every test reloads the static Settings first and then edits its slot and plugin lists in
 * place, so each test starts from the stored settings. Plugin slots are found by name through Slot
 * rather than by fixed index. Private handlers and fields are reached by reflection through
 * Helpers.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;
using ZenbeDex.HotkeyControl;

namespace Hotkeycontrol.Tests
{
    public class ProgramTests
    {
        /// <summary>
        /// Linear search of Settings.hotkeyAL by exact name; gives -1 when no slot has that name.
        /// </summary>
        private static int Slot(string name)
        {
            for (int i = 0; i < Settings.hotkeyAL.Count; ++i)
                if (((HotkeyStruct)Settings.hotkeyAL[i]).name == name)
                    return i;
            return -1;
        }

        [Fact]
        public void DefaultSettingsHoldTheSlotsAndFindPluginsByName()
        {
            Settings.Load();
            Assert.Equal(new[] { "Volume up", "Volume down" }, new[] { ((HotkeyStruct)Settings.hotkeyAL[0]).name, ((HotkeyStruct)Settings.hotkeyAL[1]).name });
            Assert.Equal(Settings.hotkeyAL.Count - 1, Slot("Plugin 2"));
            Assert.Equal(0, Settings.pluginAL.IndexOf("Program"));
            Assert.True(Settings.pluginAL.Contains("KeyPress"));
        }

        [Fact]
        public void PluginKeyRunsTheHotkeyItNamesOnALaterTick()
        {
            // Copies HotkeyLink.dll into the plugins folder, which is deleted again in finally.
            string plugins = Helpers.InstallExamplePlugin();
            Settings.Load();
            Settings.pluginAL.Add(new PluginStruct { plugin = "HotkeyLink", param = new string[0] });
            // Plugin 1 on F8 names "Volume up" as the hotkey to run; Plugin 2 on F9 has an empty
            // config, so HotkeyLink's Display fails on hotkeyParam[0].
            Settings.hotkeyAL[Slot("Plugin 1")] = new HotkeyStruct { name = "Plugin 1", hotkey = "F8 (119)", plugin = "HotkeyLink", config = new[] { "Volume up" } };
            Settings.hotkeyAL[Slot("Plugin 2")] = new HotkeyStruct { name = "Plugin 2", hotkey = "F9 (120)", plugin = "HotkeyLink", config = new string[0] };
            Runner runner = new Runner();
            try
            {
                // Names match regardless of case, and the key text comes without its code; an
                // unknown name gives null.
                Assert.Equal("Ctrl + Alt + Up", PluginHelper.GetInformation("VOLUME UP"));
                Assert.Null(PluginHelper.GetInformation("No such hotkey"));

                // Cleared so the pump below can only succeed once the linked volume step has run.
                Runner.imgProgress = null;
                System.Threading.Thread.Sleep(250);
                Helpers.Call(runner, "ExecuteHotkey", Slot("Plugin 1"));
                // HotkeyLink's Run only records the target slot here; the volume step happens on a
                // later tick, seen by pumping messages.
                Assert.Equal(Slot("Volume up"), runner.hotkeyToExecute);
                Assert.True(Helpers.PumpUntil(() => Runner.imgProgress == Runner.imgVol));

                // A plugin whose Display throws (HotkeyLink not yet configured) is reported, and
                // the keys are watched again once the message is closed.
                Timer closeMessage = new Timer { Interval = 100 };
                // ToArray copies the modal forms first, because closing a form while enumerating
                // OpenForms would change the collection.
                closeMessage.Tick += (s, e) => { foreach (Form f in Application.OpenForms.Cast<Form>().Where(form => form.Modal).ToArray()) f.Close(); };
                closeMessage.Start();
                System.Threading.Thread.Sleep(250);
                Assert.True((bool)Helpers.Call(runner, "ExecuteHotkey", Slot("Plugin 2")));
                closeMessage.Dispose();
                // KeyTimer is private, so it is read by reflection to confirm that key watching
                // resumed after the report was closed.
                Assert.True(((Timer)typeof(Runner).GetField("KeyTimer", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(runner)).Enabled);
            }
            finally
            {
                // Runs even when an assertion fails, so no runner or plugins folder is left for
                // later tests.
                runner.Close();
                Directory.Delete(plugins, true);
            }
            // Once the runner is closed, GetInformation is expected to throw instead of looking
            // the hotkey up.
            Assert.Throws<NullReferenceException>(() => PluginHelper.GetInformation("Volume up"));
        }

        [Fact]
        public void CommandsReachTheRunningInstanceAndUnloadStartsNothingAlone()
        {
            Settings.Load();
            Runner runner = new Runner();
            // A live Runner records its window under the registry value "Window".
            Assert.NotNull(Settings.registryUser.GetValue("Window"));

            // Returns at once: a second tray program would stay in its message loop.
            new Launch().StartProgram(new[] { "unload" });
            // The unload command closes the running instance, which then removes its "Window"
            // value.
            Assert.True(Helpers.PumpUntil(() => runner.IsDisposed));
            Assert.Null(Settings.registryUser.GetValue("Window"));

            // With no instance running, a second unload must also return without starting one.
            new Launch().StartProgram(new[] { "unload" });
            // A window left behind by an instance that ended abruptly takes no command.
            Settings.registryUser.SetValue("Window", 0x3FFFFFF);
            new Launch().StartProgram(new[] { "unload" });
            // false lets the call pass quietly when the value is already gone.
            Settings.registryUser.DeleteValue("Window", false);
        }

        [Fact]
        public void HotkeyBoxStoresTheKeyCodeAndDropsLoneModifiers()
        {
            Settings.Load();
            KeyControl kc = new KeyControl(Settings.hotkeyAL[Slot("Macro 1")]);

            // K with Ctrl and Alt is stored with its key code 75 (Keys.K), while the box shows the
            // keys only.
            Helpers.Call(kc, "THotkey_KeyDown", null, new KeyEventArgs(Keys.K | Keys.Control | Keys.Alt));
            Assert.Equal("Ctrl + Alt + K (75)", kc.hotkeyStr);
            Assert.Equal("Ctrl + Alt + K", kc.THotkey.Text);

            // Pressing and releasing Ctrl alone leaves no hotkey, so the slot falls back to "-
            // None -".
            Helpers.Call(kc, "THotkey_KeyDown", null, new KeyEventArgs(Keys.ControlKey | Keys.Control));
            Helpers.Call(kc, "THotkey_KeyUp", null, new KeyEventArgs(Keys.ControlKey));
            Assert.Equal("- None -", kc.hotkeyStr);
            // Editing the key keeps the slot's name.
            Assert.Equal("Macro 1", kc.GetData().name);
            kc.Dispose();
        }

        [Fact]
        public void ConfigureRestoresPluginSlotsAndSaveDropsPluginsWithoutDll()
        {
            // BtnSave_Click rewrites the settings file, so its text is kept and written back in
            // finally.
            string backup = File.ReadAllText(Settings.FileName);
            string plugins = Helpers.InstallExamplePlugin();
            try
            {
                Settings.Load();
                Settings.pluginAL.Add(new PluginStruct { plugin = "Gone", param = new string[0] });
                Settings.pluginAL.Add(new PluginStruct { plugin = "HotkeyLink", param = new string[0] });
                // "Gone" has no DLL in the plugins folder, unlike HotkeyLink.
                Settings.hotkeyAL[Slot("Plugin 1")] = new HotkeyStruct { name = "Plugin 1", hotkey = "F7 (118)", plugin = "Gone", config = new[] { "x" } };
                Settings.hotkeyAL[Slot("Plugin 2")] = new HotkeyStruct { name = "Plugin 2", hotkey = "F8 (119)", plugin = "HotkeyLink", config = new[] { "Macro 1" } };

                Configure cfg = new Configure();
                // The constructor registers itself as the static configFrm; it is set back to null
                // below so later tests do not see a disposed form.
                Assert.Same(cfg, Configure.configFrm);
                // The first control holds one KeyControl per slot, in slot order, so rows can be
                // indexed by Slot.
                KeyControl[] rows = cfg.Controls[0].Controls.Cast<KeyControl>().ToArray();
                Assert.Equal(Settings.hotkeyAL.Count, rows.Length);
                // A slot whose plugin has no DLL is shown with "None".
                Assert.Equal("None", rows[Slot("Plugin 1")].ListPlugin.SelectedItem);
                Assert.Equal("HotkeyLink", rows[Slot("Plugin 2")].ListPlugin.SelectedItem);
                Assert.Equal(new[] { "Macro 1" }, rows[Slot("Plugin 2")].TConfig.Lines);

                Helpers.Call(cfg, "BtnSave_Click", null, EventArgs.Empty);
                cfg.Dispose();
                Configure.configFrm = null;

                // Reloading reads what Save wrote: "Gone" is dropped from the plugin list, and its
                // slot is saved with "None".
                Settings.Load();
                Assert.False(Settings.pluginAL.Contains("Gone"));
                Assert.True(Settings.pluginAL.Contains("HotkeyLink"));
                Assert.Equal("None", ((HotkeyStruct)Settings.hotkeyAL[Slot("Plugin 1")]).plugin);
                Assert.Equal(new[] { "Macro 1" }, ((HotkeyStruct)Settings.hotkeyAL[Slot("Plugin 2")]).config);
            }
            finally
            {
                File.WriteAllText(Settings.FileName, backup);
                Directory.Delete(plugins, true);
            }
        }

        [Fact]
        public void HotkeyPanelListsTheSlotsThatHaveKeys()
        {
            Settings.Load();
            HotkeyPanel panel = new HotkeyPanel();
            string text = panel.Controls[0].Text;
            Assert.Contains("Volume up:  Ctrl + Alt + Up", text);
            // "Open 1" has no key in these settings, so the panel leaves it out.
            Assert.DoesNotContain("Open 1", text);
            panel.Dispose();
        }

        [Fact]
        public void AboutShowsTheLicenceLineAndQuitAnswersNo()
        {
            // The argument true gives the about box, which shows the licence line "Evaluation
            // version".
            Splash splash = new Splash(true);
            Assert.Contains(splash.Controls.Cast<Control>(), c => c.Text == "Evaluation version");
            Helpers.Call(splash, "BtnQuit_Click", null, EventArgs.Empty);
            Assert.Equal(DialogResult.No, splash.DialogResult);
            splash.Dispose();
        }
    }
}
