// Stand-in for the Windows WMI host (System.Management) on machines that have none: it holds the
// types SerialDeviceBase names. No WMI events arise here, so a watcher never raises EventArrived.
using System;

namespace System.Management
{
    public class ConnectionOptions
    {
        public bool EnablePrivileges { get; set; }
    }

    public class ManagementScope
    {
        public ManagementScope(string path)
        {
            Path = path;
            Options = new ConnectionOptions();
        }

        public string Path { get; private set; }

        public ConnectionOptions Options { get; set; }
    }

    public class WqlEventQuery
    {
        public string EventClassName { get; set; }

        public TimeSpan WithinInterval { get; set; }

        public string Condition { get; set; }
    }

    public class EventArrivedEventArgs : EventArgs
    {
    }

    public delegate void EventArrivedEventHandler(object sender, EventArrivedEventArgs e);

    public class ManagementEventWatcher
    {
        public ManagementEventWatcher(ManagementScope scope, WqlEventQuery query)
        {
            Scope = scope;
            Query = query;
        }

        public ManagementScope Scope { get; private set; }

        public WqlEventQuery Query { get; private set; }

        public event EventArrivedEventHandler EventArrived;

        public bool IsStarted { get; private set; }

        public void Start()
        {
            IsStarted = true;
        }

        public void Stop()
        {
            IsStarted = false;
        }
    }
}
