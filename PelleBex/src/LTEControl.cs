/*
 * Drives a device over a serial port: init refreshes the system port list and opens the chosen
 * port at 9600 baud, 8 data bits, no parity, one stop bit with RTS handshaking, and SendLine
 * writes text lines to it. Incoming bytes are gathered on each DataReceived event, decoded and
 * logged. _serial is set by init and cleared by release, so SendLine needs a prior init.
 */
using TaldaDor.Common.Devices;
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Text;

namespace PelleBex
{
    //use com port and protocal for device driving
    public class LTEControl : Device
    {

        public LTEControlSettings _settings;
        private SerialPort _serial = null;

        /// <summary>
        /// Fills PortNames at once so the settings already list the ports present when the device
        /// is built.
        /// </summary>
        public LTEControl(string name, LTEControlSettings settings , bool enabled = true) : base(name,settings,enabled)
        {
            _settings = settings;
            UpdatePortNames();
            
        }

        protected override void init()
        {
            UpdatePortNames();
            Open();
        }

        public void SendLine(string line)
        {
            _serial.WriteLine(line);
        }
        //open com port and check if the port opening is success
        private void Open()
        {
            // The chosen port must be one the system reported, so a missing or unset Port throws
            // before any SerialPort is made.
            if (_settings.PortNames.Contains(_settings.Port))
            {
                _serial = new SerialPort(_settings.Port, 9600, Parity.None, 8, StopBits.One);
                _serial.Handshake = Handshake.RequestToSend;
                _serial.ReadTimeout = 100;
                _serial.WriteTimeout = 100;
                _serial.DataReceived += Serial_DataReceived;
                _serial.Open();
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

        //handle serial received data
        private void Serial_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            try
            {
                List<byte> buffer = new List<byte>();

                // Reads one byte at a time, and the 10 ms pause gives later bytes time to arrive
                // so a message usually lands in one buffer. If no byte comes within ReadTimeout,
                // ReadByte throws and the catch below logs it.
                do
                {
                    int val = _serial.ReadByte();
                    buffer.Add((byte)val);
                    System.Threading.Thread.Sleep(10);
                } while (_serial.BytesToRead > 0);

                // A buffer holding both 0xD0 and 0xFF is dropped, and a buffer with only one of
                // them or neither is decoded and logged.
                if (!buffer.Contains(0xD0) || !buffer.Contains(0xFF))
                {
                    string line = Encoding.Default.GetString(buffer.ToArray());
                    OnDataReceived(line);
                }

            }
            catch (Exception ex)
            {

                _log.Error("Error encoding input", ex);
            }


        }

        private void OnDataReceived(string line)
        {
            _log.Debug("Received info: " + line);
        }

        protected override void release()
        {
            Close();
        }
        //close com port
        private void Close()
        {
            if (_serial != null)
            {
                _serial.DataReceived -= Serial_DataReceived;
                _serial.Close();
                // Setting null makes a repeated Close do nothing.
                _serial = null;
            }

        }
        public void UpdatePortNames()
        {
            _settings.PortNames = SerialPort.GetPortNames();
        }
    }
}
