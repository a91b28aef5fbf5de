/*
 * Every two seconds, checks whether a session user is active and whether any process named
 * "TaldaDor" is running. When a user is active and no such process exists, it starts the client in
 * that user's session, with start attempts limited to one per two seconds after init or after the
 * previous try. The user name from the previous check is kept, so that a change from a logged-on
 * user to none triggers reapplying the last saved WMIO settings. Both actions are skipped while
 * the server's TriggerClose flag is set, which the server settings task does in its finalize.
 */
using System;
using System.Diagnostics;
using System.Linq;
using TaldaDor.Common.Machine;

namespace TaldaDor.Common.Tasks
{
    /// <summary>
    /// Restarts the user-side client process when a user is logged on and no "TaldaDor"
    /// process is running, and reapplies the last device settings once the user logs off.
    /// </summary>
    public class KeepAliveClientTask : MachineTask<ServerMachineBase>
    {
        /// <summary>
        /// The result of LoggedOn at the previous check; null when no active user was found.
        /// </summary>
        private string LoggedOnUserName;

        /// <summary>
        /// MinValue makes the first run perform a check immediately.
        /// </summary>
        private DateTime LastCheck = DateTime.MinValue;

        /// <summary>
        /// init resets this to the current time, so the first start attempt comes at least two
        /// seconds after init.
        /// </summary>
        private DateTime LastTry = DateTime.MinValue;

        /// <summary>
        /// Inisialice the task and give dependencys
        /// </summary>
        /// <param name="machine"></param>
        public KeepAliveClientTask(ServerMachineBase machine) : base("Keep alive client", machine)
        {
        }

        protected override void init()
        {
            LastTry = DateTime.Now;
        }

        /// <summary>
        /// Try running, if data source exist
        /// </summary>
        /// <returns></returns>
        protected override bool canRun()
        {
            if (!checkDevices(new Devices.Device[]
            {
                _machine
            }))
            {
                return false;
            }
            return true;
        }

        protected override void run()
        {
            if (LastCheck.AddSeconds(2) < DateTime.Now)
            {
                // Only processes whose name matches exactly count as running clients.
                Process[] processes = Process.GetProcesses();
                Process[] Clients = processes.Where(p => p.ProcessName == "TaldaDor").ToArray();
                // Only the count of clients is used below, so every handle is released here.
                foreach (Process process in processes)
                    process.Dispose();
                string loggedOn = LoggedOn();

                LastCheck = DateTime.Now;

                if (!_machine.RootSettings.ServerSettings.TriggerClose)
                {
                    try
                    {
                        // All three conditions must hold: an active user, no client process, and
                        // more than two seconds since the last attempt.
                        if (loggedOn != null && Clients.Length <= 0 && LastTry.AddSeconds(2) < DateTime.Now)
                        {
                            Log.Warning("Client started as " + loggedOn);
                            CreateClient();
                            // Updated even when the start failed, so a failing start is retried at
                            // most every two seconds.
                            LastTry = DateTime.Now;
                        }

                        // Fires only on the transition from a user to none. For example, a
                        // previous value of "user" with a current null applies the settings, while
                        // null followed by null does nothing.
                        if (LoggedOnUserName != loggedOn && loggedOn == null)
                        {
                            _machine.WMIO.ApplyLastTime();
                            Log.Info("Applying default settings");
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.Error("Cant start process.", ex);
                    }
                }
                // Stored even while TriggerClose is set, so a logoff seen during closing is not
                // acted on later.
                LoggedOnUserName = loggedOn;
            }
        }

        private void CreateClient()
        {
            // TriggerReset is cleared before every start attempt.
            _machine.RootSettings.ServerSettings.TriggerReset = false;
            // Starts the executable from the current working directory in the active user's
            // session; a false return is only logged.
            if (!ProcessExtensions.StartProcessAsCurrentUser("TaldaDor.exe", null, System.IO.Directory.GetCurrentDirectory(), true, true))
            {
                Log.Warning("Can't open client");
            }
        }

        /// <summary>
        /// Returns the account name of an Active session whose account is set and not empty. If
        /// several sessions match, the last one enumerated wins. Returns null when none match or
        /// when the session query throws, in which case the error is logged.
        /// </summary>
        private string LoggedOn()
        {
            string userName = null;
            try
            {
                var ts = new Cassia.TerminalServicesManager();
                using (var server = ts.GetLocalServer())
                {
                    server.Open();
                    foreach (Cassia.ITerminalServicesSession session in server.GetSessions())
                    {
                        if (session != null)
                        {
                            // Sessions without a user account are skipped.
                            if (session.UserAccount != default(System.Security.Principal.NTAccount))
                            {
                                if (!string.IsNullOrEmpty(session.UserAccount.ToString()))
                                {
                                    if (session.ConnectionState == Cassia.ConnectionState.Active)
                                    {
                                        userName = session.UserAccount.ToString();
                                    }
                                }
                            }
                        }
                    }
                }
                if (!string.IsNullOrWhiteSpace(userName))
                {
                    return userName;
                }
            }
            catch (Exception ex)
            {
                Log.Error("Can't get user, returning default.", ex);
                return null;
            }

            return userName;
        }

        protected override void finalize()
        {
        }
    }
}
