/*
 * Reads data from a serial port and keeps the newest decoded line in the shared settings object,
 * as LineToSend, for other code to pick up. init refreshes the port names, clears any pending line
 * and then opens the port. Incoming bytes are collected in the port's DataReceived handler,
 * filtered and decoded. release detaches that handler and closes the port.
 */
using TaldaDor.Common.Devices;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO.Ports;
using System.Threading;

namespace TaldaDor.Serial
{
    public class SerialReader : ReaderDevice
    {
        SerialPort serial;
        public SerialReaderSettings _settings;

        public SerialReader(string name, SerialReaderSettings settings, bool enabled = true) : base(name, settings, enabled)
        {
            _settings = settings;
            UpdatePortNames();
        }

        protected override void init()
        {
            UpdatePortNames();

            // Clearing the line before opening stops a line kept from an earlier session from
            // being reported again.
            _settings.LineToSend = null;

            Open();
        }

        void Open()
        {
            // The configured port must be among the names that UpdatePortNames gathered, or
            // opening fails with an exception.
            if (_settings.PortNames.Contains(_settings.Port))
            {
                serial = new SerialPort(_settings.Port, 9600, Parity.None, 8, StopBits.One);
                serial.Handshake = Handshake.RequestToSend;
                serial.ReadTimeout = 100;
                serial.WriteTimeout = 100;
                serial.DataReceived += Serial_DataReceived;
                serial.Open();

                if (!serial.IsOpen)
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
                List<byte> bytes = new List<byte>();

                // Reading goes on while bytes remain. The 10 ms pause gives the rest of a burst
                // time to arrive, so one message usually ends up in one list.
                do
                {
                    int b = serial.ReadByte();

                    bytes.Add((byte)b);
                    Thread.Sleep(10);
                }
                while (serial.BytesToRead > 0);


                // Buffers of one byte are dropped, and so are buffers that start with 0x04 0xC3.
                if (bytes.Count > 1)
                {
                    if (!(bytes[0] == 0x04 && bytes[1] == 0xc3))
                    {
                        string line = Encoding.Default.GetString(bytes.ToArray());
                        OnDataReceived(line);
                    }
                }
            }
            catch (Exception exc)
            {
                _log.Error("Error encoding input", exc);
            }
        }

        void OnDataReceived(string line)
        {
            _log.Debug("New barcode: " + line);
            // Only the newest line is kept, so a new line overwrites one that has not been read.
            _settings.LineToSend = line;
        }

        protected override bool isOpen()
        {
            return serial != null && serial.IsOpen;
        }

        protected override void release()
        {
            Close();
        }

        void Close()
        {
            if (serial != null)
            {
                // The handler is detached before the port closes. Setting the field to null makes
                // isOpen return false.
                serial.DataReceived -= Serial_DataReceived;
                serial.Close();
                serial = null;
            }
        }
    }
}
