/*
 * Builds the label text once in the constructor from Settings.hotkeyAL, and the Load handler moves
 * the auto-sized borderless form into the corner.
 */
using System;
using System.Drawing;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace ZenbeDex.HotkeyControl
{
    /// <summary>
    /// The list of hotkeys that a left click on the tray icon shows at the bottom right of the
    /// working area: each slot that has a key combination, as the hotkey box shows it.
    /// </summary>
    public class HotkeyPanel : Form
    {
        private Label LHotkeys;

        public HotkeyPanel()
        {
            InitializeComponent();

            StringBuilder sb = new StringBuilder();
            foreach (HotkeyStruct hs in Settings.hotkeyAL)
            {
                // Only slots whose hotkey holds a "(code)" are listed, so a slot with no key
                // combination is skipped.
                if (Regex.IsMatch(hs.hotkey, @"\(\d+\)"))
                {
                    // E.g. "Ctrl + Alt + F5 (116)" for slot Copy yields "Copy:  Ctrl + Alt + F5".
                    sb.AppendLine(hs.name + ":  " + hs.hotkey.Split(new string[] { " (" }, StringSplitOptions.None)[0]);
                }
            }
            LHotkeys.Text = sb.ToString().TrimEnd();
        }

        private void HotkeyPanel_Load(object sender, EventArgs e)
        {
            Left = Screen.PrimaryScreen.WorkingArea.Right - Width;
            Top = Screen.PrimaryScreen.WorkingArea.Bottom - Height;
        }

        private void InitializeComponent()
        {
            LHotkeys = new Label();
            SuspendLayout();
            // 
            // LHotkeys
            // 
            LHotkeys.AutoSize = true;
            LHotkeys.Location = new Point(8, 8);
            LHotkeys.Name = "LHotkeys";
            LHotkeys.TabIndex = 0;
            // 
            // HotkeyPanel
            // 
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            AutoSize = true;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;
            BackColor = Color.WhiteSmoke;
            Controls.Add(LHotkeys);
            FormBorderStyle = FormBorderStyle.None;
            Name = "HotkeyPanel";
            Padding = new Padding(0, 0, 8, 8);
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.Manual;
            Text = "Hotkeycontrol - Hotkeys";
            TopMost = true;
            Load += HotkeyPanel_Load;
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
