/*
 * Steps the display brightness up or down through the level table that WMI's root\WMI namespace
 * reports, and hands Runner a 0–14 progress value with the brightness image. Load starts a watcher
 * on WmiMonitorBrightnessEvent, and each event rereads the table and current value to set the
 * progress. Run finds the current value in the table and sets the neighbouring level, leaving the
 * progress to the event handler except at either end. UnLoad stops and disposes the watcher. Each
 * helper reads only the first WMI object its query returns.
 */
using System;
using System.Windows.Forms;
using System.Management;
using ZenbeDex.HotkeyControl;

namespace ZenbeDex.HotkeyControl
{
    public class Brightness : IHCtrl
    {
        /// <summary>
        /// Level table and current index, both refilled by Run and by the event handler before each
        /// use.
        /// </summary>
        private Byte[] steps;
        private int i;
        private ManagementScope ms;
        private ManagementEventWatcher mew;

        public void Load(string[] param)
        {
            // Any failure here is swallowed and leaves no watcher, so no progress updates arrive,
            // but Run still works through its own queries.
            try
            {
                ms = new ManagementScope("root\\WMI");
                mew = new ManagementEventWatcher(new WqlEventQuery("WmiMonitorBrightnessEvent"));
                ms.Connect();
                mew.Scope = ms;
                mew.Start();
                mew.EventArrived += new EventArrivedEventHandler(mew_EventArrived);
            }
            catch (Exception)
            {

            }
        }

        private void mew_EventArrived(object sender, EventArrivedEventArgs e)
        {
            steps = GetBrightnessLevels();
            // IndexOf needs an exact match, so a current brightness that lies between table levels
            // gives -1.
            int index = Array.IndexOf(steps, GetBrightness());
            // Scales the position in the level table to 0–14, e.g. index 5 of 11 levels gives
            // 5*14/10 = 7. A table of one level, or a current value missing from the table, shows
            // nothing.
            if (index == -1 || steps.Length < 2) return;
            Runner.showProgress = Convert.ToString((index * 14) / (steps.Length - 1));
            Runner.imgProgress = Runner.imgBri;
        }

        public string Display(string[] paramStr)
        {
            return "";
        }

        public void Run(string[] paramStr)
        {
            // Reset first so that a lookup that finds nothing ends Run at the next check.
            i = -1;
            try
            {
                steps = GetBrightnessLevels();
                i = Array.IndexOf(steps, GetBrightness());
            }
            catch (ManagementException)
            {
                // Only a ManagementException from reading the table or current value reaches this
                // warning.
                MessageBox.Show("Unable to change the brightness. Please note that the brightness can be monitored and controlled only on notebook computers running Windows Vista or laters operating systems.\n\nIn case you are using a notebook and still seeing this error, it means that your notebook doesn't support controlling the brightness through software.", "Hotkeycontrol warning", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            
            // A value not in the table, or an empty table, changes nothing and sets no image.
            if (i == -1) return;
            // Example: with levels {0,10,…,100} and current 30 at index 3, "Brightness up" sets
            // 40.
            if (paramStr[0] == "Brightness up")
            {
                // Already at the top level, no WMI call is made and the progress is pinned at its
                // maximum of 14.
                if (i + 1 == steps.Length) { Runner.showProgress = "14"; }
                else { SetBrightness(steps[(i + 1)]); }
            }
            if (paramStr[0] == "Brightness down")
            {
                // Likewise at the lowest level the progress is pinned at 0 without a call.
                if (i == 0) Runner.showProgress = "0";
                else { SetBrightness(steps[(i - 1)]); }
            }
            Runner.imgProgress = Runner.imgBri;
        }

        public void ConfigPlugin(ref string[] paramStr, ref string[] plugin)
        {

        }

        public void UnLoad()
        {
            try
            {
                // If Load never created the watcher, the resulting exception is ignored here.
                mew.Stop();
                mew.Dispose();
            }
            catch (Exception)
            {

            }
        }
        // Returns the current brightness of the display.
        private byte GetBrightness()
        {
            ManagementScope s = new ManagementScope("root\\WMI");
            SelectQuery q = new SelectQuery("WmiMonitorBrightness");
            ManagementObjectSearcher mos = new ManagementObjectSearcher(s, q);
            ManagementObjectCollection moc = mos.Get();
            // Stays 0 when the query returns no objects.
            byte curBrightness = 0;
            foreach (ManagementObject o in moc)
            {
                curBrightness = (byte)o.GetPropertyValue("CurrentBrightness");
                break; //only work on the first object
            }
            moc.Dispose();
            mos.Dispose();
            return curBrightness;
        }

        private byte[] GetBrightnessLevels()
        {
            ManagementScope s = new ManagementScope("root\\WMI");
            SelectQuery q = new SelectQuery("WmiMonitorBrightness");
            ManagementObjectSearcher mos = new ManagementObjectSearcher(s, q);
            ManagementObjectCollection moc = mos.Get();
            // With no instances the empty array is returned, which makes Run stop at its index
            // check.
            Byte[] levels = new Byte[0];
            foreach (ManagementObject o in moc)
            {
                levels = (Byte[])o.GetPropertyValue("Level");
                break; //only work on the first object
            }
            moc.Dispose();
            mos.Dispose();
            return levels;
        }

        // Sets the brightness.
        private void SetBrightness(byte targetBrightness)
        {
            ManagementScope s = new ManagementScope("root\\WMI");
            SelectQuery q = new SelectQuery("WmiMonitorBrightnessMethods");
            ManagementObjectSearcher mos = new ManagementObjectSearcher(s, q);
            ManagementObjectCollection moc = mos.Get();
            foreach (ManagementObject o in moc)
            {
                // WmiSetBrightness takes a timeout and then the target level, and the timeout
                // passed is UInt32.MaxValue.
                o.InvokeMethod("WmiSetBrightness", new Object[] { UInt32.MaxValue, targetBrightness });
                break; //only work on the first object
            }
            moc.Dispose();
            mos.Dispose();
        }

    }
}
