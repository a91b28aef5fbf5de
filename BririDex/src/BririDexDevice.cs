/*
 * Describes the WMIO IO board used by the server machine. It is exported through MEF as a
 * WMIODevice and gets its hardware access from a WMIO2helper. CreateDevices lays out two banks of
 * eight IO slots by type, sharing one PAUSE instance between both banks.
 */
using System.ComponentModel.Composition;
using TaldaDor.Common.Devices;
using TaldaDor.Common.Model;
using wmio2wrapper;

namespace BririDex
{
    public class BririDexDeviceSettings : WMIODeviceSettings
    {
    }

    [Export(typeof(WMIODevice))]
    public class BririDexDevice : WMIODevice
    {
        private BririDexDeviceSettings _settings;
        /// <summary>
        /// The settings object is created here and handed to the base; the as-cast gives typed
        /// access and yields null if Settings is not a BririDexDeviceSettings.
        /// </summary>
        public BririDexDevice() : base("AgileS-NI WMIO", new BririDexDeviceSettings(), false)
        {
            _settings = Settings as BririDexDeviceSettings;
        }

        protected override void CreateDevices(out IODevice[] Dev1, out IODevice[] Dev2)
        {
            // Held in locals so the same instance can be placed in a bank by reference; pause
            // appears in both Dev1 and Dev2.
            IODevice rfid = new IODevice(IODeviceType.RFID);
            IODevice pause = new IODevice(IODeviceType.PAUSE); 

            // Array position sets slot order. READY and VOLUME start enabled, also when logged
            // off, and IODevice(false) fills positions with no named type.
            Dev1 = new IODevice[]
            {
                new IODevice(IODeviceType.READY){EnabledByDefault=true, EnabledWhenLoggedOff=true, EnabledLastTime=true},
                new IODevice(IODeviceType.NOT_READY),
                new IODevice(IODeviceType.CURRENT),
                new IODevice(false),
                new IODevice(IODeviceType.ALARM),
                pause,
                new IODevice(false),
                new IODevice(IODeviceType.VOLUME){EnabledByDefault=true, EnabledWhenLoggedOff=true, EnabledLastTime=true}, 
            };

            Dev2 = new IODevice[]
            {
                new IODevice(IODeviceType.HOT_POINT),
                pause,
                rfid,
                new IODevice(IODeviceType.HOT_PROCESS),
                new IODevice(IODeviceType.RESET),
                new IODevice(true),
                new IODevice(false),
                new IODevice(false),
            };
        }
        protected override IWMIO CreateWMIO()
        {
            return new WMIO2helper();
        }
    }
}
