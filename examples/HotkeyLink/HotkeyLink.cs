using System;
using System.Drawing;
using System.Windows.Forms;

namespace ZenbeDex.HotkeyControl
{
    /// <summary>
    /// Example plugin: its hotkey runs another hotkey, named in the hotkey's config.
    /// </summary>
    public class HotkeyLink : IHCtrl
    {
        public void Load(string[] pluginParam)
        {

        }

        /// <summary>
        /// Asks for the name of the hotkey to run.
        /// </summary>
        public void ConfigPlugin(ref string[] hotkeyParam, ref string[] pluginParam)
        {
            Form dialog = new Form();
            TextBox name = new TextBox();
            Button ok = new Button();
            dialog.Text = "HotkeyLink - Hotkey to run";
            dialog.ClientSize = new Size(260, 64);
            dialog.FormBorderStyle = FormBorderStyle.FixedDialog;
            dialog.StartPosition = FormStartPosition.CenterScreen;
            name.SetBounds(8, 8, 244, 20);
            name.Text = hotkeyParam.Length > 0 ? hotkeyParam[0] : "";
            ok.SetBounds(177, 34, 75, 23);
            ok.Text = "OK";
            ok.DialogResult = DialogResult.OK;
            dialog.Controls.Add(name);
            dialog.Controls.Add(ok);
            dialog.AcceptButton = ok;
            if (dialog.ShowDialog() == DialogResult.OK && name.Text != "")
                hotkeyParam = new string[] { name.Text };
            dialog.Dispose();
        }

        /// <summary>
        /// The hotkey's name with its key combination, as Hotkeycontrol gives it.
        /// </summary>
        public string Display(string[] hotkeyParam)
        {
            return hotkeyParam[0] + " (" + PluginHelper.GetInformation(hotkeyParam[0]) + ")";
        }

        public void Run(string[] hotkeyParam)
        {
            PluginHelper.RunHotkey(hotkeyParam[0]);
        }

        public void UnLoad()
        {

        }
    }
}
