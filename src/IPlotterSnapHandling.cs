using System.Windows.Forms;

namespace PELTELOR.ElreVia.Trace
{
	/// <summary>
	/// Cursor snapping operations applied to a single plotter.
	/// </summary>
	internal interface IPlotterSnapHandling
	{
		/// <summary>
		/// Adds one FCursor to the plotter. Sets position and model if needed.
		/// </summary>
		void AddFCursor(Plotter plotter);

		/// <summary>
		/// Snap all cursors to nearest sample of diagram.
		/// </summary>
		void SnapCursors(Plotter plotter);

		/// <summary>
		/// Handles key events where right or left key is pressed.
		/// </summary>
		/// <param name="e">KeyEventArgs</param>
		/// <param name="plotter">Plotter</param>
		void HandleLeftRight(KeyEventArgs e, Plotter plotter);

		/// <summary>
		/// Returns the selected signal of the diagram represented by the plotter.
		/// </summary>
		/// <param name="plotter">Plotter</param>
		/// <returns>Selected signal</returns>
		TraceSignal GetSelectedSignal(Plotter plotter);

		/// <summary>
		/// Forwards the signal to the plotter where it must be selected.
		/// </summary>
		/// <param name="signal">TraceSignal to be selected.</param>
		void SetSelectedSignal(TraceSignal signal);
	}
}
