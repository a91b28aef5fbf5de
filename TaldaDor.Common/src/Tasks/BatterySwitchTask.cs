/*
 * Polls the machine's WMIO device at most once per second. It turns the AC bit flags and two
 * battery percentages into status levels for an internal and an external battery model, and swaps
 * the active battery based on accelerometer readings and the reported battery location. canRun
 * lets the task proceed only while both the machine and WMIO are in the Run state. init seeds the
 * poll timestamp, and run does all the reading and writing on each tick. The two battery models
 * come from WMIO and are updated through their notifying setters, and a swap also sets or clears
 * the client popup message.
 */
using System;
using TaldaDor.Common.Machine;
using TaldaDor.Common.Model;

namespace TaldaDor.Common.Tasks
{
    /// <summary>
    /// Set battery status for GUI and swap if needed
    /// </summary>
    public class BatterySwitchTask : MachineTask<ServerMachineBase>
    {
        /// <summary>
        /// Last datachec time
        /// </summary>
        private DateTime _lastCheck;

        /// <summary>
        /// Check data in every x msec
        /// </summary>
        private readonly int checkDelay = 1000;

        /// <summary>
        /// initing
        /// </summary>
        /// <param name="name">Name of the task</param>
        /// <param name="machine">Parent machine</param>
        public BatterySwitchTask(string name, ServerMachineBase machine)
            : base(name, machine)
        {
        }

        /// <summary>
        /// First data check
        /// </summary>
        protected override void init()
        {
            // Seeding with the current time makes the first poll happen one checkDelay after init
            // rather than on the first run.
            _lastCheck = DateTime.Now;
        }

        /// <summary>
        /// Run if machine is running
        /// </summary>
        /// <returns></returns>
        protected override bool canRun()
        {
            // WMIO has to be running because every reading in run goes through it.
            if (!checkDevices(new Devices.Device[]
                    {
                        _machine,
                        _machine.WMIO
                    }
                ))
                return false;
            return true;
        }

