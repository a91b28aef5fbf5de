/*
 * Fills ServerSettings at init with OS, BIOS, EC, model and serial information read from the
 * registry, WMI and WMIO. On each tick, run drives the server half of a save handshake held in
 * ServerSettings flags. Once the client has saved an applied configuration, it saves and resets
 * devices, and on the following tick it clears the cycle. It also reacts to the one-shot
 * ClientLoaded, ClientOpened and machine reset flags. finalize saves the registry and sets
 * TriggerClose, which the keep-alive task reads to stop restarting the client.
 */
using TaldaDor.Common.Machine;
using TaldaDor.Common.Model;
using Microsoft.Win32;
using System.Management;

namespace TaldaDor.Common.Tasks
{
    /// <summary>
    /// The ServiceManager
    /// </summary>
    public class ServerSettingsTask : MachineTask<ServerMachineBase>
    {
        /// <summary>
        /// Initing the task
        /// </summary>
        /// <param name="machine"></param>
        public ServerSettingsTask(ServerMachineBase machine)
            : base("Main Server Machine Task", machine) { }

        /// <summary>
        /// Sync registry and read system information
        /// </summary>
        protected override void init()
        {
            _machine.SyncRegistry();
            using RegistryKey regBase = Registry.LocalMachine.OpenSubKey("Software", true);
            using RegistryKey regKey = RegistryHelper.OpenOrCreate(regBase, "GARVETRO\\OS");
            // The key is opened writable and created if missing, which needs write access to the
            // local-machine hive; a missing value yields an empty string.
            string version = (string)regKey.GetValue("Version", "");
            _machine.RootSettings.ServerSettings.OSVersion = version;
            _machine.RootSettings.ServerSettings.BIOSVersion = GetBiosVersion();
            _machine.RootSettings.ServerSettings.ECVersion = _machine.WMIO.GetECVersion();
            _machine.RootSettings.ServerSettings.ModelName = GetModelName();
            _machine.RootSettings.ServerSettings.SerialNumber = GetSerialNumber();


        }

        /// <summary>
        /// If the service and other depends is accesable
        /// </summary>
        /// <returns></returns>
        protected override bool canRun()
        {
            if (!checkDevices(new Devices.Device[]
                {
                    _machine
                }
                ))
                return false;
            return true;
        }

        /// <summary>
        /// Wait for applied, and update data wants
        /// </summary>
        protected override void run()
        {
            ServerMachineSettings sms = _machine.RootSettings.ServerSettings;
            // Handshake trace: the client task sets ClientSaved once Applied is true. On the next
            // tick the second block sets ServerSaved, saves and resets devices. One tick later all
            // three flags are true, and this block clears them. Because this check comes first,
            // the clearing always happens a tick after the save.
            if (sms.Applied && sms.ServerSaved && sms.ClientSaved)
            {
                sms.Applied = false;
                sms.ServerSaved = false;
                sms.ClientSaved = false;
            }
            if (sms.Applied && !sms.ServerSaved && sms.ClientSaved)
            {
                sms.ServerSaved = true;
                _machine.SaveRegistry();
                _machine.ResetDevices();
            }
            // ClientLoaded is a one-shot request to reapply the last saved WMIO settings.
            if (sms.ClientLoaded)
            {
                _machine.WMIO.ApplyLastTime();
                sms.ClientLoaded = false;
            }
            // ClientOpened is also raised by the WMIO device task after a toggle; the reader port
            // lists are refreshed once per request.
            if (sms.ClientOpened)
            {
                sms.ClientOpened = false;
                _machine.BarcodeReader.UpdatePortNames();
                _machine.RFIDReader.UpdatePortNames();
            }
            // The flag is cleared before acting, so one request triggers exactly one reset and
            // reapply.
            if(_machine.ResetFlag)
            {
                _machine.ResetFlag = false;
                _machine.ResetDevices();
                _machine.WMIO.ApplyLastTime();
            }
        }

        /// <summary>
        /// Save registry and trigger close
        /// </summary>
        protected override void finalize()
        {
            _machine.SaveRegistry();
            // Set after the save, so the keep-alive task stops restarting the client only once
            // settings are stored.
            _machine.RootSettings.ServerSettings.TriggerClose = true;
        }

        /// <summary>
        /// Get bios version
        /// </summary>
        /// <returns></returns>
        private string GetBiosVersion()
        {
            using ManagementObjectSearcher searcher =
                new ManagementObjectSearcher("SELECT * FROM Win32_BIOS");
            using ManagementObjectCollection information = searcher.Get();
            // Returns the value from the first BIOS object, or an empty string when WMI returns
            // none.
            foreach (ManagementObject obj in information)
            {
                return (string)obj["SMBIOSBIOSVersion"];
            }
            return "";
        }

        /// <summary>
        /// Get serial number
        /// </summary>
        /// <returns></returns>
        private string GetSerialNumber()
        {
            using ManagementObjectSearcher searcher =
                new ManagementObjectSearcher("SELECT * FROM Win32_BIOS");
            using ManagementObjectCollection information = searcher.Get();
            foreach (ManagementObject obj in information)
            {
                // Same query as the BIOS version, reading the serial number instead.
                return (string)obj["SerialNumber"];
            }
            return "";
        }

        /// <summary>
        /// Get model name
        /// </summary>
        /// <returns></returns>
        private string GetModelName()
        {
            using ManagementObjectSearcher searcher =
                new ManagementObjectSearcher("SELECT * FROM Win32_ComputerSystemProduct");
            using ManagementObjectCollection information = searcher.Get();
            // Uses the first product object's Name, or an empty string when there is none.
            foreach (ManagementObject obj in information)
            {
                return (string)obj["Name"];
            }
            return "";
        }
    }
}
