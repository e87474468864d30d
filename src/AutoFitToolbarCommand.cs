/*
 * Toolbar variant of the auto-fit command; it differs from the menu variant only by loading small
 * and large icons, and inherits the toggle, visibility and enablement from the shared base class.
 */
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.OnlineHelp;

namespace PELTELOR.ElreVia.Trace
{
	/// <summary>
	/// The command implementation for auto fit mode in toolbar.
	/// </summary>
	[TypeGuid("dddddddd-f3fe-404b-b680-683bf0f956f0")]
	[AssociatedOnlineHelpTopic("elrevia.chm::/_cds_cmd_trace_auto_fit.htm")]
	[AssociatedOnlineHelpTopic("core.ITraceEditor.Trace.chm::/autofit.htm")]
	public sealed class AutoFitToolbarCommand : AbstractAutoFitCommand, IStandardCommand, ICommand
	{
		public AutoFitToolbarCommand()
			: base(
				LoadIcon("AutoFitSmall.ico"), 
				LoadIcon("AutoFitLarge.ico"))
		{
		}
	}
}
