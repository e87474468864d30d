/*
 * Radio-style toggle that switches the active trace's mouse interaction between zoom and scroll.
 * It is checked only while the mode is Zoom and enabled whenever a trace is active.
 */
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.OnlineHelp;
using PELTELOR.ElreVia.TraceEditor;
using static PELTELOR.ElreVia.Trace.Plotter;

namespace PELTELOR.ElreVia.Trace
{
	/// <summary>
	/// Tool for zooming traces by the mouse
	/// </summary>
	[TypeGuid("{F0762521-CC64-46a7-8AF0-1BADAE2AC571}")]
	[AssociatedOnlineHelpTopic("elrevia.chm::/_cds_cmd_trace_mouse_zooming.htm")]
	[AssociatedOnlineHelpTopic("core.traceeditor.trace.chm::/mouse_zooming.htm")]
	public sealed class ZoomByMouse : TraceBaseCommand, IToggleCommand, ICommand
	{
		public ZoomByMouse() :
			base(
				Strings.ZoomByMouse,
				Strings.ZoomByMouse,
				0,
				LoadIcon("ZoomByMouseSmall.ico"),
				LoadIcon("ZoomByMouseLarge.ico"))
		{
		}

		public bool RadioCheck
		{
			get
			{
				return true;
			}
		}

		public bool Checked
		{
			get
			{
				ITraceEditor trace = TraceBaseCommand.ActiveTrace;
				// Without an active trace the command is shown unchecked.
				if (trace != null)
					return (trace.InteractionMode == EMode.Zoom);
				else
					return false;
			}
		}

		public bool Enabled
		{
			get
			{
				// No state beyond an active trace is needed, since switching the mouse mode does
				// not depend on data or an online connection.
				return TraceBaseCommand.ActiveTrace != null;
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
				// Zoom becomes Scroll and any other mode, Scroll included, becomes Zoom, so
				// repeated runs alternate between the two.
				activeTrace.InteractionMode = (activeTrace.InteractionMode == EMode.Zoom ?
					EMode.Scroll :
					EMode.Zoom);
			}
		}
	}
}
