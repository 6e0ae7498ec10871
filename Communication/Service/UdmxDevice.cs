/*
 * Reads the identity and hardware details of a pixel device on a serial port and keeps them.
 * Initialize runs the base setup, then the name and boot-mode query, then GetInfo, which decodes
 * an INFO reply into a UdmxDeviceInfo. Both queries take one lock, so on a given instance they
 * never overlap.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;


namespace Communication.Service
{
    public class UdmxDevice : PixelDevice
    {
        /// <summary>
        /// Shared lock for GetInfo and GetName, so a name query cannot run while an INFO session is
        /// in progress on the same device.
        /// </summary>
        private object _longOperation;

        public UdmxDevice(SerialPort port) : base(port)
        {
            _longOperation = new object();
        }

        public UdmxDeviceInfo GetInfo()
        {
            lock (_longOperation)
            {
                Busy = true;
                base.SetStatus(ConnectionStatus.Downloading);
                UdmxDeviceInfo info = new UdmxDeviceInfo();
                try
                {
                    // The INFO reply must hold at least ten bytes; a shorter one throws, is
                    // logged, and no info is returned.
                    List<byte> buffer = DoSession(new PixelDevicePacket(PixelDeviceCommand.INFO)).Data;

                    // Bytes 4 and 5 form a big-endian 16-bit value; for example, 0x01 and 0x2C
                    // give 300, which is stored as a float.
                    int energyLevel = (buffer[4] << 8) | buffer[5];
                    info.PlatformVersion = buffer[0];
                    info.EnergyLevel = energyLevel;
                    info.BootVersion = buffer[1];
                    info.FirmwareVersion = buffer[2];
                    info.LedsTotal = buffer[3];

                    // Bytes 6 to 9 form a big-endian 32-bit count, which integer division then
                    // rounds down to a multiple of 100000; for example, 262144 gives 200000.
                    int memory = (buffer[6] << 24) | (buffer[7] << 16) | (buffer[8] << 8) | buffer[9];
                    info.MaxMemory = (memory / 100000) * 100000;
                }
                catch (Exception ex)
                {
                    if (Logger != null) Logger.WriteException(ex);
                    info = null;
                }
                finally
                {
                    // This runs on success and on failure alike, so the device is not left Busy or
                    // in Downloading status.
                    Busy = false;
                    base.SetStatus(ConnectionStatus.Online);
                }
                return info;
            }
        }

        public override string GetName(out bool bootMode)
        {
            lock (_longOperation)
            {
                return base.GetName(out bootMode);
            }
        }

        public override void Initialize(object parameter)
        {
            // Base setup runs first, then the name query and the INFO session in that order; Info
            // is null if the INFO session failed.
            base.Initialize(parameter);
            bool bootMode;
            Name = GetName(out bootMode);
            BootMode = bootMode;
            Info = GetInfo();
            SetStatus(ConnectionStatus.Online);
        }
        
        public UdmxDeviceInfo Info { get; private set; }
    }

    public class UdmxDeviceInfo
    {
        private int _maxMemory, _firmwareVersion, _bootVersion, _platformVersion;
        private float _energyLevel;
        private byte _ledsTotal;

        public int MaxMemory { get { return _maxMemory; } set { _maxMemory = value; } }

        public float EnergyLevel { get { return _energyLevel; } set { _energyLevel = value; } }

        public int FirmwareVersion { get { return _firmwareVersion; } set { _firmwareVersion = value; } }

        public int BootVersion { get { return _bootVersion; } set { _bootVersion = value; } }

        public int PlatformVersion { get { return _platformVersion; } set { _platformVersion = value; } }

        public byte LedsTotal { get { return _ledsTotal; } set { _ledsTotal = value; } }
    }
}
