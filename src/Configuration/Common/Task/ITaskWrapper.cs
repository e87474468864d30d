/*
 * Gives a task's name, its validity and its cycle time for an application of a project, whatever
 * the task comes from.
 */
namespace PELTELOR.ElreVia.Trace.Configuration.Common.Task
{
    using System;

    public interface ITaskWrapper
    {
        string Name { get; }

        ulong? GetTaskCycleTimeMicros(int iProjectHandle, Guid gdApplication);

        bool Valid { get; }
    }
}
