/*
 * Fills the key list in the constructor and leaves reading the check boxes and THotkey to whoever
 * shows the dialog. OK and Cancel close it through their DialogResult.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace ZenbeDex.HotkeyControl
{
    /// <summary>
    /// Picks a key combination from check boxes and a list of every key as "Name (code)", for
    /// combinations that cannot be pressed in the hotkey box.
    /// </summary>
    public class KeyAlt : Form
    {
        internal CheckBox ChkWin;
        internal CheckBox ChkCtrl;
        internal CheckBox ChkAlt;
        internal CheckBox ChkShift;
        internal ComboBox THotkey;
        private Button BtnOK;
        private Button BtnCancel;

        public KeyAlt()
        {
            InitializeComponent();

            THotkey.Items.Add("- None -");
            // Each code from 1 to 255 that Keys names becomes an entry, e.g. 65 gives "A (65)". "-
            // None -" stays first and selected.
            for (int code = 1; code < 256; ++code)
            {
                if (Enum.IsDefined(typeof(Keys), code))
                {
                    THotkey.Items.Add((Keys)code + " (" + code + ")");
                }
            }
            THotkey.SelectedIndex = 0;
        }

        private void InitializeComponent()
        {
            ChkWin = new CheckBox();
            ChkCtrl = new CheckBox();
            ChkAlt = new CheckBox();
            ChkShift = new CheckBox();
            THotkey = new ComboBox();
            BtnOK = new Button();
            BtnCancel = new Button();
            SuspendLayout();
            // 
            // ChkWin
            // 
            ChkWin.Location = new Point(12, 12);
            ChkWin.Name = "ChkWin";
            ChkWin.Size = new Size(60, 20);
            ChkWin.TabIndex = 0;
            ChkWin.Text = "Win";
            // 
            // ChkCtrl
            // 
            ChkCtrl.Location = new Point(78, 12);
            ChkCtrl.Name = "ChkCtrl";
            ChkCtrl.Size = new Size(60, 20);
            ChkCtrl.TabIndex = 1;
            ChkCtrl.Text = "Ctrl";
            // 
            // ChkAlt
            // 
            ChkAlt.Location = new Point(144, 12);
            ChkAlt.Name = "ChkAlt";
            ChkAlt.Size = new Size(60, 20);
            ChkAlt.TabIndex = 2;
            ChkAlt.Text = "Alt";
            // 
            // ChkShift
            // 
            ChkShift.Location = new Point(210, 12);
            ChkShift.Name = "ChkShift";
            ChkShift.Size = new Size(60, 20);
            ChkShift.TabIndex = 3;
            ChkShift.Text = "Shift";
            // 
            // THotkey
            // 
            THotkey.DropDownStyle = ComboBoxStyle.DropDownList;
            THotkey.Location = new Point(12, 40);
            THotkey.MaxDropDownItems = 20;
            THotkey.Name = "THotkey";
            THotkey.Size = new Size(258, 21);
            THotkey.TabIndex = 4;
            // 
            // BtnOK
            // 
            BtnOK.DialogResult = DialogResult.OK;
            BtnOK.Location = new Point(114, 72);
            BtnOK.Name = "BtnOK";
            BtnOK.Size = new Size(75, 23);
            BtnOK.TabIndex = 5;
            BtnOK.Text = "OK";
            // 
            // BtnCancel
            // 
            BtnCancel.DialogResult = DialogResult.Cancel;
            BtnCancel.Location = new Point(195, 72);
            BtnCancel.Name = "BtnCancel";
            BtnCancel.Size = new Size(75, 23);
            BtnCancel.TabIndex = 6;
            BtnCancel.Text = "Cancel";
            // 
            // KeyAlt
            // 
            AcceptButton = BtnOK;
            CancelButton = BtnCancel;
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(282, 107);
            Controls.Add(ChkWin);
            Controls.Add(ChkCtrl);
            Controls.Add(ChkAlt);
            Controls.Add(ChkShift);
            Controls.Add(THotkey);
            Controls.Add(BtnOK);
            Controls.Add(BtnCancel);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "KeyAlt";
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterScreen;
            Text = "Hotkeycontrol - Alternative method";
            ResumeLayout(false);
        }
    }
}
