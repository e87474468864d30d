/*
 * Implements a trace editor toggle command. It shows when an active trace is in front, or when an
 * embeddable trace editor owner in front offers AutoFit. It can be used only once the active trace
 * holds data. Its checked state mirrors whether the Y axis scales automatically, and running it
 * flips the trace's auto-fit mode.
 */
using PELTELOR.ElreVia.Core.OnlineHelp;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.TraceEditor;

namespace PELTELOR.ElreVia.Trace
{
	///<summary>
	/// Toggle-Command for automatically requesting a reduced number of samples from the PLC in order to view the whole trace recording in the Trace editor. 
	///</summary>
	///<category>Commands</category> 
	[AssociatedOnlineHelpTopic("elrevia.chm::/_cds_cmd_trace_auto_fit.htm")]
    [AssociatedOnlineHelpTopic("core.ITraceEditor.Trace.chm::/autofit.htm")]
	[TypeGuid("{ABAAA310-DA09-42b9-8CD7-5581D0E31C5F}")]
	public sealed class AutoFit : TraceBaseCommand, IToggleCommand
	{
		public AutoFit() : base(Strings.Cmd_AutoFit_Name, Strings.Cmd_AutoFit_Description, 0, null, null) { }

		#region ICommand Members

		///<inheritdoc/>
		public bool IsVisible(bool bContextMenu)
		{
			// Because && binds tighter than ||, the second check alone can make the command
			// visible even with no active trace.
			return ActiveTrace != null && CH.TraceInFrontOrActiveForContextMenu(bContextMenu)
				|| CH.IsVisibleForEmbeddableTraceEditorOwnerInFront(bContextMenu, ETraceEditorCommand.AutoFit);
		}

		public bool Enabled
		{
			get
			{
				var trace = ActiveTrace;
				if (trace == null)
					return false;
				return trace.HasData();
			}
		}

		///<inheritdoc/>
		public bool Checked
		{
			get
			{
				var trace = ActiveTrace;
                // Without data the toggle reads as unchecked whatever the scale mode, matching
                // Enabled.
                if (trace == null || !trace.HasData())
                    return false;
                else
                    return trace.YAxisScaleMode == TraceObject.EAxisScaleMode.Auto;
			}
		}

		///<inheritdoc/>
		public bool RadioCheck
		{
			get { return false; }
		}

		#endregion

		protected override void DoExecuteBatch(string[] arguments)
		{
            // ActiveTrace is read once, so the null check and the call act on the same object.
            var trace = ActiveTrace;
            if (trace != null)
                trace.ToggleAutoFitMode();
		}
	}
}
