// Stand-in for the host IDE's source positions: not the real one. It holds only the members the Trace
// plug-in calls.
using System;

namespace PELTELOR.ElreVia.Core.LanguageModel
{
	public interface ISourcePosition
	{
		int ProjectHandle { get; }
		Guid ObjectGuid { get; }
		long Position { get; }
		short PositionOffset { get; }
		short Length { get; }

		/// <summary>Position and PositionOffset packed by PositionHelper.CombinePosition.</summary>
		long PositionCombination { get; }
	}

	/// <summary>
	/// Packs a position and an offset into one long: the offset in the upper 32 bits, the position in
	/// the lower 32 bits.
	/// </summary>
	public static class PositionHelper
	{
		public static long CombinePosition(long lPosition, short sOffset)
		{
			return ((long)sOffset << 32) | (lPosition & 0xFFFFFFFFL);
		}

		public static void SplitPosition(long lCombined, out long lPosition, out short sOffset)
		{
			lPosition = lCombined & 0xFFFFFFFFL;
			sOffset = (short)(lCombined >> 32);
		}
	}
}
