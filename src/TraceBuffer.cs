using System;
using System.Collections.Generic;
using PELTELOR.ElreVia.FPlot;

namespace PELTELOR.ElreVia.Trace
{
	/// <summary>
	/// Samples of one trace signal, sorted by timestamp. At most Capacity samples are kept; when a
	/// new sample does not fit, the oldest ones are dropped. The plot's time axis is in
	/// microseconds, so a timestamp times TimeScale gives its position on that axis.
	/// </summary>
	public class TraceBuffer
	{
		public TraceBuffer(uint uiCapacity, bool bMicroSeconds)
			: this(uiCapacity, bMicroSeconds, null)
		{
		}

		public TraceBuffer(uint uiCapacity, bool bMicroSeconds, ICollection<TraceSample> samples)
		{
			m_nCapacity = (int)Math.Min(uiCapacity, (uint)int.MaxValue);
			m_bMicroSeconds = bMicroSeconds;
			m_samples = new List<TraceSample>();
			m_snapHandling = CursorSnapHandlingFactory.Instance.CreateTraceBufferSnapHandling();
			if (samples != null)
			{
				foreach (TraceSample sample in samples)
					AddSample(sample);
			}
		}

		public int Capacity { get { return m_nCapacity; } }

		public bool MicroSeconds { get { return m_bMicroSeconds; } }

		/// <summary>
		/// Factor from a timestamp to the microsecond time axis: 1 for microsecond timestamps,
		/// 1000 for millisecond ones.
		/// </summary>
		public double TimeScale { get { return m_bMicroSeconds ? 1.0 : 1000.0; } }

		public int SampleCount { get { return m_samples.Count; } }

		public bool Empty { get { return m_samples.Count == 0; } }

		public ulong NewestTimeStamp { get { return m_samples[m_samples.Count - 1].TimeStamp; } }

		public IList<TraceSample> Samples { get { return m_samples.AsReadOnly(); } }

		public TraceSample GetSample(int nIndex)
		{
			return m_samples[nIndex];
		}

		/// <summary>
		/// Appends a sample; a sample older than the newest one is dropped so the buffer stays
		/// sorted. With a full buffer the oldest sample makes room.
		/// </summary>
		public void AddSample(TraceSample sample)
		{
			if (m_nCapacity <= 0)
				return;
			if (m_samples.Count > 0 && sample.TimeStamp < NewestTimeStamp)
				return;
			if (m_samples.Count >= m_nCapacity)
				m_samples.RemoveRange(0, m_samples.Count - m_nCapacity + 1);
			m_samples.Add(sample);
		}

		public void Clear()
		{
			m_samples.Clear();
		}

		public void SetTimeResolution(bool bMicros)
		{
			m_bMicroSeconds = bMicros;
		}

		/// <summary>
		/// Greatest index whose timestamp is at or below ulTime; -1 if there is none.
		/// </summary>
		public int GLB(ulong ulTime)
		{
			return FirstIndex(ts => ts > ulTime) - 1;
		}

		/// <summary>
		/// Least index whose timestamp is at or above ulTime; SampleCount if there is none.
		/// </summary>
		public int LUB(ulong ulTime)
		{
			return FirstIndex(ts => ts >= ulTime);
		}

		/// <summary>
		/// Binary search for the first sample whose timestamp fulfils a condition that holds
		/// from some index to the end; SampleCount if it holds for none.
		/// </summary>
		int FirstIndex(Func<ulong, bool> condition)
		{
			int nLow = 0;
			int nHigh = m_samples.Count;
			while (nLow < nHigh)
			{
				int nMid = nLow + (nHigh - nLow) / 2;
				if (condition(m_samples[nMid].TimeStamp))
					nHigh = nMid;
				else
					nLow = nMid + 1;
			}
			return nLow;
		}

		/// <summary>
		/// Time range on the microsecond axis of the last iNumSamples samples, of all samples if
		/// iNumSamples is not greater than 0; the empty interval if there are no samples.
		/// </summary>
		public Interval GetTimeRange(int iNumSamples)
		{
			if (Empty)
				return Interval.Identity();
			int nFirst = (iNumSamples > 0 && iNumSamples < m_samples.Count) ? m_samples.Count - iNumSamples : 0;
			return new Interval(m_samples[nFirst].TimeStamp * TimeScale, NewestTimeStamp * TimeScale);
		}

		/// <summary>
		/// The sample next to ulTime as the chosen cursor snap behaviour finds it.
		/// </summary>
		public TraceSample? FindItem(ulong ulTime, bool bSearchUp, bool bSkipOne)
		{
			return m_snapHandling.FindItem(ulTime, bSearchUp, bSkipOne, this);
		}

		internal void CursorSnapBehaviourChanged()
		{
			m_snapHandling = CursorSnapHandlingFactory.Instance.CreateTraceBufferSnapHandling();
		}

		#region Variables
		readonly int m_nCapacity;
		readonly List<TraceSample> m_samples;
		bool m_bMicroSeconds;
		ITraceBufferSnapHandling m_snapHandling;
		#endregion
	}
}
