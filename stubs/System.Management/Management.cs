// Stand-in for System.Management (WMI) on systems without it: only what Brightness calls.
// It stands for one monitor with a table of brightness levels and a current level, as
// WMI's root\WMI classes WmiMonitorBrightness, WmiMonitorBrightnessMethods and
// WmiMonitorBrightnessEvent give them.
using System;
using System.Collections;
using System.Collections.Generic;

namespace System.Management
{
    internal static class BrightnessMonitor
    {
        internal static readonly byte[] Levels = { 0, 10, 20, 30, 40, 50, 60, 70, 80, 90, 100 };
        internal static byte Current = 50;
        internal static readonly List<ManagementEventWatcher> Watchers = new List<ManagementEventWatcher>();
    }

    public class ManagementException : Exception
    {
        public ManagementException(string message) : base(message) { }
    }

    public class ManagementScope
    {
        public ManagementScope(string path) { Path = path; }

        internal string Path { get; }

        public void Connect()
        {
            if (Path != "root\\WMI")
                throw new ManagementException("Invalid namespace");
        }
    }

    public class WqlEventQuery
    {
        public WqlEventQuery(string eventClassName) { EventClassName = eventClassName; }

        internal string EventClassName { get; }
    }

    public class SelectQuery
    {
        public SelectQuery(string className) { ClassName = className; }

        internal string ClassName { get; }
    }

    /// <summary>
    /// Carries no NewEvent here, unlike System.Management, whose event arguments hold the WMI event
    /// object.
    /// </summary>
    public class EventArrivedEventArgs : EventArgs { }

    public delegate void EventArrivedEventHandler(object sender, EventArrivedEventArgs e);

    public class ManagementEventWatcher : IDisposable
    {
        private readonly WqlEventQuery query;

        public ManagementEventWatcher(WqlEventQuery query) { this.query = query; }

        public ManagementScope Scope { get; set; }

        public event EventArrivedEventHandler EventArrived;

        public void Start()
        {
            if (query.EventClassName != "WmiMonitorBrightnessEvent")
                throw new ManagementException("Invalid class");
            lock (BrightnessMonitor.Watchers)
                BrightnessMonitor.Watchers.Add(this);
        }

        public void Stop()
        {
            lock (BrightnessMonitor.Watchers)
                BrightnessMonitor.Watchers.Remove(this);
        }

        public void Dispose() { Stop(); }

        internal void Raise() { EventArrived?.Invoke(this, new EventArrivedEventArgs()); }
    }

    public class ManagementObject
    {
        private readonly string className;

        internal ManagementObject(string className) { this.className = className; }

        public object GetPropertyValue(string propertyName)
        {
            if (className == "WmiMonitorBrightness" && propertyName == "CurrentBrightness")
                return BrightnessMonitor.Current;
            if (className == "WmiMonitorBrightness" && propertyName == "Level")
                return (byte[])BrightnessMonitor.Levels.Clone();
            throw new ManagementException("Not found");
        }

        public object InvokeMethod(string methodName, object[] args)
        {
            if (className != "WmiMonitorBrightnessMethods" || methodName != "WmiSetBrightness")
                throw new ManagementException("Method not found");
            BrightnessMonitor.Current = Convert.ToByte(args[1]);
            ManagementEventWatcher[] started;
            lock (BrightnessMonitor.Watchers)
                started = BrightnessMonitor.Watchers.ToArray();
            // Watchers are raised synchronously on the calling thread before InvokeMethod returns,
            // unlike System.Management, which delivers EventArrived asynchronously on a thread of
            // its own.
            foreach (ManagementEventWatcher watcher in started)
                watcher.Raise();
            return null;
        }
    }

    public class ManagementObjectCollection : IEnumerable, IDisposable
    {
        private readonly ManagementObject[] objects;

        internal ManagementObjectCollection(ManagementObject[] objects) { this.objects = objects; }

        public IEnumerator GetEnumerator() { return objects.GetEnumerator(); }

        public void Dispose() { }
    }

    public class ManagementObjectSearcher : IDisposable
    {
        private readonly ManagementScope scope;
        private readonly SelectQuery query;

        public ManagementObjectSearcher(ManagementScope scope, SelectQuery query)
        {
            this.scope = scope;
            this.query = query;
        }

        public ManagementObjectCollection Get()
        {
            scope.Connect();
            if (query.ClassName != "WmiMonitorBrightness" && query.ClassName != "WmiMonitorBrightnessMethods")
                throw new ManagementException("Invalid class");
            // Always one object here, whereas a real WMI query gives one per instance, possibly
            // none.
            return new ManagementObjectCollection(new[] { new ManagementObject(query.ClassName) });
        }

        public void Dispose() { }
    }
}
