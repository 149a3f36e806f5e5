using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using Microsoft.Win32;

namespace ZenbeDex.HotkeyControl
{
    /// <summary>
    /// The hotkey slots and plugins of the settings file in the program folder, and the user's
    /// registry key.
    /// </summary>
    public static class Settings
    {
        /// <summary>
        /// The program folder, ending with the path separator.
        /// </summary>
        internal static string pathStr = AppDomain.CurrentDomain.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;

        internal static ArrayList hotkeyAL = new ArrayList();
        internal static ArrayList pluginAL = new ArrayList();

        /// <summary>
        /// Plugins created from this program rather than from plugins\, in upper case.
        /// </summary>
        internal static readonly List<string> internalPlugins = new List<string> { "OPEN", "KEYPRESS", "VOLUME", "BRIGHTNESS", "MEDIA", "WINDOW", "SHUTDOWN" };

        /// <summary>
        /// The licence state: nothing in the program sets another one than the evaluation.
        /// </summary>
        internal static Licence info = new Licence { strType = "NONE", strName = "" };

        private static RegistryKey userKey;

        /// <summary>
        /// HKEY_CURRENT_USER\Software\Hotkeycontrol, created for a new user. Mono keeps the
        /// registry in files and an open key never sees what another process wrote since, so the
        /// key is opened afresh on each use and the one given before is written and closed.
        /// </summary>
        internal static RegistryKey registryUser
        {
            get
            {
                if (userKey != null)
                {
                    userKey.Flush();
                    userKey.Close();
                }
                userKey = Registry.CurrentUser.OpenSubKey(@"Software\Hotkeycontrol", true);
                if (userKey == null)
                {
                    userKey = Registry.CurrentUser.CreateSubKey(@"Software\Hotkeycontrol");
                    Runner.newUserB = true;
                }
                return userKey;
            }
        }

        internal static string FileName
        {
            get { return Path.Combine(pathStr, "Settings.xml"); }
        }

        internal static void Load()
        {
            Store store;
            using (FileStream fs = new FileStream(FileName, FileMode.Open, FileAccess.Read))
                store = (Store)new XmlSerializer(typeof(Store)).Deserialize(fs);
            hotkeyAL = new ArrayList(store.hotkeys);
            pluginAL = new ArrayList(store.plugins);
        }

        internal static void Save()
        {
            Store store = new Store
            {
                hotkeys = (HotkeyStruct[])hotkeyAL.ToArray(typeof(HotkeyStruct)),
                plugins = (PluginStruct[])pluginAL.ToArray(typeof(PluginStruct))
            };
            using (FileStream fs = new FileStream(FileName, FileMode.Create, FileAccess.Write))
                new XmlSerializer(typeof(Store)).Serialize(fs, store);
        }

        [XmlRoot("settings")]
        public class Store
        {
            public HotkeyStruct[] hotkeys;
            public PluginStruct[] plugins;
        }

        public struct Licence
        {
            public string strType;
            public string strName;
        }
    }
}
