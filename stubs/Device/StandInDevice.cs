// Device stand-in: a socat pty pair stands for the serial cable, its app side linked at
// /dev/ttyUSB<n> (a name SerialPort.GetPortNames lists), and this class plays the device on the
// other end. It answers the protocol from its own state and keeps every frame it receives.
// The app side opens only under the modem-line shim (ptyshim.c, see with-device).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;

namespace DeviceStandIn
{
    public class StandInDevice : IDisposable
    {
        private static int _nextNumber;
        private readonly Process _socat;
        private readonly FileStream _input;
        private readonly FileStream _output;
        private readonly Thread _thread;
        private readonly string _deviceEnd;
        private readonly List<byte[]> _frames = new List<byte[]>();

        /// <summary>
        /// Starts socat and answers on the far end until disposed; each stand-in takes a port
        /// number not used before in this process.
        /// </summary>
        public StandInDevice()
        {
            FirmwareId = "PP2FW";
            BootId = "PP2BOOT";
            Platform = 2;
            BootVersion = 1;
            FirmwareVersion = 3;
            LedsTotal = 36;
            Energy = 300;
            Memory = 262143;

            var taken = Directory.GetFiles("/dev", "ttyUSB*");
            do
            {
                PortName = "/dev/ttyUSB" + _nextNumber++;
            }
            while (taken.Contains(PortName));
            _deviceEnd = Path.Combine(Path.GetTempPath(), "standin-" + Path.GetFileName(PortName));

            _socat = Process.Start(new ProcessStartInfo("socat",
                string.Format("pty,raw,echo=0,link={0} pty,raw,echo=0,link={1}", PortName, _deviceEnd)) { UseShellExecute = false });
            for (int i = 0; i < 100 && !(File.Exists(PortName) && File.Exists(_deviceEnd)); i++)
            {
                Thread.Sleep(20);
            }
            // One stream each way: Mono's FileStream keeps one buffer for reads and writes.
            _input = new FileStream(_deviceEnd, FileMode.Open, FileAccess.Read, FileShare.ReadWrite, 1);
            _output = new FileStream(_deviceEnd, FileMode.Open, FileAccess.Write, FileShare.ReadWrite, 1);
            _thread = new Thread(Run) { IsBackground = true };
            _thread.Start();
        }

        /// <summary>
        /// The app side of the cable.
        /// </summary>
        public string PortName { get; private set; }

        public string FirmwareId { get; set; }
        public string BootId { get; set; }
        /// <summary>
        /// In boot mode the device gives BootId; SWITCH_TO_BOOT sets it.
        /// </summary>
        public bool BootMode { get; set; }
        public byte Platform { get; set; }
        public byte BootVersion { get; set; }
        public byte FirmwareVersion { get; set; }
        public byte LedsTotal { get; set; }
        public ushort Energy { get; set; }
        /// <summary>
        /// Uploads larger than this are refused.
        /// </summary>
        public uint Memory { get; set; }
        /// <summary>
        /// Bytes of line noise (zeros) sent ahead of each reply.
        /// </summary>
        public int NoiseBytes { get; set; }
        /// <summary>
        /// A command the device carries out without replying.
        /// </summary>
        public byte? SilentOn { get; set; }
        /// <summary>
        /// When above zero, each reply goes out in two chunks this many ms apart: up to the first
        /// data byte, then the rest.
        /// </summary>
        public int ChunkPause { get; set; }

        /// <summary>
        /// Every frame received so far, whole, in order.
        /// </summary>
        public List<byte[]> Frames
        {
            get
            {
                lock (_frames)
                {
                    return _frames.ToList();
                }
            }
        }

        /// <summary>
        /// Pulls the cable: socat ends and the app-side name leaves /dev.
        /// </summary>
        public void Dispose()
        {
            if (!_socat.HasExited)
            {
                _socat.Kill();
                _socat.WaitForExit();
            }
            _thread.Join(1000);
            _input.Dispose();
            _output.Dispose();
            File.Delete(PortName);
            File.Delete(_deviceEnd);
        }

        private void Run()
        {
            try
            {
                while (true)
                {
                    var frame = new List<byte> { ReadByte(), ReadByte() };
                    for (int i = 0; i < frame[1]; i++)
                    {
                        frame.Add(ReadByte());
                    }
                    frame.Add(ReadByte());
                    lock (_frames)
                    {
                        _frames.Add(frame.ToArray());
                    }

                    var answer = Answer(frame[0], frame.GetRange(2, frame[1]).ToArray());
                    if (answer != null && frame[0] != SilentOn)
                    {
                        var reply = new List<byte>(new byte[NoiseBytes]) { frame[0], (byte)answer.Length };
                        reply.AddRange(answer);
                        var split = ChunkPause > 0 ? Math.Min(NoiseBytes + 3, reply.Count) : reply.Count;
                        _output.Write(reply.ToArray(), 0, split);
                        _output.Flush();
                        if (split < reply.Count)
                        {
                            Thread.Sleep(ChunkPause);
                            _output.Write(reply.ToArray(), split, reply.Count - split);
                            _output.Flush();
                        }
                    }
                }
            }
            catch (IOException)
            {
                // The cable is gone.
            }
        }

        private byte ReadByte()
        {
            int b = _input.ReadByte();
            if (b < 0)
            {
                throw new EndOfStreamException();
            }
            return (byte)b;
        }

        /// <summary>
        /// The reply data for one request, or null when the device gives none.
        /// </summary>
        private byte[] Answer(byte command, byte[] payload)
        {
            switch (command)
            {
                case 83: // WHO_IS_IT
                    return Encoding.ASCII.GetBytes(BootMode ? BootId : FirmwareId);
                case 73: // INFO
                    return new byte[] { Platform, BootVersion, FirmwareVersion, LedsTotal, (byte)(Energy >> 8), (byte)Energy,
                        (byte)(Memory >> 24), (byte)(Memory >> 16), (byte)(Memory >> 8), (byte)Memory };
                case 102: // WRITE_IDATA_MODE, the size as a little-endian int
                    return new byte[] { (byte)(BitConverter.ToUInt32(payload, 0) <= Memory ? 1 : 0) };
                case 98: // SWITCH_TO_BOOT
                    BootMode = true;
                    return new byte[] { 1 };
                case 67: // END_WRITE_FLASH
                    return null;
                default: // WRITE_BLOCK, END_WRITE_DATA, WRITE_IFLASH_MODE, WRITE_SETTINGS, 'R'
                    return new byte[] { 1 };
            }
        }
    }
}
