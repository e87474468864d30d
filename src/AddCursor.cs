/*
 * Mouse tool command that cycles cursors on the active trace: each execution adds a cursor until
 * two exist, and the next one removes them. It is always enabled, and visible when a trace is in
 * front or an embeddable editor owner offers AddCursor.
 */
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.OnlineHelp;
using PELTELOR.ElreVia.TraceEditor;

namespace PELTELOR.ElreVia.Trace
{
	/// <summary>
	/// Tool for adding cursors per mouse click in the trace.
	/// </summary>
	[TypeGuid("{F9EB11A8-6AFB-4b0c-B1DF-163281879CD7}")]
	[AssociatedOnlineHelpTopic("elrevia.chm::/_cds_cmd_trace_cursor.htm")]
	[AssociatedOnlineHelpTopic("core.traceeditor.trace.chm::/cursor.htm")]
	public sealed class AddCursor : TraceBaseCommand, IStandardCommand, ICommand
	{
		public AddCursor() :
			base(
				Strings.FindValueByMouse,
				Strings.FindValueByMouse,
				0,
				LoadIcon("MouseSmall.ico"),
				LoadIcon("MouseLarge.ico"))
		{
		}

		public bool Enabled
		{
			get
			{
				return true;
			}
		}

		public bool IsVisible(bool bContextMenu)
		{
			if (CH.TraceInFrontOrActiveForContextMenu(bContextMenu))
				return true;
			else
			{
				return CH.IsVisibleForEmbeddableTraceEditorOwnerInFront(bContextMenu, ETraceEditorCommand.AddCursor);
			}
		}

		protected override void DoExecuteBatch(string[] arguments)
		{
			var activeTrace = TraceBaseCommand.ActiveTrace;;
			if (activeTrace != null)
			{
				// Example: with 0 cursors a run adds one, with 1 it adds a second, and with 2 the
				// next run calls RemoveFCursors instead.
				if (activeTrace.GetNumFCursors() < 2)
				{
					activeTrace.AddFCursor();
				}
				else
				{
					activeTrace.RemoveFCursors();
				}
			}
		}
	}
}
