namespace ZenbeDex.HotkeyControl
{
    /// <summary>
    /// Interface used for HotKeyControl plugins
    /// </summary>
    public interface IHCtrl
    {
        /// <summary>
        /// Called when plugin is loaded.  Any initialization can be performed here.
        /// </summary>
        /// <param name="pluginParam">The saved parameters for this plugin defined previously in the ConfigPlugin method</param>
        void Load(string[] pluginParam);
        /// <summary>
        /// Both arrays are passed by ref, so the plugin may replace either one outright and the
        /// caller sees the new arrays. The pluginParam produced here is what Load later receives,
        /// and hotkeyParam is what Display and Run receive for that hotkey.
        /// </summary>
        void ConfigPlugin(ref string[] hotkeyParam, ref string[] pluginParam);
        /// <summary>
        /// Called when hotkey is loaded.  This method needs to return a string which will be used
        /// for the display value of the hotkey.
        /// </summary>
        /// <param name="hotkeyParam">The parameters for the instance of this hotkey</param>
        /// <returns>The display value for this hotkey</returns>
        string Display(string[] hotkeyParam);
        /// <summary>
        /// Called when hotkey is pressed
        /// </summary>
        /// <param name="hotkeyParam">The parameters for the instance of this hotkey</param>
        void Run(string[] hotkeyParam);
        /// <summary>
        /// Called when plugin is unloaded
        /// </summary>
        void UnLoad();
    }
}
