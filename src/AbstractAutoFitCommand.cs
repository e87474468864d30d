/*
 * Shared logic for the menu and toolbar auto-fit commands, which differ only in the icons they
 * pass in. Executing flips the active trace's auto-fit mode, and the command is enabled only while
 * that trace has data.
 */
using System.Drawing;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.TraceEditor;

namespace PELTELOR.ElreVia.Trace
{
	/// <summary>
	/// An abstract base class for the auto fit command.
	/// </summary>
	public abstract class AbstractAutoFitCommand : TraceBaseCommand
	{
		protected AbstractAutoFitCommand(Icon smallIcon, Icon largeIcon) :
			base(Strings.Cmd_AutoFit_Name, Strings.Cmd_AutoFit_Description, 0, smallIcon, largeIcon)
		{}
	
		public bool IsVisible(bool bContextMenu)
		{
			if (TraceBaseCommand.ActiveTrace != null && CH.TraceInFrontOrActiveForContextMenu(bContextMenu))
				return true;
			else
			{
				// Reached when there is no active trace or the front check fails; visibility then
				// depends on an embeddable editor owner in front offering ToggleAutoFit.
				return CH.IsVisibleForEmbeddableTraceEditorOwnerInFront(bContextMenu, ETraceEditorCommand.ToggleAutoFit);
			}
		}
		
		public bool Enabled
		{
			get
			{
				ITraceEditor trace = TraceBaseCommand.ActiveTrace;
				
				if (trace != null)
					return trace.HasData();
				else
					return false;
			}
		}
		
		protected override void DoExecuteBatch(string[] arguments)
		{
			ITraceEditor trace = TraceBaseCommand.ActiveTrace;
			if (trace != null)
			{
				trace.ToggleAutoFitMode();
			}
		}
	}
}
