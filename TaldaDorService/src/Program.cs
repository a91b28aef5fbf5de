using System;
using System.Runtime.InteropServices;
using System.Threading;
using BririDex;
using PelleBex;
using TaldaDor.Common.Machine;

namespace TaldaDorService
{
    /// <summary>
    /// Starts the device service of a model and runs it until SIGINT or SIGTERM.
    /// </summary>
    class Program
    {
        static int Main(string[] args)
        {
            string model = args.Length > 0 ? args[0] : "PelleBex";
            ServerMachineBase machine;
            if (model == "PelleBex")
                machine = new PelleBexServerMachine("PelleBex Server", new PelleBexServerMachineSettings());
            else if (model == "BririDex")
                machine = new BririDexServerMachine("BririDex Server", new BririDexServerMachineSettings());
            else
            {
                Console.Error.WriteLine("Usage: TaldaDorService [PelleBex|BririDex]");
                return 2;
            }
            // The client that KeepAliveClientTask starts inherits this environment and takes the model from it.
            Environment.SetEnvironmentVariable("TALDADOR_MODEL", model);

            var stop = new ManualResetEventSlim();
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
