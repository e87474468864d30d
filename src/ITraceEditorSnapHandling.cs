using System.Windows.Forms;

namespace PELTELOR.ElreVia.Trace
{
	/// <summary>
	/// Cursor snapping operations applied across the whole trace editor.
	/// </summary>
	internal interface ITraceEditorSnapHandling
	{
		/// <summary>
		/// Trigger next step when signal is selected.
		/// </summary>
		void HandleSelectedSignalChanged(TraceSignal selectedSignal, TraceEditor traceEditor);

		/// <summary>
		/// Trigger next step on mouse up, if needed. Decides where to cursors are located and pass to right function.
		/// </summary>
		void Trace_MouseUp(object sender, MouseEventArgs e, TraceEditor traceEditor);

		/// <summary>
		/// Gathers what is needed to draw the cursors for the given signal.
		/// </summary>
		FCursorsDrawInfo GetCursorsDrawInfo(TraceSignal ts, TraceEditor traceEditor);

		/// <summary>
		/// Adds one FCursor to all diagram. Sets position and model if needed.
		/// </summary>
		void AddFCursor(TraceEditor traceEditor);
	}
}