        /// <summary>
        /// Checking data
        /// </summary>
        protected override void run()
        {
            DateTime now = DateTime.Now;
            // Example: with the last check at 10:00:00.000 and a delay of 1000 ms, a call at
            // 10:00:00.900 does nothing and one at 10:00:01.001 polls. The comparison is strict,
            // so exactly 1000 ms later is still skipped.
            if (_lastCheck.AddMilliseconds(checkDelay) < now)
            {
                // The timestamp is taken before the device reads, so a slow poll does not shift
                // the next one later.
                _lastCheck = now;
                int battery_location;
                // Location 1 blanks the external status and allows swapping back; location 2
                // allows swapping into switch mode.
                _machine.WMIO.GetBatteryStatus(out battery_location);
                double[] machine_aceleration;
                _machine.WMIO.GetAccelerometer(out machine_aceleration);
                // Length of the three-axis vector; for example (0, 0, 1) gives 1.0.
                double acel_mag = Math.Abs(Math.Sqrt(machine_aceleration[0] * machine_aceleration[0] +
                                                     machine_aceleration[1] * machine_aceleration[1] +
                                                     machine_aceleration[2] * machine_aceleration[2]));
                // True only when the z component is above 0.8 and the length lies strictly between
                // 0.9 and 1.1. For example, (0.3, 0, 0.95) has a length of about 0.996 and passes,
                // while (0.6, 0, 0.8) fails because z is not above 0.8.
                bool acel_edge = machine_aceleration[2] > 0.8 && acel_mag > 0.9 && acel_mag < 1.1;

                bool internalAC, externalAC, internalInstalled, externalInstalled;
                int adp;
                _machine.WMIO.GetACStatus(out adp);
                int i_per;
                _machine.WMIO.GetBattery1Percentage(out i_per);
                int e_per;
                _machine.WMIO.GetBattery2Percentage(out e_per);

                // internalAC needs both bits 0x10 and 0x02 set, internalInstalled is bit 0x02,
                // externalAC is bit 0x80 and externalInstalled is bit 0x40. For example, adp 0x12
                // gives internal installed and on AC with no external battery, and 0x42 gives both
                // batteries installed with neither on AC.
                internalAC = ((adp & 0b00010010) == 0b10010);
                externalAC = ((adp & 0b10000000) == 0b10000000);
                internalInstalled = ((adp & 0b00000010) == 0b00000010);
                externalInstalled = ((adp & 0b01000000) == 0b01000000);
                BatteryModel i_model = _machine.WMIO.InternalBattery;
                BatteryModel e_model = _machine.WMIO.ExternalBattery;
                BatteryStatus i_status = BatteryStatus.Undefined;
                BatteryStatus e_status = BatteryStatus.Undefined;

                // An uninstalled battery stays Undefined even if its AC bit is set. Otherwise
                // percentages map as follows: 10 or less is chargeLow, 11–24 is charge25, 25–49 is
                // charge50, 50–74 is charge75, and 75 or more is charge100. For example, 30 gives
                // charge50.
                if (!internalInstalled)
                {
                    i_status = BatteryStatus.Undefined;
                }
                else if (internalAC)
                {
                    i_status = BatteryStatus.AC;
                }
                else if (internalInstalled && !internalAC)
                {
                    if (i_per <= 10)
                    {
                        i_status = BatteryStatus.chargeLow;
                    }
                    else if (i_per < 25)
                    {
                        i_status = BatteryStatus.charge25;
                    }
                    else if (i_per < 50)
                    {
                        i_status = BatteryStatus.charge50;
                    }
                    else if (i_per < 75)
                    {
                        i_status = BatteryStatus.charge75;
                    }
                    else
                    {
                        i_status = BatteryStatus.charge100;
                    }

                    if (!internalAC)
                    {
                        // The compare avoids a notification when the level has not changed,
                        // because the setter notifies on every assignment.
                        if (i_model.CurrentStatus != i_status)
                        {
                            i_model.CurrentStatus = i_status;
                        }
                    }
                }
                // The external battery uses the same order and thresholds, so its AC bit only
                // counts when the installed bit 0x40 is also set.
                if (!externalInstalled)
                {
                    e_status = BatteryStatus.Undefined;
                }
                else if (externalAC)
                {
                    e_status = BatteryStatus.AC;
                }
                else if (externalInstalled && !externalAC)
                {
                    if (e_per <= 10)
                    {
                        e_status = BatteryStatus.chargeLow;
                    }
                    else if (e_per < 25)
                    {
                        e_status = BatteryStatus.charge25;
                    }
                    else if (e_per < 50)
                    {
                        e_status = BatteryStatus.charge50;
                    }
                    else if (e_per < 75)
                    {
                        e_status = BatteryStatus.charge75;
                    }
                    else
                    {
                        e_status = BatteryStatus.charge100;
                    }

                    // With location 1, the external battery is shown as Undefined even though its
                    // percentage was read and classified.
                    if (battery_location == 1)
                    {
                        e_status = BatteryStatus.Undefined;
                    }
                }

                // A swap is considered only while neither battery is on AC and an external one is
                // installed. Location 2 with the accelerometer condition met shows the popup and
                // swaps. Location 1 without it clears the popup and swaps back. Every other
                // combination leaves the batteries as they are.
                if (!internalAC && !externalAC && externalInstalled)
                {
                    if (acel_edge && battery_location == 2)
                    {
                        _machine.RootSettings.ClientSettings.PopupMessage = "Battery in switch mode";
                        _machine.WMIO.SwapBattery();
                    }
                    if (!acel_edge && battery_location == 1)
                    {
                        _machine.RootSettings.ClientSettings.PopupMessage = null;
                        _machine.WMIO.SwapBattery();
                    }
                }

                // The messages carry the raw percentages even when the status is Undefined or AC.
                var msg1 = string.Format("Internal: {0}%", i_per);
                var msg2 = string.Format("External: {0}%", e_per);

                // All four values are written together whenever any one differs, and nothing is
                // written otherwise. This keeps the models from raising notifications every second
                // for unchanged data.
                if (i_model.StatusMessage != msg1 ||
                    e_model.StatusMessage != msg2 ||
                    e_model.CurrentStatus != e_status ||
                    i_model.CurrentStatus != i_status)
                {
                    i_model.StatusMessage = msg1;
                    e_model.StatusMessage = msg2;
                    i_model.CurrentStatus = i_status;
                    e_model.CurrentStatus = e_status;
                }
            }
        }

        /// <summary>
        /// Nothing to do here
        /// </summary>
        protected override void finalize() { }
    }
}
