/*
 * Drives an RF521 card reader over a serial port and keeps the latest card ID, the version and the
 * reader parameters on the settings object. init opens the port at 9600 baud, requests the
 * version, and starts a background thread that polls for a card ID every cycle. Once a reply
 * reports version "V2.03", the loop pushes the parameters from settings on one pass and requests
 * them back on the next. Replies arrive on the port's DataReceived event, are parsed into messages
 * and copied into settings by type. Every write and every reply parse holds readerLock, so they
 * never overlap. release stops the loop before closing the port.
 */
using TaldaDor.Common;
using TaldaDor.Common.Devices;
using RF521;
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Text;
using System.Threading;

namespace TaldaDor.RF521
{
    public class RF521Reader : ReaderDevice
    {
        public RF521ReaderSettings _settings { get; set; }

        SerialPort serial;
        /// <summary>
        /// Thread-safe stop flag. readLoop checks it on every cycle, and stopLoop clears it to end
        /// polling.
        /// </summary>
        public bool Run
        {
            get
            {
                lock (_RunLocker)
                    return _Run;
            }
            set
            {
                lock (_RunLocker)
                    _Run = value;
            }
        }
        Thread _readLoopThread;
        /// <summary>
        /// Set once the parameters are sent. _initialized is set once they are requested back. init
        /// resets both, so each reopen repeats the sequence.
        /// </summary>
        bool _configured = false;
        bool _initialized = false;

        object _RunLocker = new object();
        bool _Run;
        object readerLock = new object();
        public RF521Reader(string name, RF521ReaderSettings settings) : base(name, settings, false)
        {
            _settings = settings;
            UpdatePortNames();
        }

        protected override bool isOpen()
        {
            return serial != null && serial.IsOpen;
        }

        /// <summary>
        /// Open must come before SendMessage, because SendMessage writes to serial. LineToSend is
        /// cleared first so that a card ID from an earlier session is gone before polling starts.
        /// </summary>
        protected override void init()
        {
            UpdatePortNames();
            _settings.LineToSend = null;
            Open();
            // request the version after opening the port.
            SendMessage(RF521MessageType.ReadVersion);
            _configured = false;
            _initialized = false;
            startLoop();
        }

        void Open()
        {
            // The configured Port must appear in PortNames. Otherwise no port object is created
            // and init fails with the thrown exception.
            if (_settings.PortNames.Contains(_settings.Port))
            {
                serial = new SerialPort(_settings.Port, 9600, Parity.None, 8, StopBits.One);
                serial.Handshake = Handshake.None;
                serial.DataReceived += Serial_DataReceived;
                serial.ErrorReceived += Serial_ErrorReceived;
                serial.ReadTimeout = 100;
                serial.WriteTimeout = 100;
                serial.Open();
                if (serial == null || !serial.IsOpen)
                {
                    throw new Exception("Port can't be opened");
                }

            }
            else
            {
                throw new Exception("Cant open COM Port at " + _settings.Port);
            }
        }
        private void Serial_ErrorReceived(object sender, SerialErrorReceivedEventArgs e)
        {
        }



        /// <summary>
        /// ReadCardID is not logged because the loop sends it on every cycle. The 50 ms sleep runs
        /// inside the lock, so a reply handler waiting on readerLock runs only after it.
        /// </summary>
        void SendMessage(RF521MessageType msgType)
        {
            if (msgType != RF521MessageType.ReadCardID)
            {
                _log.Info($"Sending {msgType}");
            }
            lock (readerLock)
            {
                byte[] data = RF521Message.Create(msgType).GetBytes();
                serial.Write(data, 0, data.Length);

                System.Threading.Thread.Sleep(50);
            }
        }

        public void SendSystemParameters()
        {
            _log.Info($"Sending system parameters");

            lock (readerLock)
            {
                var msg =  (RF521Message.Create(RF521MessageType.SetSystemParameters) as RF521Message_SetSystemParameters);
            msg.DataTransmissionFormat = _settings.DataTransmissionFormat;
            msg.UIDFormat = _settings.UIDFormat;
            msg.ISO1444ASensitivity = _settings.ISO1444ASensitivity;
            msg.ISO1444BSensitivity = _settings.ISO1444BSensitivity;
            msg.ISO15693Sensitivity = _settings.ISO15693Sensitivity;
            msg.ISO18092Sensitivity = _settings.ISO18092Sensitivity;
            msg.SendUIDDigitsForA0 = _settings.SendUIDDigitsForA0;
                if (msg != null)
                {
                    byte[] data = msg.GetBytes();
                    serial.Write(data, 0, data.Length);
                }
            }
        }

