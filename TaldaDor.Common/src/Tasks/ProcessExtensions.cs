using System.Diagnostics;
using System.IO;

namespace TaldaDor.Common.Tasks
{
    /// <summary>
    /// Starts a program for the logged-on user
    /// </summary>
    public static class ProcessExtensions
    {
        /// <summary>
        /// Start a program in workDir; on this platform a built program has no .exe, so the name
        /// without it is used where only that exists
        /// </summary>
        /// <returns>true when started</returns>
        public static bool StartProcessAsCurrentUser(string appPath, string cmdLine, string workDir, bool visible, bool inheritEnvironment)
        {
            string path = Path.Combine(workDir ?? "", appPath);
            if (!File.Exists(path) && path.EndsWith(".exe") && File.Exists(path.Substring(0, path.Length - 4)))
                path = path.Substring(0, path.Length - 4);
            try
            {
                var info = new ProcessStartInfo(path, cmdLine ?? "") { WorkingDirectory = workDir, CreateNoWindow = !visible, UseShellExecute = false };
                if (!inheritEnvironment)
                    info.Environment.Clear();
                Process.Start(info);
                return true;
            }
            catch (System.Exception ex)
            {
                Logger.GLOBAL.Error("Can't start " + path, ex);
                return false;
            }
        }
    }
}
