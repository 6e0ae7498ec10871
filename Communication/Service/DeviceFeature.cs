using System;
using System.Collections.Generic;

namespace Communication.Service
{
    /// <summary>
    /// One device setting, sent as its id then its value, each 16 bits low byte first.
    /// </summary>
    public class DeviceFeature
    {
        private readonly ushort _id;
        private readonly ushort _value;

        public DeviceFeature(ushort id, ushort value)
        {
            _id = id;
            _value = value;
        }

        public List<byte> GetBytes()
        {
            var bytes = new List<byte>(BitConverter.GetBytes(_id));
            bytes.AddRange(BitConverter.GetBytes(_value));
            return bytes;
        }
    }
}
