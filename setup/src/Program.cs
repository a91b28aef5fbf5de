/*
 * Runs setup.bat from the folder that holds the executable. Its standard output is logged as Info
 * and its standard error as Warning, line by line, and its exit code is logged once it ends.
 */
using System.Diagnostics;
using System.IO;
using System.Reflection;

namespace setup
{
    class Program
    {
        private static Logger _log = new Logger("Setup", Logger.Level.Debug);

        static void Main(string[] args)
        {
            _log.Info("Setup started");

            // Taken from the entry assembly's location rather than the current directory, so it
            // works however the program is launched.
            var directory = new FileInfo(Assembly.GetEntryAssembly().Location).Directory.FullName;
            _log.Info("Setup location: " + directory);
            ExecuteCommand(".\\setup.bat", directory);
        }

        static void ExecuteCommand(string command, string workDirectory)
        {
            // Redirecting the output streams requires UseShellExecute to be false.
            var processInfo = new ProcessStartInfo(command)
            {
                WorkingDirectory = workDirectory,
                CreateNoWindow = true,
                UseShellExecute = false,
                RedirectStandardError = true,
                RedirectStandardOutput = true,
            };

            var process = Process.Start(processInfo);

            process.OutputDataReceived += (object sender, DataReceivedEventArgs e) => _log.Info(e.Data);
            // Handlers are attached before asynchronous reading starts so no early lines are
            // missed.
            process.BeginOutputReadLine();

            process.ErrorDataReceived += (object sender, DataReceivedEventArgs e) => _log.Warning(e.Data);
            process.BeginErrorReadLine();
            
            // With asynchronous reading, this parameterless wait also waits for the output and
            // error handlers to finish.
            process.WaitForExit();

            _log.Info(string.Format("ExitCode: {0}", process.ExitCode));
            process.Close();
        }
    }
}
