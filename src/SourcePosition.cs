/*
 * Immutable source location that packs position and position offset into one long through
 * PositionHelper. It unpacks that value on each read of Position or PositionOffset.
 */
using System;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.Trace
{
	internal class SourcePosition : ISourcePosition
	{
		readonly private int m_nProj;
		readonly private Guid m_gdObj;
		readonly private short m_nLength;
		readonly private long m_nPosition;

		public SourcePosition(int nProj, Guid gdObj, long nPosition, short sPositionOffset, short nLength)
		{
			m_nProj = nProj;
			m_gdObj = gdObj;
			// The packed value is kept as it is and returned by PositionCombination, so only the
			// split properties pay for unpacking.
			m_nPosition = PositionHelper.CombinePosition(nPosition, sPositionOffset);
			m_nLength = nLength;
		}

		#region ISourcePosition Members

		public int ProjectHandle
		{
			get { return m_nProj; }
		}

		public Guid ObjectGuid
		{
			get { return m_gdObj; }
		}

		public Int64 Position
		{
			get
			{
				Int64 position;
				short positionOffset;
				// Both parts are split out here, although only the position is returned.
				PositionHelper.SplitPosition(m_nPosition, out position, out positionOffset);
				return position;
			}
		}

		public short PositionOffset
		{
			get
			{
				Int64 position;
				short positionOffset;
				PositionHelper.SplitPosition(m_nPosition, out position, out positionOffset);
				return positionOffset;
			}
		}

		public short Length
		{
			get { return m_nLength; }
		}

		public long PositionCombination
		{
			get	{ return m_nPosition; }
		}
		#endregion
	}

}
