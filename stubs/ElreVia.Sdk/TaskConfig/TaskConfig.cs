// Stand-in for the host IDE's task configuration: not the real one. It holds only the members the Trace
// plug-in calls.
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.TaskConfig
{
	public interface ITaskConfigEditor
	{
	}

	/// <summary>An extra tab of the task configuration editor.</summary>
	public interface ITaskConfigEditorExtension
	{
		Control Control { get; }

		string Caption { get; }

		/// <summary>Called by the editor before the tab is shown; false when the tab has nothing to show.</summary>
		bool Initialize(int projectHandle, Guid objectGuid);

		bool IsVisible(int projectHandle, Guid objectGuid, ITaskConfigObject tco, bool online);
	}

	public interface ITaskConfigEditorExtensionFactory
	{
		ITaskConfigEditorExtension Create(ITaskConfigEditor host);
	}

	public interface ITaskConfigObject : IObject
	{
		IEnumerable<ITaskObject> Tasks { get; }

		ITaskChecker Checker { get; }
	}

	public interface ITaskConfigObject7 : ITaskConfigObject
	{
		bool UseTaskGroups { get; }
	}

	public interface ITaskObject : IObject
	{
		string Name { get; }

		KindOfTask KindOf { get; }
	}

	public interface ITaskChecker
	{
	}

	public interface ITaskChecker4 : ITaskChecker
	{
		bool HasKnownInterval(ITaskObject task);

		/// <summary>False when the interval cannot be evaluated.</summary>
		bool EvaluateTaskInterval(ITaskObject task, out TimeSpan interval, out string stMaxJitter);
	}

	/// <summary>Only the kind the plug-in tests; it is not 0, so a task of any other kind keeps the default.</summary>
	public enum KindOfTask
	{
		CommModule = 1,
	}
}
