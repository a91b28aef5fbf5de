/*
 * Drives a serial barcode scanner in acknowledged packet mode. init opens the port, wakes the
 * scanner and sends the defaults frame. It then writes the reset, SSI-on and ACK-on parameters,
 * pausing after each write. Serial_DataReceived reads each frame, answers NAK for bad frames and
 * ACK for decode packets, and joins continuation packets. It publishes the finished barcode
 * through LineToSend. _messageList and _lastAcked carry state from one data event to the next.
 */
using TaldaDor.Common.Devices;
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Text;
using System.Threading;

namespace TaldaDor.SSI
{
    public class SSIReaderDevice : ReaderDevice
    {
        private SerialPort serial = null;
        public SSIReaderSettings _settings { get; set; }
        /// <summary>
        /// Decode packets of the barcode being assembled, kept in arrival order and emptied after
        /// each published line.
        /// </summary>
        List<SSIMessage> _messageList = new List<SSIMessage>();
        /// <summary>
        /// The last decode packet that got an ACK. A NAK clears it.
        /// </summary>
        SSIMessage_DECODE_DATA _lastAcked;

        public SSIReaderDevice(string name, SSIReaderSettings settings) : base(name, settings, false)
        {
            _settings = settings;
            UpdatePortNames();
        }

        protected override bool isOpen()
        {
            return serial != null && serial.IsOpen;
        }
        /// <summary>
        /// The port must be open before the wake bytes are written. Each setting is sent only after
        /// a pause that lets the scanner handle the previous frame. LineToSend is cleared so no
        /// earlier line remains.
        /// </summary>
        protected override void init()
        {
            UpdatePortNames();
            _settings.LineToSend = null;

            Open();

            // awake scanner
            byte[] frame = new byte[1];
            serial.Write(frame, 0, frame.Length);
            Thread.Sleep(100);

            // awake scanner2
            frame = new byte[1];
            serial.Write(frame, 0, frame.Length);
            Thread.Sleep(100);


            _log.Debug("Wake up reader");

            //set defaults
            SSIMessage_PARAM_DEFAULTS param_default = new SSIMessage_PARAM_DEFAULTS();
            frame = param_default.GetMessage();
            serial.Write(frame, 0, frame.Length);
            // Each pause is 30 ms per frame byte plus a fixed margin. The 6-byte defaults frame
            // waits 180 + 300 = 480 ms, and a 9-byte two-byte parameter write waits 370 ms.
            Thread.Sleep(frame.Length * 30 + 300);

            _log.Debug("Reset reader");
            //ssi reset
            SSIMessage_PARAM_SEND param_reset = new SSIMessage_PARAM_SEND(new byte[2] { 0x80, 0x00 });
            frame = param_reset.GetMessage();
            serial.Write(frame, 0, frame.Length);
            Thread.Sleep(frame.Length * 30 + 100);

            _log.Debug("Set SSI on");
            //ssi on
            SSIMessage_PARAM_SEND param_on = new SSIMessage_PARAM_SEND(new byte[2] { 0x9F, 0x01 });
            frame = param_on.GetMessage();
            serial.Write(frame, 0, frame.Length);
            Thread.Sleep(frame.Length * 30 + 100);

            _log.Debug("Set ACK on");
            //ssi ACK
            SSIMessage_PARAM_SEND param_ack = new SSIMessage_PARAM_SEND(new byte[2] { 0xEE, 0x01 });
            frame = param_ack.GetMessage();
            serial.Write(frame, 0, frame.Length);
            Thread.Sleep(frame.Length * 30 + 100);
        }

