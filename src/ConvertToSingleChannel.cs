/*
 * Merges all variables of a trace record into its first diagram. Before running,
 * DoCreateBatchArguments compares each diagram's appearance with the first one and asks the user
 * once whether to continue when any differs. Execution then collects the variables visible in any
 * diagram, keeps only the first diagram, and refills it with one entry per record variable. In
 * group compatibility mode no prompt is shown and execution only clears the multichannel project
 * option.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.OnlineHelp;
using PELTELOR.ElreVia.TraceEditor;
using PELTELOR.ElreVia.TraceObject;

namespace PELTELOR.ElreVia.Trace
{
	/// <summary>
	/// Command for moving all variables from all diagrams to first diagram.
	/// </summary>
	[TypeGuid("{1CAF4463-D319-486B-BD77-D55D051BC7F6}")]
	[AssociatedOnlineHelpTopic("elrevia.chm::/_trace_cmd_move_all_variables_to_first_diagram.htm")]
	public sealed class ConvertToSingleChannel : TraceConvertingBaseCommand, IStandardCommand, ICommand
	{
		public ConvertToSingleChannel()
			: base(Strings.ConvertToSinglechannel, Strings.ConvertToSinglechannel, 0, null, null)
		{}

		public bool Enabled
		{
			get
			{
				ITraceEditor trace = TraceBaseCommand.ActiveTrace;
				// Only offered when there is more than one diagram to merge.
				return trace != null && trace.Record.Diagrams.Count() > 1;
			}
		}

		public bool IsVisible(bool bContextMenu)
		{
			return CH.TraceInFrontOrActiveForContextMenu(bContextMenu);
		}

		protected override void DoExecuteBatch(string[] arguments, ITraceRecord6 traceRecord, System.Guid objectGuid)
		{
			Debug.Assert(traceRecord != null, "traceRecord != null");
			if (traceRecord.Diagrams.CompatibilityOption == DiagramCompatibilityOption.DiagramCompatibilityGroup)
			{
				UserProjectOptions.SetMultiChannel(objectGuid, false);
				return;
			}

			// Collected before any diagram is cleared, since the old diagrams are where the
			// visibility is read from.
			var allVisibleVariables = DetermineVisibleVariablesOfAllDiagrams(traceRecord);

			Debug.Assert(traceRecord.Diagrams.Count >= 1, "traceRecord.Diagrams.Count >= 1");
			var firstDiagram = traceRecord.Diagrams.First();
			firstDiagram.Variables.Clear();
			traceRecord.Diagrams.Clear();
			traceRecord.Diagrams.Add(firstDiagram);
			// Variables are re-added in record order; each must implement ITraceVariable2, because
			// Cast throws otherwise. A variable shown in any old diagram stays visible.
			foreach (ITraceVariable2 variable in traceRecord.VariableList.Cast<ITraceVariable2>())
			{
				ITraceDiagramVariable diagVar = firstDiagram.Variables.CreateVar(variable);
				firstDiagram.Variables.Add(diagVar);

				variable.bVisible = allVisibleVariables.Contains(variable.guid);

				if (diagVar is ITraceDiagramVariable2 traceDiagramVariable2)
				{
					traceDiagramVariable2.Visible = variable.bVisible;
				}
			}
		}

		protected override string[] DoCreateBatchArguments()
		{
			var trace = ActiveTrace;
			Debug.Assert(trace != null, "trace != null");
			ITraceRecord6 traceRecord = trace.Record.Record;
			Debug.Assert(traceRecord != null, "traceRecord != null");
			if (traceRecord.Diagrams.CompatibilityOption == DiagramCompatibilityOption.DiagramCompatibilityGroup)
			{
				return new string[0];
			}

			Debug.Assert(traceRecord.Diagrams.Any(), "traceRecord.Diagrams.Any()");
			// At most one prompt is shown: Yes leaves the loop and returns the empty argument
			// array, No returns null.
			foreach(ITraceDiagram diagram in traceRecord.Diagrams)
			{
				if (DiagramAppearanceDifferent(diagram, traceRecord.Diagrams.First()))
				{
					if (APEnvironment.MessageService.Prompt(
							Strings.PromptConvertToSinglechannelLoosingInformation,
							Core.PromptChoice.YesNo,
							Core.PromptResult.Yes,
							"Strings.PromptConvertToSinglechannelLoosingInformation") == Core.PromptResult.Yes)
					{
						break;
					}

					return null;
				}
			}

			return new string[0];
		}

		/// <summary>
		/// Compares the two Appearance objects by their generic serialization rather than by
		/// reference.
		/// </summary>
		private static bool DiagramAppearanceDifferent(ITraceDiagram diag1, ITraceDiagram diag2)
		{
			Debug.Assert(diag1 != null, "diag1 != null");
			Debug.Assert(diag2 != null, "diag2 != null");
			return !ConfH.ObjectsAreEqualByGenericSerialization(diag1.Appearance, diag2.Appearance);
		}

		/// <summary>
		/// Only diagram variables implementing ITraceDiagramVariable2 carry a visible flag; others
		/// are ignored. The set drops duplicates when a variable is shown in several diagrams.
		/// </summary>
		private static HashSet<System.Guid> DetermineVisibleVariablesOfAllDiagrams(ITraceRecord6 traceRecord)
		{
			var allVisibleVariables = new HashSet<System.Guid>();
			foreach (ITraceDiagram diagram in traceRecord.Diagrams)
			{
				foreach (ITraceDiagramVariable2 variable in diagram.Variables.OfType<ITraceDiagramVariable2>())
				{
					if (variable.Visible)
						allVisibleVariables.Add(variable.RelatedVariableIdentification);
				}
			}

			return allVisibleVariables;
		}
	}
}
