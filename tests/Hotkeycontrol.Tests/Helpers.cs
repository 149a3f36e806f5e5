using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Xunit;
using ZenbeDex.HotkeyControl;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Hotkeycontrol.Tests
{
    internal static class Helpers
    {
        [DllImport("libX11.so.6")]
        private static extern IntPtr XOpenDisplay(IntPtr name);

        [DllImport("libX11.so.6")]
        private static extern int XSetInputFocus(IntPtr display, IntPtr window, int revertTo, IntPtr time);

        [DllImport("libX11.so.6")]
        private static extern int XFlush(IntPtr display);

        private static IntPtr display;

        /// <summary>
        /// Gives the X input focus to the window, as a window manager would on a click.
        /// </summary>
        internal static void FocusX(IWin32Window window)
        {
            if (display == IntPtr.Zero)
                display = XOpenDisplay(IntPtr.Zero);
            XSetInputFocus(display, window.Handle, 2, IntPtr.Zero);
            XFlush(display);
        }

        /// <summary>
        /// Handles window messages until the condition holds, for five seconds at most.
        /// </summary>
        internal static bool PumpUntil(Func<bool> done)
        {
            Stopwatch sw = Stopwatch.StartNew();
            while (!done() && sw.ElapsedMilliseconds < 5000)
            {
                Application.DoEvents();
                System.Threading.Thread.Sleep(20);
            }
            return done();
        }

        /// <summary>
        /// Calls a private method, such as an event handler as its control would.
        /// </summary>
        internal static object Call(object target, string method, params object[] args)
        {
            return target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).Invoke(target, args);
        }

        /// <summary>
        /// Puts the example plugin into the plugins folder; returns the folder.
        /// </summary>
        internal static string InstallExamplePlugin()
        {
            string plugins = Path.Combine(Settings.pathStr, "plugins");
            Directory.CreateDirectory(plugins);
            File.Copy(Path.Combine(Settings.pathStr, "HotkeyLink.dll"), Path.Combine(plugins, "HotkeyLink.dll"), true);
            return plugins;
        }
    }
}
