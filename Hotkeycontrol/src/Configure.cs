/*
 * Gives each entry of Settings.hotkeyAL a KeyControl in a scrolling panel, and offers external
 * plugin slots the dll names found in the plugins folder. Save rebuilds Settings.hotkeyAL from
 * those controls, prunes Settings.pluginAL and writes the file. FormClosed clears configFrm and
 * builds a new Runner.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace ZenbeDex.HotkeyControl
{
    /// <summary>
    /// The configuration window: one KeyControl per hotkey slot. Closing it starts the tray
    /// program again; only Save writes the settings file.
    /// </summary>
    public class Configure : Form
    {
        /// <summary>
        /// Set to the window in the constructor and back to null on FormClosed.
        /// </summary>
        internal static Configure configFrm;

        private FlowLayoutPanel PanelHotkeys;
        private Button BtnSave;
        private Button BtnQuit;

        public Configure()
        {
            InitializeComponent();
            configFrm = this;

            string[] dllArr = Directory.GetFiles(Path.Combine(Settings.pathStr, "plugins"), "*.dll");
            for (int i = 0; i < dllArr.Length; ++i)
            {
                // Reduced to bare names, e.g. ...\plugins\Foo.dll becomes "Foo", the form kept in
                // hs.plugin.
                dllArr[i] = Path.GetFileNameWithoutExtension(dllArr[i]);
            }

            foreach (HotkeyStruct hs in Settings.hotkeyAL)
            {
                KeyControl kc = new KeyControl(hs);
                // Plugin slots list the plugins folder; a stored plugin whose dll is gone stays
                // on "None".
                if (!Settings.internalPlugins.Contains(hs.plugin.ToUpperInvariant()))
                {
                    kc.ListPlugin.Items.AddRange(dllArr);
                    if (kc.ListPlugin.Items.Contains(hs.plugin))
                    {
                        kc.ListPlugin.SelectedItem = hs.plugin;
                        kc.TConfig.Lines = hs.config;
                    }
                }
                PanelHotkeys.Controls.Add(kc);
            }
        }

        private void BtnSave_Click(object sender, EventArgs e)
        {
            Settings.hotkeyAL.Clear();
            // Controls were added in hotkeyAL order, so slots are saved in the order they were
            // loaded.
            foreach (KeyControl kc in PanelHotkeys.Controls)
            {
                Settings.hotkeyAL.Add(kc.GetData());
            }

            // Plugins whose dll has left the plugins folder are dropped.
            for (int i = Settings.pluginAL.Count - 1; i >= 0; --i)
            {
                // Walking from the end lets RemoveAt drop an entry without shifting any that are
                // not yet checked.
                string name = ((PluginStruct)Settings.pluginAL[i]).plugin;
                // Internal names are matched in upper case, so "Open" matches "OPEN". An external
                // "Foo" survives only while pathStr\plugins\Foo.dll exists.
                if (name != "Program" && !Settings.internalPlugins.Contains(name.ToUpperInvariant()) && !File.Exists(Path.Combine(Settings.pathStr, "plugins", name + ".dll")))
                {
                    Settings.pluginAL.RemoveAt(i);
                }
            }
            Settings.Save();
        }

        internal void BtnQuit_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void Configure_FormClosed(object sender, FormClosedEventArgs e)
        {
            configFrm = null;
            try
            {
                new Runner();
            }
            catch (ErrException)
            {
                // An ErrException from building the Runner ends the application.
                Application.Exit();
            }
        }

        private void InitializeComponent()
        {
            PanelHotkeys = new FlowLayoutPanel();
            BtnSave = new Button();
            BtnQuit = new Button();
            SuspendLayout();
            // 
            // PanelHotkeys
            // 
            PanelHotkeys.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            PanelHotkeys.AutoScroll = true;
            PanelHotkeys.BackColor = Color.WhiteSmoke;
            PanelHotkeys.FlowDirection = FlowDirection.TopDown;
            PanelHotkeys.Location = new Point(8, 8);
            PanelHotkeys.Name = "PanelHotkeys";
            PanelHotkeys.Size = new Size(610, 420);
            PanelHotkeys.TabIndex = 0;
            PanelHotkeys.WrapContents = false;
            // 
            // BtnSave
            // 
            BtnSave.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            BtnSave.Location = new Point(462, 436);
            BtnSave.Name = "BtnSave";
            BtnSave.Size = new Size(75, 23);
            BtnSave.TabIndex = 1;
            BtnSave.Text = "Save";
            BtnSave.Click += BtnSave_Click;
            // 
            // BtnQuit
            // 
            BtnQuit.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            BtnQuit.Location = new Point(543, 436);
            BtnQuit.Name = "BtnQuit";
            BtnQuit.Size = new Size(75, 23);
            BtnQuit.TabIndex = 2;
            BtnQuit.Text = "Quit";
            BtnQuit.Click += BtnQuit_Click;
            // 
            // Configure
            // 
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(626, 467);
            Controls.Add(PanelHotkeys);
            Controls.Add(BtnSave);
            Controls.Add(BtnQuit);
            Name = "Configure";
            StartPosition = FormStartPosition.CenterScreen;
            Text = "Hotkeycontrol - Configure Hotkeys";
            FormClosed += Configure_FormClosed;
            ResumeLayout(false);
        }
    }
}
