// Stand-in for Cassia's terminal server sessions: one active session per user that `who` lists.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Security.Principal;

namespace Cassia
{
    /// <summary>
    /// This stub's enum has only two members, while Cassia's ConnectionState has more, such as
    /// Idle, Listening and Connected.
    /// </summary>
    public enum ConnectionState
    {
        Active,
        Disconnected
    }

    /// <summary>
    /// A session's account by name: NTAccount cannot be made off Windows, so this stands in for it
    /// and compares with an NTAccount as one would.
    /// </summary>
    public class SessionAccount
    {
        private readonly string _name;

        public SessionAccount(string name)
        {
            _name = name;
        }

        public override string ToString() { return _name; }
        public override bool Equals(object obj) { return obj is SessionAccount a && a._name == _name; }
        public override int GetHashCode() { return _name.GetHashCode(); }
        public static bool operator ==(SessionAccount a, NTAccount b) { return a?._name == b?.Value; }
        public static bool operator !=(SessionAccount a, NTAccount b) { return !(a == b); }
    }

    public interface ITerminalServicesSession
    {
        SessionAccount UserAccount { get; }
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
            public SessionAccount UserAccount { get; set; }
            /// <summary>
            /// Every session here reports Active, whereas Cassia reports each session's real
            /// connection state, which can be Disconnected.
            /// </summary>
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
                return _users.Select(u => (ITerminalServicesSession)new Session { UserAccount = new SessionAccount(u) }).ToList();
            }

            public void Dispose()
            {
            }
        }
    }
}
