// Stand-in for the host IDE's command contracts: not the real one. It holds only the members the Trace
// plug-in calls, and those its commands implement for the host.
using System;
using System.Drawing;

namespace PELTELOR.ElreVia.Core.Commands
{
	public interface ICommand
	{
		/// <summary>Type guid of the command's ICommandCategory.</summary>
		Guid Category { get; }

		string Name { get; }

		string Description { get; }

		string ToolTipText { get; }

		Icon SmallIcon { get; }

		Icon LargeIcon { get; }

		/// <summary>The words that call the command in a batch (script), e.g. { "trace", "save" }.</summary>
		string[] BatchCommand { get; }

		void AddedToUI();

		void RemovedFromUI();

		/// <summary>Asks the user for the arguments (e.g. through a dialog); null or empty when there are none.</summary>
		string[] CreateBatchArguments();

		void ExecuteBatch(string[] arguments);
	}

	public interface IStandardCommand : ICommand
	{
		bool Enabled { get; }

		bool IsVisible(bool bContextMenu);
	}

	public interface IToggleCommand : IStandardCommand
	{
		bool Checked { get; }

		/// <summary>True when the checked state is shown as a radio mark.</summary>
		bool RadioCheck { get; }
	}

	public interface ICommandCategory
	{
		string Text { get; }

		string Description { get; }
	}

	public class BatchTooFewArgumentsException : Exception
	{
		public BatchTooFewArgumentsException(string[] batchCommand, int nActualCount, int nExpectedCount)
			: base(string.Format("The batch command '{0}' needs {1} argument(s) but got {2}.",
				string.Join(" ", batchCommand ?? new string[0]), nExpectedCount, nActualCount))
		{
			BatchCommand = batchCommand;
			ActualCount = nActualCount;
			ExpectedCount = nExpectedCount;
		}

		public string[] BatchCommand { get; }

		public int ActualCount { get; }

		public int ExpectedCount { get; }
	}

	public class BatchTooManyArgumentsException : Exception
	{
		public BatchTooManyArgumentsException(string[] batchCommand, int nActualCount, int nExpectedCount)
			: base(string.Format("The batch command '{0}' takes {1} argument(s) but got {2}.",
				string.Join(" ", batchCommand ?? new string[0]), nExpectedCount, nActualCount))
		{
			BatchCommand = batchCommand;
			ActualCount = nActualCount;
			ExpectedCount = nExpectedCount;
		}

		public string[] BatchCommand { get; }

		public int ActualCount { get; }

		public int ExpectedCount { get; }
	}
}
