/*
 * Builds one hotkey slot: a name label, a read-only box that captures a key combination, a hidden
 * box with the raw config lines, a display box and a configure button. The constructor reads a
 * HotkeyStruct, shows its name, hotkey and config, and then picks behaviour from the plugin name.
 * "Open" and "KeyPress" get built-in config dialogs. Volume, Brightness, Media, Window and
 * Shutdown get no config UI. Any other name shows a plugin list and loads the plugin DLL on
 * configure. Key events keep hotkeyStr current, plugin records are kept in the shared
 * Settings.pluginAL, and GetData packs the edited values back into a HotkeyStruct.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Text.RegularExpressions;

namespace ZenbeDex.HotkeyControl
{
    public class KeyControl : UserControl
    {
        //set variables
        private bool winDown;
        /// <summary>
        /// Plugin name taken from the struct; it picks the constructor branch, is replaced whenever
        /// ListPlugin's selection changes, and is returned by GetData.
        /// </summary>
        internal string pluginStr;
        /// <summary>
        /// Full hotkey text: modifiers joined by " + ", then the key name and its numeric code in
        /// parentheses, e.g. "Ctrl + Shift + A (65)"; THotkey shows only the part before " (", here
        /// "Ctrl + Shift + A". It holds "- None -" when nothing is assigned.
        /// </summary>
        internal string hotkeyStr;
       

        //set component variables
        private Label LConfig;
        private Button BConfig;
        private ContextMenuStrip contextMenuStrip2;
        private ToolStripMenuItem menuAltBtn;
        private ToolStripMenuItem menuHotkeyBtn;


        /// <summary>
        /// Constructor with params
        /// </summary>
        internal KeyControl(object hs)
        {
            
            //initialise component
            InitializeComponent();

            //bonus from microsoft to XP users :)
            BConfig.UseVisualStyleBackColor = true;
                
            //assign values to display
            LHotkey.Text = ((HotkeyStruct)hs).name + ":";
            hotkeyStr = ((HotkeyStruct)hs).hotkey;
   
            THotkey.Text = hotkeyStr.Split(new string[] { " (" }, StringSplitOptions.None)[0];
                
            // The raw lines stay in the hidden TConfig; TDisplay gets the readable form where a
            // plugin offers one.
            TConfig.Lines =((HotkeyStruct)hs).config;

            //disable tabstop for labels (just in case)
            LHotkey.TabStop = false;
            LConfig.TabStop = false;

            //set caret to end of text box
            if (TConfig.Lines.Length > 0)
            {
                try
                {
                    // Puts the caret two characters before the end of the first line, so "abcdef"
                    // gives index 4. A first line shorter than two characters gives a negative
                    // start, and Select throws; the catch below swallows it.
                    TConfig.Select(TConfig.Lines[0].Length - 2, 1);
                    TConfig.SelectionLength = 0;
                }

                //exceptions can be ignored
                catch (Exception) { }
            }

            //assign plugin action, most plugins are configured via the plugin itself as the number and type of configuration lines varies.
            pluginStr = ((HotkeyStruct)hs).plugin;

            // Only the "Open" and "KeyPress" branches fill TDisplay; the other branches leave it
            // empty.
            if (pluginStr == "Open")
            {
                Open op = new Open();
                LConfig.Text = "File:";
                BConfig.Click += new EventHandler(Run_Click);

                if (TConfig.Lines.Length > 0)
                {
                    //insert readable text into display box
                    TDisplay.Text = op.Display(TConfig.Lines);
                }
            }

            else if (pluginStr == "Volume" || pluginStr == "Brightness" || pluginStr == "Media" || pluginStr == "Window" || pluginStr == "Shutdown")
            {
                // These plugins need no config, so the label and button are hidden and the width
                // of 250 keeps only LHotkey (4 to 104) and THotkey (106 to 246) in view.
                LConfig.Visible = false;
                BConfig.Visible = false;
                Width = 250;
            }

            else if (pluginStr == "KeyPress")
            {
                KeyPress kp = new KeyPress();
                LConfig.Text = "Macro:";
                BConfig.Click += new EventHandler(Macro_Click);

                if (TConfig.Lines.Length > 0)
                {
                    //insert readable text into display box
                    TDisplay.Text = kp.Display(TConfig.Lines);
                }
            }

            //default
            else
            {
                //label
                LConfig.Text = "Plugin:";
                //button click
                BConfig.Click += new EventHandler(Plugin_Config);

                //show plugins
                ListPlugin.Visible = true;

                //default selection   
                ListPlugin.SelectedItem = "None";
            }

        }//constructor
      
        /// <summary>
        /// Process key down
        /// </summary>
        private void THotkey_KeyDown(object sender, KeyEventArgs e)
        {
            // KeyEventArgs has no Win modifier flag, so winDown carries it from the Win key-down
            // until its key-up or Leave. The string is rebuilt from scratch on every key down.
            if (winDown)
            {
                hotkeyStr = "Win + ";
            }
            else
            {
                hotkeyStr = "";
            }

            //setup the various value add on's
            if (e.KeyCode == Keys.LWin || e.KeyCode == Keys.RWin)
            {
                // Guards against auto-repeat: once winDown is set, the prefix comes from the
                // branch above and is not added twice.
                if (!winDown)
                {
                    winDown = true;
                    hotkeyStr += "Win + ";
                }
            }
            if (e.Control)
            {
                hotkeyStr += "Ctrl + ";
            }
            if (e.Shift)
            {
                hotkeyStr += "Shift + ";
            }
            if (e.Alt)
            {
                hotkeyStr += "Alt + ";
            }

            //assign to variable (KeyCode, as Mono's KeyValue also carries the modifier bits)
            if (e.KeyCode != Keys.LWin && e.KeyCode != Keys.RWin && e.KeyCode != Keys.Menu && e.KeyCode != Keys.ShiftKey && e.KeyCode != Keys.ControlKey)
            {
                // Modifier keys on their own add no key part, so holding only Ctrl leaves "Ctrl +
                // "; KeyUp and Leave later turn that into "- None -".
                hotkeyStr += e.KeyCode + " (" + (int)e.KeyCode + ")";
            }

            //prevent control from processing keypress
            e.SuppressKeyPress = true;

            //push result to display
            THotkey.Text = hotkeyStr.Split(new string[] { " (" }, StringSplitOptions.None)[0];

        }//Down

        /// <summary>
        /// Process key up
        /// </summary>
        private void THotkey_KeyUp(object sender, KeyEventArgs e) 
        {
            if (e.KeyCode == Keys.LWin || e.KeyCode == Keys.RWin)
            {
                // Clearing the flag here keeps Win from being added to the next combination.
                winDown = false;
            }

            // Apps, Sleep, the browser, volume, media and launch keys and the codes from Attn to
            // OemClear are captured here on key up instead.
            if (e.KeyCode == Keys.Apps || e.KeyCode == Keys.Sleep || (e.KeyCode >= Keys.BrowserBack && e.KeyCode <= Keys.LaunchApplication2) || (e.KeyCode >= Keys.Attn && e.KeyCode <= Keys.OemClear))
            {
                // The value built here replaces whatever KeyDown produced, with the same modifier
                // order as KeyDown.
                hotkeyStr = "";

                //setup the various value add on's
                if (winDown)
                {
                    hotkeyStr += "Win + ";
                }
                if (e.Control)
                {
                    hotkeyStr += "Ctrl + ";
                }
                if (e.Shift)
                {
                    hotkeyStr += "Shift + ";
                }
                if (e.Alt)
                {
                    hotkeyStr += "Alt + ";
                }

                //assign to variable
                hotkeyStr += e.KeyCode + " (" + (int)e.KeyCode + ")";

                //NOTE: we do not prevent the key from being processed as we want the function to work.
            }
            else if (hotkeyStr.EndsWith(" + ")) //if no valid hotkey found then revert to none
            {
                // A trailing " + " means only modifiers were held. Trace: Ctrl+A down gives "Ctrl
                // + A (65)", and releasing A then Ctrl keeps it because it ends with ")"; pressing
                // and releasing Ctrl alone gives "Ctrl + ", which becomes "- None -".
                hotkeyStr = "- None -";
            }

            //push result to display
            THotkey.Text = hotkeyStr.Split(new string[] { " (" }, StringSplitOptions.None)[0];

        }//Up

        /// <summary>
        /// Process hotkey box losing focus
        /// </summary>
        private void THotkey_Leave(object sender, EventArgs e)
        {
            // Same clean-up as on key up, for a box left while only modifiers were held.
            if (hotkeyStr.EndsWith(" + "))//if no valid hotkey found then revert to none
            {
                hotkeyStr = "- None -";
            }
            THotkey.Text = hotkeyStr.Split(new string[] { " (" }, StringSplitOptions.None)[0];
            // Resets the Win flag in case the Win key was released after focus left the box.
            winDown = false;

        }//leave


        /// <summary>
        /// Return data with user changes
        /// </summary>
        internal HotkeyStruct GetData()
        {
            // The hotkey goes out with its "(code)" suffix, and the name loses its last character,
            // the ":" the constructor appended.
            return new HotkeyStruct()
            {
                config = TConfig.Lines,
                hotkey = hotkeyStr,
                name = LHotkey.Text.Remove(LHotkey.Text.Length-1),
                plugin = pluginStr
            };
        }//get data


        //open plugin config
        private void Run_Click(object sender, EventArgs e)
        {
            Open op = new Open();
            string[] pluginParam = TConfig.Lines;
            string[] paramNull = null;
                
            // The built-in dialog edits the config lines through the first ref argument; the
            // second is passed as null.
            op.ConfigPlugin(ref pluginParam, ref paramNull);
            TConfig.Lines = pluginParam;
            // Redraws the readable text from the lines the dialog returned.
            TDisplay.Text = op.Display(pluginParam);

        }//click

        //open plugin config
        private void Macro_Click(object sender, EventArgs e)
        {
            KeyPress op = new KeyPress();
            string[] pluginParam = TConfig.Lines;
            string[] paramNull = null;

            // Works like Run_Click, but uses the KeyPress macro dialog.
            op.ConfigPlugin(ref pluginParam, ref paramNull);
            TConfig.Lines = pluginParam;
            TDisplay.Text = op.Display(pluginParam);

        }//click



        //open plugin config
        private void Plugin_Config(object sender, EventArgs e)
        {
            // Finds the record by plugin name; ListPlugin_SelectedIndexChanged adds a record for
            // each newly chosen plugin.
            PluginStruct p = (PluginStruct)(Settings.pluginAL[Settings.pluginAL.IndexOf(pluginStr)]);

            string[] configParam = TConfig.Lines;
            string[] pluginParam = p.param;
                
            try
            {
                // Loads the DLL named after the plugin from the plugins folder and creates the
                // type ZenbeDex.HotkeyControl.<plugin> in it; Unwrap turns the returned handle
                // into the object. Failures here land in the outer catch.
                object obj = Activator.CreateInstanceFrom(Settings.pathStr + "plugins\\" + p.plugin + ".dll", "ZenbeDex.HotkeyControl." + p.plugin).Unwrap();
                
                // Errors from the plugin's own ConfigPlugin, including a failed cast to IHCtrl,
                // are reported apart from load errors.
                try
                {

                    ((IHCtrl)obj).ConfigPlugin(ref configParam, ref pluginParam);
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Could not configure plugin: " + p.plugin + ".dll. Please contact the plugin author. This is a plugin error,Hotkeycontrol will continue to operate normally.\n\nActual error:\n" + ex.Message, "Hotkeycontrol error", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }

                obj = null;
            }
            catch (Exception) //catch exceptions, usually loading errors
            {
                MessageBox.Show("Could not load plugin: " + p.plugin + ".dll. This is mostly because it is not a Hotkeycontrol plugin. Please remove this file from the plugins directory to avoid this message. Hotkeycontrol will continue to load the other plugins and operate normally.", "Hotkeycontrol error", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            
            //update plugin config
            TConfig.Lines = configParam;
            // If loading or configuring failed, configParam and pluginParam still hold what they
            // held on entry, so these write-backs store the values read on entry.
            p.param = pluginParam;
            // Storing p back into the shared list lets later reads of this plugin's record see the
            // new params.
            Settings.pluginAL[Settings.pluginAL.IndexOf(pluginStr)] = p;

        }//click


        //context menu
        private void contextMenuStrip2_ItemClicked(object sender, ToolStripItemClickedEventArgs e)
        {
         
            //alternative method
            if (e.ClickedItem.Equals(menuAltBtn))
            {
                KeyAlt ka = new KeyAlt();
                // The check boxes are preset with plain substring tests, so their order in
                // hotkeyStr does not matter.
                ka.ChkWin.Checked = hotkeyStr.Contains("Win +");
                ka.ChkCtrl.Checked = hotkeyStr.Contains("Ctrl +");
                ka.ChkAlt.Checked = hotkeyStr.Contains("Alt +");
                ka.ChkShift.Checked = hotkeyStr.Contains("Shift +");
                // The key box is filled only when a "(number)" code is present. For "Ctrl + Alt +
                // F5 (116)", the last " + " is at index 10, so the substring starts at 13 and is 8
                // long: "F5 (116)".
                if (Regex.IsMatch(hotkeyStr, @"\(\d+\)"))
                {
                    if (hotkeyStr.Contains(" + "))
                    {
                        ka.THotkey.Text =
                            hotkeyStr.Substring(hotkeyStr.LastIndexOf(" + ") + 3,
                                                hotkeyStr.Length - hotkeyStr.LastIndexOf(" + ") - 3);
                    }
                    else
                    {
                        ka.THotkey.Text = hotkeyStr;
                    }
                }
                // On OK the string is rebuilt in the order Win, Ctrl, Alt, Shift, then the key
                // text.
                if (ka.ShowDialog() == DialogResult.OK)
                {

                    hotkeyStr = "";
                    // With "- None -" chosen, the modifiers are dropped, so hotkeyStr becomes
                    // exactly "- None -".
                    if (ka.THotkey.Text != "- None -")
                    {
                        if (ka.ChkWin.Checked)
                        {
                            hotkeyStr = "Win + ";
                        }
                        if (ka.ChkCtrl.Checked)
                        {
                            hotkeyStr += "Ctrl + ";
                        }
                        if (ka.ChkAlt.Checked)
                        {
                            hotkeyStr += "Alt + ";
                        }
                        if (ka.ChkShift.Checked)
                        {
                            hotkeyStr += "Shift + ";
                        }
                    }
                    hotkeyStr += ka.THotkey.Text;
                    THotkey.Text = hotkeyStr.Split(new[] { " (" }, StringSplitOptions.None)[0];
                }
                // A form shown with ShowDialog is not disposed when it closes, so it is disposed
                // here.
                ka.Dispose();
            }

            //clear hotkey
            if (e.ClickedItem.Equals(menuHotkeyBtn))
            {
                hotkeyStr = "- None -";
                THotkey.Text = "- None -";
            }

        }//context menu


        //plugin list change
        internal void ListPlugin_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Index 0 is the "None" entry, which never gets a record. Any other name without a
            // record gets a new PluginStruct that holds only that name.
            if (!Settings.pluginAL.Contains(ListPlugin.SelectedItem.ToString()) && ListPlugin.SelectedIndex != 0)
            {
                PluginStruct p = new PluginStruct();

                p.plugin = ListPlugin.SelectedItem.ToString();

                Settings.pluginAL.Add(p);
            }

            // The constructor's default branch fires this handler by selecting "None", so that
            // slot starts with an empty TConfig, pluginStr set to "None" and the button disabled.
            TConfig.Text = "";

            pluginStr = ListPlugin.SelectedItem.ToString();
            if (pluginStr == "None")
            {
                BConfig.Enabled = false;
            }
            else
            {
                BConfig.Enabled = true;
            }
        }


        
        //definition section

        //component container
        private System.ComponentModel.IContainer components = null;

        //Clean up any resources being used.
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// ListPlugin, TConfig and TDisplay sit at about the same place from x 306. TConfig and
        /// ListPlugin start hidden, so TDisplay shows until the constructor reveals the plugin
        /// list.
        /// </summary>
        private void InitializeComponent()
        {
            components = new Container();
            THotkey = new TextBox();
            contextMenuStrip2 = new ContextMenuStrip(components);
            menuAltBtn = new ToolStripMenuItem();
            menuHotkeyBtn = new ToolStripMenuItem();
            LHotkey = new Label();
            LConfig = new Label();
            BConfig = new Button();
            TDisplay = new TextBox();
            ListPlugin = new ComboBox();
            toolTip1 = new ToolTip(components);
            TConfig = new TextBox();
            toolTip2 = new ToolTip(components);
            contextMenuStrip2.SuspendLayout();
            SuspendLayout();
            // 
            // THotkey
            // 
            THotkey.BackColor = SystemColors.Window;
            // Mono gives a text box its own edit menu, which would stand before this one.
            THotkey.ContextMenu = null;
            THotkey.ContextMenuStrip = contextMenuStrip2;
            THotkey.Location = new Point(106, 3);
            THotkey.Name = "THotkey";
            THotkey.ReadOnly = true;
            THotkey.Size = new Size(140, 20);
            THotkey.TabIndex = 0;
            toolTip1.SetToolTip(THotkey, "Click here and press a key combination to assign.\r\nTo clear the hotkey, right click and select clear hotkey.");
            THotkey.KeyDown += THotkey_KeyDown;
            THotkey.KeyUp += THotkey_KeyUp;
            THotkey.Leave += THotkey_Leave;
            // 
            // contextMenuStrip2
            // 
            contextMenuStrip2.Items.AddRange(new ToolStripItem[] { menuAltBtn, menuHotkeyBtn });
            contextMenuStrip2.Name = "contextMenuStrip1";
            contextMenuStrip2.RenderMode = ToolStripRenderMode.System;
            contextMenuStrip2.ShowImageMargin = false;
            contextMenuStrip2.ShowItemToolTips = false;
            contextMenuStrip2.Size = new Size(152, 48);
            contextMenuStrip2.ItemClicked += contextMenuStrip2_ItemClicked;
            // 
            // menuAltBtn
            // 
            menuAltBtn.Name = "menuAltBtn";
            menuAltBtn.Size = new Size(151, 22);
            menuAltBtn.Text = "Alternative method";
            // 
            // menuHotkeyBtn
            // 
            menuHotkeyBtn.Name = "menuHotkeyBtn";
            menuHotkeyBtn.Size = new Size(151, 22);
            menuHotkeyBtn.Text = "Clear hotkey";
            // 
            // LHotkey
            // 
            LHotkey.BackColor = Color.WhiteSmoke;
            LHotkey.Location = new Point(4, 0);
            LHotkey.Name = "LHotkey";
            LHotkey.RightToLeft = RightToLeft.No;
            LHotkey.Size = new Size(100, 26);
            LHotkey.TabIndex = 100;
            LHotkey.Text = "Plugin:";
            LHotkey.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // LConfig
            // 
            LConfig.BackColor = Color.WhiteSmoke;
            LConfig.ForeColor = SystemColors.ControlText;
            LConfig.Location = new Point(254, 7);
            LConfig.Name = "LConfig";
            LConfig.Size = new Size(50, 15);
            LConfig.TabIndex = 99;
            LConfig.Text = "LConfig";
            LConfig.TextAlign = ContentAlignment.TopRight;
            // 
            // BConfig
            // 
            BConfig.BackColor = SystemColors.Control;
            BConfig.ImageAlign = ContentAlignment.MiddleRight;
            BConfig.Location = new Point(515, 2);
            BConfig.Name = "BConfig";
            BConfig.Size = new Size(60, 22);
            BConfig.TabIndex = 3;
            BConfig.Text = "Configure";
            BConfig.TextImageRelation = TextImageRelation.TextBeforeImage;
            BConfig.UseVisualStyleBackColor = true;
            // 
            // TDisplay
            // 
            TDisplay.Enabled = false;
            TDisplay.Location = new Point(308, 3);
            TDisplay.MaxLength = 65535;
            TDisplay.Name = "TDisplay";
            TDisplay.ReadOnly = true;
            TDisplay.Size = new Size(200, 20);
            TDisplay.TabIndex = 98;
            toolTip1.SetToolTip(TDisplay, "Text for on screen display when hotkey is pressed");
            // 
            // ListPlugin
            // 
            ListPlugin.DropDownStyle = ComboBoxStyle.DropDownList;
            ListPlugin.FormattingEnabled = true;
            ListPlugin.Items.AddRange(new object[] { "None" });
            ListPlugin.Location = new Point(306, 3);
            ListPlugin.Name = "ListPlugin";
            ListPlugin.Size = new Size(201, 21);
            ListPlugin.TabIndex = 2;
            toolTip1.SetToolTip(ListPlugin, "Select plugin to use in this slot and press the configure button");
            ListPlugin.Visible = false;
            ListPlugin.SelectedIndexChanged += ListPlugin_SelectedIndexChanged;
            // 
            // toolTip1
            // 
            toolTip1.AutomaticDelay = 300;
            toolTip1.AutoPopDelay = 3000;
            toolTip1.InitialDelay = 50;
            toolTip1.ReshowDelay = 10;
            toolTip1.ShowAlways = true;
            toolTip1.UseAnimation = false;
            toolTip1.UseFading = false;
            // 
            // TConfig
            // 
            TConfig.AllowDrop = true;
            TConfig.AutoCompleteMode = AutoCompleteMode.Suggest;
            TConfig.AutoCompleteSource = AutoCompleteSource.AllSystemSources;
            TConfig.Location = new Point(307, 3);
            TConfig.MaxLength = 65535;
            TConfig.Name = "TConfig";
            TConfig.Size = new Size(200, 20);
            TConfig.TabIndex = 96;
            toolTip1.SetToolTip(TConfig, "Hotkey configuration");
            TConfig.Visible = false;
            // 
            // toolTip2
            // 
            toolTip2.AutomaticDelay = 10;
            toolTip2.AutoPopDelay = 5000;
            toolTip2.InitialDelay = 10;
            toolTip2.ReshowDelay = 2;
            toolTip2.ToolTipIcon = ToolTipIcon.Info;
            toolTip2.ToolTipTitle = "Tip";
            // 
            // KeyControl
            // 
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            BackColor = Color.WhiteSmoke;
            BackgroundImageLayout = ImageLayout.None;
            CausesValidation = false;
            Controls.Add(LHotkey);
            Controls.Add(THotkey);
            Controls.Add(LConfig);
            Controls.Add(ListPlugin);
            Controls.Add(TConfig);
            Controls.Add(TDisplay);
            Controls.Add(BConfig);
            Margin = new Padding(0, 2, 6, 2);
            Name = "KeyControl";
            Size = new Size(578, 28);
            contextMenuStrip2.ResumeLayout(false);
            ResumeLayout(false);
            PerformLayout();

        }

        //definition
        internal ComboBox ListPlugin;
        private Label LHotkey;
        internal TextBox TDisplay;
        /// <summary>
        /// Always hidden, but its Lines are the stored config that GetData returns and the config
        /// dialogs edit.
        /// </summary>
        public TextBox TConfig;
        internal ToolTip toolTip1;
        internal TextBox THotkey;
        internal ToolTip toolTip2;

    }
}
