using System;

namespace ZenbeDex.HotkeyControl
{
    /// <summary>
    /// One hotkey slot of the settings file. hotkey is kept as the hotkey box stores it, e.g.
    /// "Ctrl + Alt + F5 (116)"; config holds the lines handed to the plugin's Display and Run.
    /// </summary>
    public struct HotkeyStruct
    {
        public string name;
        public string hotkey;
        public string plugin;
        public string[] config;
    }

    /// <summary>
    /// One plugin of the settings file with the parameters handed to its Load. It equals a string
    /// that is its plugin name, so Settings.pluginAL can be searched by name.
    /// </summary>
    public struct PluginStruct
    {
        public string plugin;
        public string[] param;

        public override bool Equals(object obj)
        {
            if (obj is string)
                return (string)obj == plugin;
            return obj is PluginStruct && ((PluginStruct)obj).plugin == plugin;
        }

        public override int GetHashCode()
        {
            return plugin == null ? 0 : plugin.GetHashCode();
        }
    }
}
