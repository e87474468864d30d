/*
 * Command that stops the active trace through its controller interface; it is enabled exactly when
 * the controller reports CanStop.
 */
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.OnlineHelp;
using PELTELOR.ElreVia.TraceEditor;

namespace PELTELOR.ElreVia.Trace
{
	/// <summary>
	/// Command for stopping the trace.
	/// </summary>
	[TypeGuid("{33E0E114-0372-4AE2-B97F-2049C5F7B9E6}")]
	[AssociatedOnlineHelpTopic("elrevia.chm::/_cds_cmd_trace_stop.htm")]
	[AssociatedOnlineHelpTopic("core.ITraceEditor.Trace.chm::/start_stop_trace.htm")]
	public sealed class StopTrace : TraceBaseCommand, IStandardCommand, ICommand
	{
		public StopTrace()
			: base (
				PELTELOR.ElreVia.Trace.Strings.Cmd_StopTrace,
				PELTELOR.ElreVia.Trace.Strings.Cmd_StopTrace,
				0,
				LoadIcon("PauseSmall.ico"),
				LoadIcon("PauseSmall.ico"))
		{
		}
		
		public bool Enabled
		{
			get
			{
				// The explicit cast turns a null trace into null, which disables the command; any
				// other trace must implement ITraceEditorController or the cast throws.
				var controller = (ITraceEditorController)TraceBaseCommand.ActiveTrace;
				
				if (controller != null)
					return controller.CanStop;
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
			// Stop is called without rechecking CanStop; nothing happens when no trace is active.
			var controller = (ITraceEditorController)TraceBaseCommand.ActiveTrace;
			if (controller != null)
			{
				controller.Stop();
			}
		}
	}
}
