// Stand-in for Cassia's terminal server sessions: one active session per user that `who` lists.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Security.Principal;

namespace Cassia
{
    public enum ConnectionState
    {
        Active,
        Disconnected
    }

    public interface ITerminalServicesSession
    {
        NTAccount UserAccount { get; }
        ConnectionState ConnectionState { get; }
    }

    public interface ITerminalServer : IDisposable
    {
        void Open();
        IList<ITerminalServicesSession> GetSessions();
    }

    public class TerminalServicesManager
    {
        public ITerminalServer GetLocalServer()
        {
            return new LocalServer();
        }

        private class Session : ITerminalServicesSession
        {
            public NTAccount UserAccount { get; set; }
            public ConnectionState ConnectionState { get { return ConnectionState.Active; } }
        }

        private class LocalServer : ITerminalServer
        {
            private List<string> _users;

            public void Open()
            {
                var p = Process.Start(new ProcessStartInfo("who") { RedirectStandardOutput = true, UseShellExecute = false });
                string output = p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                _users = output.Split('\n', StringSplitOptions.RemoveEmptyEntries)
                    .Select(l => l.Split(' ', StringSplitOptions.RemoveEmptyEntries)[0]).Distinct().ToList();
            }

            public IList<ITerminalServicesSession> GetSessions()
            {
                return _users.Select(u => (ITerminalServicesSession)new Session { UserAccount = new NTAccount(u) }).ToList();
            }

            public void Dispose()
            {
            }
        }
    }
}
