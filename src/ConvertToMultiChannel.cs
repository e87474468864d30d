/*
 * Rebuilds a trace record so that each variable gets its own diagram. The command is enabled when
 * any diagram of the active trace has more than one signal. In multichannel compatibility mode
 * execution only sets the multichannel flag in the project options; otherwise it pairs each
 * variable with its former diagram, clears the record's diagrams and adds one cloned diagram per
 * variable.
 */
using System.Collections.Generic;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.OnlineHelp;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.TraceEditor;
using PELTELOR.ElreVia.TraceObject;
using System.Linq;
using System.Diagnostics;

namespace PELTELOR.ElreVia.Trace
{
	/// <summary>
	/// Command for moving all variables to individual diagrams
	/// </summary>
	[TypeGuid("{FB328D82-B7C7-405F-B2AD-4BD1DFE3C8E3}")]
	[AssociatedOnlineHelpTopic("elrevia.chm::/_trace_cmd_move_all_variables_to_individual_diagrams.htm")]
	public sealed class ConvertToMultiChannel : TraceConvertingBaseCommand, IStandardCommand, ICommand
	{
		public ConvertToMultiChannel()
			: base(Strings.ConvertToMultichannel, Strings.ConvertToMultichannel, 0, null, null)
		{}

		public bool Enabled
		{
			get
			{
				var trace = TraceBaseCommand.ActiveTrace;
				if (trace != null)
				{
					return trace.Record.Diagrams.Where(diag => diag.Signals.Count() > 1).Any();
				}

				return false;
			}
		}

		public bool IsVisible(bool bContextMenu)
		{
			return CH.TraceInFrontOrActiveForContextMenu(bContextMenu);
		}

		protected override void DoExecuteBatch(string[] arguments, ITraceRecord6 traceRecord, System.Guid objectGuid)
		{
			Debug.Assert(traceRecord != null, "traceRecord != null");

			if (traceRecord.Diagrams.CompatibilityOption == DiagramCompatibilityOption.DiagramCompatibilityMultichannel)
			{
				UserProjectOptions.SetMultiChannel(objectGuid, true);
				return;
			}


			// Must be gathered before Diagrams.Clear, because the clones below are taken from the
			// old diagrams; a variable that appears in no diagram is paired with null.
			var allVisibleVariables = new List<System.Tuple<ITraceVariable, ITraceDiagram>>();
			foreach(ITraceVariable variable in traceRecord.VariableList)
			{
				var diag = traceRecord.Diagrams
					.Where(diag1 => diag1.Variables.Any(var => var.RelatedVariableIdentification == variable.guid))
					.FirstOrDefault();

				allVisibleVariables.Add(new System.Tuple<ITraceVariable, ITraceDiagram>(variable, diag));
			}

			// Needs at least one diagram; it is the template for variables that were not shown in
			// any diagram.
			ITraceDiagram firstDiagram = traceRecord.Diagrams.First();
			Debug.Assert(firstDiagram != null, "firstDiagram != null");
			int diagramNumber = 1;
			traceRecord.Diagrams.Clear();
			foreach (var varDiagTuple in allVisibleVariables)
			{
				ITraceDiagram3 diag;
				if (varDiagTuple.Item2 != null)
					diag = (ITraceDiagram3) varDiagTuple.Item2.Clone();
				else
					diag = (ITraceDiagram3)firstDiagram.Clone();
				diag.EnsureUniqueDiagramIdentification();

				diag.Variables.Clear();
				ITraceDiagramVariable diagVar = diag.Variables.CreateVar(varDiagTuple.Item1);
				diag.Variables.Add(diagVar);

				// Visibility is copied to both the diagram and the diagram variable only when both
				// extended interfaces are implemented; otherwise the clone keeps its own setting.
				if (varDiagTuple.Item1 is ITraceVariable2 trVar)
				{
					if (diagVar is ITraceDiagramVariable2 traceDiagramVariable2)
					{
						diag.Visible = trVar.bVisible;
						traceDiagramVariable2.Visible = trVar.bVisible;
					}
				}

				// The counter advances only for renamed diagrams: with three variables where the
				// second clone cannot be renamed, the first and third become numbers 1 and 2.
				if (diag.CanRename)
				{
					diag.Name = string.Format(Strings.NumberedDiagramNamePattern, diagramNumber++);
				}

				traceRecord.Diagrams.Add(diag);
			}
		}
	}
}
