/*
 * Drives the same kind of scanner without the packet protocol. init opens the port, wakes the
 * scanner once and sends defaults, then a reset, then SSI off. Each data event reads until the
 * input buffer is empty and publishes those bytes as one text line through LineToSend, with no
 * acknowledgement sent.
 */
using TaldaDor.Common.Devices;
using System;
using System.IO.Ports;
using System.Linq;
using System.Text;
using System.Threading;

namespace TaldaDor.SSI
{
    public class SimplifiedSSIReader : ReaderDevice
    {
        private SerialPort _serial = null;
        public SimplifiedSSIReaderSettings _settings;

        /// <summary>
        /// Unlike SSIReaderDevice, this passes the enabled flag through to the base class, with a
        /// default of true.
        /// </summary>
        public SimplifiedSSIReader(string name, SimplifiedSSIReaderSettings settings, bool enabled = true) : base(name, settings, enabled)
        {
            _settings = settings;
            UpdatePortNames();
        }

        protected override void init()
        {

            UpdatePortNames();
            _settings.LineToSend = null;

            // The port must be open before the wake byte is written. Each later frame is followed
            // by a pause of 30 ms per byte plus a margin, so a 9-byte parameter write waits 370
            // ms.
            Open();

            // awake scanner
            byte[] frame = new byte[1];
            _serial.Write(frame, 0, frame.Length);
            Thread.Sleep(100);

            _log.Debug("Wake up reader");
            //set defaults
            SSIMessage_PARAM_DEFAULTS param_default = new SSIMessage_PARAM_DEFAULTS();
            frame = param_default.GetMessage();
            _serial.Write(frame, 0, frame.Length);
            Thread.Sleep(frame.Length * 30 + 300);

            _log.Debug("Reset reader");
            //ssi reset
            SSIMessage_PARAM_SEND param_reset = new SSIMessage_PARAM_SEND(new byte[2] { 0x80, 0x00 });
            frame = param_reset.GetMessage();
            _serial.Write(frame, 0, frame.Length);
            Thread.Sleep(frame.Length * 30 + 100);

            _log.Debug("Set SSI off");
            //ssi off
            SSIMessage_PARAM_SEND param_off = new SSIMessage_PARAM_SEND(new byte[2] { 0x9F, 0x00 });
            frame = param_off.GetMessage();
            _serial.Write(frame, 0, frame.Length);
            Thread.Sleep(frame.Length * 30 + 100);


        }

        private void Open()
        {
            string arg = _settings.Port;

            if (_settings.PortNames.Contains(arg))
            {
                _serial = new SerialPort(_settings.Port, 9600, Parity.None, 8, StopBits.One);
                // These are the same port settings SSIReaderDevice uses: RTS/CTS handshake and 100
                // ms timeouts, so a stalled read or write throws.
                _serial.Handshake = Handshake.RequestToSend;
                _serial.ReadTimeout = 100;
                _serial.WriteTimeout = 100;
                _serial.DataReceived += Serial_DataReceived;
                _serial.Open();

                //someone can steal the port - has happend
                if (!_serial.IsOpen)
                {
                    throw new Exception("Port can't be opened");
                }

            }
            else
            {
                throw new Exception("Cant open COM Port at " + _settings.Port);
            }

        }

        private void Serial_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            try
            {
                System.Collections.Generic.List<byte> rec = new System.Collections.Generic.List<byte>();
                // Reads one byte at a time with a 10 ms pause after each, and stops as soon as the
                // input buffer is empty. Bytes that arrive after that gap are read by a later
                // event as a separate line.
                do
                {
                    int bt = _serial.ReadByte();
                    rec.Add((byte)bt);
                    Thread.Sleep(10);
                } while (_serial.BytesToRead > 0);

                // The bytes are published unless they contain both 0xD0 (the CMD_ACK type byte)
                // and 0xFF. Anything else, even bytes holding only one of the two, is decoded with
                // the system default encoding.
                if (!rec.Contains(0xd0) || !rec.Contains(0xff))
                {
                    string line = System.Text.Encoding.Default.GetString(rec.ToArray());
                    OnDataReceived(line);
                }


            }
            catch (Exception ex)
            {
                // Exceptions, including read timeouts, are logged, and the bytes collected so far
                // are discarded.
                _log.Error("Error encoding input", ex);
            }
        }

        /// <summary>
        /// Publishing overwrites LineToSend, so a new line replaces the previous value.
        /// </summary>
        private void OnDataReceived(string line)
        {
            _log.Debug("New barcode: " + line);

            _settings.LineToSend = line;
        }

        protected override bool isOpen()
        {
            return _serial != null && _serial.IsOpen;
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
            if (_serial != null)
            {
                _serial.DataReceived -= Serial_DataReceived;
                _serial.Close();
                _serial = null;
            }
        }
        
    }
}
