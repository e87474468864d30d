/*
 * Command that resets the trigger of the active trace, offered only while the trace is online and
 * its trigger is armed.
 */
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.OnlineHelp;
using PELTELOR.ElreVia.TraceEditor;

namespace PELTELOR.ElreVia.Trace
{
	/// <summary>
	/// Reset trigger
	/// </summary>
	[TypeGuid("{F8DD345D-8324-432d-9243-5E4506BD20D2}")]
	[AssociatedOnlineHelpTopic("elrevia.chm::/_cds_cmd_trace_reset_trigger.htm")]
	[AssociatedOnlineHelpTopic("core.ITraceEditor.Trace.chm::/reset_trigger.htm")]
	public sealed class ResetTrigger : TraceBaseCommand, IStandardCommand, ICommand
	{
		public ResetTrigger()
			: base (
				PELTELOR.ElreVia.Trace.Strings.ResetTrigger,
				PELTELOR.ElreVia.Trace.Strings.ResetTrigger,
				0,
				LoadIcon("ResetTraceSmall.ico"),
				LoadIcon("ResetTraceSmall.ico"))
		{
		}

		public bool Enabled
		{
			get
			{
				ITraceEditor trace = TraceBaseCommand.ActiveTrace;
				// All three conditions must hold: an active trace, an online controller (the cast
				// requires ITraceEditorController), and a trigger status of TS_TRS_ARMED; any
				// other state disables the command.
				return trace != null ? ((ITraceEditorController)trace).IsOnline() && trace.Record.Status.tsTriggerState == Core.Online.TriggerState.TS_TRS_ARMED : false;
			}
		}

		public bool IsVisible(bool bContextMenu)
		{
			return CH.TraceInFrontOrActiveForContextMenu(bContextMenu);
		}

		protected override void DoExecuteBatch(string[] arguments)
		{
			ITraceEditor activeTrace = TraceBaseCommand.ActiveTrace;;
			if (activeTrace != null)
			{
				// Execution itself does not recheck the online or armed state.
				activeTrace.ResetTrace();
			}
		}
	}
}
