/*
 * Runs as a hidden, click-through tray window that loads the configured plugins, binds each
 * configured hotkey to its plugin, and runs that plugin's action when the key combination is
 * pressed. The constructor fills pluginHt from Settings.pluginAL, parses each hotkey string into a
 * row of keysArr and registers it, then starts KeyTimer. Presses reach ExecuteHotkey two ways:
 * WndProc receives registered-hotkey messages whose id is 4000 plus the row index, and every 50 ms
 * KeyTimer_Tick polls all 256 key states and matches them against keysArr. A hotkey queued by
 * name, through PluginHelper.CallHotkey or a registry value read in WndProc, also runs on a tick.
 * ExecuteHotkey shows the plugin's Display text, or a progress frame, as an overlay that SetBits
 * paints onto this layered form and the tick hides three seconds later.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;
using System.Diagnostics;
using System.Security.Principal;
using System.Security.Permissions;
using System.Text.RegularExpressions;
using System.Drawing;
using System.Drawing.Drawing2D;
using Microsoft.Win32;

using ZenbeDex.HotkeyControl.Properties;

namespace ZenbeDex.HotkeyControl
    {
    /// <summary>
    /// The form is never shown as a normal window; it exists for its handle, its tray icon and
    /// menu, and as the surface of the text and progress overlay.
    /// </summary>
    public class Runner : Form
        {
        /// <summary>
        /// Maps a plugin name from Settings.pluginAL to the loaded object, used through IHCtrl for
        /// Load, Display, Run and UnLoad. It is static and cleared in the constructor, so each new
        /// Runner starts empty; a plugin that failed to load is absent, which makes CreateHotkeys
        /// skip its hotkeys.
        /// </summary>
        internal static Hashtable pluginHt = new Hashtable();
        
        /// <summary>
        /// Text of the hotkey being parsed; CreateHotkeys expects the key code as digits in
        /// parentheses, e.g. "Ctrl + Alt + K (75)".
        /// </summary>
        private string hotkeyStr;
        /// <summary>
        /// The entry being loaded; it is a field so the catch blocks in LoadPlugins can name
        /// ps.plugin in their messages.
        /// </summary>
        private PluginStruct ps;
        /// <summary>
        /// Last hotkey entry read by ExecuteHotkey or CallHotkey.
        /// </summary>
        private HotkeyStruct hs;
        private string iconStr;
        /// <summary>
        /// param of the "Program" entry of Settings.pluginAL, read once in LoadProgram.
        /// </summary>
        private string[] programOption;
        
        // Hotkeycontrol virtual key objects
        private const int MOD_ALT = 0x1;
        /// <summary>
        /// RegisterHotKey takes the sum of these flags, e.g. Win + Ctrl gives 8 + 2 = 10.
        /// </summary>
        private const int MOD_CONTROL = 0x2;
        private const int MOD_SHIFT = 0x4;
        private const int MOD_WIN = 0x8;
        
        /// <summary>
        /// Both are OR-ed into the extended style in CreateParams.
        /// </summary>
        private const int WS_EX_LAYERED = 0x00080000;
        private const int WS_EX_TRANSPARENT = 0x00000020;
        private const int GWL_EXSTYLE = (-20);
        
        /// <summary>
        /// Indexes into kbdArr when checking the Shift, Alt and Ctrl flags of a row.
        /// </summary>
        private const int VK_SHIFT = 0x10;
        private const int VK_MENU = 0x12; // ALT
        private const int VK_CONTROL = 0x11;
        
        // display console objects
        private const int SW_SHOWNA = 8;

        private const Int32 SND_FILENAME = 0x00020000;
        private const Int32 SND_ASYNC = 0x0001;

        /// <summary>
        /// When true at load, a welcome balloon is shown once and the flag is cleared.
        /// </summary>
        internal static bool newUserB = false;

        /// <summary>
        /// A nonempty value makes the next tick show one frame of imgProgress; it must then parse
        /// as a whole number frame index, and DisplayOn clears it after drawing.
        /// </summary>
        internal static string showProgress = "";
        /// <summary>
        /// Read by DisplayOn as a vertical strip of 15 equal frames.
        /// </summary>
        public static Image imgProgress = null;
        
        /// <summary>
        /// Loaded when the class is first used, so a missing file fails the type initializer before
        /// any Runner exists.
        /// </summary>
        public static Image imgVol = Image.FromFile(Settings.pathStr + "v-meter.png");
        public static Image imgBri = Image.FromFile(Settings.pathStr + "b-meter.png");

        /// <summary>
        /// Static and created in the constructor after the plugins load; the tray icon's left click
        /// toggles it and ExecuteHotkey hides it before running an action.
        /// </summary>
        public static HotkeyPanel hotkeyPanel;

        /// <summary>
        /// One row per Settings.hotkeyAL index: columns 0 to 3 are the Win, Ctrl, Alt and Shift
        /// flags (0 or 1) and column 4 is the key code. A row stays all zero when its text has no
        /// "(n)" or its plugin is not loaded, and the unregister loops skip rows whose key code is
        /// 0.
        /// </summary>
        byte[,] keysArr = new byte[200,5];
        /// <summary>
        /// Latest GetAsyncKeyState result for every virtual key 0 to 255, refreshed at the start of
        /// each tick.
        /// </summary>
        int[] kbdArr = new int[256];
        
        /// <summary>
        /// Row index queued by CallHotkey for the next tick; -1 means nothing is queued.
        /// </summary>
        internal int hotkeyToExecute = -1;
        
        /// <summary>
        /// Both flags are static, so they carry over between Runner instances; CreateEvents resets
        /// them. disposed turns true at the end of closing and stops ExecuteHotkey from restarting
        /// the timer.
        /// </summary>
        static bool disposed = false;
        static bool dontExit = false;
        
        /// <summary>
        /// Time of the last accepted run; ExecuteHotkey ignores calls within 200 ms of it.
        /// </summary>
        DateTime executed = DateTime.Now;
        /// <summary>
        /// When the overlay is to be hidden; a value a year ahead means no hide is pending.
        /// </summary>
        DateTime displayed = DateTime.Now.AddYears(1);
        
        [DllImport("winmm.dll", EntryPoint = "mciSendStringA")]
        private static extern int mciSendString(string lpstrCommand, System.Text.StringBuilder lpstrReturnString, int uReturnLength, int hwndCallback);

        /// <summary>
        /// The handle is passed as an int, so every caller converts this.Handle with ToInt32.
        /// </summary>
        [DllImport("user32.dll")]
        private static extern int RegisterHotKey(int hwnd, int id, int fsModifiers, int vk);

        [DllImport("user32.dll")]
        private static extern int UnregisterHotKey(int hwnd, int id);
        
        [DllImport("user32.dll")]
        private static extern short GetAsyncKeyState(int vKey);

        [DllImport("user32.dll")]
        private static extern IntPtr GetDesktopWindow();

        [DllImport("user32.dll")]
        private static extern int GetDC(int hwnd);

        [DllImport("user32.dll", EntryPoint = "SetWindowLongA")]
        private static extern int SetWindowLong(int hwnd, int nIndex, int dwNewLong);

        [DllImport("user32.dll", EntryPoint = "GetWindowLongA")]
        private static extern int GetWindowLong(int hwnd, int nIndex);

        [DllImport("user32.dll")]
        private static extern int ShowWindow(int hwnd, int nCmdShow);

        [DllImport("winmm.dll", EntryPoint = "PlaySound")]
        public static extern Int32 PlaySoundA(String lpszName, Int32 hModule, Int32 dwFlags);

        [DllImport("user32.dll")]
        private static extern int GetForegroundWindow();
       
        [DllImport("user32.dll")]
        private static extern int SetForegroundWindow(int hwnd);

        [DllImport("user32.dll")]
        private static extern int FindWindowA(string lpClassName, string lpWindowName);

        /// <summary>
        /// Owns the timer, tray icon and menu so Dispose releases them together.
        /// </summary>
        private System.ComponentModel.IContainer components;

        /// <summary>
        /// Its Tag holds a bool pause flag that KeyTimer_Tick casts directly, so it must be set
        /// before the timer is enabled.
        /// </summary>
        private System.Windows.Forms.Timer KeyTimer;
        private System.Windows.Forms.NotifyIcon notifyIcon1;
        private System.Windows.Forms.ContextMenuStrip contextMenuStrip1;
        private ToolStripMenuItem menuShow;
        private ToolStripMenuItem menuDisableH;
        private ToolStripMenuItem menuAbout;
        private ToolStripSeparator toolStripSeparator1;
        private ToolStripMenuItem menuHelp;
        private ToolStripSeparator toolStripSeparator2;
        private ToolStripMenuItem menuQuit;
        /// <summary>
        /// The open About or registration window, or null; the About item reuses it rather than
        /// opening a second one.
        /// </summary>
        private Splash splash;

        /// <summary>
        /// Never shown itself; AutoSize makes it measure the text, and its Text and Font are drawn
        /// into the overlay bitmap.
        /// </summary>
        private Label label1;

        
        /// <summary>
        /// Loads in a fixed order: plugins before hotkeys, because CreateHotkeys registers only
        /// hotkeys whose plugin is in pluginHt, and LoadProgram last, because it enables KeyTimer.
        /// </summary>
        internal Runner()
            {
            try
                {
                pluginHt.Clear();
                InitializeComponent();

                // With UserPaint and AllPaintingInWmPaint set, painting is left to this form and
                // to SetBits.
                this.SetStyle(ControlStyles.AllPaintingInWmPaint, true);
                this.SetStyle(ControlStyles.UserPaint, true);
                this.UpdateStyles(); 

                base.TopMost = true;
                // The Hotkeycontrol1 icon marks the loading phase and is swapped back at the end;
                // ExecuteHotkey uses the same pair while an action runs.
                notifyIcon1.Icon = Resources.Hotkeycontrol1;
                Application.DoEvents();
                
                CreateEvents();
                Application.DoEvents();

                LoadPlugins();
                hotkeyPanel = new HotkeyPanel();
                
                Application.DoEvents();
                
                CreateHotkeys();                
                Application.DoEvents();

                LoadProgram();

                notifyIcon1.Icon = Resources.Hotkeycontrol;
                // Runs the text overlay path once with "." and then hides the form on the next
                // line.
                DisplayOn(".");
                Application.DoEvents();
                this.Visible = false;
                }
            catch (ErrException ex)
                {
                // A fatal load error closes the form before passing the error on to the caller.
                Close();
                throw ex;
                }
            }


        /// <summary>
        /// Resets the static flags a previous Runner may have left set, then subscribes to the
        /// PluginHelper events; Runner_FormClosing removes both handlers again.
        /// </summary>
        private void CreateEvents()
            {            
            disposed = false;
            dontExit = false;
            PluginHelper.CallHotkey += new PluginHelper.CallHandler(CallHotkey);
            PluginHelper.RetrieveInformation += new PluginHelper.InfoHandler(RetrieveInformation);
            }


        private void LoadProgram()
            {
            try
                {                                
                // Set before the timer starts, since a null Tag would fail the bool cast in
                // KeyTimer_Tick.
                KeyTimer.Tag = false;               

                // If no entry matches, IndexOf gives -1 and the indexer throws, which lands in the
                // catch below and aborts construction.
                programOption = ((PluginStruct)Settings.pluginAL[Settings.pluginAL.IndexOf("Program")]).param;

                Registration();
                // Raised while listening for hotkeys; both the close and the configure paths set
                // it back to Normal.
                Process.GetCurrentProcess().PriorityClass = ProcessPriorityClass.AboveNormal;

                // The window handle is kept under "Window" until Runner_FormClosing deletes it.
                Settings.registryUser.SetValue("Window", (Int32)this.Handle);
                KeyTimer.Enabled = true;                
                }
            catch (Exception ex)
                {                
                MessageBox.Show("Error occured while trying to load the program settings. This is most probably because the settings file might have been corrupted. Replace the settings file with the original one or uninstall and install Hotkeycontrol again.\n\nActual error:\n" + ex.Message, "Hotkeycontrol error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                throw new ErrException(ex);
                }
            }


        /// <summary>
        /// Builds the tray tooltip and About item text from the process bitness and the license
        /// type, then saves the tooltip in iconStr so ExecuteHotkey can restore it after showing
        /// "Executing action".
        /// </summary>
        private void Registration()
            {
            // IntPtr.Size is 4 only in a 32-bit process.
            if (IntPtr.Size != 4)
                notifyIcon1.Text = "Hotkeycontrol (64 bit)";
            else
                notifyIcon1.Text = "Hotkeycontrol";

            if (Settings.info.strType == "NONE")
                {
                notifyIcon1.Text += " - Evaluation version";
                menuAbout.Text = "Register Hotkeycontrol";
                }
            else
                {
                notifyIcon1.Text += "\nLicensed to: " + Settings.info.strName;
                menuAbout.Text = "About Hotkeycontrol";
                }

            iconStr = notifyIcon1.Text;
            }


        /// <summary>
        /// Creates and loads each plugin entry; a failure reading the list is fatal, while a
        /// failure for one plugin only warns and the loop moves on.
        /// </summary>
        private void LoadPlugins()
            {            
            for (int i = 0; i < Settings.pluginAL.Count; ++i)
                {
                try
                    {
                    ps = (PluginStruct)Settings.pluginAL[i];
                    }
                catch (Exception e)
                    {
                    MessageBox.Show("Error occured while trying to load plugin settings. This is most probably because the settings file might have been corrupted. Replace the settings file with the original one or uninstall and install Hotkeycontrol again.\n\nActual error:\n" + e.Message, "Hotkeycontrol error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    throw new ErrException(e);
                    }
                
                try
                    {                                        
                    // The "Program" entry holds program options and is not a plugin.
                    if (ps.plugin == "Program")
                        continue;
                    
                    System.Runtime.Remoting.ObjectHandle handle;
                    // Internal plugins are created from this assembly; the others come from
                    // plugins\<name>.dll. Both use the type name ZenbeDex.HotkeyControl.<name>.
                    if (!Settings.internalPlugins.Contains(ps.plugin.ToUpperInvariant()))
                        handle = Activator.CreateInstanceFrom(Settings.pathStr + "plugins\\" + ps.plugin + ".dll", "ZenbeDex.HotkeyControl." + ps.plugin);
                    else
                        handle = Activator.CreateInstance(null, "ZenbeDex.HotkeyControl." + ps.plugin);

                    // The object is added before Load runs, so an instance whose Load throws stays
                    // in pluginHt and its hotkeys still register. A duplicate name makes Add
                    // throw, which ends in the general warning below.
                    pluginHt.Add(ps.plugin, handle.Unwrap());
                    ((IHCtrl)pluginHt[ps.plugin]).Load(ps.param);
                    }
                catch (System.IO.FileNotFoundException ex)
                    {
                    MessageBox.Show("Could not find plugin: " + ps.plugin + ".\nThis plugin might have been removed while it was configured in a hotkey slot. To prevent this message, go to the Settings window and press save button, this will remove all the Hotkeys mapped to the plugin.\n\nActual error:\n" + ex.Message + "\n\nHotkeycontrol will continue to work properly but the hotkeys related to this plugin will not work.", "Hotkeycontrol error", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    }
                catch (Exception ex)
                    {
                    MessageBox.Show("Failed to load plugin: " + ps.plugin + ".\nThis is generally a plugin failure, either contact the plugin author or disable it from the settings window." +
                        "If this error is occuring for multiple plugins, it might indicate corruption of the settings file. Reinstall the program in such a case.\n\nActual error:\n" + ex.Message + "\n\nHotkeycontrol will continue to work properly but the hotkeys related to this plugin will not work.", "Hotkeycontrol error", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    }
                    
                }            
            }


        /// <summary>
        /// Fills one keysArr row per hotkey and registers it with id 4000 plus its index; any error
        /// here is fatal.
        /// </summary>
        private void CreateHotkeys()
            {
            try
                {      
                for (int i = 0; i < Settings.hotkeyAL.Count; ++i)
                    {
                    hotkeyStr = ((HotkeyStruct)Settings.hotkeyAL[i]).hotkey;
                    
                    // Rows are cleared first so a hotkey that is skipped leaves no values from an
                    // earlier pass.
                    keysArr[i, 0] = 0;
                    keysArr[i, 1] = 0;
                    keysArr[i, 2] = 0;
                    keysArr[i, 3] = 0;                    
                    keysArr[i, 4] = 0;
                    
                    if (Regex.IsMatch(hotkeyStr, @"\((\d+)\)") && pluginHt.Contains(((HotkeyStruct)Settings.hotkeyAL[i]).plugin))
                        {
                        // The number in parentheses is the key code; a value above 255 makes
                        // Convert.ToByte throw and ends in the catch below.
                        keysArr[i, 4] = Convert.ToByte(Regex.Match(hotkeyStr, @"\((\d+)\)").Groups[1].Value);

                        if (hotkeyStr.Contains("Win +"))
                            keysArr[i, 0] = 1;
                        if (hotkeyStr.Contains("Ctrl +"))
                            keysArr[i, 1] = 1;
                        if (hotkeyStr.Contains("Alt +"))
                            keysArr[i, 2] = 1;
                        if (hotkeyStr.Contains("Shift +"))
                            keysArr[i, 3] = 1;

                        // E.g. a row with Ctrl and Alt set gives 1 * 2 + 1 * 1 = 3 as the modifier
                        // sum.
                        RegisterHotKey(this.Handle.ToInt32(), 4000 + i, keysArr[i, 0] * MOD_WIN + keysArr[i, 1] * MOD_CONTROL + keysArr[i, 2] * MOD_ALT + keysArr[i, 3] * MOD_SHIFT, keysArr[i, 4]);
                        }               
                    }
                }
            catch (Exception ex)
                {                
                MessageBox.Show("Error occured while trying to register hotkeys. This is most probably because the settings file might have been corruptedReplace the settings file with the original one or reinstall Hotkeycontrol.\n\nActual error:\n" + ex.Message, "Hotkeycontrol error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                throw new ErrException(ex);
                }
            }


        /// <summary>
        /// Each tick hides an expired overlay, refreshes kbdArr, then either shows a pending
        /// progress frame, runs a queued hotkey, or scans for a pressed combination.
        /// </summary>
        private void KeyTimer_Tick(Object sender, EventArgs e)
            {
            if (displayed < DateTime.Now)
                {
                DisplayOff();
                }

            // Keys are read even while paused, so the states seen after resuming come from this
            // tick rather than from before the pause.
            for (int i = 0; i < 0x100; i++)
                {
                kbdArr[i] = GetAsyncKeyState(i);
                }       
     
            // A true Tag means monitoring is paused from the tray menu.
            if ((bool)KeyTimer.Tag)
                return;

            if (showProgress != "")
                {
                DisplayOn("");
                }
            
            // A hotkey queued by name runs on this tick, and the key scan is skipped until the
            // next one. One queued by a running action waits out that action's 200 ms window,
            // which would otherwise swallow it.
            if (hotkeyToExecute != -1)
                {
                if (DateTime.Now < executed.AddMilliseconds(200))
                    return;
                ExecuteHotkey(hotkeyToExecute);
                hotkeyToExecute = -1;
                return;
                }
                        
            for (int i = 0; i < Settings.hotkeyAL.Count; ++i)
                {                
                // The main key must read exactly -32767; modifiers are judged only as zero or
                // nonzero. 0x5b and 0x5c are both tested against the Win flag. Each flag must
                // match both ways, so a Ctrl + K row runs only if Ctrl is down and Win, Alt and
                // Shift are all up.
                if (kbdArr[keysArr[i, 4]] == -32767)
                    {
                    if ((keysArr[i, 0] == 0 && (kbdArr[0x5b] == 0 && kbdArr[0x5c] == 0)) || (keysArr[i, 0] == 1 && (kbdArr[0x5b] != 0 || kbdArr[0x5c] != 0)))
                        if ((keysArr[i, 1] == 0 && kbdArr[VK_CONTROL] == 0) || (keysArr[i, 1] == 1 && kbdArr[VK_CONTROL] != 0))
                            if ((keysArr[i, 2] == 0 && kbdArr[VK_MENU] == 0) || (keysArr[i, 2] == 1 && kbdArr[VK_MENU] != 0))
                                if ((keysArr[i, 3] == 0 && kbdArr[VK_SHIFT] == 0) || (keysArr[i, 3] == 1 && kbdArr[VK_SHIFT] != 0))
                                    { 
                                    // Stops the scan once the form has finished closing.
                                    if (disposed)
                                        return;
                                    ExecuteHotkey(i);
                                    }
                    }                
                }                
            }


        /// <summary>
        /// Runs row i through its plugin; returns true when the call was skipped by the 200 ms
        /// guard or the plugin threw, false otherwise.
        /// </summary>
        private bool ExecuteHotkey(int i)
            {
            // Both detection paths lead here, so a second call within 200 ms, e.g. at 150 ms,
            // returns without running the action again.
            if (DateTime.Now < executed.AddMilliseconds(200))
                return true;

            executed = System.DateTime.Now;

            // Index 500 (id 4500 in WndProc) opens the configuration window instead of a plugin.
            if (i == 500)
                {
                contextMenuStrip1_ItemClicked(null, new ToolStripItemClickedEventArgs(menuShow));
                return false;
                }

            // The timer is stopped so no tick runs while the plugin's action is in progress; the
            // finally block restarts it.
            KeyTimer.Stop();        
            try
                {
                if (hotkeyPanel.Visible)
                    hotkeyPanel.Hide();

                notifyIcon1.Text = "Hotkeycontrol - Executing action";
                notifyIcon1.Icon = Resources.Hotkeycontrol1;

                hs = (HotkeyStruct)Settings.hotkeyAL[i];
                // Display is called before Run, so the overlay text appears before the action
                // starts; an empty result shows no text. A plugin that did not load, or whose
                // Display throws, is reported as Run's errors are.
                DisplayOn(((IHCtrl)pluginHt[hs.plugin]).Display(hs.config));

                ((IHCtrl)pluginHt[hs.plugin]).Run(hs.config);                
                }
            catch (Exception ex)
                {
                MessageBox.Show(this, "Error occured while running hotkey:" + ((HotkeyStruct)Settings.hotkeyAL[i]).name + ".\nPlease contact the author of plugin:" + ((HotkeyStruct)Settings.hotkeyAL[i]).plugin + ".\n\nActual error:\n" + ex.Message + "\nThis is a plugin error, Hotkeycontrol will continue running.", "Hotkeycontrol error", MessageBoxButtons.OK, MessageBoxIcon.Warning);                
                return true;
                }
            finally
                {
                // After closing has set disposed, the timer and tray icon are left alone.
                if (!disposed)
                    {
                    KeyTimer.Start();
                    notifyIcon1.Icon = Resources.Hotkeycontrol;
                    notifyIcon1.Text = iconStr;
                    }                
                }

            return false;
            }


        /// <summary>
        /// Shows the overlay for a nonempty strText, a progress frame when showProgress is set, or
        /// both, and then moves the form to the bottom centre of the working area. Each shown part
        /// pushes the hide time three seconds ahead.
        /// </summary>
        private void DisplayOn(string strText)
            {
            Bitmap newBitmap;

            if (strText != "")
                {
                label1.Text = strText;
                // label1 is AutoSize, so its size after setting Text fixes the overlay size that
                // CreateBitmapFromText draws into.
                this.Height = label1.Height;
                this.Width = label1.Width;

                displayed = DateTime.Now.AddSeconds(3);
                this.Visible = true;
                this.Refresh();

                SetBits(CreateBitmapFromText());
                }

            if (showProgress != "")
                {
                // Each frame is one fifteenth of the strip, e.g. a 300 px tall strip gives 20 px
                // frames.
                this.Height = imgProgress.Height / 15;
                this.Width = imgProgress.Width;
                this.Top = SystemInformation.WorkingArea.Bottom - this.Height;
                this.Left = (SystemInformation.WorkingArea.Left + SystemInformation.WorkingArea.Right - this.Width) / 2;
                Application.DoEvents();

                displayed = DateTime.Now.AddSeconds(3);
                this.Visible = true;
                this.Refresh();

                if (showProgress != "")
                    {
                    // The frame's top is index times frame height, e.g. "3" with a 300 px strip
                    // starts at y = 60. The temporary copy is disposed here, and SetBits disposes
                    // the clone.
                    using (Bitmap strip = new Bitmap(imgProgress))
                        newBitmap = strip.Clone(new RectangleF(0, Convert.ToInt64(Convert.ToInt64(showProgress) * imgProgress.Height / 15), imgProgress.Width, imgProgress.Height / 15), imgProgress.PixelFormat);
                    SetBits(newBitmap);
                    }
                showProgress = "";
                }

            // Centred horizontally, e.g. a working area from 0 to 1920 and a 400 px wide form give
            // Left = 760.
            this.Top = SystemInformation.WorkingArea.Bottom - this.Height;
            this.Left = (SystemInformation.WorkingArea.Left + SystemInformation.WorkingArea.Right - this.Width) / 2;
            Application.DoEvents(); 
            }


        /// <summary>
        /// Hides the overlay, pushes the hide time a year ahead so the tick stops calling this,
        /// then sets the process working set limits; a Win32Exception from that is ignored.
        /// </summary>
        private void DisplayOff()
            {
            this.Visible = false;
            displayed = DateTime.Now.AddYears(1);

            try
                {
                Process.GetCurrentProcess().MinWorkingSet = (IntPtr)50000;
                Process.GetCurrentProcess().MaxWorkingSet = (IntPtr)500000;
                }
            catch (Win32Exception)
                {
                //do nothing
                }
            }


        /// <summary>
        /// Finds the first hotkey whose name matches case-insensitively and queues its index for
        /// the next tick instead of running it here.
        /// </summary>
        private void CallHotkey(string hotkeyName)
            {
            for (int i = 0; i < Settings.hotkeyAL.Count; ++i)
                {                
                hs = (HotkeyStruct)Settings.hotkeyAL[i];
                if (hs.name.ToUpperInvariant() == hotkeyName.ToUpperInvariant())
                    {
                    hotkeyToExecute = i;
                    return;
                    }                
                }

            MessageBox.Show(this, "Could not find the feature:" + hotkeyName + "\nPlease check whether this hotkey feature is present in the configuration window.", "Hotkeycontrol error", MessageBoxButtons.OK, MessageBoxIcon.Warning);                
            }


        /// <summary>
        /// Answers PluginHelper.GetInformation: the key combination of the hotkey of that name,
        /// matched as CallHotkey matches names, or null.
        /// </summary>
        private object RetrieveInformation(string name)
            {
            // Splitting at " (" drops the key code, e.g. "Ctrl + K (75)" becomes "Ctrl + K".
            foreach (HotkeyStruct h in Settings.hotkeyAL)
                {
                if (h.name.ToUpperInvariant() == name.ToUpperInvariant())
                    return h.hotkey.Split(new string[] { " (" }, StringSplitOptions.None)[0];
                }
            return null;
            }


        /// <summary>
        /// Undoes what the constructor set up: event handlers, the "Window" value, the panel,
        /// loaded plugins and registered hotkeys.
        /// </summary>
        private void Runner_FormClosing(object sender, FormClosingEventArgs e)
            {            
            //Unregister the events
            PluginHelper.CallHotkey -= CallHotkey;
            PluginHelper.RetrieveInformation -= RetrieveInformation;
            // The handler removes itself, so a second close request on this instance does not
            // repeat the cleanup.
            FormClosing -= Runner_FormClosing;

            // Passing false avoids an exception when the value is already gone.
            Settings.registryUser.DeleteValue("Window", false);
            Settings.registryUser.Flush();

            hotkeyPanel.Close();

            IDictionaryEnumerator plEnumerator = pluginHt.GetEnumerator();
            while (plEnumerator.MoveNext())
                ((IHCtrl)plEnumerator.Value).UnLoad();

            // Only rows with a key code were registered, so only those ids are released.
            for (int i = 0; i < Settings.hotkeyAL.Count; ++i)
                {
                if (keysArr[i,4] != 0)
                    UnregisterHotKey(this.Handle.ToInt32(), 4000 + i);
                }
            // Id 4500 is released only when the tray icon is hidden, which the configure path does
            // before closing.
            if (notifyIcon1.Visible == false)
                UnregisterHotKey(this.Handle.ToInt32(), 4500);

            Process.GetCurrentProcess().PriorityClass = ProcessPriorityClass.Normal;

            if (splash != null)
                splash.Close();

            // When the configuration window exists and the last two bytes of the executable file
            // both equal 0x64, that window's quit handler runs as well.
            if (Configure.configFrm != null)
                {
                FileStream fs = new FileStream(Application.ExecutablePath, FileMode.Open, FileAccess.Read);
                fs.Seek(-2, SeekOrigin.End);
                if (fs.ReadByte() == 0x64 && fs.ReadByte() == 0x64)
                    {
                    Configure.configFrm.BtnQuit_Click(null, new EventArgs());
                    }      
                fs.Close();
                }

            // Hidden here, as Mono's NotifyIcon otherwise stays in the tray until its finalizer,
            // which can hang the exit.
            notifyIcon1.Visible = false;

            // Set last; ExecuteHotkey and KeyTimer_Tick check it to stop acting on a closed form.
            disposed = true;
            }


        /// <summary>
        /// Handles each tray menu item; ExecuteHotkey and WndProc also call it directly with a
        /// synthetic event to open configuration or quit.
        /// </summary>
        private void contextMenuStrip1_ItemClicked(object sender, ToolStripItemClickedEventArgs e)
            {
            if (e.ClickedItem.Equals(menuHelp))
                {
                try
                    {
                    // If the App Paths key is missing, OpenSubKey returns null and GetValue throws
                    // NullReferenceException, so the manual is then opened through the shell
                    // instead.
                    string str = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\AcroRd32.exe").GetValue("", "").ToString();
                    Process.Start(str, "/A \"page=1\" \"" + Settings.pathStr + "manual.pdf\"");
                    }
                catch (NullReferenceException)
                    {
                    Process.Start(Settings.pathStr + "manual.pdf");
                    }
                catch (Exception)
                    {
                    MessageBox.Show("Help file could not be displayed. Please make sure you have Adobe acrobat reader 7.0 or later installed on your machine.", "Hotkeycontrol", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    }
                }

            if (e.ClickedItem.Equals(menuShow))
                {
                // Hands over to the configuration window: priority back to Normal, tray icon
                // hidden, hotkeys released, and this form closed in finally.
                Process.GetCurrentProcess().PriorityClass = ProcessPriorityClass.Normal;
                notifyIcon1.Visible = false;                
                this.contextMenuStrip1.Hide();
                                
                try
                    {                   
                    Application.DoEvents();
                    for (int i = 0; i < Settings.hotkeyAL.Count; ++i)
                        {
                        if (keysArr[i,4] != 0)
                            UnregisterHotKey(this.Handle.ToInt32(), 4000 + i);
                        }

                    new Configure().Show();
                    // Set only after the Configure window is shown, so if its constructor throws
                    // something other than ErrException, closing this form still exits the
                    // application.
                    dontExit = true;
                    Application.DoEvents();
                    }
                catch (ErrException)
                    {
                    Application.Exit();                    
                    }
                finally
                    {
                    this.Close();
                    }
                return;
                }

            if (e.ClickedItem.Equals(menuDisableH))
                {
                // Tag becomes the negation of the item's current Checked state, and the same state
                // decides whether each registered id is released or registered again from keysArr.
                KeyTimer.Tag = !menuDisableH.Checked;
                for (int i = 0; i < Settings.hotkeyAL.Count; ++i)
                    {
                    if (menuDisableH.Checked == false)
                        {
                        if (keysArr[i, 4] != 0)
                            UnregisterHotKey(this.Handle.ToInt32(), 4000 + i);
                        }
                    else
                        {
                        if (keysArr[i, 4] != 0)
                            RegisterHotKey(this.Handle.ToInt32(), 4000 + i, keysArr[i, 0] * MOD_WIN + keysArr[i, 1] * MOD_CONTROL + keysArr[i, 2] * MOD_ALT + keysArr[i, 3] * MOD_SHIFT, keysArr[i, 4]);
                        }
                    }
                }
            
            if (e.ClickedItem.Equals(menuAbout))
                {
                // Only one About window exists at a time; a later click brings the existing one
                // forward.
                if (splash == null)
                    {
                    splash = new Splash(true);
                    splash.ShowInTaskbar = true;
                    splash.Show();
                    splash.FormClosed += new FormClosedEventHandler(splash_FormClosed);
                    }
                else
                    {
                    splash.BringToFront();
                    }
                }

            if (e.ClickedItem.Equals(menuQuit))
                {
                this.Close();
                }
            }


        /// <summary>
        /// A No result from the splash closes this form; otherwise the tooltip and About text are
        /// rebuilt if a license type is now set.
        /// </summary>
        void splash_FormClosed(object sender, FormClosedEventArgs e)
            {
            if (((Splash)sender).DialogResult == DialogResult.No)
                {
                ((Splash)sender).Dispose();
                splash = null;
                this.Close();
                return;
                }

            ((Splash)sender).Dispose();
            splash = null;
            if (Settings.info.strType != "NONE")
                Registration();
            }

        private void Runner_Load(object sender, EventArgs e)
            {
            if (newUserB)
                {
                notifyIcon1.ShowBalloonTip(10000, "Welcome " + SystemInformation.UserName, "Click the tray icon to view the default hotkeys.\nRight-click the tray icon to configure hotkeys.", ToolTipIcon.Info);
                newUserB = false;
                }
            }
        

        /// <summary>
        /// Message 0x209 runs a command stored in the "Hotkey" registry value: "ShowWindow" opens
        /// configuration, "unload" in any case quits, and any other text is treated as a hotkey
        /// name for CallHotkey.
        /// </summary>
        protected override void WndProc(ref Message m)
            {
            if (m.Msg == 0x209)
                {
                if (((string)Settings.registryUser.GetValue("Hotkey")) != "ShowWindow")
                    {
                    if (((string)Settings.registryUser.GetValue("Hotkey")).ToLowerInvariant() == "unload")
                        {
                        contextMenuStrip1_ItemClicked(null, new ToolStripItemClickedEventArgs(menuQuit));
                        }
                    else
                        CallHotkey(Settings.registryUser.GetValue("Hotkey").ToString());
                    }
                else
                    {
                    contextMenuStrip1_ItemClicked(null, new ToolStripItemClickedEventArgs(menuShow));
                    }
                // The value is removed after use so the same command does not run again on the
                // next such message.
                Settings.registryUser.DeleteValue("Hotkey");
                Settings.registryUser.Flush();
                }

            // WParam carries the id given to RegisterHotKey, e.g. 4003 runs row 3 and 4500 gives
            // 500, the configure case in ExecuteHotkey.
            if (m.Msg == 0x312)
                {                
                ExecuteHotkey(m.WParam.ToInt32() - 4000);
                return;
                }

            try
                {
                // Exceptions from default message handling are swallowed so they cannot end the
                // message loop.
                base.WndProc(ref m);
                }
            catch (Exception) 
                {
                }
            }

     
        /// <summary>
        /// Ends the application unless the configure path set dontExit to keep it running with its
        /// new window.
        /// </summary>
        private void Runner_FormClosed(object sender, FormClosedEventArgs e)
            {
            if (!dontExit)
                Application.Exit ();
            }

     
        /// <summary>
        /// A left click toggles the hotkey panel; a right click is left to the context menu.
        /// </summary>
        public void notifyIcon1_MouseClick(object sender, MouseEventArgs e)
            {
            if (e.Button == MouseButtons.Left)
                {
                if (hotkeyPanel.Visible == true)
                    hotkeyPanel.Hide();
                else
                    hotkeyPanel.Show();
                }
            }


        /// <summary>
        /// Paints bitmap onto this layered window at its current Left and Top with per-pixel alpha.
        /// It takes ownership of bitmap and disposes it, so callers must not use it afterwards.
        /// </summary>
        public void SetBits(Bitmap bitmap)
            {
            #region P/Invokes

            IntPtr oldBits = IntPtr.Zero;
            IntPtr screenDC = Win32.GetDC(IntPtr.Zero);
            IntPtr hBitmap = IntPtr.Zero;
            IntPtr memDc = Win32.CreateCompatibleDC(screenDC);

            try
                {
                Win32.Point topLoc = new Win32.Point(this.Left, this.Top);
                Win32.Size bitMapSize = new Win32.Size(bitmap.Width, bitmap.Height);
                Win32.BLENDFUNCTION blendFunc = new Win32.BLENDFUNCTION();
                Win32.Point srcLoc = new Win32.Point(0, 0);

                // The background colour passed is fully transparent, keeping the bitmap's own
                // alpha.
                hBitmap = bitmap.GetHbitmap(Color.FromArgb(0));
                oldBits = Win32.SelectObject(memDc, hBitmap);

                blendFunc.BlendOp = Win32.AC_SRC_OVER;
                // Constant alpha 255 with AC_SRC_ALPHA makes the bitmap's own alpha channel alone
                // decide transparency.
                blendFunc.SourceConstantAlpha = 255;
                blendFunc.AlphaFormat = Win32.AC_SRC_ALPHA;
                blendFunc.BlendFlags = 0;

                Win32.UpdateLayeredWindow(this.Handle, screenDC, ref topLoc, ref bitMapSize, memDc, ref srcLoc, 0, ref blendFunc, Win32.ULW_ALPHA);
                }
            finally
                {
                // The old object is selected back before the bitmap is deleted, and both device
                // contexts are released whether or not the update succeeded.
                if (hBitmap != IntPtr.Zero)
                    {
                    Win32.SelectObject(memDc, oldBits);
                    Win32.DeleteObject(hBitmap);
                    }

                Win32.ReleaseDC(IntPtr.Zero, screenDC);
                Win32.DeleteDC(memDc);

                bitmap.Dispose();
                }

            // Reasserted after each update so the overlay stays above other windows.
            base.TopMost = true;
            #endregion
            }

        /// <summary>
        /// Draws label1's text in black onto a new bitmap the size of the form; pixels left undrawn
        /// stay transparent, so only the text shows. The caller passes the result to SetBits, which
        /// disposes it.
        /// </summary>
        private Bitmap CreateBitmapFromText()
            {
            Bitmap outgoing = new Bitmap(this.Width, this.Height);
            using (Graphics g = Graphics.FromImage(outgoing))
            using (SolidBrush brush = new SolidBrush(Color.Black))
                {
                g.SmoothingMode = SmoothingMode.HighQuality;
                g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;

                g.DrawString(label1.Text, label1.Font, brush, 0, 0, StringFormat.GenericDefault);
                g.Flush();
                }

            return outgoing;
            }


        /// <summary>
        /// The layered style is what UpdateLayeredWindow in SetBits needs, and with the transparent
        /// style mouse input passes through the overlay.
        /// </summary>
        protected override CreateParams CreateParams
            {
            get
                {
                CreateParams cp = base.CreateParams;
                cp.ExStyle |= (WS_EX_LAYERED | WS_EX_TRANSPARENT);
                return cp;
                }
            }

        /// <summary>
        /// Releases the timer, tray icon and menu owned by components along with the form.
        /// </summary>
        protected override void Dispose(bool disposing) 
            {            
            if (disposing && (components != null)) 
                components.Dispose();
            
            base.Dispose(disposing);
            }


        /// <summary>
        /// Builds the tray icon with its seven-item menu, the 50 ms KeyTimer, the hidden measuring
        /// label, and a borderless topmost form kept off the taskbar, and wires the timer, menu,
        /// click, load and close handlers.
        /// </summary>
        private void InitializeComponent()
            {
            this.components = new System.ComponentModel.Container();
            this.KeyTimer = new System.Windows.Forms.Timer(this.components);
            this.notifyIcon1 = new System.Windows.Forms.NotifyIcon(this.components);
            this.contextMenuStrip1 = new ContextMenuStrip(this.components);
            this.menuShow = new ToolStripMenuItem();
            this.toolStripSeparator1 = new ToolStripSeparator();
            this.menuDisableH = new ToolStripMenuItem();
            this.menuAbout = new ToolStripMenuItem();
            this.menuHelp = new ToolStripMenuItem();
            this.toolStripSeparator2 = new ToolStripSeparator();
            this.menuQuit = new ToolStripMenuItem();
            this.label1 = new Label();

            this.contextMenuStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // KeyTimer
            // 
            this.KeyTimer.Interval = 50;
            this.KeyTimer.Tick += new System.EventHandler(this.KeyTimer_Tick);
            // 
            // notifyIcon1
            // 
            this.notifyIcon1.ContextMenuStrip = this.contextMenuStrip1;
            this.notifyIcon1.Text = "Hotkeycontrol";
            this.notifyIcon1.Visible = true;
            this.notifyIcon1.MouseClick += new MouseEventHandler(notifyIcon1_MouseClick);
            // 
            // contextMenuStrip1
            // 
            this.contextMenuStrip1.Items.AddRange(new ToolStripItem[] {
                                                                      this.menuShow,
                                                                      this.toolStripSeparator1,
                                                                      this.menuDisableH,
                                                                      this.menuAbout,
                                                                      this.menuHelp,
                                                                      this.toolStripSeparator2,
                                                                      this.menuQuit});
            this.contextMenuStrip1.Name = "contextMenuStrip1";
            this.contextMenuStrip1.RenderMode = System.Windows.Forms.ToolStripRenderMode.Professional;
            this.contextMenuStrip1.ShowCheckMargin = true;
            this.contextMenuStrip1.ShowImageMargin = false;
            this.contextMenuStrip1.ShowItemToolTips = false;
            this.contextMenuStrip1.Size = new System.Drawing.Size(208, 126);
            this.contextMenuStrip1.ItemClicked += new ToolStripItemClickedEventHandler(this.contextMenuStrip1_ItemClicked);
            // 
            // menuShow
            // 
            this.menuShow.DisplayStyle = ToolStripItemDisplayStyle.Text;
            this.menuShow.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte) (0)));
            this.menuShow.Name = "menuShow";
            this.menuShow.Size = new System.Drawing.Size(207, 22);
            this.menuShow.Text = "Configure Hotkeys";
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(204, 6);
            // 
            // menuDisableH
            // 
            this.menuDisableH.CheckOnClick = true;
            this.menuDisableH.Name = "menuDisableH";
            this.menuDisableH.Size = new System.Drawing.Size(207, 22);
            this.menuDisableH.Text = "Pause hotkey monitoring";
            // 
            // menuAbout
            // 
            this.menuAbout.Name = "menuAbout";
            this.menuAbout.Size = new System.Drawing.Size(207, 22);
            this.menuAbout.Text = "About Hotkeycontrol";
            // 
            // menuHelp
            // 
            this.menuHelp.Name = "menuHelp";
            this.menuHelp.Size = new System.Drawing.Size(207, 22);
            this.menuHelp.Text = "Display help";
            
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new System.Drawing.Size(204, 6);
            // 
            // menuQuit
            // 
            this.menuQuit.Name = "menuQuit";
            this.menuQuit.Size = new System.Drawing.Size(207, 22);
            this.menuQuit.Text = "Quit Hotkeycontrol";

            // 
            // label1
            //
            this.label1.AutoSize = true;
            this.label1.Font = new System.Drawing.Font("Rationale", 24F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte) (0)));
            this.label1.ForeColor = System.Drawing.Color.Maroon;
            this.label1.Location = new System.Drawing.Point(0, 0);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(27, 44);
            this.label1.TabIndex = 1;
            this.label1.Text = ".";
            this.label1.Visible = false;

            // 
            // Runner
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.Control;
            this.ClientSize = new System.Drawing.Size(47, 57);
            this.Controls.Add(this.label1);
            this.DoubleBuffered = true;
            this.FormBorderStyle = FormBorderStyle.None;
            this.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.Name = "Runner";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "Hotkeycontrol - Runner";
            this.TopMost = true;
            this.FormClosing += new FormClosingEventHandler(this.Runner_FormClosing);
            this.FormClosed += new FormClosedEventHandler(this.Runner_FormClosed);
            this.Load += new EventHandler(this.Runner_Load);
            this.contextMenuStrip1.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

            }
        
        #region Win32

        /// <summary>
        /// Four ints in the Win32 RECT order: Left, Top, Right, Bottom.
        /// </summary>
        private struct RECT
            {
            internal int Left;
            internal int Top;
            internal int Right;
            internal int Bottom; 
            }

        #endregion
        }
    }
