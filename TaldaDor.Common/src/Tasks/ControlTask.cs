using System;
using TaldaDor.Common.Devices;

namespace TaldaDor.Common.Tasks
{
    /// <summary>
    /// Task base class
    /// </summary>
    public abstract class ControlTask
    {
        /// <summary>
        /// Initialize the task
        /// </summary>
        protected abstract void init();
        /// <summary>
        /// taks is ready to run
        /// </summary>
        /// <returns>true - ready to run</returns>
        protected abstract bool canRun();
        /// <summary>
        /// Running the task
        /// </summary>
        protected abstract void run();
        /// <summary>
        /// Clean up the task
        /// </summary>
        protected abstract void finalize();

        /// <summary>
        /// name of the task
        /// </summary>
        public string TaskName { get; set; }
        /// <summary>
        /// status of the task
        /// </summary>
        public ControlTaskStatus Status { get; set; }
        /// <summary>
        /// status message
        /// </summary>
        public string StatusMessage { get; set; }
        /// <summary>
        /// Logger object
        /// </summary>
        public Logger Log { get; set; }

        /// <summary>
        /// Set status and log it
        /// </summary>
        /// <param name="status">new status</param>
        /// <param name="message">new status message</param>
        public void SetStatus(ControlTaskStatus status, string message)
        {
            // Status moves Pending to Running (Init), then to Finished or Done (Finalize), or to
            // Error. The public wrappers catch every exception and set Error instead of throwing.
            this.Status = status;
            this.StatusMessage = message;
            Log.Info("Status chaged to: " + status.ToString() + " (" + message + ")");
            Log.Debug(message);
        }

        /// <summary>
        /// Create and initialize the task
        /// </summary>
        /// <param name="name">Name of the task</param>
        public ControlTask(string name)
        {
            TaskName = name;
            Log = new Logger("Task " + name, null, Logger.Level.Debug);
        }

        /// <summary>
        /// Call init and catch errors
        /// </summary>
        public void Init()
        {
            try
            {
                init();
                SetStatus(ControlTaskStatus.Running, "Task initialized.");
            }
            catch (Exception ex)
            {
                SetStatus(ControlTaskStatus.Error, "An error occoured during Init");
                Log.Error(TaskName + " error :", ex);
            }
        }

        /// <summary>
        /// Call canRun and catch errors
        /// </summary>
        public bool CanRun()
        {
            bool result = false;
            try
            {
                // On exception the result stays false, so the task is skipped and marked Error.
                result = canRun();
            }
            catch (Exception ex)
            {
                SetStatus(ControlTaskStatus.Error, "An error occoured during CanRun");
                Log.Error(TaskName + " error :", ex);
            }
            return result;
        }

        /// <summary>
        /// Call the run and catch errors
        /// </summary>
        public void Run()
        {
            try
            {
                run();
            }
            catch (Exception ex)
            {
                SetStatus(ControlTaskStatus.Error, "An error occoured during Run");
                Log.Error(TaskName + " error :", ex);
            }
        }

        /// <summary>
        /// Call finalization and catch errors
        /// </summary>
        public new void Finalize()
        {
            try
            {
                finalize();
                SetStatus(ControlTaskStatus.Done, "Task finalized");
            }
            catch (Exception ex)
            {
                SetStatus(ControlTaskStatus.Error, "An error occoured during Finalize");
                Log.Error(TaskName + " error :", ex);
            }
        }

        /// <summary>
        /// Activate the task
        /// </summary>
        public virtual void Activate()
        {
            SetStatus(ControlTaskStatus.Pending, "Task activated");
        }

        /// <summary>
        /// All listed devices must be in the Run state. An empty array returns true.
        /// </summary>
        protected bool checkDevices(params Device[] devices)
        {
            foreach (Device d in devices)
            {
                if (d.State != DeviceState.Run)
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Shared class of random
        /// </summary>
        protected static Random rnd = new Random();
    }
}
