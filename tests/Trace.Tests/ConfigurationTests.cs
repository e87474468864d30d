/*
 * Drives the trace configuration dialog of the sample trace through its controllers instead of
 * clicks, then checks the dialog's record and, after Ok, the editor's own record. Each test builds
 * a Session, which opens the sample trace and clones the trace object's stored record and
 * settings. It then builds the dialog on a working record and reaches the dialog's private panel
 * and controller by reflection. Tests select the node of a variable, axis or diagram before
 * calling the settings controller that edits it. Dispose writes the clones back, so no test sees
 * another's changes.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.Trace.Configuration;
using PELTELOR.ElreVia.Trace.Configuration.Advanced;
using PELTELOR.ElreVia.Trace.Configuration.Appearance.Axis;
using PELTELOR.ElreVia.Trace.Configuration.Record;
using PELTELOR.ElreVia.Trace.Configuration.TableModel;
using PELTELOR.ElreVia.Trace.Configuration.Variable;
using PELTELOR.ElreVia.TraceObject;
using EditorPosition = PELTELOR.ElreVia.Trace.Configuration.EditorPosition;
using Xunit;

namespace PELTELOR.ElreVia.Trace.Tests
{
	public class ConfigurationTests
	{
		/// <summary>
		/// The configuration dialog as TraceEditor.OpenConfiguration builds it, on a copy of the
		/// editor's record, without showing it; Ok does what OpenConfiguration does on OK.
		/// Dispose puts the sample trace object back as it was.
		/// </summary>
		sealed class Session : IDisposable
		{
			/// <summary>
			/// Clones of the stored record and settings, taken before anything is edited; Dispose
			/// writes them back into the trace object.
			/// </summary>
			readonly ITraceRecord m_originalRecord;
			readonly ITraceSettings m_originalSettings;

			/// <summary>
			/// ea picks the edit action the dialog opens with, diagram picks a diagram from the
			/// freshly opened editor, and prepare edits the working record.
			/// </summary>
			internal Session(EditAction ea = EditAction.None, Func<TraceEditor, ITraceDiagram> diagram = null,
				Action<ITraceRecord6> prepare = null)
			{
				Editor = TraceEditorTests.OpenSampleTrace();
				var to = (ITraceObject6)Editor.MetaObject.Object;
				// The clones come from the stored object rather than from Editor.Record, so
				// Dispose restores what the project held, whatever the editor did meanwhile.
				m_originalRecord = (ITraceRecord)((ITraceRecord6)to.Record).Clone();
				m_originalSettings = (ITraceSettings)((ITraceSettings2)to.Settings).Clone();
				Working = new TraceRec(Editor.Record);
				Record = Working.Record;
				// prepare runs before CreateConfigDialog, so the dialog and its trees are built
				// from the prepared record.
				prepare?.Invoke(Record);
				Dialog = Editor.CreateConfigDialog(Record, Working.Settings, ea, diagram?.Invoke(Editor));
				// Both fields are private; if either is renamed, GetField returns null and Field
				// fails with a null reference when the Session is built.
				ConfigEditor = Field<TraceConfigEditor>(Dialog, "_panelTraceConfigEditor");
				Controller = Field<TraceConfigDialogController>(ConfigEditor, "_traceConfigDialogViewListener");
			}

			internal TraceEditor Editor { get; }
			internal TraceRec Working { get; }
			internal ITraceRecord6 Record { get; }
			internal TraceConfigDialog Dialog { get; }
			internal TraceConfigEditor ConfigEditor { get; }
			internal TraceConfigDialogController Controller { get; }

			/// <summary>
			/// The record tree's root; its children are the variable nodes, which the tests index
			/// in VariableList order.
			/// </summary>
			internal RecordNode RecordNode => Field<RecordSetTreeTableModel>(Controller, "_recordSetTreeTableModel").RecordNode;

			/// <summary>The diagram nodes of the diagram tree (its first root is the time axis).</summary>
			internal DiagramNode[] DiagramNodes
			{
				get
				{
					var model = Field<TracePresentationTreeTableModel>(Controller, "_tracePresentationTreeTableModel");
					// OfType drops sentinel children that are not DiagramNode, such as the time
					// axis root, so index 0 is the first diagram and the count equals the record's
					// diagram count.
					return Enumerable.Range(0, model.Sentinel.ChildCount).Select(i => model.Sentinel.GetChild(i)).OfType<DiagramNode>().ToArray();
				}
			}

			internal void Select(EditorPosition ePosition, ITraceNode node)
			{
				// Reports node as the whole selection of the tree at ePosition, as a click in that
				// tree would.
				Controller.TraceNodesSelected(ePosition, new[] { node }, 1);
			}

			internal void Ok()
			{
				// SaveChanges must come first, so edits still pending in the settings panels reach
				// Record before ApplyConfigDialog hands Working and Record to the editor.
				ConfigEditor.SaveChanges();
				Editor.ApplyConfigDialog(Working, Record);
			}

			public void Dispose()
			{
				Dialog.Dispose();
				var objectManager = HostFixture.Host.ObjectManager;
				var mo = objectManager.GetObjectToModify(Editor.MetaObject.ProjectHandle, Editor.MetaObject.ObjectGuid);
				((ITraceObject6)mo.Object).Record = m_originalRecord;
				((ITraceObject6)mo.Object).Settings = m_originalSettings;
				objectManager.SetObject(mo, true, null);
			}
		}

		/// <summary>
		/// Reads a private instance field declared on the runtime type of o; private fields of base
		/// classes are not returned by GetField, so a field inherited from a base type reads as
		/// missing.
		/// </summary>
		static T Field<T>(object o, string stName)
		{
			return (T)o.GetType().GetField(stName, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);
		}

		static Guid[] Shown(ITraceDiagram diagram)
		{
			// The guids of the variables a diagram shows, in the diagram's order, for comparison
			// with VariableList guids.
			return diagram.Variables.Select(v => v.RelatedVariableIdentification).ToArray();
		}

		[Fact]
		public void OkTakesAChangedColourAndANewDiagramIntoTheEditor()
		{
			using (var s = new Session())
			{
				s.Select(EditorPosition.TraceRecord, (ITraceNode)s.RecordNode.GetChild(0));
				Field<VariableSettingsControlController>(s.Controller, "_variableSettingsControlController").GraphColorChanged(Color.Green, false);
				s.Controller.AddDiagram(null);
				// AddDiagram changed only the dialog's record; the editor still holds one diagram
				// until Ok.
				Assert.Equal(1, s.Editor.Record.Record.Diagrams.Count);
				// Time axis 0 to 800 ms, switched to µs: it still spans 800 ms.
				s.Record.TimeAxis.MaxVal = 800;
				// The resolution change rescales the time axis limits already in the record, so
				// MaxVal has to be set before it.
				Field<RecordSettingsControlController>(s.Controller, "_recordSettingsControlController").ResolutionChanged(EResolution.Micro);

				s.Ok();

				ITraceRecord6 record = s.Editor.Record.Record;
				// The colour is stored as an ARGB integer both in the record's variable and in the
				// signal the editor plots.
				Assert.Equal(Color.Green.ToArgb(), record.VariableList[0].nGraphColor);
				Assert.Equal(new[] { "Diagram 1", "Diagram 2" }, record.Diagrams.Select(d => d.Name).ToArray());
				Assert.Equal(Color.Green.ToArgb(), s.Editor.Record.Signals[0].Variable.nGraphColor);
				// 800 ms in µs units: 800 × 1000 = 800000.
				Assert.Equal(800000, record.TimeAxis.MaxVal);
			}
		}

		[Fact]
		public void AddVariableOpensWithANewVariableInTheSelectedDiagram()
		{
			// A second diagram showing GVL.rSine, selected in the plot, as a user would have it.
			Action<ITraceRecord6> secondDiagram = record =>
			{
				ITraceDiagram diagram = record.Diagrams.CreateDiagram();
				diagram.Variables.Add(diagram.Variables.CreateVar(record.VariableList[1]));
				record.Diagrams.Add(diagram);
			};
			using (var setup = new Session(prepare: secondDiagram))
			{
				// Storing the second diagram first means the next Session's editor plots two
				// diagrams, so SelectDiagram(1) has something to select.
				setup.Ok();
				using (var s = new Session(EditAction.AddVariable, editor => { editor.Plotter.FPlotControl.SelectDiagram(1); return editor.SelectedDiagram; }))
				{
					// The sample has two variables; AddVariable appends a third with an empty
					// name.
					Assert.Equal(3, s.Record.VariableList.Count);
					ITraceVariable added = s.Record.VariableList[2];
					Assert.Equal(string.Empty, added.stVariableName);
					Assert.DoesNotContain(added.guid, Shown(s.Record.Diagrams[0]));
					Assert.Contains(added.guid, Shown(s.Record.Diagrams[1]));
					// In the second diagram, child 0 is GVL.rSine and child 1 is the new variable,
					// the same object as in VariableList.
					Assert.Same(added, ((VariableNode)s.DiagramNodes[1].ShownVariablesNode.GetChild(1)).Variable);

					added.stVariableName = "GVL.bRunning";
					s.Ok();
					// After Ok, the new variable becomes the editor's third signal under the name
					// typed into it.
					Assert.Equal("GVL.bRunning", s.Editor.Record.Signals[2].VariableName);
				}
			}
		}

		[Fact]
		public void TriggerChecksReportAnUnknownVariableAndAMissingLevel()
		{
			using (var s = new Session())
			{
				var control = Field<RecordSettingsControl>(s.ConfigEditor, "_recordSettingsControl");
				var controller = Field<RecordSettingsControlController>(s.Controller, "_recordSettingsControlController");
				var errors = Field<ErrorProvider>(control, "_errorProvider");
				Control variable = Field<Panel>(control, "_panelTriggerVariable"), level = Field<Panel>(control, "_panelTriggerLevel");

				controller.TriggerEnabledChanged(true);
				controller.TriggerVariableChanged("GVL.iCounterX");
				// GVL.iCounterX is not a known variable, so the variable panel carries an error.
				Assert.NotEqual(string.Empty, errors.GetError(variable));

				controller.TriggerVariableChanged("GVL.iCounter");
				Assert.Equal(string.Empty, errors.GetError(variable));
				// With a known variable and no level yet, the error moves to the level panel.
				Assert.Equal(Strings.ExpectedTriggerLevelForAnalogTrigger, errors.GetError(level));

				controller.TriggerLevelChanged("50");
				Assert.Equal(string.Empty, errors.GetError(level));
				// The level is kept as the text that was entered.
				Assert.Equal("50", s.Record.TriggerLevel);
			}
		}

		[Fact]
		public void TraceBufferSizeOutOfRangeIsMarkedAndBlocksOk()
		{
			using (var s = new Session())
			using (var dlg = new AdvancedSettingsDialog(10000, s.Record, s.Working.Settings, true, s.Editor.MetaObject, false, 200))
			{
				var samples = Field<TextBox>(dlg, "m_tbTraceBufferSamples");
				var errors = Field<ErrorProvider>(dlg, "m_errorProvider");
				var ok = Field<Button>(dlg, "m_btOK");

				// 5 is below the lower bound of 10; the bounds are passed as uint so the message
				// text matches the format exactly.
				samples.Text = "5";
				Assert.Equal(string.Format(Strings.InvalidTraceBufferSizeRange_2, 10u, 10000000u), errors.GetError(samples));
				Assert.False(ok.Enabled);

				samples.Text = "5000";
				Assert.Equal(string.Empty, errors.GetError(samples));
				Assert.True(ok.Enabled);
				// TraceBufferSize reflects the last valid entry.
				Assert.Equal(5000u, dlg.TraceBufferSize);
			}
		}

		[Fact]
		public void DeletingADiagramMovesTheVariablesOnlyItShowsToTheFirstDiagram()
		{
			// Diagram 1 shows GVL.iCounter, Diagram 2 shows GVL.iCounter and GVL.rSine.
			Action<ITraceRecord6> twoDiagrams = record =>
			{
				ITraceDiagram first = record.Diagrams[0], second = record.Diagrams.CreateDiagram();
				// The first diagram loses GVL.rSine (VariableList[1]), so only the second diagram
				// shows it.
				first.Variables.Remove(first.Variables.Single(v => v.RelatedVariableIdentification == record.VariableList[1].guid));
				foreach (ITraceVariable variable in record.VariableList)
					second.Variables.Add(second.Variables.CreateVar(variable));
				record.Diagrams.Add(second);
			};
			using (var s = new Session(prepare: twoDiagrams))
			{
				s.Select(EditorPosition.Diagrams, s.DiagramNodes[1]);
				s.Controller.DeleteDiagram(true);

				ITraceDiagram remaining = s.Record.Diagrams.Single();
				// GVL.rSine, shown only by the deleted diagram, moves into the remaining one,
				// which then shows both variables in VariableList order.
				Assert.Equal(s.Record.VariableList.Select(v => v.guid).ToArray(), Shown(remaining));
				Assert.Single(s.DiagramNodes);
				// The diagram tree follows the record: one diagram node with two shown variables.
				Assert.Equal(2, s.DiagramNodes[0].ShownVariablesNode.ChildCount);
			}
		}

		[Fact]
		public void TickDistanceIsTakenOnlyWhileItFitsTheAxisRange()
		{
			using (var s = new Session())
			{
				s.Select(EditorPosition.Diagrams, (ITraceNode)s.DiagramNodes[0].GetChild(0));
				var axis = Field<AxisSettingsControlController>(s.Controller, "_yAxisSettingsControlController");
				var yAxis = (IAxisSettings2)s.Record.Diagrams[0].Appearance.YAxisDefault;
				axis.DisplayModeChanged(EAxisScaleMode.Absolute);
				axis.FixedSpacingChanged(true);
				// Range 0..100, so a distance of 200 does not fit.
				axis.MaximumValueChanged("0", "100");
				double dBefore = yAxis.TickMarkFixedDistance;

				axis.TickMarkDistanceChanged("200");
				// The rejected distance leaves the stored value untouched.
				Assert.Equal(dBefore, yAxis.TickMarkFixedDistance);
				axis.MaximumValueChanged("0", "1000");

				// Widening the range to 0..1000 lets the earlier 200 through without a new
				// TickMarkDistanceChanged call.
				Assert.Equal(200, yAxis.TickMarkFixedDistance);
			}
		}

		[Fact]
		public void TimeAxisTickDistanceKeepsItsDurationWhenTheResolutionChanges()
		{
			using (var s = new Session())
			{
				var record = Field<RecordSettingsControlController>(s.Controller, "_recordSettingsControlController");
				// Milliseconds first, so the T# limits and the tick distance below are entered
				// while the trace counts in ms; the later switch to µs must scale the distance
				// with the limits.
				record.ResolutionChanged(EResolution.Milli);
				s.Select(EditorPosition.Diagrams, (ITraceNode)Field<TracePresentationTreeTableModel>(s.Controller, "_tracePresentationTreeTableModel").Sentinel.GetChild(0));
				var axis = Field<AxisSettingsControlController>(s.Controller, "_timeAxisSettingsControlController");
				axis.DisplayModeChanged(EAxisScaleMode.Absolute);
				axis.FixedSpacingChanged(true);
				axis.MaximumValueChanged("0", "T#1s");
				axis.TickMarkDistanceChanged("T#100ms");
				record.ResolutionChanged(EResolution.Micro);

				s.Ok();
				// Stored in µs like the limits, and the plot counts time in µs: major ticks 100 ms apart.
				Assert.Equal(100000, s.Editor.Record.TimeAxis.TickMarkFixedDistance);
				// The editor's time axis and its TAxisConfig must agree on the same µs value.
				Assert.Equal(100000, s.Editor.Record.TAxisConfig.dTickMarkFixedDistance);
			}
		}

		[Fact]
		public void FixedSpacingRechecksTheTicksAndTooManySubdivisionsAreNotTaken()
		{
			using (var s = new Session())
			{
				s.Select(EditorPosition.Diagrams, (ITraceNode)s.DiagramNodes[0].GetChild(0));
				var axis = Field<AxisSettingsControlController>(s.Controller, "_yAxisSettingsControlController");
				var control = Field<AxisSettingsControl>(s.ConfigEditor, "_yAxisSettingsControl");
				var errors = Field<ErrorProvider>(control, "_errorProvider");
				Control distance = Field<TextBox>(control, "_textBoxTickMarkDistance");
				axis.DisplayModeChanged(EAxisScaleMode.Absolute);
				axis.MaximumValueChanged("0", "100");

				// The stored distance 1 gives 100 ticks over 0..100.
				axis.FixedSpacingChanged(true);
				Assert.Equal(Strings.ErrTickMarkDistanceTooSmall, errors.GetError(distance));
				// 50 subdivisions are not taken; the stored value stays at 1.
				axis.TickMarkSubdivisionsChanged("50");
				Assert.Equal(1, ((IAxisSettings2)s.Record.Diagrams[0].Appearance.YAxisDefault).TickMarkFixedSubdivisions);

				axis.FixedSpacingChanged(false);
				// Switching fixed spacing off rechecks the ticks and clears the distance error.
				Assert.Equal(string.Empty, errors.GetError(distance));
			}
		}

		[Fact]
		public void OkWithVisuCodeTickedLoadsTheTraceManagerLibrary()
		{
			using (var s = new Session())
			{
				// The host stand-in needs no trace POU and hides the checkbox: ticked through its controller.
				Field<RecordSettingsControlController>(s.Controller, "_recordSettingsControlController").GenerateVisuCodeChanged(true);
				s.Ok();

				var loader = (LibManObject.LibraryLoader)APEnvironment.LibraryLoader;
				// The library is looked up under the parent of the trace object, by its
				// placeholder name.
				Assert.Contains(loader.GetLibraries(s.Editor.MetaObject.ProjectHandle, s.Editor.MetaObject.ParentObjectGuid), l => l.PlaceholderName == "TraceManager");
			}
		}

		[Fact]
		public void AVariableStillHighlightedAfterADiagramCanBeSelectedAgain()
		{
			using (var s = new Session())
			{
				ITreeTableNode variable = s.RecordNode.GetChild(0);
				s.Select(EditorPosition.TraceRecord, (ITraceNode)variable);
				// The diagram tree takes the selection while the variable row is still highlighted
				// in the record tree.
				Field<TreeTableView>(s.ConfigEditor, "_treeTableViewDiagrams").GetViewNode(s.DiagramNodes[0]).Selected = true;
				Field<TreeTableView>(s.ConfigEditor, "_treeTableView").GetViewNode(variable).Selected = true;

				// Selecting the highlighted variable again brings the variable settings control
				// back as the first control of the settings panel.
				Assert.Same(Field<VariableSettingsControl>(s.ConfigEditor, "_variableSettingsControl"), Field<Panel>(s.ConfigEditor, "_panelSettings").Controls[0]);
			}
		}

		[Fact]
		public void PastedVariablesAndDiagramsGetIdentitiesOfTheirOwn()
		{
			using (var s = new Session())
			{
				ITraceVariable sine = s.Record.VariableList[1];
				s.Select(EditorPosition.TraceRecord, (ITraceNode)s.RecordNode.GetChild(1));
				Assert.True(s.Controller.Copy());
				// With the record root selected, the pasted variable is appended at the end of
				// VariableList, at index 2.
				s.Select(EditorPosition.TraceRecord, s.RecordNode);
				s.Controller.Paste();
				ITraceVariable pasted = s.Record.VariableList[2];
				Assert.Equal(sine.stVariableName, pasted.stVariableName);
				// Same name, but a guid of its own.
				Assert.NotEqual(sine.guid, pasted.guid);

				s.Select(EditorPosition.Diagrams, s.DiagramNodes[0]);
				Assert.True(s.Controller.Copy());
				s.Controller.Paste();
				// Pasted into a record that no longer has GVL.rSine: only GVL.iCounter is shown.
				s.Select(EditorPosition.TraceRecord, (ITraceNode)s.RecordNode.GetChild(1));
				s.Controller.Delete();
				s.Controller.Paste();

				// Three distinct diagram objects with three distinct names: the original and two
				// pastes.
				Assert.Equal(3, s.Record.Diagrams.Distinct().Count());
				Assert.Equal(3, s.Record.Diagrams.Select(d => d.Name).Distinct().Count());
				ITreeTableNode shown = s.DiagramNodes[2].ShownVariablesNode;
				Assert.Equal(new[] { "GVL.iCounter", "GVL.rSine" },
					Enumerable.Range(0, shown.ChildCount).Select(i => ((VariableNode)shown.GetChild(i)).Variable.stVariableName).ToArray());
				// The second shown variable is the pasted one, matched by guid, not the deleted
				// original of the same name.
				Assert.Equal(pasted.guid, ((VariableNode)shown.GetChild(1)).Variable.guid);
			}
		}
	}
}
