using PELTELOR.ElreVia.TraceObject;

namespace PELTELOR.ElreVia.Trace
{
	/// <summary>
	/// Interface to handle FCursor snapping.
	/// </summary>
	public interface IFCursorSnapHandling
	{
		/// <summary>
		/// Return the nearest sample with time before or the exact time.
		/// </summary>
		TraceSample? GetPrevSample(FCursor cursor, TraceSignal signal);


		/// <summary>
		/// Return the nearest sample with time before after the exact time.
		/// </summary>
		TraceSample? GetRepresentedSample(FCursor cursor, TraceSignal signal);

		/// <summary>
		/// Return the nearest sample with time before after the exact time.
		/// </summary>
		double? GetSnappedAxisX(FCursor cursor, TraceSignal signal);

		/// <summary>
		/// Move the cursor to the next sample. 
		/// </summary>
		void MoveToNextSample(FCursor cursor, TraceSignal signal);

		/// <summary>
		/// Move the cursor to the next sample. 
		/// </summary>
		void MoveToPrevSample(FCursor cursor, TraceSignal signal);
	}
}
