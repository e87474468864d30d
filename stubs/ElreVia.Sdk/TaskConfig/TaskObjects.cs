// Stand-in for the host IDE's task configuration: not the real one. Plain data classes for the tasks
// of the stand-in project.
using System;
using System.Collections.Generic;
using System.Linq;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.TaskConfig
{
	/// <summary>The task configuration of an application; its tasks are its sub objects.</summary>
	public class TaskConfigObject : ObjectBase, ITaskConfigObject7
	{
		/// <summary>Set by the object manager: the tasks below this object.</summary>
		public Func<IEnumerable<ITaskObject>> GetTasks { get; set; }

		public IEnumerable<ITaskObject> Tasks => GetTasks?.Invoke() ?? Enumerable.Empty<ITaskObject>();

		public ITaskChecker Checker { get; } = new TaskChecker();

		public bool UseTaskGroups { get; set; }
	}

	/// <summary>A cyclic task with its interval; a task without interval is event driven.</summary>
	public class TaskObject : ObjectBase, ITaskObject
	{
		public string Name => MetaObject?.Name;

		public TimeSpan? Interval { get; set; }

		public KindOfTask KindOf { get; set; }
	}

	public class TaskChecker : ITaskChecker4
	{
		public bool HasKnownInterval(ITaskObject task)
		{
			return (task as TaskObject)?.Interval != null;
		}

		public bool EvaluateTaskInterval(ITaskObject task, out TimeSpan interval, out string stMaxJitter)
		{
			TimeSpan? ts = (task as TaskObject)?.Interval;
			interval = ts ?? TimeSpan.Zero;
			stMaxJitter = string.Empty;
			return ts != null;
		}
	}
}
