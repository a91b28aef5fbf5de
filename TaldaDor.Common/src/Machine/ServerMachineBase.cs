/*
 * Builds the server-side machine around an AgileMachineSettings root. The root holds the given
 * server settings and a new client settings object. After the base constructor has created the
 * devices, the constructor links the settings objects of the readers, the service server and the
 * WMIO device into the server settings, then adds default hotkeys. Save and Load handle the client
 * and server parts under "TaldaDorClient" and "TaldaDorService", skipping any part that is null.
 * ResetFlag is a lock-guarded flag shared across threads.
 */
using TaldaDor.Common.Communication;
using TaldaDor.Common.Devices;
using TaldaDor.Common.Model;
using System;

namespace TaldaDor.Common.Machine
{
    public abstract class ServerMachineBase : MachineBase
    {
        public DeviceControlServer DeviceControlService { get; set; }
        public WMIODevice WMIO { get; set; }
        public TaldaDorServer ServiceServer { get; set; }
        public ReaderDevice BarcodeReader { get; set; }
        public ReaderDevice RFIDReader { get; set; }
        public AgileMachineSettings RootSettings { get; set; }

        private Object _ResetFlagLocker = new Object();
        private bool _ResetFlag;
        public bool ResetFlag
        {
            get
            {
                lock (_ResetFlagLocker)
                {
                    return _ResetFlag;
                }
            }
            set
            {
                lock (_ResetFlagLocker)
                {
                    _ResetFlag = value;
                }
            }
        }

        /// <summary>
        /// BarcodeReader, RFIDReader, ServiceServer and WMIO must already be set when this body
        /// runs, so they have to be assigned during CreateDevices or CreateTasks, or the lines
        /// below throw.
        /// </summary>
        public ServerMachineBase(string name, ServerMachineSettings settings)
            : base(name, CreateSettings(name, settings), StoreType.System)
        {
            
            // The cast succeeds because CreateSettings passed an AgileMachineSettings to the base
            // constructor, which stored it in _settings.
            RootSettings = _settings as AgileMachineSettings;
            // The Device constructor set NameID to name. Every " Server" is removed, so "Hall
            // Server" becomes "Hall".
            RootSettings.ServerSettings.NameID = RootSettings.NameID.Replace(" Server", "");
            RootSettings.ServerSettings.BarcodeSettings = BarcodeReader._settings;
            RootSettings.ServerSettings.RFIDSettings = RFIDReader._settings;
            RootSettings.ServerSettings.ServiceServerSettings = ServiceServer._settings;
            RootSettings.ServerSettings.Devices = WMIO.DeviceList;
            RootSettings.ServerSettings.Touch = WMIO.Touch;
            RootSettings.ServerSettings.Batteries = new BatteryModel[] { WMIO.InternalBattery, WMIO.ExternalBattery };
            RootSettings.ServerSettings.Hotkeys = new Hotkeys() {
                NameID = "Hotkeys",
                Fn1 = new FunctionKey() { NameID="Funtion key 1", KeyType=FunctionType.ExecuteProcess},
                Fn1_long = new FunctionKey() { NameID="Funtion key 1 long", KeyType=FunctionType.ExecuteProcess},
                Fn2 = new FunctionKey() { NameID="Funtion key 2", KeyType=FunctionType.ExecuteProcess},
                Fn2_long = new FunctionKey() { NameID="Funtion key 2 long", KeyType=FunctionType.ExecuteProcess},
                FnPlus = new FunctionKey() { NameID="Funtion key plus", KeyType=FunctionType.VolumeControl },
                FnMinus = new FunctionKey() { NameID="Funtion key minus", KeyType=FunctionType.VolumeControl }
            };
        }

        /// <summary>
        /// Must be static because it runs as an argument to the base constructor, before any
        /// instance state exists.
        /// </summary>
        private static AgileMachineSettings CreateSettings(string name, ServerMachineSettings settings)
        {
            return new AgileMachineSettings() { ServerSettings=settings, ClientSettings= new ClientMachineSettings() };
        }

        /// <summary>
        /// Each Release leaves its device in Standby or Error. The main loop re-inits the enabled
        /// ones once three seconds have passed since their last Init.
        /// </summary>
        public void ResetDevices()
        {
            _log.Warning("Reset devices");
                WMIO.Release();
                RFIDReader.Release();
                BarcodeReader.Release();
        }

        /// <summary>
        /// Client settings are saved before server settings; Load reads them in the same order.
        /// </summary>
        public override void Save(StoreType type)
        {
            if (RootSettings.ClientSettings != null)
            {
                RootSettings.ClientSettings.saveSettings("TaldaDorClient", type);
            }
            if (RootSettings.ServerSettings != null)
            {
                RootSettings.ServerSettings.saveSettings("TaldaDorService", type);
            }
        }

        public override void Load(StoreType type)
        {
            if (RootSettings.ClientSettings != null)
            {
                RootSettings.ClientSettings.loadSettings("TaldaDorClient", type,true);
            }
            if (RootSettings.ServerSettings != null)
            {
                RootSettings.ServerSettings.loadSettings("TaldaDorService", type, true);
            }
           
        }
    }
}
