/*
 * Menu variant of the auto-fit command: it shows no icons and adds a check mark that reflects
 * whether the active trace's Y axis is in auto-fit scale mode.
 */
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.OnlineHelp;
using PELTELOR.ElreVia.TraceObject;

namespace PELTELOR.ElreVia.Trace
{
	/// <summary>
	/// The command implementation for auto fit mode in menu.
	/// </summary>
	[TypeGuid("{A820E44C-4D2F-45DA-A21E-C1ADD6805079}")]
	[AssociatedOnlineHelpTopic("elrevia.chm::/_cds_cmd_trace_auto_fit.htm")]
	[AssociatedOnlineHelpTopic("core.ITraceEditor.Trace.chm::/autofit.htm")]
	public sealed class AutoFitMenuCommand : AbstractAutoFitCommand, IToggleCommand, ICommand
	{
		public AutoFitMenuCommand() :
			base(null, null)
		{}

		public bool Checked
		{
			get
			{
				ITraceEditor trace = TraceBaseCommand.ActiveTrace;

				// Unchecked when no trace is active or the trace has no data, whatever its scale
				// mode.
				if (trace != null && trace.HasData())
					return trace.YAxisScaleMode == EAxisScaleMode.AutoFit;
				else
					return false;
			}
		}

		public bool RadioCheck
		{
			get
			{
				return false;
			}
		}
	}
}
