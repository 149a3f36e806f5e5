/*
 * Runs on the window that has the foreground at the moment Run is called, choosing the action by
 * the first config line. The other plugin methods do nothing, and Display gives no text.
 */
using System;
using System.Runtime.InteropServices;

namespace ZenbeDex.HotkeyControl
{
    /// <summary>
    /// Minimizes or maximizes the foreground window.
    /// </summary>
    public class Window : IHCtrl
    {
        private const int SW_MAXIMIZE = 3;
        private const int SW_MINIMIZE = 6;

        [DllImport("user32.dll")]
        private static extern IntPtr GetForegroundWindow();

        [DllImport("user32.dll")]
        private static extern bool ShowWindow(IntPtr hwnd, int nCmdShow);

        public void Load(string[] param)
        {

        }

        // No text, so that no overlay comes up and takes the foreground first.
        public string Display(string[] paramStr)
        {
            return "";
        }

        public void Run(string[] paramStr)
        {
            // Compares the first config line exactly, case included, so any other text does
            // nothing, and an empty config throws IndexOutOfRangeException.
            if (paramStr[0] == "Minimize window")
                ShowWindow(GetForegroundWindow(), SW_MINIMIZE);
            // Both tests are plain ifs, but the two texts differ, so at most one action runs.
            if (paramStr[0] == "Maximize window")
                ShowWindow(GetForegroundWindow(), SW_MAXIMIZE);
        }

        public void ConfigPlugin(ref string[] paramStr, ref string[] plugin)
        {

        }

        public void UnLoad()
        {

        }
    }
}
