/*
 * Command that downloads the active trace's configuration to the target through its controller
 * interface, enabled only when the controller reports CanDownloadTrace.
 */
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.OnlineHelp;
using PELTELOR.ElreVia.TraceEditor;

namespace PELTELOR.ElreVia.Trace
{
	/// <summary>
	/// Download Trace configuration of trace to target
	/// </summary>
	[TypeGuid("{1781907e-cf91-424e-a5b3-8a5b34a10194}")]
	[AssociatedOnlineHelpTopic("elrevia.chm::/_cds_cmd_trace_download.htm")]
	[AssociatedOnlineHelpTopic("core.traceeditor.trace.chm::/download.htm")]
	public sealed class DownloadTrace : TraceBaseCommand, IStandardCommand, ICommand
	{
		public DownloadTrace()
			: base(
				PELTELOR.ElreVia.Trace.Strings.DownloadTraceName, 
				PELTELOR.ElreVia.Trace.Strings.DownloadTraceDescription, 
				0, 
				LoadIcon("DownloadTraceSmall.ico"), 
				LoadIcon("DownloadTraceLarge.ico"))
		{
		}
		
		public bool IsVisible(bool bContextMenu)
		{
			return CH.TraceInFrontOrActiveForContextMenu(bContextMenu);
		}

		public bool Enabled
		{
			get
			{
				// The active trace must also implement ITraceEditorController or the cast throws;
				// a null trace casts to null, so the check below still covers the no-trace case.
				var controller = (ITraceEditorController)TraceBaseCommand.ActiveTrace;
				if (controller != null)
				{
					return controller.CanDownloadTrace;
				}

				return false;
			}
		}

		protected override void DoExecuteBatch(string[] arguments)
		{
			// Same cast as in Enabled; executing with no active trace does nothing.
			var controller = (ITraceEditorController)TraceBaseCommand.ActiveTrace;
			if (controller != null)
			{
				controller.DownloadTrace();
			}
		}	
	}
}
