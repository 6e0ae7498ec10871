/*
 * Uses SerialDeviceBase behaviour unchanged, only passing the port to its constructor.
 */
using System.IO.Ports;

using Common.Log;

namespace Communication.Service
{
    public class MasterModuleDevice : SerialDeviceBase
    {
        public MasterModuleDevice(SerialPort port)
            :base(port)
        {
        }
    }
}
