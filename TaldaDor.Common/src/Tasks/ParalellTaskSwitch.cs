namespace TaldaDor.Common.Tasks
{
    /// <summary>
    /// Run all tasks and close running task if something failed
    /// </summary>
    public class ParalellTaskSwitch : TaskSwitch
    {
        /// <summary>
        /// Create switch
        /// </summary>
        /// <param name="name">Name of the task</param>
        /// <param name="tasks">tasks to run</param>
        public ParalellTaskSwitch(string name, ControlTask[] tasks) : base(name)
        {
            SetupTasks(tasks);
        }

        /// <summary>
        /// Raedy to run always
        /// </summary>
        /// <returns></returns>
        protected override bool canRun()
        {
            return true;
        }

        /// <summary>
        /// Run all tasks and check finished states
        /// </summary>
        protected override void run()
        {
            bool ready = true;
            foreach (ControlTask task in Tasks)
            {
                RunTask(task);
                // The switch finishes only when every child is Done, so a child in Error keeps it
                // running forever.
                if (task.Status != ControlTaskStatus.Done)
                    ready = false;
            }
            if (ready)
            {
                SetStatus(ControlTaskStatus.Finished, "Control task switch finished");
            }
        }

        /// <summary>
        /// Call finalize only in running tasks
        /// </summary>
        protected override void finalize()
        {
            foreach (ControlTask task in Tasks)
            {
                // Only Running children are finalized. Pending, Error and Done children are
                // skipped.
                if (task.Status == ControlTaskStatus.Running)
                    task.Finalize();
            }
        }
    }
}