        public void GetSystemParameters()
        {
            _log.Info($"Sending system parameters");

            lock (readerLock)
            {
                var msg = (RF521Message.Create(RF521MessageType.GetSystemParameters) as RF521Message_GetSystemParameters);
                if (msg != null)
                {
                    byte[] data = msg.GetBytes();
                    serial.Write(data, 0, data.Length);
                }
            }
        }
        /// <summary>
        /// Reads one byte at a time, pausing 10 ms after each, until it reads a byte of value 3 or
        /// nothing more is buffered. It then reads one more byte. For example, with the bytes A, 3,
        /// X the buffer ends up as A, 3, X. If that extra byte does not arrive within the 100 ms
        /// ReadTimeout, ReadByte throws and the catch below sets the Error state.
        /// </summary>
        private void Serial_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            lock (readerLock)
            {
                int length = 0;
                try
                {
                    List<byte> buffer = new List<byte>();
                    int c;
                    do
                    {
                        c = serial.ReadByte();
                        buffer.Add((byte)c);
                        length++;
                        System.Threading.Thread.Sleep(10);
                    } while (c != 3 && serial.BytesToRead > 0);

                    c = serial.ReadByte();
                    buffer.Add((byte)c);
                    byte[] data = buffer.ToArray();
                    string text = Encoding.Default.GetString(data);
                    _log.Info("Received \"" + text + "\"");
                    var msg = RF521Message.Create(data); 
                    if (msg == null || msg.IsCorrupt)
                    {
                        _log.Error("Bad message!");
                    }
                    else
                    {
                        switch (msg.MessageType)
                        {
                            case RF521MessageType.ReadCardID:
                                {
                                    string cardID = (msg as RF521Message_ReadCardID).ID;

                                    // An empty ID or "N" is ignored, so LineToSend keeps its
                                    // previous value.
                                    if (!string.IsNullOrEmpty(cardID) && cardID != "N")
                                    {
                                        OnDataReceived(cardID);
                                    }
                                }
                                break;

                            case RF521MessageType.ReadVersion:
                                {
                                    var v = msg as RF521Message_ReadVersion;
                                    // These values gate the loop's "V2.03" configuration steps.
                                    _settings.Version = v.Version;
                                    _settings.Model = v.Model;
                                }
                                break;

                            case RF521MessageType.Reset:
                                {
                                    string resp = (msg as RF521Message_Reset).Response;
                                    // Any reset response other than "Y" is only logged, and the
                                    // state is left unchanged.
                                    if (string.IsNullOrEmpty(resp) || resp != "Y")
                                    {
                                        _log.Error($"Reset problem " + resp);
                                    }
                                }
                                break;

                            case RF521MessageType.GetSystemParameters:
                                {
                                    var v = msg as RF521Message_GetSystemParameters;
                                    _settings.DataTransmissionFormat = v.DataTransmissionFormat;
                                    _settings.UIDFormat = v.UIDFormat;
                                    _settings.ISO1444ASensitivity = v.ISO1444ASensitivity;
                                    _settings.ISO1444BSensitivity = v.ISO1444BSensitivity;
                                    _settings.ISO15693Sensitivity = v.ISO15693Sensitivity;
                                    _settings.ISO18092Sensitivity = v.ISO18092Sensitivity;
                                    _settings.SendUIDDigitsForA0 = v.SendUIDDigitsForA0;
                                }
                                break;

                            case RF521MessageType.SetSystemParameters:
                                break;
                        }
                    }

                }
                catch (Exception ex)
                {
                    _log.Error("Serial receive error : " + ex.Message, ex);
                    SetState(DeviceState.Error, "Serial read error");
                }
            }
        }

        /// <summary>
        /// Overwrites any earlier ID, so only the latest read is kept.
        /// </summary>
        void OnDataReceived(string line)
        {
            _log.Debug("New barcode: " + line);
            _settings.LineToSend = line;
        }

        /// <summary>
        /// The loop stops before Close because Close sets serial to null, and SendMessage would
        /// then fail on the next poll.
        /// </summary>
        protected override void release()
        {
            _settings.Version = "";
            _settings.Model = "";
            stopLoop();
            Close();

        }

        void Close()
        {
            if (serial != null)
            {
                serial.DataReceived -= Serial_DataReceived;
                serial.ErrorReceived -= Serial_ErrorReceived;
                serial.Close();
                serial = null;
            }
        }


        void startLoop()
        {
            Run = true;
            _readLoopThread = new Thread(readLoop);
            _readLoopThread.Name = "RFID reader loop";
            _readLoopThread.IsBackground = true;
            _readLoopThread.Start();
        }

        /// <summary>
        /// Waits up to one second for the current cycle to finish. A cycle takes about 300 ms of
        /// sleeps plus write time. After that wait the thread is aborted.
        /// </summary>
        void stopLoop()
        {
            if (_readLoopThread != null)
            {
                Run = false;
                if (!_readLoopThread.Join(1000))
                {
                    _readLoopThread.Abort();
                }
                _readLoopThread = null;
            }
        }

        /// <summary>
        /// Any exception ends the loop and puts the device in the Error state. Nothing here
        /// restarts the loop.
        /// </summary>
        void readLoop()
        {
            try
            {
                while (Run)
                {
                    // This check comes before the one that sends the parameters. On the pass that
                    // sends them, _configured is still false here, so the request for them comes
                    // at the earliest one cycle later.
                    if (_configured && !_initialized && _settings.Version == "V2.03")
                    {
                        _initialized = true;
                        GetSystemParameters();
                    }
                    if (!_configured && _settings.Version == "V2.03")
                    {
                        _configured = true;
                        SendSystemParameters();
                    }
                    SendMessage(RF521MessageType.ReadCardID);
                    Thread.Sleep(250);
                }
            }
            catch (Exception ex)
            {
                _log.Error("Loop error, release device.", ex);
                SetState(DeviceState.Error, "Loop error");
            }
        }
    }
}
