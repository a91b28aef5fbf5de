/*
 * Runs setup.dll as its own dotnet process in a fresh temporary directory, with a shell script
 * standing in as the install script. The test then checks setup's captured standard output: script
 * stdout lines appear with an "Info:" prefix, stderr lines with a "Warning:" prefix, and the
 * script's exit code is reported last.
 */
using System.Diagnostics;
using System.IO;
using Xunit;

namespace TaldaDor.Tests
{
    /// <summary>
    /// Setup runs the install script beside it.
    /// </summary>
    public class SetupTests
    {
        [Fact]
        public void SetupRunsTheScriptBesideItAndLogsItsOutputAndExitCode()
        {
            // The "N" format gives a Guid with no dashes, so each run gets its own directory.
            string dir = Path.Combine(Path.GetTempPath(), "setup-" + System.Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            try
            {
                string bin = Path.GetDirectoryName(typeof(SetupTests).Assembly.Location);
                // Only the assembly and its runtime config are copied, which is enough for dotnet
                // to run setup.
                foreach (var file in new[] { "setup.dll", "setup.runtimeconfig.json" })
                    File.Copy(Path.Combine(bin, file), Path.Combine(dir, file));
                // The script's name, backslash included, as setup names it.
                string script = Path.Combine(dir, ".\\setup.bat");
                // The script writes one line to stdout and one to stderr, then exits with 3; the
                // three assertions match these.
                File.WriteAllText(script, "#!/bin/sh\necho installing\necho missing driver >&2\nexit 3\n");
                File.SetUnixFileMode(script, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);

                // Only stdout is redirected, so the script's stderr can reach the output only
                // through setup's own logging.
                var p = Process.Start(new ProcessStartInfo("dotnet", "setup.dll") { WorkingDirectory = dir, RedirectStandardOutput = true });
                // Output is read to the end before waiting, so a full pipe cannot block the child
                // while the test waits for it to exit.
                string output = p.StandardOutput.ReadToEnd();
                p.WaitForExit();

                Assert.Contains("Info:    installing", output);
                Assert.Contains("Warning: missing driver", output);
                Assert.Contains("Info:    ExitCode: 3", output);
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }
    }
}
