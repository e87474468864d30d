/*
 * Command that starts recording on the active trace through its controller interface, with
 * enablement taken directly from the controller's CanStart flag.
 */
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.OnlineHelp;
using PELTELOR.ElreVia.TraceEditor;

namespace PELTELOR.ElreVia.Trace
{
	/// <summary>
	/// Command for starting the trace.
	/// </summary>
	[TypeGuid("{32F81DC9-4D2D-4059-AA2F-FA56E4A0E3AB}")]
	[AssociatedOnlineHelpTopic("elrevia.chm::/_cds_cmd_trace_start.htm")]
	[AssociatedOnlineHelpTopic("core.ITraceEditor.Trace.chm::/start_stop_trace.htm")]
	public sealed class StartTrace : TraceBaseCommand, IStandardCommand, ICommand
	{
		public StartTrace()
			: base (
				PELTELOR.ElreVia.Trace.Strings.Cmd_StartTrace,
				PELTELOR.ElreVia.Trace.Strings.Cmd_StartTrace,
				0,
				LoadIcon("StartStopSmall.ico"),
				LoadIcon("StartStopSmall.ico"))
		{
		}
	
		public bool Enabled
		{
			get
			{
				// A null active trace casts to null and disables the command; a trace not
				// implementing ITraceEditorController makes the cast throw.
				var controller = (ITraceEditorController)TraceBaseCommand.ActiveTrace;
				
				if (controller != null)
					return controller.CanStart;
				else
					return false;
			}
		}

		public bool IsVisible(bool bContextMenu)
		{
			return CH.TraceInFrontOrActiveForContextMenu(bContextMenu);
		}
		
		protected override void DoExecuteBatch(string[] arguments)
		{
			// Start is called without rechecking CanStart, and nothing happens when no trace is
			// active.
			var controller = (ITraceEditorController)TraceBaseCommand.ActiveTrace;
			if (controller != null)
			{
				controller.Start();
			}
		}
	}
}
