/*
 * Run turns the first config line into an ExitWindowsEx flag and, on NT-based systems, enables the
 * shutdown privilege in the process token. It then asks Windows to end the session; text matching
 * none of the three names does nothing. The other members are empty, and Display shows the line
 * unchanged.
 */
using System;
using System.Runtime.InteropServices;

namespace ZenbeDex.HotkeyControl
{
    /// <summary>
    /// Shuts down, restarts or logs off the computer.
    /// </summary>
    public class Shutdown : IHCtrl
    {
        private const uint EWX_LOGOFF = 0x0;
        private const uint EWX_SHUTDOWN = 0x1;
        private const uint EWX_REBOOT = 0x2;
        private const int TOKEN_ADJUST_PRIVILEGES = 0x20;
        private const int TOKEN_QUERY = 0x8;
        private const int SE_PRIVILEGE_ENABLED = 0x2;

        /// <summary>
        /// Laid out as TOKEN_PRIVILEGES with a single entry: a count, then one LUID and its
        /// attributes, packed without padding.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        private struct TokPriv1Luid
        {
            public int Count;
            public long Luid;
            public int Attr;
        }

        [DllImport("user32.dll")]
        private static extern bool ExitWindowsEx(uint uFlags, uint dwReason);

        [DllImport("kernel32.dll")]
        private static extern IntPtr GetCurrentProcess();

        [DllImport("advapi32.dll")]
        private static extern bool OpenProcessToken(IntPtr hProcess, int desiredAccess, out IntPtr hToken);

        [DllImport("advapi32.dll", CharSet = CharSet.Auto)]
        private static extern bool LookupPrivilegeValue(string lpSystemName, string lpName, out long lpLuid);

        [DllImport("advapi32.dll")]
        private static extern bool AdjustTokenPrivileges(IntPtr hToken, bool disableAll, ref TokPriv1Luid newState, int len, IntPtr prevState, IntPtr relen);

        public void Load(string[] param)
        {

        }

        public string Display(string[] paramStr)
        {
            return paramStr[0];
        }

        public void Run(string[] paramStr)
        {
            uint flags;
            if (paramStr[0] == "Shutdown")
                flags = EWX_SHUTDOWN;
            else if (paramStr[0] == "Restart")
                flags = EWX_REBOOT;
            else if (paramStr[0] == "Log off")
                flags = EWX_LOGOFF;
            else
                return;

            // Windows lets a process shut down or restart only with the shutdown privilege.
            if (Environment.OSVersion.Platform == PlatformID.Win32NT)
            {
                IntPtr token;
                // Count 1 with SE_PRIVILEGE_ENABLED asks to turn on just the one privilege whose
                // LUID is filled in below.
                TokPriv1Luid tp = new TokPriv1Luid { Count = 1, Attr = SE_PRIVILEGE_ENABLED };
                OpenProcessToken(GetCurrentProcess(), TOKEN_ADJUST_PRIVILEGES | TOKEN_QUERY, out token);
                LookupPrivilegeValue(null, "SeShutdownPrivilege", out tp.Luid);
                // With disableAll false the other privileges stay as they are; a zero length with
                // null pointers asks for no copy of the previous state.
                AdjustTokenPrivileges(token, false, ref tp, 0, IntPtr.Zero, IntPtr.Zero);
            }
            // The privilege step above runs for Log off too, and the reason code passed is 0.
            ExitWindowsEx(flags, 0);
        }

        public void ConfigPlugin(ref string[] paramStr, ref string[] plugin)
        {

        }

        public void UnLoad()
        {

        }
    }
}
