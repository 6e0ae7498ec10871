/*
 * Drives the serial device code against a StandInDevice that records each frame it receives in
 * Frames. Settings on that device make it stay silent on a command, pause inside a reply, send
 * noise, limit its memory or report another name. Each recorded frame starts with the command byte
 * and the payload length, so Payload and Payloads pull out the data sent for one command.
 * Discovery tests go through the static DeviceHelper: they subscribe to DeviceFound or DeviceLost,
 * start seeking, and in finally stop seeking, unsubscribe and remove the found device so the next
 * test starts without it. The other tests open a port directly, wrap it in PixelDevice or
 * UdmxDevice and check the frames, status and replies.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Threading;
using Communication.Pixelate;
using Communication.Service;
using DeviceStandIn;
using Xunit;

namespace PixelTuner.Tests
{
    /// <summary>
    /// Runs the device jobs against the device stand-in (stubs/Device), a fresh one per test. Needs
    /// the modem-line shim: run under stubs/Device/with-device. The tests share the static
    /// DeviceHelper, so they stay in this one class and run one after another.
    /// </summary>
    public class DeviceTests : IDisposable
    {
        /// <summary>
        /// A new StandInDevice per test instance; disposing it is also how a test makes the device
        /// vanish.
        /// </summary>
        private readonly StandInDevice _device = new StandInDevice();
        /// <summary>
        /// OpenPort sets this so Dispose can close the port; it stays null in tests that only go
        /// through DeviceHelper.
        /// </summary>
        private SerialPort _port;

        public void Dispose()
        {
            if (_port != null)
            {
                _port.Close();
            }
            _device.Dispose();
        }

        private SerialPort OpenPort()
        {
            // Opens the StandInDevice's port at 19200 baud with 8 data bits, no parity and one
            // stop bit.
            _port = new SerialPort(_device.PortName, 19200, Parity.None, 8, StopBits.One);
            _port.Open();
            return _port;
        }

        private static List<byte> Payload(byte[] frame)
        {
            // frame[1] is the payload length, so the payload is that many bytes after the two-byte
            // head, and the trailing 0x0D seen in the SetColor test is left out.
            return frame.Skip(2).Take(frame[1]).ToList();
        }

        private List<List<byte>> Payloads(PixelDeviceCommand command)
        {
            // Keeps the frames for one command in arrival order and returns only their payloads.
            return _device.Frames.Where(f => f[0] == (byte)command).Select(Payload).ToList();
        }

        /// <summary>
        /// Seeks until DeviceHelper announces the stand-in, then stops seeking.
        /// </summary>
        private PixelDevice FindThroughDeviceHelper()
        {
            PixelDevice found = null;
            var foundEvent = new ManualResetEventSlim();
            DeviceHelper.DeviceChangedDelegate onFound = e =>
            {
                // DeviceHelper may announce other ports on the machine, so only the
                // StandInDevice's port counts.
                if (((PixelDevice)e.Device).PortName == _device.PortName)
                {
                    found = (PixelDevice)e.Device;
                    foundEvent.Set();
                }
            };
            DeviceHelper.DeviceFound += onFound;
            try
            {
                DeviceHelper.StartSeeking();
                // The test fails if no announcement arrives within 10 seconds.
                Assert.True(foundEvent.Wait(10000));
                return found;
            }
            finally
            {
                // Stopping and unsubscribing here keeps the scan and this handler from acting in
                // later tests that share the static helper; the found device stays in
                // DeviceHelper.Devices for the caller to use and remove.
                DeviceHelper.StopSeeking();
                DeviceHelper.DeviceFound -= onFound;
            }
        }

        [Fact]
        public void DeviceHelperFindsTheDeviceReportsItsLossAndStopsScanning()
        {
            PixelDevice found = null;
            var foundEvent = new ManualResetEventSlim();
            var lostEvent = new ManualResetEventSlim();
            DeviceHelper.DeviceChangedDelegate onFound = e =>
            {
                if (((PixelDevice)e.Device).PortName == _device.PortName)
                {
                    found = (PixelDevice)e.Device;
                    foundEvent.Set();
                }
            };
            DeviceHelper.DeviceChangedDelegate onLost = e =>
            {
                if (e.Device == found)
                {
                    lostEvent.Set();
                }
            };
            DeviceHelper.DeviceFound += onFound;
            DeviceHelper.DeviceLost += onLost;
            try
            {
                DeviceHelper.StartSeeking();
                Assert.True(foundEvent.Wait(10000));
                // These are the values the StandInDevice reports; the Udmx test reads the same
                // device with a smaller MaxMemory.
                Assert.Equal("PP2FW", found.Name);
                Assert.False(found.BootMode);
                Assert.Equal(2, found.Info.PlatformVersion);
                Assert.Equal(1, found.Info.BootVersion);
                Assert.Equal(3, found.Info.FirmwareVersion);
                Assert.Equal(36, found.Info.LedsTotal);
                Assert.Equal(300f, found.Info.EnergyLevel);
                Assert.Equal(262143, found.Info.MaxMemory);

                // Disposing the StandInDevice takes its port away, and the scanner must report the
                // loss within 5 seconds.
                _device.Dispose();
                Assert.True(lostEvent.Wait(5000));

                // After stopping, a port that appears later must receive no probe at all within
                // 1.5 seconds.
                DeviceHelper.StopSeeking();
                using (var later = new StandInDevice())
                {
                    Thread.Sleep(1500);
                    Assert.Empty(later.Frames);
                }
            }
            finally
            {
                DeviceHelper.StopSeeking();
                DeviceHelper.DeviceFound -= onFound;
                DeviceHelper.DeviceLost -= onLost;
            }
        }

        [Fact]
        public void WriteSettingsDeliversEachFeatureToTheFoundDevice()
        {
            var device = FindThroughDeviceHelper();
            var settings = new List<DeviceFeature>
            {
                new DeviceFeature((ushort)DefaultFeature.FadeDownMenu, 5),
                new DeviceFeature((ushort)DefaultFeature.ShutdownAfterNonAction, 600),
                new DeviceFeature((ushort)DefaultFeature.ExitMenuOnDoubleClick, 1)
            };
            try
            {
                // WriteSettings takes no device; the found device, still held in
                // DeviceHelper.Devices, must receive the settings, and the finally removes it even
                // if the write throws.
                DeviceHelper.WriteSettings(settings);
            }
            finally
            {
                DeviceHelper.Devices.Remove(device);
            }

            // Exactly one WRITE_SETTINGS frame must carry all three features, each as its GetBytes
            // output, in list order.
            Assert.Equal(settings.SelectMany(s => s.GetBytes()), Payloads(PixelDeviceCommand.WRITE_SETTINGS).Single());
        }

        [Fact]
        public void APortThatGaveNoNameIsProbedAgain()
        {
            // With an empty name the first probe fails; the worker restores the name once the
            // first frame shows a probe happened, so discovery succeeds only if the port is probed
            // again.
            _device.FirmwareId = "";
            ThreadPool.QueueUserWorkItem(_ =>
            {
                while (_device.Frames.Count == 0)
                {
                    Thread.Sleep(20);
                }
                _device.FirmwareId = "PP2FW";
            });

            // The found device is removed at once so it does not stay in the shared list.
            DeviceHelper.Devices.Remove(FindThroughDeviceHelper());
        }

        [Fact]
        public void APortWithoutADeviceVanishingLosesNoDevice()
        {
            var device = FindThroughDeviceHelper();
            var lost = false;
            DeviceHelper.DeviceChangedDelegate onLost = e => lost |= e.Device == device;
            DeviceHelper.DeviceLost += onLost;
            // A second StandInDevice never answers WHO_IS_IT, so the probe of its port keeps
            // waiting for a name.
            using (var silent = new StandInDevice { SilentOn = (byte)PixelDeviceCommand.WHO_IS_IT })
            {
                try
                {
                    // Seeking restarts here because FindThroughDeviceHelper stopped it.
                    DeviceHelper.StartSeeking();
                    // Waits up to 5 seconds, 100 rounds of 50 ms, for the probe's first frame to
                    // reach the silent port.
                    for (int i = 0; i < 100 && silent.Frames.Count == 0; i++)
                    {
                        Thread.Sleep(50);
                    }
                    // The port vanishes while its probe still waits for a name.
                    File.Delete(silent.PortName);
                    // This gives the scanner 1.5 seconds to notice the vanished port; the first
                    // device must neither raise DeviceLost nor leave Devices.
                    Thread.Sleep(1500);

                    Assert.False(lost);
                    Assert.Contains(device, DeviceHelper.Devices);
                }
                finally
                {
                    DeviceHelper.StopSeeking();
                    DeviceHelper.DeviceLost -= onLost;
                    DeviceHelper.Devices.Remove(device);
                }
            }
        }

        [Fact]
        public void WriteFileSendsTheProjectBinaryInBlocksOfAtMost60()
        {
            var folder = Path.Combine(Path.GetTempPath(), "devicetests-" + Guid.NewGuid().ToString("n"));
            Directory.CreateDirectory(folder);
            try
            {
                var path = Path.Combine(folder, "a.png");
                // Red rises to 225 and green to 210, both under 256, and the varying bytes make
                // blocks sent out of order fail the comparison.
                using (var bitmap = new Bitmap(10, 8))
                {
                    for (int x = 0; x < 10; x++)
                        for (int y = 0; y < 8; y++)
                            bitmap.SetPixel(x, y, Color.FromArgb(x * 25, y * 30, 13));
                    bitmap.Save(path, ImageFormat.Png);
                }
                var project = new PixelProjectFile();
                project.TimeLines.Add(new PixelTimelineFile());
                project.TimeLines[0].Images.Add(new PixelImageFile(path, 1, 50));
                // The descriptor height 8 matches the image height and the 8 passed to GetBinary.
                var collection = new ImagesCollection(new List<ImagesCollectionItem> { new ImagesCollectionItem(path, 8, ColorDepth.Bit24) });
                var binary = project.GetBinary(collection, 8);

                var device = new PixelDevice(OpenPort());
                device.WriteFile(binary);

                var blocks = Payloads(PixelDeviceCommand.WRITE_BLOCK);
                // More than one block shows that the binary was split.
                Assert.True(blocks.Count > 1);
                Assert.All(blocks, b => Assert.True(b.Count <= 60));
                Assert.Equal(binary, blocks.SelectMany(b => b));
                // The single WRITE_IDATA_MODE frame must carry the total length as a four-byte
                // int.
                Assert.Equal(BitConverter.GetBytes(binary.Count).ToList(), Payloads(PixelDeviceCommand.WRITE_IDATA_MODE).Single());
                // END_WRITE_DATA must be the last frame the StandInDevice received.
                Assert.Equal((byte)PixelDeviceCommand.END_WRITE_DATA, _device.Frames.Last()[0]);
                Assert.Equal(ConnectionStatus.Online, device.Status);
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void RefusedUploadSendsNoBlocksAndLeavesUploadError()
        {
            // A memory of 99 is one byte short of the 100-byte upload, so the device refuses the
            // upload before any block is sent.
            _device.Memory = 99;
            var device = new PixelDevice(OpenPort());

            // Assert.Throws matches the exact type, so this expects a plain Exception and not a
            // subclass.
            Assert.Throws<Exception>(() => device.WriteFile(new List<byte>(new byte[100])));

            Assert.Empty(Payloads(PixelDeviceCommand.WRITE_BLOCK));
            Assert.Equal(ConnectionStatus.UploadError, device.Status);
        }

        [Fact]
        public void AFailedWriteFailsTheUploadTheFirmwareUpdateAndTheSettings()
        {
            // WRITE_BLOCK gets no reply, and a 100 ms read timeout on the same port object makes
            // the missing reply fail quickly.
            _device.SilentOn = (byte)PixelDeviceCommand.WRITE_BLOCK;
            var device = new PixelDevice(OpenPort());
            _port.ReadTimeout = 100;

            Assert.Throws<TimeoutException>(() => device.WriteFile(new List<byte>(new byte[10])));
            Assert.Equal(ConnectionStatus.UploadError, device.Status);
            // UpdateFirmware also sends WRITE_BLOCK frames, so it times out the same way and
            // leaves the same status.
            Assert.Throws<TimeoutException>(() => DeviceHelper.UpdateFirmware(device, new List<byte>(new byte[10])));
            Assert.Equal(ConnectionStatus.UploadError, device.Status);

            // With WRITE_SETTINGS unanswered, the call must not throw; it only sets UploadError.
            _device.SilentOn = (byte)PixelDeviceCommand.WRITE_SETTINGS;
            device.WriteSettings(new List<DeviceFeature> { new DeviceFeature((ushort)DefaultFeature.FadeDownMenu, 5) });
            Assert.Equal(ConnectionStatus.UploadError, device.Status);
        }

        [Fact]
        public void UpdateFirmwareSendsTheImageAndTheClosingFrame()
        {
            var firmware = Enumerable.Range(0, 150).Select(i => (byte)i).ToList();

            DeviceHelper.UpdateFirmware(new PixelDevice(OpenPort()), firmware);

            // The closing frame may arrive after UpdateFirmware returns, so the test polls for up
            // to 5 seconds.
            for (int i = 0; i < 100 && !_device.Frames.Any(f => f[0] == (byte)PixelDeviceCommand.END_WRITE_FLASH); i++)
            {
                Thread.Sleep(50);
            }
            var frames = _device.Frames;
            Assert.Equal((byte)PixelDeviceCommand.WRITE_IFLASH_MODE, frames.First()[0]);
            Assert.Equal(firmware, Payloads(PixelDeviceCommand.WRITE_BLOCK).SelectMany(b => b));
            // END_WRITE_FLASH has no payload, so its frame is the command, a length of 0 and the
            // closing 0x0D.
            Assert.Equal(new byte[] { (byte)PixelDeviceCommand.END_WRITE_FLASH, 0, 0x0D }, frames.Last());
        }

        [Fact]
        public void SwitchToBootPutsTheDeviceInBootMode()
        {
            var device = new PixelDevice(OpenPort());

            device.SwitchToBoot();

            bool bootMode;
            // After the switch the device answers with its boot name, and GetName sets bootMode.
            Assert.Equal("PP2BOOT", device.GetName(out bootMode));
            Assert.True(bootMode);
        }

        [Fact]
        public void SwitchToBootOnASilentDeviceStillWaitsLongForLaterReplies()
        {
            _device.SilentOn = (byte)PixelDeviceCommand.SWITCH_TO_BOOT;
            var device = new PixelDevice(OpenPort());
            // SwitchToBoot gets no answer here, yet the next GetName must still wait through a
            // reply split by a one-second pause.
            device.SwitchToBoot();

            _device.ChunkPause = 1000;
            bool bootMode;
            Assert.Equal("PP2BOOT", device.GetName(out bootMode));
        }

        [Fact]
        public void AReplyArrivingInTwoChunksIsReadWhole()
        {
            // The reply comes in two parts 200 ms apart, and GetName must join them into the full
            // name.
            _device.ChunkPause = 200;
            bool bootMode;
            Assert.Equal("PP2FW", new PixelDevice(OpenPort()).GetName(out bootMode));
        }

        [Fact]
        public void SetColorSendsTheLedIndexAndProfileMappedValues()
        {
            var profile = new ColorProfile();
            // The expected frame is command 'R', payload length 7, LED index 5, the default
            // profile's red, green and blue values for 255, 128 and 0, and then 0x0D.
            var expected = new List<byte> { (byte)'R', 7, 5 };
            expected.AddRange(BitConverter.GetBytes(profile.R[255]));
            expected.AddRange(BitConverter.GetBytes(profile.G[128]));
            expected.AddRange(BitConverter.GetBytes(profile.B[0]));
            expected.Add(0x0D);

            new PixelDevice(OpenPort()).SetColor(Color.FromArgb(255, 128, 0), 5);

            // Single also checks that SetColor sends only one frame.
            Assert.Equal(expected.ToArray(), _device.Frames.Single());
        }

        [Fact]
        public void UdmxInitializeReadsNameAndInfoWithMemoryRoundedDown()
        {
            _device.FirmwareId = "UDMXFW";
            var udmx = new UdmxDevice(OpenPort());

            udmx.Initialize(null);

            Assert.Equal("UDMXFW", udmx.Name);
            Assert.Equal(2, udmx.Info.PlatformVersion);
            Assert.Equal(1, udmx.Info.BootVersion);
            Assert.Equal(3, udmx.Info.FirmwareVersion);
            Assert.Equal(36, udmx.Info.LedsTotal);
            Assert.Equal(300f, udmx.Info.EnergyLevel);
            // The same device reports 262143 to PixelDevice in the discovery test, but UdmxDevice
            // gives 200000.
            Assert.Equal(200000, udmx.Info.MaxMemory);
        }

        [Fact]
        public void WrongCommandByteIsRetriedTwiceThenFails()
        {
            var device = new PixelDevice(OpenPort());
            bool bootMode;

            // With two noise bytes the reply is still found within the retries.
            _device.NoiseBytes = 2;
            Assert.Equal("PP2FW", device.GetName(out bootMode));

            _device.NoiseBytes = 3;
            Assert.Equal("", device.GetName(out bootMode));
            // The count covers both calls, so each GetName sent one request and its retries read
            // again without sending it again.
            Assert.Equal(2, _device.Frames.Count);
        }

        [Fact]
        public void WriteBlockPacketRejectsMoreThan60Bytes()
        {
            // 60 payload bytes plus the command, length and closing byte make 63.
            Assert.Equal(63, new PixelDevicePacket(PixelDeviceCommand.WRITE_BLOCK, new byte[60]).RawData.Count);
            Assert.Throws<ArgumentOutOfRangeException>(() => new PixelDevicePacket(PixelDeviceCommand.WRITE_BLOCK, new byte[61]));
        }

        [Fact]
        public void EstimateRequestsCountMatchesTheRequestsOfAnUpload()
        {
            var device = new PixelDevice(OpenPort());
            // 120 is exactly two 60-byte blocks and 130 needs a third, partial block, so the
            // estimate is compared for both cases.
            foreach (var size in new[] { 120, 130 })
            {
                // Only frames added by this upload are counted, since Frames still holds those
                // from the previous size.
                var before = _device.Frames.Count;
                device.WriteFile(new List<byte>(new byte[size]));
                Assert.Equal(PixelDevice.EstimateRequestsCount(size), _device.Frames.Count - before);
            }
        }
    }
}
