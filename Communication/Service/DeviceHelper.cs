/*
 * Finds and tracks serial devices. A background thread polls the system's port names every half
 * second and hands each new port to one of three BackgroundWorker instances. Each worker opens the
 * port at 19200 baud, 8 data bits, no parity and one stop bit, and asks for a name. A port that
 * answers gets its device initialized, added to Devices and announced through DeviceFound; when a
 * port disappears, its device is dropped and DeviceLost is raised. PortList and _devices are
 * shared between the seeker thread and the workers, and are guarded by locking those objects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using System.IO.Ports;
using System.Diagnostics;
using System.Threading;
using System.ComponentModel;

namespace Communication.Service
{
    public static class DeviceHelper
    {
        /// <summary>
        /// Replaced by a new Thread whenever seeking restarts, because a Thread that has been
        /// started cannot be started again.
        /// </summary>
        private static Thread DeviceSeekerThread = new Thread(PortListController);

        /// <summary>
        /// The loop flag PortListController checks before each pass; clearing it stops the loop
        /// once the current pass ends.
        /// </summary>
        private static bool _keepSeeking = false;
        /// <summary>
        /// Ports that are being probed or hold a device, keyed by name. A port name missing here is
        /// treated as new on the next pass.
        /// </summary>
        private static Dictionary<string, SerialPort> PortList = new Dictionary<string, SerialPort>();
        private static List<BackgroundWorker> CheckPortWorkers = new List<BackgroundWorker>();
        private static List<PixelDevice> _devices = new List<PixelDevice>();

        /// <summary>
        /// Returns the shared list itself; this class changes it only while holding a lock on it.
        /// </summary>
        public static List<PixelDevice> Devices
        {
            get
            {
                return _devices;
            }
        }

        #region Start seeking logic.
        /// <summary>
        /// When seeking is already running, first stops the loop, waiting at most one second, and
        /// throws InvalidOperationException if the thread is still alive. Then sets up three fresh
        /// workers, which caps parallel probes at three.
        /// </summary>
        public static void StartSeeking() 
        {          
            if (_keepSeeking)
            {
                _keepSeeking = false;   // Signal the thread to stop.
                DeviceSeekerThread.Join(1000);  // Wait for thread to stop.
                if (DeviceSeekerThread.IsAlive)
                {
                    throw new InvalidOperationException("Таймаут при попытке повторного запуска сканирования портов.");
                }
                foreach (BackgroundWorker bgw in CheckPortWorkers)
                {
                    bgw.CancelAsync();
                }
            }

            _keepSeeking = true;

            CheckPortWorkers = new List<BackgroundWorker>() { new BackgroundWorker(), new BackgroundWorker(), new BackgroundWorker() };
            foreach (var cpw in CheckPortWorkers)
            {
                cpw.DoWork += (s, e) =>
                {
                    e.Result = CheckPort(e.Argument);                   
                };
                // Runs when a probe ends. A result with a device means the port answered with a
                // name.
                cpw.RunWorkerCompleted += (s, e) =>
                {
                    if (e.Result is CheckPortResult)
                    {
                        var result = e.Result as CheckPortResult;
                        if (result.Device != null)
                        {
                            lock (_devices)
                            {
                                result.Device.Initialize();
                                _devices.Add(result.Device);
                            }
                            // Announced outside the lock: handlers wait for the UI thread, which
                            // may itself wait for the lock in WriteSettings.
                            OnDeviceFound(result.Device);
                        }
                    }
                };
            }
            // On the first call, the unstarted thread from the field initializer is reused.
            if (DeviceSeekerThread.ThreadState != System.Threading.ThreadState.Unstarted)
            {
                DeviceSeekerThread = new Thread(PortListController);
            }
            DeviceSeekerThread.Start();
        }
        #endregion

        #region Stop seeking logic.
        /// <summary>
        /// Join has no timeout, so this blocks until the current pass, including its half-second
        /// sleep, has ended.
        /// </summary>
        public static void StopSeeking()
        {
            _keepSeeking = false;   // Signal the thread to stop.
            if (DeviceSeekerThread != null && DeviceSeekerThread.IsAlive)
            {
                DeviceSeekerThread.Join();  // Wait for thread to stop.
            }
        }
        #endregion

        #region Update firmware logic.
        /// <summary>
        /// Exceptions are written to the console and passed on, so callers can tell that the upload
        /// failed.
        /// </summary>
        public static void UpdateFirmware(PixelDevice pixelDevice, List<byte> binaryData)
        {
            try
            {
                pixelDevice.WriteFirmware(binaryData);
            }
            catch (Exception e)
            {
                Console.Write(e);
                throw;
            }
        }
        #endregion
        /// <summary>
        /// Copies the list under the lock and writes outside it, so slow uploads don't hold
        /// _devices against the seeker loop and the probe callbacks.
        /// </summary>
        public static void WriteSettings(List<DeviceFeature> settings)
        {
            List<PixelDevice> devices;
            lock (_devices)
            {
                devices = _devices.ToList();
            }
            foreach (var device in devices)
            {
                device.WriteSettings(settings);
            }
        }

        #region Port list controller
        /// <summary>
        /// Each pass compares the current port names with PortList, drops the devices of removed
        /// ports, gives new ports to idle workers, then sleeps 500 ms.
        /// </summary>
        private static void PortListController()
        {
            while (_keepSeeking)
            {
                var newList = SerialPort.GetPortNames();
                // Add new
                List<string> appended;
                // Remove old.
                List<string> removed;

                lock (PortList)
                {
                    // Both differences are taken under one lock so they see the same PortList.
                    appended = newList.Where(name => !PortList.ContainsKey(name)).ToList();                
                    removed = PortList.Keys.Where(name => !newList.Contains(name)).ToList();
                }

                // Sort appended results, for worker threads to be done in the right order.
                appended.Sort(ComparePorts);

                try
                {
                    // Remove old devices, associated with removed ports.
                    foreach (var portName in removed)
                    {
                        PixelDevice device;
                        lock (PortList)
                        {
                            if (PortList.ContainsKey(portName))
                            {
                                PortList.Remove(portName);
                            }
                        }
                        lock (_devices)
                        {
                            // An empty device list ends the whole removal loop. Names not yet
                            // reached stay in PortList and show up as removed again on the next
                            // pass.
                            if (_devices.Count == 0)
                            {
                                break;
                            }
                            // A port that held no known device gives null.
                            device = _devices.FirstOrDefault(dev => dev.Port == null || dev.Port.PortName == portName);
                            // Devices without a port are dropped together with the one on the
                            // removed port.
                            var devicesToRemove = new List<PixelDevice>();
                            foreach (var device1 in _devices)
                            {
                                if (device1.Port == null)
                                {
                                    devicesToRemove.Add(device1);
                                }
                            }

                            foreach (var d in devicesToRemove)
                            {
                                _devices.Remove(d);
                            }
                            _devices.Remove(device);
                        }
                        // Announced outside the lock, as DeviceFound is.
                        if (device != null)
                        {
                            OnDeviceLost(device);
                        }
                    }
                }
                catch
                {
                    // If the removal pass throws, every known device is announced as lost.
                    _devices.ForEach(d => OnDeviceLost(d));
                }

                // Iterate through free workers.
                foreach (var item in appended)
                {
                    var bgw = GetFreeWorker();
                    if (bgw == null)
                    {
                        // Names left over are not added to PortList, so the next pass sees them as
                        // new again and probes them then. For example, with five new ports and
                        // three idle workers, three are probed now and two later.
                        break;
                    }
                    lock (PortList)
                    {
                        if (!PortList.ContainsKey(item))
                        {
                            // Uses the same settings CheckPort uses when it has to create the port
                            // itself.
                            PortList.Add(item, new SerialPort(item, 19200, Parity.None, 8, StopBits.One));
                        }
                    }
                    // The CheckPortResult carries the name into the worker and comes back as
                    // e.Result.
                    bgw.RunWorkerAsync(new CheckPortResult(item));
                }

                // Wait 0.5sec.
                Thread.Sleep(500);
            }
        }
        #endregion

        /// <summary>
        /// Returns the first idle worker, or null when none is idle.
        /// </summary>
        private static BackgroundWorker GetFreeWorker()
        {
            foreach (var worker in CheckPortWorkers)
            {
                if (!worker.IsBusy)
                {
                    return worker;
                }
            }
            return null;
        }

        #region Check port logic
        /// <summary>
        /// Runs on a worker thread. Opens the port unless a device on the same port (by Equals) is
        /// already known or the port is already open, then asks for a name; a non-empty name puts
        /// the device in the result. A failure closes the port and removes it from PortList so the
        /// next pass probes it again, and the result goes back with Device null.
        /// </summary>
        private static CheckPortResult CheckPort(object o)
        {
            CheckPortResult result = o as CheckPortResult;
            var portName = result.PortName;

            SerialPort port = null;
            PixelDevice device;
            try
            {
                lock (PortList)
                {
                    if (!PortList.ContainsKey(portName))
                    {
                        PortList.Add(portName, new SerialPort(portName, 19200, Parity.None, 8, StopBits.One));
                    }
                    port = PortList[portName];
                }

                device = new PixelDevice(port);
                lock (_devices)
                {
                    if (!_devices.Contains(device) && !port.IsOpen)
                    {
                        port.Open();
                    }
                }
                // Get device name.
                bool bootMode;
                var name = device.GetName(out bootMode);
                if (!string.IsNullOrEmpty(name))
                {
                    result.Device = device;
                }
                else
                {
                    // No device answered: the port is let go, to be probed again on a later pass.
                    device.StopWMI();
                    port.Close();
                    lock (PortList)
                    {
                        PortList.Remove(portName);
                    }
                }
            }
            catch (InvalidOperationException)
            {
                Trace.WriteLine("Error opening port " + portName);
                if (port != null)
                {
                    if (port.IsOpen)
                    {
                        port.Close();
                    }
                }
                lock (PortList)
                {
                    PortList.Remove(port.PortName);
                }
            }
            catch (Exception)
            {
                if (port != null)
                {
                    if (port.IsOpen)
                    {
                        port.Close();
                    }
                }
                lock (PortList)
                {
                    PortList.Remove(port.PortName);
                }
            }
            return result;
        }
        #endregion

        /// <summary>
        /// Orders port names by the number after their first three characters, highest first. For
        /// example, COM12 sorts before COM3, since -(12.CompareTo(3)) is -1. Names without such a
        /// number sort ahead of numbered ones, and equal numbers fall back to string comparison, as
        /// for COM03 against COM3.
        /// </summary>
        private static int ComparePorts(string x, string y)
        {
            int xNumber = 0;
            int yNumber = 0;
            if (x == null || !int.TryParse(x.Substring(3), out xNumber))
            {
                if (y == null || !int.TryParse(y.Substring(3), out yNumber))
                {
                    return 0;
                }
                else
                {
                    return -1;
                }
            }
            if (y == null || !int.TryParse(y.Substring(3), out yNumber))
            {
                return 1;
            }
            var sequenceCompare = -xNumber.CompareTo(yNumber);
            if (sequenceCompare != 0)
            {
                return sequenceCompare;
            }
            else
            {
                return x.CompareTo(y);
            }
        }

        #region Device found
        public delegate void DeviceChangedDelegate(DeviceEventArgs e);
        /// <summary>
        /// Raised from the worker completion handler after the device is initialized and added to
        /// Devices.
        /// </summary>
        public static event DeviceChangedDelegate DeviceFound;
        private static void OnDeviceFound(DeviceBase d)
        {
            if (DeviceFound != null)
            {
                DeviceFound(new DeviceEventArgs(d));
            }
        }
        #endregion
        #region Device lost
        public static event DeviceChangedDelegate DeviceLost;
        /// <summary>
        /// Handler exceptions are discarded here, so a failing handler cannot end the seeker loop.
        /// </summary>
        private static void OnDeviceLost(DeviceBase d)
        {
            if (DeviceLost != null)
            {
                try
                {
                    DeviceLost(new DeviceEventArgs(d));
                }
                catch { }
            }
        }
        #endregion

        #region Private auxilary classes
        /// <summary>
        /// Travels into CheckPort as the worker argument and back as its result. Device stays null
        /// when no device answered.
        /// </summary>
        private class CheckPortResult
        {
            private string _portName;
            private PixelDevice _device;
            public string PortName
            {
                get
                {
                    return _portName;
                }
                set
                {
                    _portName = value;
                }
            }
            public PixelDevice Device
            {
                get
                {
                    return _device;
                }
                set
                {
                    _device = value;
                }
            }
            public CheckPortResult(string portName)
            {
                _portName = portName;
            }
        }
        #endregion
    }
}
