/*
 * Base for reader devices. It keeps a typed reference to the same ReaderSettings object held in
 * Settings, fills PortNames when constructed, and leaves isOpen to derived classes.
 */
using System.IO.Ports;

namespace TaldaDor.Common.Devices
{
    public abstract class ReaderDevice : Device
    {
        public ReaderSettings _settings;

        public bool IsOpen
        {
            get
            {
                return isOpen();
            }
        }

        protected abstract bool isOpen();

        public ReaderDevice(string name, ReaderSettings settings, bool enabled = true) : base(name, settings, enabled)
        {
            _settings = settings;
            UpdatePortNames();
        }

        /// <summary>
        /// SerialPort.GetPortNames reports the ports present at the moment of the call, so call
        /// this again to refresh the list after ports change.
        /// </summary>
        public void UpdatePortNames()
        {
            _settings.PortNames = SerialPort.GetPortNames();

        }
    }
}
