using System;
using System.Runtime.InteropServices;
using System.Threading;
using BririDex;
using PelleBex;
using TaldaDor.Common.Machine;

namespace TaldaDor
{
    /// <summary>
    /// Starts the user client of a model and runs it until the service closes it, SIGINT or SIGTERM.
    /// </summary>
    class Program
    {
        static int Main(string[] args)
        {
            string model = args.Length > 0 ? args[0] : Environment.GetEnvironmentVariable("TALDADOR_MODEL") ?? "PelleBex";
            ClientMachineBase machine;
            if (model == "PelleBex")
                machine = new PelleBexClientMachine("PelleBex Client", new PelleBexClientMachineSettings());
            else if (model == "BririDex")
                machine = new BririDexClientMachine("BririDex Client", new BririDexClientMachineSettings());
            else
            {
                Console.Error.WriteLine("Usage: TaldaDor [PelleBex|BririDex]");
                return 2;
            }

            // Added after the machine's own handler, so the user's settings are loaded by now;
            // nothing else tells the service so.
            machine.Client.MainModelChanged += (sender, e) =>
            {
                machine.SetVersion(typeof(Program).Assembly.GetName().Version.ToString());
                machine.RootSettings.ServerSettings.ClientLoaded = true;
            };

            var stop = new ManualResetEventSlim();
            machine.OnMachineClosing += (sender, e) => stop.Set();
            using (PosixSignalRegistration.Create(PosixSignal.SIGINT, c => { c.Cancel = true; stop.Set(); }))
            using (PosixSignalRegistration.Create(PosixSignal.SIGTERM, c => { c.Cancel = true; stop.Set(); }))
            {
                machine.Init();
                stop.Wait();
                machine.Release();
            }
            return 0;
        }
    }
}
