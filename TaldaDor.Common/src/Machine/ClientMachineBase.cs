/*
 * Turns function-key events into actions on a client machine and keeps its settings in step with
 * model updates from the client connection. The constructor wraps the client settings in an
 * AgileMachineSettings; the server half arrives through the client's MainModelChanged event, which
 * merges it under a lock and reapplies the UI language. Each Fn method looks up its bound
 * FunctionKey in the server settings' Hotkeys and hands it to FN_keyPress, which launches or
 * signals a camera app, starts a process, synthesizes a keystroke or flags a touch-mode cycle.
 * Save and Load persist each non-null half under its own store name.
 */
using TaldaDor.Common.Communication;
using TaldaDor.Common.Devices;
using TaldaDor.Common.Model;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using WindowsInput;
using WindowsInput.Native;

namespace TaldaDor.Common.Machine
{
    public abstract class ClientMachineBase : MachineBase
    {
        /// <summary>
        /// Read from the base's _settings after the base constructor runs; it is null if that
        /// object is not an AgileMachineSettings.
        /// </summary>
        public AgileMachineSettings RootSettings;

        public event EventHandler<EventArgs> OnMachineClosing;
        public void MachineClosing()
        {
            OnMachineClosing?.Invoke(this, null);
        }

        public TaldaDorClient Client { get; set; }

        /// <summary>
        /// Used only for the volume keys; the other keystroke paths create their own simulator.
        /// </summary>
        InputSimulator sim = new InputSimulator();

        /// <summary>
        /// CreateSettings sets only the client half; the server half is filled by later
        /// MainModelChanged updates.
        /// </summary>
        public ClientMachineBase(string name, ClientMachineSettings settings) : base(name, CreateSettings(settings), StoreType.User)
        {
            RootSettings = _settings as AgileMachineSettings;
            UpdateLanguage();
            Client.MainModelChanged += Client_MainModelChanged;
        }

        /// <summary>
        /// Guards RootSettings during a model merge and the IsReady check; the other members read
        /// it without this lock.
        /// </summary>
        object clientLocker = new object();

        private static AgileMachineSettings CreateSettings(ClientMachineSettings settings)
        {
            return new AgileMachineSettings { ClientSettings = settings };
        }



        /// <summary>
        /// Each half replaces the local one only when the update carries it, so an update with only
        /// server settings keeps the current client settings. The language is reapplied last so
        /// that a changed server language takes effect.
        /// </summary>
        private void Client_MainModelChanged(object sender, MainModelChangedEventArgs e)
        {
            lock (clientLocker)
            {
                if (e.RootSettings.ClientSettings != null) this.RootSettings.ClientSettings = e.RootSettings.ClientSettings;
                if (e.RootSettings.ServerSettings != null) this.RootSettings.ServerSettings = e.RootSettings.ServerSettings;
                SyncRegistry();
                UpdateLanguage();
            }
        }

        /// <summary>
        /// Reads under the merge lock, so it never sees one half of an update applied and the other
        /// not.
        /// </summary>
        public bool IsReady()
        {
            lock (clientLocker)
            {
                return RootSettings.ServerSettings != null && RootSettings.ServerSettings.ClientLoaded;
            }
        }

        /// <summary>
        /// Takes the first device of the given type and sets Pressed only when that device is
        /// enabled and not already pressed.
        /// </summary>
        public void DisableDevice(IODeviceType type)
        {
            IODevice d = RootSettings.ServerSettings.Devices.Where(x => x.Type == type).FirstOrDefault();
            if (d != null && d.Enabled && !d.Pressed) d.Pressed = true;
        }


        /// <summary>
        /// Falls back to en-US when the server settings, their service settings or the language are
        /// missing or empty, or when reading the language throws.
        /// </summary>
        public void UpdateLanguage()
        {
            string languageString = "en-US";
            if (RootSettings.ServerSettings!=null && RootSettings.ServerSettings.ServiceServerSettings != null)
            {
                try
                {
                    string tmp = RootSettings.ServerSettings.ServiceServerSettings.Language;
                    if(!string.IsNullOrEmpty(tmp))languageString = tmp;
                }
                catch
                {

                }
            }
            CultureInfo Culture = new CultureInfo(languageString);

            // Setting the process-wide defaults as well as the current thread makes threads
            // started later use the same culture for formatting and resources.
            System.Globalization.CultureInfo.DefaultThreadCurrentCulture = Culture;
            System.Globalization.CultureInfo.DefaultThreadCurrentUICulture = Culture;
            System.Threading.Thread.CurrentThread.CurrentCulture = Culture;
            System.Threading.Thread.CurrentThread.CurrentUICulture = Culture;
        }



        public override void Save(StoreType type)
        {
            if (RootSettings.ClientSettings != null)
                RootSettings.ClientSettings.saveSettings("TaldaDorClient", type);
            if (RootSettings.ServerSettings != null)
                RootSettings.ServerSettings.saveSettings("TaldaDorService", type);
        }

