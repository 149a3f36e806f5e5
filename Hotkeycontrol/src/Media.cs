/*
 * Run maps the first config line to a virtual-key code and sends one press and release of it. The
 * other members do nothing, and Display shows that line unchanged.
 */
using System;
using System.Runtime.InteropServices;

namespace ZenbeDex.HotkeyControl
{
    /// <summary>
    /// Presses a media key: Play/Pause, Stop, Next track or Previous track.
    /// </summary>
    public class Media : IHCtrl
    {
        private const int KEYEVENTF_KEYUP = 0x2;

        [DllImport("user32.dll")]
        private static extern void keybd_event(byte bVk, byte bScan, int dwFlags, IntPtr dwExtraInfo);

        public void Load(string[] param)
        {

        }

        public string Display(string[] paramStr)
        {
            return paramStr[0];
        }

        public void Run(string[] paramStr)
        {
            byte vk = 0;
            if (paramStr[0] == "Play/Pause")
                vk = 0xB3;
            if (paramStr[0] == "Stop")
                vk = 0xB2;
            if (paramStr[0] == "Next track")
                vk = 0xB0;
            if (paramStr[0] == "Previous track")
                vk = 0xB1;
            // Text matching none of the four names leaves vk at 0, so nothing is sent.
            if (vk == 0)
                return;
            // A key-down followed by a key-up with KEYEVENTF_KEYUP makes one full press.
            keybd_event(vk, 0, 0, IntPtr.Zero);
            keybd_event(vk, 0, KEYEVENTF_KEYUP, IntPtr.Zero);
        }

        public void ConfigPlugin(ref string[] paramStr, ref string[] plugin)
        {

        }

        public void UnLoad()
        {

        }
    }
}
