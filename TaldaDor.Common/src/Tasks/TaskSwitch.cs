namespace TaldaDor.Common.Tasks
{
    /// <summary>
    /// Tasks to run and finalize if someone failed
    /// </summary>
    public abstract class TaskSwitch : ControlTask
    {
        /// <summary>
        /// Tasks to run
        /// </summary>
        public ControlTask[] Tasks { get; private set; }

        /// <summary>
        /// Creating Task
        /// </summary>
        /// <param name="name">Name of the task</param>
        public TaskSwitch(string name)
            : base(name) { }

        /// <summary>
        /// Get the tasks
        /// </summary>
        /// <param name="tasks">Tasks</param>
        public void SetupTasks(ControlTask[] tasks)
        {
            this.Tasks = tasks;
        }

        /// <summary>
        /// Activate all tasks
        /// </summary>
        protected override void init()
        {
            // Children are only set to Pending here. RunTask calls their Init later.
            foreach (ControlTask task in Tasks)
            {
                task.Activate();
            }
        }

        /// <summary>
        /// Call finalization in all child tasks
        /// </summary>
        protected override void finalize()
        {
            foreach (ControlTask task in Tasks)
            {
                task.Finalize();
            }
        }

        /// <summary>
        /// Run a task
        /// </summary>
        /// <param name="task">Task to run</param>
        protected void RunTask(ControlTask task)
        {
            // A task in Error or Done state is never run again by this switch.
            if (task.CanRun())
            {
                switch (task.Status)
                {
                    case ControlTaskStatus.Unknown:
                    case ControlTaskStatus.Pending:
                        task.Init();
                        break;
                    case ControlTaskStatus.Running:
                        task.Run();
                        break;
                    // A task that marks itself Finished is finalized on the next pass, which moves
                    // it to Done.
                    case ControlTaskStatus.Finished:
                        task.Finalize();
                        break;
                }
            }

        }
    }
}
