/*
 * Talks to a device over a serial port with request/response exchanges and tracks its connection
 * state. DoSession writes a request, waits WriteReadDelay milliseconds, then reads a reply made of
 * an echoed command byte, a length byte and that many data bytes, making up to three read
 * attempts. A WMI watcher on USB controller device deletions calls Disconnect, which closes and
 * drops the port under the same lock that sessions hold. Status changes and session start and end
 * are reported through events, and GetName uses DoSession to ask the device to identify itself.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO.Ports;
using System.Management;
using Common.Log;


namespace Communication.Service
{
    public class SerialDeviceBase: DeviceBase
    {
        #region private
        /// <summary>
        /// May be replaced through Port or set to null by Disconnect; DoSession uses it without
        /// checking for null.
        /// </summary>
        protected SerialPort _port;
        /// <summary>
        /// Taken from the port in the constructor and kept after Disconnect drops _port; afterwards
        /// only the PortName setter changes it.
        /// </summary>
        private string _portName;
        /// <summary>
        /// Created in AddRemoveUSBHandler; stays null if creating it throws.
        /// </summary>
        ManagementEventWatcher _usbWatcher;

        /// <summary>
        /// Stops WMI event delivery, so later USB removals no longer trigger Disconnect; the
        /// watcher object is kept.
        /// </summary>
        public void StopWMI()
        {
            if (_usbWatcher != null)
            {
                _usbWatcher.Stop();
            }
        }
        #endregion

        #region events
        public delegate void DisconnectedDelegate(EventArgs e);
        /// <summary>
        /// Raised after Disconnect on each USB removal event, even when the port was already
        /// closed.
        /// </summary>
        public event DisconnectedDelegate Disconnected;

        public delegate void SessionDelegate(DeviceSessionEventArgs e);
        /// <summary>
        /// Raised from the finally block of DoSession, so it also fires on failed sessions with
        /// whatever bytes were read.
        /// </summary>
        public event SessionDelegate SessionFinished;

        public event SessionDelegate SessionStarted;

        public delegate void StatusDelegate(EventArgs e);
        /// <summary>
        /// Raised by SetStatus on every call, including when the status does not change.
        /// </summary>
        public event StatusDelegate StatusChanged;

        public SerialDeviceBase(SerialPort port)
        {
            _port = port;
            if (_port != null)
            {
                _portName = _port.PortName;
                // Values are in milliseconds. Any failure of a read call is turned by DoSession
                // into a TimeoutException for that attempt.
                _port.ReadTimeout = 15000;
                _port.WriteTimeout = 5000;
            }
            // The watcher is started even when no port was given.
            AddRemoveUSBHandler();
        }
        #endregion

        #region public

        public SerialPort Port
        {
            get
            {
                return _port;
            }
            set
            {
                // Replaces the port without updating PortName and without applying the
                // constructor's timeouts.
                _port = value;
            }
        }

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

        /// <summary>
        /// Milliseconds slept between writing a request and starting to read the reply; defaults to
        /// 5.
        /// </summary>
        public int WriteReadDelay
        {
            get
            {
                return _writeReadDelay;
            }
            set
            {
                _writeReadDelay = value;
            }
        }
        #endregion

        #region internal members

        /// <summary>
        /// Starts Offline and changes only through SetStatus.
        /// </summary>
        ConnectionStatus _status = ConnectionStatus.Offline;
        /// <summary>
        /// Held by DoSession and Disconnect, so a disconnect waits until a running session releases
        /// it before closing the port.
        /// </summary>
        private object _syncSession = new object();
        private int _writeReadDelay = 5;

        public ConnectionStatus Status
        {
            get { return _status; }
        }

        protected void AddRemoveUSBHandler()
        {
            ManagementScope ms = new ManagementScope(@"root\CIMV2")
            {
                Options =
                {
                    EnablePrivileges = true
                }
            };
            try
            {
                // Polls every 3 seconds for deleted Win32_USBControllerDevice instances. Any such
                // deletion, not only this device's, leads to Disconnect.
                WqlEventQuery query = new WqlEventQuery
                {
                    EventClassName = "__InstanceDeletionEvent",
                    WithinInterval = new TimeSpan(0, 0, 3),
                    Condition = @"TargetInstance ISA 'Win32_USBControllerdevice'"
                };
                _usbWatcher = new ManagementEventWatcher(ms, query);
                _usbWatcher.EventArrived += new EventArrivedEventHandler(USBRemoved);
                _usbWatcher.Start();
            }
            catch (Exception ex)
            {
                // A setup failure is only written to the console; the device then runs without USB
                // removal detection.
                Console.WriteLine(ex.Message);
                if (_usbWatcher != null)
                {
                    _usbWatcher.Stop();
                }
            }
        }

        public virtual void Disconnect()
        {
            lock (_syncSession)
            {
                // Status goes Offline only when there was a port to close, so a second call does
                // nothing.
                if (_port != null)
                {
                    try
                    {
                        _port.Close();
                    }
                    catch
                    {
                        // skip it
                    }
                    // The port is nulled, even when Close throws, so a later DoSession fails until
                    // a new port is assigned.
                    _port = null;
                    SetStatus(ConnectionStatus.Offline);
                }

            }
        }

        protected byte[] DoSession(byte[] query)
        {
            OnSessionStarted(this, new List<byte>(query));
            LogMessage("Request: " + Logger.BytesToString(query), MessageType.Warning);
            List<byte> data = new List<byte>();
            int cmd = -1;

            try
            {
                lock (_syncSession)
                {
                    // Stale bytes from earlier exchanges are dropped so the first byte read
                    // belongs to this reply.
                    _port.DiscardInBuffer();
                    _port.DiscardOutBuffer();
                    _port.Write(query, 0, query.Length);
                    System.Threading.Thread.Sleep(WriteReadDelay);

                    int attempts = 0;
                    byte[] dataBlock = null;
                    int readLen = 0;
                    // Starting at -1 makes the loop run at least once; readLen equals dataLen only
                    // after a full data block arrives, which ends the loop.
                    int dataLen = -1;

                    // The request is written once; retries read again from the port without
                    // resending it.
                    while (readLen != dataLen)
                    {
                        try
                        {
                            // Each attempt rebuilds the header bytes from scratch.
                            data.Clear();

                            try
                            {
                                cmd = _port.ReadByte();
                                data.Add((byte)cmd);
                            }
                            catch
                            {
                                throw new TimeoutException("Packet ID reading timeout.");
                            }

                            // The reply must echo the first request byte; a mismatch counts as a
                            // failed attempt, the same as a timeout.
                            if (cmd != query[0])
                            {
                                throw new ArgumentException(string.Format("Wrong answer {0} on request {1}.", cmd.ToString("X2"), query[0].ToString("X2")));
                            }

                            try
                            {
                                // The length is a single byte, so a block holds 0 to 255 bytes; a
                                // zero length ends the loop with an empty block.
                                dataLen = _port.ReadByte();
                                data.Add((byte)dataLen);
                            }
                            catch
                            {
                                throw new TimeoutException("Packet length reading timeout.");
                            }

                            dataBlock = new byte[dataLen];
                            try
                            {
                                // A single Read may return fewer bytes than asked for, so it is
                                // repeated until the whole block has arrived.
                                for (readLen = 0; readLen < dataLen; )
                                {
                                    readLen += _port.Read(dataBlock, readLen, dataLen - readLen);
                                }
                            }
                            catch
                            {
                                throw new TimeoutException("Packet data reading timeout.");
                            }
                        }
                        catch (Exception attemptEx)
                        {
                            // The first two failures are swallowed and the read is retried; the
                            // third is rethrown. Example: timeout, wrong echo, timeout rethrows
                            // the last timeout.
                            attempts++;
                            if (attempts > 2)
                            {
                                throw attemptEx;
                            }
                        }
                    }

                    // Example: for reply 05 03 AA BB CC the result is [05, 03, AA, BB, CC],
                    // command and length bytes first.
                    data.AddRange(dataBlock);

                    LogMessage("Result:  " + Logger.BytesToString(dataBlock), MessageType.Warning);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                // Runs on success and failure, so listeners may get only header bytes, or an empty
                // list when _port is null.
                OnSessionFinished(this, data);
            }
            return data.ToArray();
        }

        protected PixelDevicePacket DoSession(PixelDevicePacket request)
        {
            // Sends the raw bytes of the packet and parses the whole reply, header included, into
            // a new packet.
            return new PixelDevicePacket(new List<byte>(DoSession(request.RawData.ToArray())));
        }

        public virtual string GetName(out bool bootMode)
        {
            // Downloading is reported while the query runs.
            SetStatus(ConnectionStatus.Downloading);
            string deviceName = "";
            bootMode = false;
            try
            {
                PixelDevicePacket request = new PixelDevicePacket(PixelDeviceCommand.WHO_IS_IT, null);
                PixelDevicePacket response = DoSession(request);

                // The reply data is read as ASCII; a name containing "boot" in any letter case
                // sets bootMode.
                deviceName = Encoding.ASCII.GetString(response.Data.ToArray());
                if (deviceName.ToLower().Contains("boot"))
                {
                    bootMode = true;
                }
                LogMessage("Device name: " + deviceName, MessageType.Info);
            }
            catch (Exception ex)
            {
                // Errors are logged, not thrown, so callers get an empty name and bootMode false
                // on failure.
                LogException(ex);
            }
            finally
            {
                // Status returns to Online even after a failure, unless the port was disconnected.
                SetStatus(_port != null ? ConnectionStatus.Online : ConnectionStatus.Offline);
            }
            return deviceName;
        }
        #endregion

        #region private members

        /// <summary>
        /// Each On helper checks for subscribers first and calls handlers directly on the current
        /// thread.
        /// </summary>
        private void OnDisconnected()
        {
            if (Disconnected != null)
            {
                Disconnected(EventArgs.Empty);
            }
        }

        private void OnSessionFinished(DeviceBase d, List<byte> data)
        {
            if (SessionFinished != null)
            {
                SessionFinished(new DeviceSessionEventArgs(d, data));
            }
        }

        private void OnSessionStarted(DeviceBase d, List<byte> data)
        {
            if (SessionStarted != null)
            {
                SessionStarted(new DeviceSessionEventArgs(d, data));
            }
        }

        private void OnStatusChanged()
        {
            if (StatusChanged != null)
            {
                StatusChanged(EventArgs.Empty);
            }
        }

        protected void SetStatus(ConnectionStatus status)
        {
            // The status is stored before the event is raised, so handlers read the new value.
            _status = status;
            OnStatusChanged();
        }
        #endregion

        #region handler

        private void USBRemoved(object sender, EventArgs e)
        {
            // Disconnect takes the session lock, so a removal during a session waits for that
            // session to finish before the port closes.
            Disconnect();
            OnDisconnected();
        }
        #endregion
    }
}
