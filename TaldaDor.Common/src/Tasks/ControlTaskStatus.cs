/*
 * Names the six states, Unknown to Error, of a control task.
 */
namespace TaldaDor.Common.Tasks
{
    public enum ControlTaskStatus { Unknown, Pending, Running, Finished, Done, Error }
}
