/*
 * Menu toggle for horizontal auto scrolling of the active trace. The check mark mirrors
 * HorizontalAutoScrollingActive, the command is enabled only while the trace's controller is
 * logged in, and execution flips the setting without reading any arguments.
 */
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.Core.OnlineHelp;
using PELTELOR.ElreVia.TraceEditor;

namespace PELTELOR.ElreVia.Trace
{
	/// <summary>
	/// Command for toggling horizontal auto scrolling during trace logging.
	/// </summary>
	[TypeGuid("{16566B26-64E0-42D2-918A-FA565EC3429A}")]
	[AssociatedOnlineHelpTopic("elrevia.chm::/_trace_menu_commands.htm")]
	public sealed class ToggleAutoScroll : TraceBaseCommand, IToggleCommand, ICommand
	{
		public ToggleAutoScroll()
			: base (
				PELTELOR.ElreVia.Trace.Strings.ToggleAutoScroll,
				PELTELOR.ElreVia.Trace.Strings.ToggleAutoScrollDescription,
				0,
				null,
				null)
		{
		}
	
		public bool Checked
		{
			get
			{
				var controller = TraceBaseCommand.ActiveTrace;
				if (controller != null)
				{
					// Reads the state from the editor itself, so no controller cast is needed
					// here, unlike in Enabled.
					return controller.HorizontalAutoScrollingActive;
				}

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
		
		public bool Enabled
		{
			get
			{
				// The active trace must implement ITraceEditorController for this cast; a null
				// trace stays null and leaves the command disabled.
				var controller = (ITraceEditorController)TraceBaseCommand.ActiveTrace;
				
				if (controller != null)
					return controller.IsLoggedIn();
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
			var controller = TraceBaseCommand.ActiveTrace;
			if (controller != null)
			{
				// Toggling is not gated on login here; only the Enabled state checks IsLoggedIn.
				controller.ToggleHorizontalAutoScrolling();
			}
		}
	}
}
