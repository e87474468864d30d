/*
 * Command that restores the active trace's scrolling and zooming to the configured values. It is
 * enabled only while the current view settings differ from the configuration.
 */
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.OnlineHelp;
using PELTELOR.ElreVia.TraceEditor;


namespace PELTELOR.ElreVia.Trace
{
	/// <summary>
	/// Command for resetting scrolling and zooming of the trace view.
	/// </summary>
	[TypeGuid("{296FD49A-40DA-42d6-8A78-E37A440C4CC2}")]
	[AssociatedOnlineHelpTopic("elrevia.chm::/_cds_cmd_trace_reset_view.htm")]
	[AssociatedOnlineHelpTopic("core.ITraceEditor.Trace.chm::/reset_view.htm")]
	public sealed class ResetView : TraceBaseCommand, IStandardCommand, ICommand
	{
		public ResetView()
			: base (
				PELTELOR.ElreVia.Trace.Strings.ResetScrollAndZoom,
				PELTELOR.ElreVia.Trace.Strings.ResetScrollAndZoomDescription,
				0,
				LoadIcon("EditUndo.ico"),
				LoadIcon("EditUndo.ico"))
		{
		}
	
		public bool Enabled
		{
			get
			{
				ITraceEditor trace = TraceBaseCommand.ActiveTrace;
				
				if (trace != null)
					return !trace.ViewSettingsEqualToConfig();
				else
					return false;
			}
		}
		
		public bool IsVisible(bool bContextMenu)
		{
			// Visible when a trace is in front, or otherwise when an embeddable editor owner in
			// front offers ResetView.
			return CH.TraceInFrontOrActiveForContextMenu(bContextMenu)
				|| CH.IsVisibleForEmbeddableTraceEditorOwnerInFront(bContextMenu, ETraceEditorCommand.ResetView);
		}

		protected override void DoExecuteBatch(string[] arguments)
		{
			ITraceEditor activeTrace = TraceBaseCommand.ActiveTrace;;
			// With no active trace execution does nothing, even if the command was shown through
			// an embeddable owner.
			if (activeTrace != null)
			{
				activeTrace.ResetViewSettings();
			}
		}		
	}
}
