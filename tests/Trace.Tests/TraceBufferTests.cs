/*
 * Checks TraceBuffer's time search, time range and overflow on buffers filled from lists of time
 * stamps, each sample's value equal to its stamp; the host is built first because the buffer reads
 * its options.
 */
using Xunit;

namespace PELTELOR.ElreVia.Trace.Tests
{
	public class TraceBufferTests
	{
		public TraceBufferTests()
		{
			// the buffer takes its cursor snap behaviour from the host's options
			_ = HostFixture.Host;
		}

		/// <summary>
		/// The capacity and unit flag are passed to the buffer, then one sample is added per time
		/// stamp.
		/// </summary>
		static TraceBuffer Buffer(uint uiCapacity, bool bMicroSeconds, params ulong[] timeStamps)
		{
			var tb = new TraceBuffer(uiCapacity, bMicroSeconds);
			foreach (ulong ul in timeStamps)
				tb.AddSample(new TraceSample(ul, (double)ul));
			return tb;
		}

		[Fact]
		public void GlbAndLubFindTheSamplesAroundATime()
		{
			TraceBuffer tb = Buffer(10, true, 10, 20, 30);

			// Worked case with stamps 10, 20, 30: GLB gives the last index with a stamp at or
			// below the time, -1 below the first; LUB gives the first index at or above it, 3 (the
			// count) past the end.
			Assert.Equal(-1, tb.GLB(5));
			Assert.Equal(0, tb.GLB(10));
			Assert.Equal(1, tb.GLB(29));
			Assert.Equal(2, tb.GLB(99));
			Assert.Equal(0, tb.LUB(5));
			Assert.Equal(1, tb.LUB(11));
			Assert.Equal(2, tb.LUB(30));
			Assert.Equal(3, tb.LUB(31));
		}

		[Fact]
		public void TimeRangeIsOnTheMicrosecondAxis()
		{
			// Stamps 1, 2, 5 with the flag false give a range of 1000 to 5000 on the microsecond
			// axis; an empty buffer gives the identity range.
			TraceBuffer tb = Buffer(10, false, 1, 2, 5);

			Assert.Equal(1000.0, tb.GetTimeRange(-1).Min);
			Assert.Equal(5000.0, tb.GetTimeRange(-1).Max);
			Assert.Equal(2000.0, tb.GetTimeRange(2).Min);
			Assert.True(Buffer(10, true).GetTimeRange(-1).IsIdentity());
		}

		[Fact]
		public void FullBufferDropsTheOldestSamples()
		{
			// Capacity 3 with five stamps keeps 3, 4 and 5, so index 0 is now stamp 3.
			TraceBuffer tb = Buffer(3, true, 1, 2, 3, 4, 5);

			Assert.Equal(3, tb.SampleCount);
			Assert.Equal(3ul, tb.GetSample(0).TimeStamp);
			Assert.Equal(5ul, tb.NewestTimeStamp);
		}
	}
}
