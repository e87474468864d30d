using System;
using System.Globalization;

namespace PELTELOR.ElreVia.Trace
{
	/// <summary>
	/// One recorded value of a trace variable, as a number, with its timestamp (microseconds or
	/// milliseconds, as the buffer that holds it says).
	/// </summary>
	public struct TraceSample
	{
		public TraceSample(ulong ulTimeStamp, object value)
		{
			m_ulTimeStamp = ulTimeStamp;
			m_dValue = Convert.ToDouble(value, CultureInfo.InvariantCulture);
		}

		public ulong TimeStamp { get { return m_ulTimeStamp; } }

		public double Value { get { return m_dValue; } }

		#region Variables
		readonly ulong m_ulTimeStamp;
		readonly double m_dValue;
		#endregion
	}
}
