/*
 * Builds and parses the framed byte packets of a serial LED device protocol, and uses them for
 * whole operations: reading device info, setting one LED's colour, switching to boot mode, and
 * uploading data, firmware and settings. PixelDevicePacket lays out each frame as a command byte,
 * a length byte, the payload and a closing 0x0D. PixelDevice hands such packets to DoSession from
 * its base class. The methods that exchange packets all take one private lock, so only one
 * exchange runs on a port at a time. Most of them set Busy and the connection status around their
 * work. Uploads split the data into blocks of at most UsualPacketSize (60) bytes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Communication.Service;
using System.IO.Ports;
using Communication.Pixelate;
using System.Drawing;

namespace Communication.Service
{
    /// <summary>
    /// Holds one protocol frame in RawData. The first constructor builds an outgoing frame, and the
    /// second wraps received bytes and cuts out the payload.
    /// </summary>
    public class PixelDevicePacket
    {
        /// <summary>
        /// The frame layout is [command, payload length, payload..., 0x0D]. For example,
        /// WRITE_BLOCK with 60 bytes gives 63 raw bytes, and INFO with no data gives [command, 0,
        /// 0x0D]. Only WRITE_BLOCK insists on data and on the 60-byte limit.
        /// </summary>
        public PixelDevicePacket(PixelDeviceCommand command, IList<byte> data = null)
        {
            RawData = new List<byte>();
            RawData.Add((byte)command);
            if (command == PixelDeviceCommand.WRITE_BLOCK)
            {
                if (data == null)
                {
                    throw new ArgumentNullException("data", "Dispatching bytes array wasn't specified");
                }
                if (data.Count > PixelDevice.UsualPacketSize)
                {
                    throw new ArgumentOutOfRangeException("data", string.Format("Packet length is over maximum {0}", PixelDevice.UsualPacketSize));
                }
            }
            // The payload bytes are copied into RawData here, so callers may clear or reuse their
            // list once the packet is built.
            if (data != null)
            {
                RawData.Add((byte)data.Count);
                RawData.AddRange(data);
            }
            else
            {
                RawData.Add(0);
            }

            RawData.Add(0x0D);
        }
        /// <summary>
        /// Expects a received frame in the same layout; the payload is the PacketLength bytes that
        /// follow the two header bytes. For example, [0x10, 0x02, 0xAA, 0xBB, 0x0D] gives PacketID
        /// 0x10 and Data [0xAA, 0xBB]. If the length byte claims more bytes than follow, GetRange
        /// throws ArgumentException.
        /// </summary>
        public PixelDevicePacket(List<byte> rawData)
        {
            if (rawData.Count < 3)
            {
                throw new ArgumentException("Binary data size should be grather then 3.");
            }
            // RawData is the caller's list itself, not a copy.
            RawData = rawData;
            Data = rawData.GetRange(2, PacketLength);

        }
        public List<byte> RawData
        {
            get;
            private set;
        }
        /// <summary>
        /// Set only by the parsing constructor; packets built for sending leave it null.
        /// </summary>
        public List<byte> Data
        {
            get;
            private set;
        }
        public byte PacketID
        {
            get
            {
                return RawData[0];
            }
        }
        public byte PacketLength
        {
            get
            {
                return RawData[1];
            }
        }
    }

    /// <summary>
    /// A plain holder for the values GetInfo decodes from an INFO reply.
    /// </summary>
    public class PixelDeviceInfo
    {
        public PixelDeviceInfo()
        {
        }
        /// <summary>
        /// Filled from a 32-bit unsigned value, which a long holds without losing the sign.
        /// </summary>
        private long _maxMemory;
        /// <summary>
        /// Filled from a 16-bit value sent high byte first, so it holds whole numbers from 0 to
        /// 65535.
        /// </summary>
        private float _energyLevel;
        private int _firmwareVersion;
        private int _bootVersion;
        private int _platformVersion;
        private byte _ledsTotal;
        public long MaxMemory
        {
            get
            {
                return _maxMemory;
            }
            set
            {
                _maxMemory = value;
            }
        }
        public float EnergyLevel
        {
            get
            {
                return _energyLevel;
            }
            set
            {
                _energyLevel = value;
            }
        }
        public int FirmwareVersion
        {
            get
            {
                return _firmwareVersion;
            }
            set
            {
                _firmwareVersion = value;
            }
        }
        public int BootVersion
        {
            get
            {
                return _bootVersion;
            }
            set
            {
                _bootVersion = value;
            }
        }
        public int PlatformVersion
        {
            get
            {
                return _platformVersion;
            }
            set
            {
                _platformVersion = value;
            }
        }
        public byte LedsTotal
        {
            get
            {
                return _ledsTotal;
            }
            set
            {
                _ledsTotal = value;
            }
        }
    }

    /// <summary>
    /// Talks to one device through the SerialPort given to the base class. DeviceHelper creates
    /// instances while probing ports and keeps the ones that report a name.
    /// </summary>
    public class PixelDevice : SerialDeviceBase
    {
        public PixelDevice(SerialPort port) : base(port)
        {
            _longOperation = new object();
            WriteReadDelay = 0;
            _fullName = "dkjashfkjasdh";
            // An empty id is never found in the table, so the name starts as "Unknown Device"
            // until Initialize reads the real one.
            Name = PixelDeviceSpecs.TryGetName("");
        }
        /// <summary>
        /// Equality is by port name. This lets List.Contains and List.Remove in DeviceHelper find a
        /// known device from a fresh instance on the same port.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is PixelDevice)
            {
                return (obj as PixelDevice).PortName == this.PortName;
            }
            return base.Equals(obj);
        }
        /// <summary>
        /// Counts the sessions WriteFile needs: one to enter data mode, one per full 60-byte block,
        /// one for a partial block, and one to end. For example, 120 bytes gives 2 + 2 = 4, 130
        /// bytes gives 2 + 3 = 5, and 0 bytes gives 2.
        /// </summary>
        public static int EstimateRequestsCount(int transmissionDataSize)
        {
            return transmissionDataSize / UsualPacketSize + (transmissionDataSize % UsualPacketSize == 0 ? 2 : 3);
        }

        private List<byte> GetCommandBytes(PixelDeviceCommand command, IList<byte> args = null)
        {
            List<byte> packetList = new List<byte> { (byte)command };
            switch (command)
            {
                case PixelDeviceCommand.CLONE_MODE:
                    break;
                case PixelDeviceCommand.CHANGE_SPEED_DELAY:
                    break;
                case PixelDeviceCommand.CHANGE_DELAY:
                    break;
                case PixelDeviceCommand.CHANGE_BRIGHTNESS:
                    break;
                case PixelDeviceCommand.SET_RAINBOW_DELTA:
                    break;
                case PixelDeviceCommand.WRITE_BLOCK:
                case PixelDeviceCommand.WRITE_SETTINGS:
                    if (args == null)
                    {
                        throw new ArgumentNullException("args", "Dispatching bytes array wasn't specified");
                    }
                    if (args.Count > UsualPacketSize)
                    {
                        throw new ArgumentOutOfRangeException("args", string.Format("Packet length is over maximum {0}", UsualPacketSize));
                    }
                    packetList.Add((byte)args.Count);
                    packetList.AddRange(args);
                    break;
                case PixelDeviceCommand.END_WRITE_FLASH:
                    packetList.Add(0);
                    break;
                case PixelDeviceCommand.WRITE_IFLASH_MODE:
                    packetList.Add(0);
                    break;
                case PixelDeviceCommand.INFO:
                    packetList.Add(0);
                    break;
                case PixelDeviceCommand.SWITCH_TO_BOOT:
                    packetList.Add(0);
                    break;
                case PixelDeviceCommand.END_WRITE_DATA:
                    packetList.Add(0);
                    break;
                case PixelDeviceCommand.WRITE_IDATA_MODE:
                    packetList.Add((byte)args.Count);
                    packetList.AddRange(args);
                    break;
                case PixelDeviceCommand.WHO_IS_IT:
                    packetList.Add(0);
                    break;
                default:
                    break;
            }
            packetList.Add(0x0D);
            return packetList;
        }



        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
        /// <summary>
        /// Asks for INFO and decodes the reply payload. Bytes 0 to 3 are the platform, boot and
        /// firmware versions and the LED count; bytes 4 and 5 are the energy level, high byte
        /// first; bytes 6 to 9 are the memory size, high byte first. Any failure, including a
        /// payload shorter than 10 bytes, is logged and gives null.
        /// </summary>
        public PixelDeviceInfo GetInfo()
        {
            lock (_longOperation)
            {
                Busy = true;
                SetStatus(ConnectionStatus.Downloading);
                var info = new PixelDeviceInfo();
                try
                {
                    var response = DoSession(new PixelDevicePacket(PixelDeviceCommand.INFO)).Data;
                    // For example, 0x01 and 0x2C give 0x012C = 300.
                    var energyLevel = (response[4] << 8) | (response[5]);
                    info.PlatformVersion = response[0];
                    info.EnergyLevel = energyLevel;
                    info.BootVersion = response[1];
                    info.FirmwareVersion = response[2];
                    info.LedsTotal = response[3];
                    // Reversed because BitConverter reads the low byte first on little-endian
                    // machines. On such a machine, payload bytes 00 01 00 00 give 65536.
                    var arr = new byte[] { response[9], response[8], response[7], response[6] };
                    info.MaxMemory = BitConverter.ToUInt32(arr, 0);
                }
                catch (Exception e)
                {
                    if (Logger != null)
                    {
                        Logger.WriteException(e);
                    }
                    // No info is known after a failed request.
                    info = null;
                }
                // Busy and Online are restored on success and failure alike, since the catch does
                // not rethrow.
                Busy = false;
                SetStatus(ConnectionStatus.Online);
                return info;
            }
        }
        /// <summary>
        /// Takes the operation lock so a name query cannot interleave with another exchange on the
        /// port.
        /// </summary>
        public override string GetName(out bool bootMode)
        {
            lock (_longOperation)
            {
                return base.GetName(out bootMode);
            }
        }
        /// <summary>
        /// After the base setup, reads the name and boot mode, then the device info. DeviceHelper
        /// calls this once a probe succeeds, before adding the device to its list. Info stays null
        /// when GetInfo fails.
        /// </summary>
        public override void Initialize(object parameter = null)
        {
            base.Initialize(parameter);
            bool bootmode;
            var name = GetName(out bootmode);
            Name = name;

            // IMPORTANT! SetStatus should be after setting Name and
            // BootMode properties.
            BootMode = bootmode;

            Info = GetInfo();
            SetStatus(ConnectionStatus.Online);
        }

        /// <summary>
        /// Sends one LED's colour with command 'R', after converting each 8-bit channel through a
        /// ColorProfile table. Errors are logged and not rethrown.
        /// </summary>
        public void SetColor(Color c, byte ledIndex)
        {
            lock (_longOperation)
            {
                Busy = true;
                try
                {
                    // The frame is 'R', length 7, the LED index, then two bytes for each of R, G
                    // and B, which makes 7 bytes after the length byte, then 0x0D.
                    var bytes = new List<byte>() { ledIndex };

                    var profile = new ColorProfile();
                    bytes.AddRange(Map8To12(c, ImagesCollectionItem.ColorComponent.R, profile));
                    bytes.AddRange(Map8To12(c, ImagesCollectionItem.ColorComponent.G, profile));
                    bytes.AddRange(Map8To12(c, ImagesCollectionItem.ColorComponent.B, profile));
                    var request = new PixelDevicePacket((PixelDeviceCommand)'R', bytes);

                    DoSession(request);
                }
                catch (Exception e)
                {
                    if (Logger != null)
                    {
                        Logger.WriteException(e);
                    }
                }
                Busy = false;
                SetStatus(ConnectionStatus.Online);
            }
        }
        /// <summary>
        /// Looks up the channel's 8-bit value in the profile's table for that channel. Returns the
        /// 16-bit result as two bytes in the platform's byte order (low byte first on little-endian
        /// machines). A component other than R, G or B gives two zero bytes.
        /// </summary>
        IList<byte> Map8To12(Color c, ImagesCollectionItem.ColorComponent cc, ColorProfile cp)
        {
            ushort value = 0;
            switch (cc)
            {
                case ImagesCollectionItem.ColorComponent.R:
                    value = cp.R[c.R];
                    break;
                case ImagesCollectionItem.ColorComponent.G:
                    value = cp.G[c.G];
                    break;
                case ImagesCollectionItem.ColorComponent.B:
                    value = cp.B[c.B];
                    break;
                default:
                    break;
            }

            return BitConverter.GetBytes(value);
        }
        public void SwitchToBoot()
        {
            lock (_longOperation)
            {
                // Without a port, nothing is sent and the timeout is left unchanged.
                if (Port != null)
                {
                    try
                    {
                        // Command doesn't returns data.
                        Port.ReadTimeout = (int)PixelDeviceTimeout.Short;
                        DoSession(new PixelDevicePacket(PixelDeviceCommand.SWITCH_TO_BOOT));
                    }
                    catch (Exception e)
                    {
                        if (Logger != null)
                        {
                            Logger.WriteException(e);
                        }
                    }                
                    finally
                    {
                        // The longer timeout is set back also when no reply came.
                        if (Port != null)
                        {
                            Port.ReadTimeout = (int)PixelDeviceTimeout.Long;
                        }
                    }
                }   
            }
        }
        public override string ToString()
        {
            return Name;
        }
        /// <summary>
        /// Uploads in a fixed order: enter data mode (the payload is the 4-byte total length), send
        /// blocks of up to 60 bytes, then end the data. EstimateRequestsCount gives the same
        /// session count. For example, 130 bytes go as blocks of 60, 60 and 10.
        /// </summary>
        public void WriteFile(List<byte> binaryData)
        {
            lock (_longOperation)
            {
                Busy = true;
                SetStatus(ConnectionStatus.Uploading);
                var isCompleted = false;
                try
                {
                    var dataAccumulator = new List<byte>();
                    // BitConverter gives the int in the platform's byte order, low byte first on
                    // little-endian machines.
                    var response = DoSession(new PixelDevicePacket(PixelDeviceCommand.WRITE_IDATA_MODE, BitConverter.GetBytes(binaryData.Count)));
                    // A zero first reply byte means the device refused. The exception thrown here
                    // goes through the catch below, which logs it, sets UploadError and rethrows.
                    if (response.Data[0] == 0)
                    {
                        SetStatus(ConnectionStatus.UploadError);
                        Busy = false;
                        throw new Exception("Upload error");
                    }
                    foreach (var item in binaryData)
                    {
                        dataAccumulator.Add(item);

                        if (dataAccumulator.Count == UsualPacketSize)
                        {
                            DoSession(new PixelDevicePacket(PixelDeviceCommand.WRITE_BLOCK, dataAccumulator));
                            dataAccumulator.Clear();
                        }
                    }

                    // Sends the remainder when the length is not a multiple of 60.
                    if (dataAccumulator.Count > 0)
                    {
                        DoSession(new PixelDevicePacket(PixelDeviceCommand.WRITE_BLOCK, dataAccumulator));
                        dataAccumulator.Clear();
                    }

                    DoSession(new PixelDevicePacket(PixelDeviceCommand.END_WRITE_DATA));
                    isCompleted = true;
                }
                catch (Exception e)
                {
                    if (Logger != null)
                    {
                        Logger.WriteException(e);
                    }
                    // A failure leaves UploadError and is passed on to the caller.
                    SetStatus(ConnectionStatus.UploadError);
                    throw;
                }
                finally
                {
                    Busy = false;
                    // Online is set only after the END session succeeds, so a failed upload keeps
                    // UploadError.
                    if (isCompleted)
                    {
                        SetStatus(ConnectionStatus.Online);
                    }
                }
            }
        }
        /// <summary>
        /// Uses the same block split as WriteFile, but is entered with WRITE_IFLASH_MODE, which
        /// carries no length.
        /// </summary>
        public void WriteFirmware(List<byte> binaryData)
        {
            lock (_longOperation)
            {
                Busy = true;
                SetStatus(ConnectionStatus.Uploading);
                var isCompleted = false;
                try
                {
                    var dataAccumulator = new List<byte>();
                    DoSession(new PixelDevicePacket(PixelDeviceCommand.WRITE_IFLASH_MODE));
                    foreach (var item in binaryData)
                    {
                        dataAccumulator.Add(item);

                        if (dataAccumulator.Count == UsualPacketSize)
                        {
                            DoSession(new PixelDevicePacket(PixelDeviceCommand.WRITE_BLOCK, dataAccumulator));
                            dataAccumulator.Clear();
                        }
                    }

                    if (dataAccumulator.Count > 0)
                    {
                        DoSession(new PixelDevicePacket(PixelDeviceCommand.WRITE_BLOCK, dataAccumulator));
                        dataAccumulator.Clear();
                    }
                    // The end frame is written straight to the port instead of through DoSession,
                    // so no reply is read for it.
                    var request = new PixelDevicePacket(PixelDeviceCommand.END_WRITE_FLASH).RawData;
                    _port.Write(request.ToArray(), 0, request.Count);
                    isCompleted = true;
                }
                catch (Exception e)
                {
                    if (Logger != null)
                    {
                        Logger.WriteException(e);
                    }
                    // A failure leaves UploadError and is passed on to the caller.
                    SetStatus(ConnectionStatus.UploadError);
                    throw;
                }
                finally
                {
                    Busy = false;
                    if (isCompleted)
                    {
                        SetStatus(ConnectionStatus.Online);
                    }
                }
            }
        }
        /// <summary>
        /// Packs the settings' bytes into WRITE_SETTINGS frames and sends whenever the buffer
        /// reaches at least 60 bytes. A setting that crosses that boundary goes in the same frame:
        /// for example, 58 bytes plus a 4-byte setting go as one 62-byte payload. Errors are logged
        /// and not rethrown, so DeviceHelper.WriteSettings goes on to the next device.
        /// </summary>
        public void WriteSettings(List<DeviceFeature> settings)
        {
            lock (_longOperation)
            {
                Busy = true;
                SetStatus(ConnectionStatus.Uploading);
                var isCompleted = false;
                try
                {
                    var dataAccumulator = new List<byte>();
                    foreach (var setting in settings)
                    {
                        dataAccumulator.AddRange(setting.GetBytes());
                        if (dataAccumulator.Count >= UsualPacketSize)
                        {
                            DoSession(new PixelDevicePacket(PixelDeviceCommand.WRITE_SETTINGS, dataAccumulator));
                            dataAccumulator.Clear();
                        }
                    }
                    if (dataAccumulator.Count > 0)
                    {
                        DoSession(new PixelDevicePacket(PixelDeviceCommand.WRITE_SETTINGS, dataAccumulator));
                        dataAccumulator.Clear();
                    }
                    isCompleted = true;
                }
                catch (Exception e)
                {
                    if (Logger != null)
                    {
                        Logger.WriteException(e);
                    }
                    // A failure leaves UploadError.
                    SetStatus(ConnectionStatus.UploadError);
                }
                finally
                {
                    Busy = false;
                    if (isCompleted)
                    {
                        SetStatus(ConnectionStatus.Online);
                    }
                }
            }
        }
        /// <summary>
        /// Set by Initialize from the name query.
        /// </summary>
        public bool BootMode
        {
            get;
            protected set;
        }
        /// <summary>
        /// True while GetInfo, SetColor or one of the uploads holds the lock; each of them resets
        /// it on its way out.
        /// </summary>
        public bool Busy
        {
            get;
            protected set;
        }
        private string _fullName;
        public string FullName
        {
            get
            {
                return _fullName;
            }
            set
            {
                _fullName = value;
            }
        }
        /// <summary>
        /// Null until Initialize has run, or when GetInfo failed.
        /// </summary>
        public virtual PixelDeviceInfo Info
        {
            get;
            private set;
        }
        /// <summary>
        /// Returned by ToString.
        /// </summary>
        public string Name
        {
            get;
            set;
        }
        /// <summary>
        /// The largest payload per block, and the limit the packet constructor checks for
        /// WRITE_BLOCK.
        /// </summary>
        public static int UsualPacketSize
        {
            get
            {
                return 60;
            }
        }
        /// <summary>
        /// Shared by every method here that exchanges packets, so their sessions don't overlap even
        /// when DeviceHelper's worker threads and other threads call them at once.
        /// </summary>
        private object _longOperation;
    }
}
