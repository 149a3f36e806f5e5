using System;

namespace ZenbeDex.HotkeyControl
{
    /// <summary>
    /// Class for providing the Hotkey retrieval and running methods to the plugin
    /// </summary>
    public class PluginHelper
    {
        public delegate void CallHandler(string HotkeyName);
        public delegate object InfoHandler(string InfoName);
        
        public static event InfoHandler RetrieveInformation;
        public static event CallHandler CallHotkey;

        public static void RunHotkey(string HotkeyName)
        {
            // With no handler attached to CallHotkey, this call throws NullReferenceException.
            CallHotkey(HotkeyName);
        }

        public static Object GetInformation(string InfoName)
        {
            // Throws when RetrieveInformation has no handler; with several handlers, only the last
            // one's return value comes back.
            return RetrieveInformation(InfoName);
        }

    }
}
