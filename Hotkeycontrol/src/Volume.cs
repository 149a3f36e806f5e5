using System;
using System.Runtime.InteropServices;

namespace ZenbeDex.HotkeyControl
{
    /// <summary>
    /// Moves the wave-out volume one of 14 steps up or down on both channels and shows the level
    /// on the volume meter.
    /// </summary>
    public class Volume : IHCtrl
    {
        private const int step = 0xFFFF / 14;

        [DllImport("winmm.dll")]
        private static extern int waveOutGetVolume(IntPtr hwo, out uint dwVolume);

        [DllImport("winmm.dll")]
        private static extern int waveOutSetVolume(IntPtr hwo, uint dwVolume);

        public void Load(string[] param)
        {

        }

        public string Display(string[] paramStr)
        {
            return "";
        }

        public void Run(string[] paramStr)
        {
            uint current;
            waveOutGetVolume(IntPtr.Zero, out current);
            // The low word is the left channel; both channels get its new level.
            int level = (int)(current & 0xFFFF);
            if (paramStr[0] == "Volume up")
                level = Math.Min(level + step, 0xFFFF);
            if (paramStr[0] == "Volume down")
                level = Math.Max(level - step, 0);
            waveOutSetVolume(IntPtr.Zero, (uint)level | ((uint)level << 16));

            Runner.showProgress = Convert.ToString((int)Math.Round(level * 14.0 / 0xFFFF));
            Runner.imgProgress = Runner.imgVol;
        }

        public void ConfigPlugin(ref string[] paramStr, ref string[] plugin)
        {

        }

        public void UnLoad()
        {

        }
    }
}