        public override void Load(StoreType type)
        {
            if (RootSettings.ClientSettings != null)
                RootSettings.ClientSettings.loadSettings("TaldaDorClient", type, true);
            if (RootSettings.ServerSettings != null)
                RootSettings.ServerSettings.loadSettings("TaldaDorService", type, false);
        }

        
        /// <summary>
        /// Each Fn method reads its binding at call time, so the server settings and their Hotkeys
        /// must already be present.
        /// </summary>
        public void Fn1()
        {
            FunctionKey key = RootSettings.ServerSettings.Hotkeys.Fn1;
            FN_keyPress(key);

        }
        public void Fn1_long()
        {
            FunctionKey key = RootSettings.ServerSettings.Hotkeys.Fn1_long;
            FN_keyPress(key);

        }
        public void Fn2()
        {
            FunctionKey key = RootSettings.ServerSettings.Hotkeys.Fn2;
            FN_keyPress(key);

        }
        public void Fn2_long()
        {
            FunctionKey key = RootSettings.ServerSettings.Hotkeys.Fn2_long;
            FN_keyPress(key);

        }

        /// <summary>
        /// A VolumeControl binding sends the system volume-up key; any other type goes through
        /// FN_keyPress.
        /// </summary>
        public void FN_plus()
        {
            FunctionKey key = RootSettings.ServerSettings.Hotkeys.FnPlus;
            if (key.KeyType == FunctionType.VolumeControl) sim.Keyboard.KeyPress(VirtualKeyCode.VOLUME_UP);
            else FN_keyPress(key);

        }
        public void FN_minus()
        {
            FunctionKey key = RootSettings.ServerSettings.Hotkeys.FnMinus;
            if (key.KeyType == FunctionType.VolumeControl) sim.Keyboard.KeyPress(VirtualKeyCode.VOLUME_DOWN);
            else FN_keyPress(key);
        }

        public void SetVersion(string ver)
        {
            RootSettings.ServerSettings.TaldaDorVersion = ver;
        }

        /// <summary>
        /// Types the switch does not list, VolumeControl among them, do nothing here.
        /// </summary>
        private void FN_keyPress(FunctionKey key)
        { 

            switch (key.KeyType)
            {
                // If no process named TaldaDor.Camera is running, the app is started through
                // explorer with a shell:appsfolder path; otherwise Right Alt + Right Ctrl + Right
                // Shift + 9 is sent instead of starting a second copy.
                case FunctionType.TriggerCamera:
                    try
                    {
                        //Aanroepen camera app
                        if (System.Diagnostics.Process.GetProcessesByName("TaldaDor.Camera").Length == 0)
                        {
                            System.Diagnostics.Process p = new System.Diagnostics.Process();
                            p.StartInfo.UseShellExecute = false;
                            p.StartInfo.FileName = "explorer";
                            p.StartInfo.Arguments = "shell:appsfolder\\TaldaDor.Camera_7da83b7ercyj6!App";
                            p.Start();
                        }
                        else
                        {
                            InputSimulator sim1 = new InputSimulator();
                            List<VirtualKeyCode> modifiers1 = new List<VirtualKeyCode>();
                            modifiers1.Add(VirtualKeyCode.RMENU);
                            modifiers1.Add(VirtualKeyCode.RCONTROL);
                            modifiers1.Add(VirtualKeyCode.RSHIFT);
                            sim1.Keyboard.ModifiedKeyStroke(modifiers1, VirtualKeyCode.VK_9);
                        }
                   }
                   catch (Exception ex1)
                   {
                       // A failure in either branch is logged and swallowed, so the key handler
                       // does not throw.
                       _log.Error("Camera trigger error", ex1);
                   }
                    break;

                case FunctionType.ExecuteProcess:

                    // A start failure is logged with the path and arguments and is not rethrown.
                    try
                    {
                        System.Diagnostics.Process p = new System.Diagnostics.Process();
                        p.StartInfo.UseShellExecute = key.UseShellExecute;
                        p.StartInfo.FileName = key.ExecutionPath;
                        p.StartInfo.Arguments = key.Arguments;
                        p.Start();
                        // Only this handle is released; the started program runs on.
                        p.Dispose();
                    }
                    catch (Exception ex2)
                    {
                        Logger.GLOBAL.Error("Function error when executing " + key.ExecutionPath + " " + key.Arguments, ex2);
                    }
                    break;
                
                case FunctionType.Hotkey:

                    // Modifiers are added in the order Alt, Ctrl, Shift, Windows, always as the
                    // right-hand keys, so a binding with Ctrl and Shift set yields RCONTROL,
                    // RSHIFT. ModifiedKeyStroke holds these keys down around a press of the key
                    // code.
                    InputSimulator sim2 = new InputSimulator();
                    List<VirtualKeyCode> modifiers = new List<VirtualKeyCode>();
                    if (key.Alt) modifiers.Add(VirtualKeyCode.RMENU);
                    if (key.Ctrl) modifiers.Add(VirtualKeyCode.RCONTROL);
                    if (key.Shift) modifiers.Add(VirtualKeyCode.RSHIFT);
                    if (key.Windows) modifiers.Add(VirtualKeyCode.RWIN);
                    VirtualKeyCode keyCode = key.KeyCode();
                    sim2.Keyboard.ModifiedKeyStroke(modifiers, keyCode);
                    break;
                case FunctionType.CycleTouchMode:

                    // Only sets a flag on the server settings; no input is sent from here.
                    RootSettings.ServerSettings.CycleTouch = true;
                    break;

            }

        }
    }
}
