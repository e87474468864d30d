namespace PELTELOR.ElreVia.Trace
{
	/// <summary>
	/// Implemented by objects that react when a diagram is selected.
	/// </summary>
	internal interface ISelectionChangeListener	
	{
		/// <summary>
		/// Callback method to notify the selection change in one of the observing diagrams.
		/// </summary>
		/// <param name="iWhichDiagram">Index of the diagram which selection has changed.</param>
		void DiagramSelected(int iWhichDiagram);
	}
}
