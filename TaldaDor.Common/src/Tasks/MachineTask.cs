using TaldaDor.Common.Machine;

namespace TaldaDor.Common.Tasks
{
    /// <summary>
    /// Task that works on a machine
    /// </summary>
    /// <typeparam name="M">Type of the machine</typeparam>
    public abstract class MachineTask<M> : ControlTask
    {
        /// <summary>
        /// Owner machine
        /// </summary>
        protected M _machine { get; set; }

        /// <summary>
        /// Create the task
        /// </summary>
        /// <param name="name">Name of the task</param>
        /// <param name="machine">Owner machine</param>
        public MachineTask(string name, M machine) : base(name)
        {
            _machine = machine;
        }
    }

    /// <summary>
    /// The GUIManager
    /// </summary>
    /// <typeparam name="M"></typeparam>
    public class ClientSettingsTask<M> : MachineTask<M> where M : ClientMachineBase
    {
        /// <summary>
        /// Timer for reset
        /// </summary>
        private System.DateTime noModelSince;

        /// <summary>
        /// Initing the task
        /// </summary>
        /// <param name="machine"></param>
        public ClientSettingsTask(M machine) : base("Main Client Machine Task", machine) { }

        /// <summary>
        /// Load registry and make prepares
        /// </summary>
        protected override void init()
        {
            _machine.LoadRegistry();
            noModelSince = System.DateTime.Now;
        }

        /// <summary>
        /// Run if there is no server connection, or connection is able
        /// </summary>
        /// <returns></returns>
        protected override bool canRun()
        {
            if (!checkDevices(new Devices.Device[]
                {
                    _machine,
                    _machine.Client
                }
                ))
                return false;
            return true;
        }

        /// <summary>
        /// Perform resets if server data is not accurate
        /// Perform save if server data is applied
        /// </summary>
        protected override void run()
        {
            // If the server settings or their device list are still missing, the client connection
            // is released at most once every 15 seconds to force a reconnect.
            if (_machine.RootSettings.ServerSettings == null || _machine.RootSettings.ServerSettings.Devices == null)
            {
                var now = System.DateTime.Now;
                if (noModelSince.AddSeconds(15) < now)
                {
                    noModelSince = now;
                    _machine.Client.Release();
                }
            }
            else
            {
                var m = _machine.RootSettings.ServerSettings;
                // ClientSaved makes the save happen once per apply cycle. ServerSettingsTask
                // resets the flags after both sides have saved.
                if (m.Applied && !m.ClientSaved)
                {
                    m.ClientSaved = true;
                    _machine.SaveRegistry();
                    _machine.UpdateLanguage();
                }
                if(m.DeviceChanged)
                {
                    m.DeviceChanged = false;
                    _machine.SaveRegistry();
                }
            }
        }

        /// <summary>
        /// Save the registry
        /// </summary>
        protected override void finalize()
        {
            _machine.SaveRegistry();
        }

        private void UnlockWebcamApp()
        {
            try
            {
                var ps = System.Management.Automation.PowerShell.Create();
                ps.AddScript("checknetisolation loopbackexempt -a -n=\"TaldaDor.Camera_89rqdtbvk631r\"");
                ps.AddCommand("Out-String");
                var psOutput = ps.Invoke();
                foreach (var o in psOutput)
                {
                    Log.Info(o.ToString());
                }
            }
            catch (System.Exception ex)
            {
                Log.Error("Powershell error", ex);
            }
        }

        private void EnableKeyboard()
        {
            try
            {
                System.Diagnostics.Process p = new System.Diagnostics.Process();
                p.StartInfo.FileName = "REG";
                p.StartInfo.Arguments = "ADD HKEY_CURRENT_USER\\SOFTWARE\\Microsoft\\TabletTip\\1.7 /v EnableDesktopModeAutoInvoke /t REG_DWORD /d 1";
                p.StartInfo.UseShellExecute = false;
                p.StartInfo.RedirectStandardOutput = true;
                p.StartInfo.RedirectStandardError = true;
                p.Start();
                while (!p.StandardOutput.EndOfStream)
                {
                    string line = p.StandardOutput.ReadLine();
                    Log.Info(line);
                }
                while (!p.StandardError.EndOfStream)
                {
                    string line = p.StandardError.ReadLine();
                    Log.Warning(line);
                }
            }
            catch (System.Exception ex)
            {
                Log.Error("Powershell error", ex);
            }
        }
    }
}
