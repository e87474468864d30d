namespace PELTELOR.ElreVia.Trace
{
	/// <summary>
	/// Looks up samples in a trace buffer by timestamp for cursor snapping.
	/// </summary>
	internal interface ITraceBufferSnapHandling
	{
		/// <summary>
		/// Searches an item with a given time in the buffer. Returns the next higher item.
		/// </summary>
		/// <param name="bSearchUp">search up</param>
		/// <param name="bSkipOne">skip one if exact match</param>
		TraceSample? FindItem(ulong ulTime, bool bSearchUp, bool bSkipOne, TraceBuffer traceBuffer);
	}
}
