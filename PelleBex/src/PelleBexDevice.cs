/*
 * Defines the WMIO I/O board device and exports it as a WMIODevice for composition. It maps two
 * banks of eight I/O slots to device types and supplies WMIO2helper as the hardware access object.
 */
using System.ComponentModel.Composition;
using TaldaDor.Common.Devices;
using TaldaDor.Common.Model;
using wmio2wrapper;

namespace PelleBex
{
    public class PelleBexDeviceSettings : WMIODeviceSettings
    {
        public PelleBexDeviceSettings() : base()
        {
        }
    }

    [Export(typeof(WMIODevice))]
    public class PelleBexDevice : WMIODevice
    {
        private PelleBexDeviceSettings _settings;

        public PelleBexDevice()
            : base("AgileX-IS WMIO", new PelleBexDeviceSettings(), true)
        {
            // Settings is cast back to the concrete type, and the as cast yields null if it holds
            // another type.
            _settings = Settings as PelleBexDeviceSettings;
        }

        protected override void CreateDevices(out IODevice[] Dev1, out IODevice[] Dev2)
        {
            // batteryState is one instance placed in both banks, so both slots share the same
            // object.
            IODevice rfidLed = new IODevice(IODeviceType.RFIDLed);
            IODevice batteryState = new IODevice(IODeviceType.BatteryState);

            // Each array has eight entries, and position sets which slot maps to which type; the
            // boolean entries fill positions with no named type.
            Dev1 = new IODevice[]
            {
                new IODevice(true),
                new IODevice(IODeviceType.Suspend),
                new IODevice(IODeviceType.Reset),
                new IODevice(false),
                new IODevice(IODeviceType.ChargingState),
                batteryState,
                new IODevice(true),
                new IODevice(IODeviceType.VerticalViewingAngle){ EnabledByDefault = true, EnabledWhenLoggedOff = true, EnabledLastTime = true }
            };

            Dev2 = new IODevice[]
            {
                new IODevice(IODeviceType.BarcodeLed),
                batteryState,
                rfidLed,
                new IODevice(IODeviceType.PatchComplete),
                new IODevice(IODeviceType.LightSensor),
                new IODevice(false),
                new IODevice(false),
                new IODevice(false)
            };
        }

        protected override IWMIO CreateWMIO()
        {
            return new WMIO2helper();
        }
    }
}
