/*
 * ConfigPlugin lets the user pick a file and stores its full path as the only config line. Display
 * shows its file name and Run starts it.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;

namespace ZenbeDex.HotkeyControl
{
    /// <summary>
    /// Opens a file through the shell. Config line 0 is the file's path.
    /// </summary>
    public class Open : IHCtrl
    {
        public void Load(string[] param)
        {

        }

        public void ConfigPlugin(ref string[] paramStr, ref string[] plugin)
        {
            OpenFileDialog ofd = new OpenFileDialog();
            ofd.Title = "Hotkeycontrol - Select the file to open";
            // An existing path opens the dialog at that file; an empty array or an empty first
            // line keeps the dialog's defaults.
            if (paramStr.Length > 0 && paramStr[0] != "")
            {
                ofd.InitialDirectory = Path.GetDirectoryName(paramStr[0]);
                ofd.FileName = Path.GetFileName(paramStr[0]);
            }
            if (ofd.ShowDialog() == DialogResult.OK)
            {
                // Cancel leaves paramStr unchanged.
                paramStr = new string[] { ofd.FileName };
            }
            ofd.Dispose();
        }

        public string Display(string[] paramStr)
        {
            // With no config lines, Display shows an empty string.
            return paramStr.Length > 0 ? Path.GetFileName(paramStr[0]) : "";
        }

        public void Run(string[] paramStr)
        {
            Process.Start(paramStr[0]);
        }

        public void UnLoad()
        {

        }
    }
}
