// Stand-in for the host IDE's utility library (memory stream): not the real one.
// It holds only the members the Trace plug-in calls.
using System.IO;

namespace PELTELOR.ElreVia.Utilities
{
	/// <summary>A growable in-memory stream; ToArray gives the bytes written.</summary>
	public class ChunkedMemoryStream : MemoryStream
	{
	}
}
