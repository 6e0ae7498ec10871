/*
 * Event data naming the device that raised an event, with a subclass that also carries a session's
 * bytes.
 */
using System.Collections.Generic;

namespace Communication.Service
{
    public class DeviceEventArgs
    {
        public DeviceBase Device { get; set; }

        public DeviceEventArgs(DeviceBase device)
        {
            Device = device;
        }
    }

    public class DeviceSessionEventArgs : DeviceEventArgs
    {
        public List<byte> Data { get; private set; }

        public DeviceSessionEventArgs(DeviceBase d, List<byte> data)
            : base(d)
        {
            // SerialDeviceBase passes the request bytes at session start and the reply bytes at
            // session end.
            Data = data;
        }
    }
}
