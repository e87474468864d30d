namespace PELTELOR.ElreVia.Trace
{
	/// <summary>
	/// Delegate used for handling events in plotter
	/// </summary>
	public delegate void EventHandlerFCursor(object sender, EventArgsFCursor eventArgs);
}