        private void Open()
        {
            string arg = _settings.Port;

            if (_settings.PortNames.Contains(arg))
            {
                _log.Debug("Connecting as " + arg + ", 9600, Parity.None, 8, StopBits.One");
                serial = new SerialPort(arg, 9600, Parity.None, 8, StopBits.One);
                // Uses RTS/CTS flow control only: frames are binary, so XON and XOFF bytes are data.
                serial.Handshake = Handshake.RequestToSend;
                // With 100 ms timeouts, a stalled read or write throws a TimeoutException instead
                // of blocking.
                serial.ReadTimeout = 100;
                serial.WriteTimeout = 100;
                serial.DataReceived += Serial_DataReceived;
                serial.Open();

                //someone can steal the port - has happend
                if (!serial.IsOpen)
                {
                    throw new Exception("Port can't be opened");
                }

            }
            else
            {
                throw new Exception("Cant open COM Port at " + arg);
            }

        }

        private void Serial_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            try
            {
                // The first byte is the length, which excludes the checksum, so the frame is that
                // value plus 2 bytes. The 2 ms per byte sleep gives the rest time to arrive.
                // Example: length byte 10 means a 12-byte frame and a 24 ms wait.
                int len = serial.ReadByte() + 2;
                Thread.Sleep(2 * len);

                byte[] data = new byte[len];
                // The length byte already consumed is put back at index 0 so the array has the
                // layout SSIMessage parses.
                data[0] = (byte)(len - 2);
                serial.Read(data, 1, len - 1);
                _log.Info(String.Format("New packet arrived with legnth {0} : ", len) + System.Text.Encoding.Default.GetString(data));

                SSIMessage message = SSIMessage.Create(data);
                // Short frames, unknown types and checksum failures all get a NAK. Forgetting
                // _lastAcked means the next retransmit is treated as a new packet.
                if (message == null || message.IsCorrupt)
                {
                    _log.Warning("Bad message!");
                    _lastAcked = null;
                    var reply = new SSIMessage_CMD_NAK().GetMessage();
                    serial.Write(reply, 0, reply.Length);
                    return;
                }
                if (message.Type == SSIMessageType.DECODE_DATA)
                {
                    var decode = message as SSIMessage_DECODE_DATA;
                    // A retransmit of the packet acknowledged last means its ACK was lost: that
                    // packet is already joined or delivered, so it is only acknowledged again.
                    bool repeated = message.Retransmit && _lastAcked != null && _lastAcked.Message == decode.Message && _lastAcked.Continuation == decode.Continuation;
                    if (!repeated)
                        _messageList.Add(message);
                    // GetResponse yields an ACK here, since corrupt frames were answered above.
                    var reply = message.GetResponse().GetMessage();
                    serial.Write(reply, 0, reply.Length);
                    // This is recorded even for a repeat, so a further retransmit of the same
                    // packet is also recognised.
                    _lastAcked = decode;

                    // A packet without the continuation flag ends the barcode: the stored
                    // fragments are joined in order and published, then the list is emptied. A
                    // repeated final packet publishes nothing, because its line already went out.
                    if (message.Continuation == false && !repeated)
                    {
                        string full = "";
                        foreach (var m in _messageList)
                        {
                            full += ((m as SSIMessage_DECODE_DATA).Message);
                        }
                        OnDataReceived(full);
                        _log.Info("New line sent: " + full);
                        _messageList.Clear();
                    }
                }
                else
                {
                    // Frames from the device other than decode packets are only logged and get no
                    // reply.
                    _log.Debug(message.ToString());
                }
            }
            catch (Exception ex)
            {
                // Any exception, including a read timeout, is logged, and the frame is dropped
                // without a reply.
                _log.Error("Error encoding input", ex);
            }
        }

        private void OnDataReceived(string line)
        {
            _log.Debug("New barcode: " + line);

            _settings.LineToSend = line;
        }

        protected override void release()
        {
            Close();
        }

        /// <summary>
        /// Detaches the handler before closing and then nulls the port, so isOpen reports false and
        /// a repeat call does nothing.
        /// </summary>
        private void Close()
        {
            if (serial != null)
            {
                serial.DataReceived -= Serial_DataReceived;
                serial.Close();
                serial = null;
            }
        }
    }
}
