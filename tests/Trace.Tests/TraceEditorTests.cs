/*
 * Opens the sample trace through the host, as the plug-in's factory makes it, and checks the
 * editor's signal pane rows, the plot control's diagrams and the first signal's buffer; the two
 * internal helpers find the editor and its signal pane.
 */
using System.Linq;
using System.Windows.Forms;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.Core.Views;
using Xunit;

namespace PELTELOR.ElreVia.Trace.Tests
{
	public class TraceEditorTests
	{
		/// <summary>The editor of the sample trace, made by the plug-in's factory as the host opens it.</summary>
		internal static TraceEditor OpenSampleTrace()
		{
			return (TraceEditor)HostFixture.Host.OpenTrace();
		}

		internal static SignalPane.SignalPane SignalPaneOf(TraceEditor editor)
		{
			// The signal pane is the single SignalPane in Panel1 of the split container that is
			// the editor's first control.
			return ((SplitContainer)editor.Controls[0]).Panel1.Controls.OfType<SignalPane.SignalPane>().Single();
		}

		[Fact]
		public void FactoryOpensTheSampleTraceWithItsSignalsAndOnePlotAreaPerDiagram()
		{
			TraceEditor editor = OpenSampleTrace();

			var ttv = (TreeTableView)SignalPaneOf(editor).ViewControl;
			// Each tree row is mapped to its model node to read the signal's variable name, in row
			// order.
			string[] rows = ttv.Nodes.Cast<TreeTableViewNode>().Select(n => ((SignalPane.ISignalNode)ttv.GetModelNode(n)).Signal.VariableName).ToArray();
			Assert.Equal(new[] { "GVL.iCounter", "GVL.rSine" }, rows);

			var fplot = editor.Plotter.FPlotControl;
			// One diagram holding both plots, and 100 samples already in the first signal's buffer
			// after opening.
			Assert.Equal(1, fplot.NumDiagrams);
			Assert.Equal(2, fplot.GetDiagram(0).Plots.Count);
			Assert.Equal(100, editor.Record.Signals[0].Buffer.SampleCount);
			Assert.IsAssignableFrom<IEditorView>(editor);
		}
	}
}
