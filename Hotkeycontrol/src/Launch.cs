using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Microsoft.Win32;

namespace ZenbeDex.HotkeyControl
{
    /// <summary>
    /// Start-up: checks the settings file, hands commands to a running instance or starts the
    /// tray program.
    /// </summary>
    public class Launch
    {
        [DllImport("user32.dll")]
        private static extern bool PostMessage(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam);

        /// <summary>
        /// The configuration window saves the settings file, so it must be writable by this user.
        /// </summary>
        internal void CheckPermission()
        {
            try
            {
                new FileStream(Settings.FileName, FileMode.Open, FileAccess.ReadWrite).Close();
            }
            catch (Exception ex)
            {
                MessageBox.Show("Hotkeycontrol cannot write its settings file:\n" + Settings.FileName + "\n\nPlease run Hotkeycontrol as a user who may change the program folder.\n\nActual error:\n" + ex.Message, "Hotkeycontrol error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                throw new ErrException(ex);
            }
        }

        /// <summary>
        /// A running instance (its window in the "Window" value) gets the first argument, or
        /// "ShowWindow", as its command: it reads the "Hotkey" value on message 0x209. Otherwise the
        /// tray program starts, unless the command was "unload".
        /// </summary>
        internal void StartProgram(string[] strParam)
        {
            try
            {
                Settings.Load();
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error occured while trying to load the program settings. This is most probably because the settings file might have been corrupted. Replace the settings file with the original one or uninstall and install Hotkeycontrol again.\n\nActual error:\n" + ex.Message, "Hotkeycontrol error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                throw new ErrException(ex);
            }

            string command = strParam.Length > 0 ? strParam[0] : "ShowWindow";
            RegistryKey key = Settings.registryUser;
            object window = key.GetValue("Window");
            if (window != null)
            {
                key.SetValue("Hotkey", command);
                key.Flush();
                // The post fails for a window left behind by an instance that ended abruptly.
                if (PostMessage(new IntPtr((int)window), 0x209, IntPtr.Zero, IntPtr.Zero))
                    return;
            }
            if (command.ToLowerInvariant() == "unload")
                return;

            new Runner();
            Application.Run();
        }
    }
}
