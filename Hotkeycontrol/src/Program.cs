using System;
using System.Diagnostics;
using System.Windows.Forms;

namespace ZenbeDex.HotkeyControl
{
    public class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        public static void Main(string[] strParam)
        {
            try
            {
                // Raised priority lets hotkeys be handled promptly while other programs are busy.
                Process.GetCurrentProcess().PriorityClass = ProcessPriorityClass.AboveNormal;
                Launch launch = new Launch();
                launch.CheckPermission();
                launch.StartProgram(strParam);
            }
            catch (ErrException)
            {
                //tell the app to exit, could be at startup time
                Application.Exit();
            }
        }
    }
}
