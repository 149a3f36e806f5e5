using System.Drawing;

namespace ZenbeDex.HotkeyControl.Properties
{
    /// <summary>
    /// The tray icons embedded in the program: Hotkeycontrol while idle, Hotkeycontrol1 while an
    /// action runs.
    /// </summary>
    internal static class Resources
    {
        internal static readonly Icon Hotkeycontrol = LoadIcon("Hotkeycontrol.ico");
        internal static readonly Icon Hotkeycontrol1 = LoadIcon("Hotkeycontrol1.ico");

        private static Icon LoadIcon(string name)
        {
            return new Icon(typeof(Resources).Assembly.GetManifestResourceStream("ZenbeDex.HotkeyControl.Resources." + name));
        }
    }
}
