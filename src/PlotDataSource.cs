using PELTELOR.ElreVia.FPlot;
using PELTELOR.ElreVia.TraceObject;

namespace PELTELOR.ElreVia.Trace
{
	/// <summary>
	/// Hands the samples of one trace buffer to the plot: x is the timestamp on the microsecond
	/// time axis, y the value.
	/// </summary>
	public class PlotDataSource : IPlotDataSource
	{
		public PlotDataSource(TraceBuffer tb, ITraceVariable tv)
		{
			m_tb = tb;
			m_tv = tv;
		}

		public int Count { get { return m_tb.SampleCount; } }

		public Vector2 GetPoint(int index)
		{
			TraceSample sample = m_tb.GetSample(index);
			return new Vector2(sample.TimeStamp * m_tb.TimeScale, sample.Value);
		}

		/// <summary>
		/// Set while the monitoring of the variable delivers no valid values.
		/// </summary>
		public bool MonitoringBad { get; set; }

		/// <summary>
		/// Set while no sample lies in the visible time range.
		/// </summary>
		public bool OutOfRange { get; set; }

		/// <summary>
		/// Called after the buffer was emptied: no sample lies outside the visible range any more.
		/// </summary>
		public void BufferSizeChanged()
		{
			OutOfRange = false;
		}

		#region Variables
		readonly TraceBuffer m_tb;
		readonly ITraceVariable m_tv;
		#endregion
	}
}
