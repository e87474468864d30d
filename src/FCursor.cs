/*
 * A vertical plot cursor, held as a pixel x-coordinate clamped to the span of a PlotAxis. The axis
 * converts that pixel position to axis values, and the signal buffer's time scale turns those into
 * sample timestamps. Every move goes through SetCursor, which keeps the position inside the axis,
 * and the public moves then call the redraw callback. Sample lookups and stepping are delegated to
 * an IFCursorSnapHandling. When a drag stops, the cursor snaps to the nearest sample the handler
 * reports.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Drawing;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.FPlot;

namespace PELTELOR.ElreVia.Trace
{
	public class FCursor
	{
		private readonly Proc0 m_redraw;
		private readonly IFCursorSnapHandling m_fCursorSnapHandling;
		private double m_XCoordinate;
		private const int ARROW_SIZE = 8;

		/// <summary>
		/// Uses the snap handling supplied by CursorSnapHandlingFactory.Instance.
		/// </summary>
		public FCursor(double iXCoordinate, PlotAxis aX, Proc0 redraw)
			: this(iXCoordinate, aX, redraw, CursorSnapHandlingFactory.Instance.CreateFCursorSnapHandling())
		{ }

		public FCursor(double iXCoordinate, PlotAxis aX, Proc0 redraw, IFCursorSnapHandling snapHandling)
		{
			PlotAxis = aX ?? throw new ArgumentNullException(nameof(aX));
			m_redraw = redraw ?? throw new ArgumentNullException(nameof(redraw));
			InDrag = false;
			Selected = false;
			m_fCursorSnapHandling = snapHandling ?? throw new ArgumentNullException(nameof(snapHandling));
			// Clamps the start position without calling redraw.
			SetCursor(iXCoordinate);
		}

		internal void Redraw()
		{
			m_redraw();
		}

		public double GetXValue()
		{
			return PlotAxis.GlobalToAxis(new Vector2(m_XCoordinate,0));
		}

		/// <summary>
		/// Converts the axis value to the nearest sample tick by dividing by the buffer time scale
		/// (the pixel position gives the value only up to rounding errors); a negative quotient does
		/// not give a meaningful ulong.
		/// </summary>
		internal ulong GetTimestamp(TraceSignal signal)
		{
			return (ulong)Math.Round(GetXValue() / signal.Buffer.TimeScale);
		}

		public void MoveCursor(int iXCoordinate)
		{
			MoveCursor((double) iXCoordinate);
		}

		private void MoveCursor(double iXCoordinate)
		{
			SetCursor(iXCoordinate);
			m_redraw();
		}

		internal void MoveXValue(double xValue)
		{
			// Converts the axis value to a pixel position, which is then clamped to the axis and
			// redrawn like any other move.
			MoveCursor(PlotAxis.AxisToGlobal(xValue).x);
		}

		public bool Contains(int iTopPosition, int iX, int iY)
		{
			// Hit-tests the top handle only: a band ARROW_SIZE pixels tall and ARROW_SIZE to each
			// side. For a cursor at x 100 with top 20, it accepts x 92–108 and y 20–28.
			return iTopPosition <= iY && iY <= iTopPosition + ARROW_SIZE && m_XCoordinate - ARROW_SIZE <= iX && iX <= m_XCoordinate + ARROW_SIZE;
		}

		private void SetCursor(double iXCoordinate)
		{
			double xLeft = PlotAxis.Pos.x;
			double xRight = PlotAxis.Pos.x + PlotAxis.Length;
			// Example: with Pos.x 50 and Length 400, a request of 500 becomes 450 and a request of
			// 10 becomes 50.
			m_XCoordinate = Math.Min(Math.Max(iXCoordinate, xLeft), xRight);
		}

		public int GetXCoord()
		{
			// The cast truncates the fractional part of the stored coordinate.
			return (int) m_XCoordinate;
		}

		public bool Selected { get; set; }

		private bool InDrag { get; set; }

		public void StartDrag()
		{
			InDrag = true;
			m_redraw();
		}

		public void StopDrag(TraceSignal signal)
		{
			InDrag = false;
			SnapToNearestSample(signal);
			m_redraw();
		}

		public void Draw(Graphics g, Pen pen, int iTopPosition, int iHeight)
		{
			pen.DashStyle = (InDrag ? System.Drawing.Drawing2D.DashStyle.Dot : System.Drawing.Drawing2D.DashStyle.Solid);
			// The line starts below the triangular handle and ends ARROW_SIZE above the bottom of
			// the given height.
			g.DrawLine(pen, new Point(GetXCoord(), iTopPosition + ARROW_SIZE), new Point(GetXCoord(), iTopPosition + iHeight - ARROW_SIZE));
		    Color cColor = pen.Color;
			// The pen colour is changed only to fill the handle and is put back afterwards. The
			// dotted or solid dash style set above stays on the pen.
			pen.Color = (Selected ? Color.Black : Color.DarkGray);
			DrawTriangle(g, pen.Brush, new Point(GetXCoord() + ARROW_SIZE, iTopPosition), new Point(GetXCoord() - ARROW_SIZE, iTopPosition), new Point(GetXCoord(), iTopPosition + ARROW_SIZE));
		    pen.Color = cColor;
		}

		private static void DrawTriangle(Graphics g, Brush brush, Point v1, Point v2, Point v3)
		{
			Point[] pts = { v1, v2, v3 };
			g.FillPolygon(brush, pts);
		}

		private PlotAxis PlotAxis { get; }

		internal TraceSample? GetPrevSample(TraceSignal signal)
		{
			return m_fCursorSnapHandling.GetPrevSample(this, signal);
		}

		internal TraceSample? GetRepresentedSample(TraceSignal signal)
		{
			return m_fCursorSnapHandling.GetRepresentedSample(this, signal);
		}

		internal double? GetSnappedAxisX(TraceSignal signal)
		{
			return m_fCursorSnapHandling.GetSnappedAxisX(this, signal);
		}

		internal void MoveToNextSample(TraceSignal signal)
		{
			m_fCursorSnapHandling.MoveToNextSample(this, signal);
		}

		internal void MoveToPrevSample(TraceSignal signal)
		{
			m_fCursorSnapHandling.MoveToPrevSample(this, signal);
		}

		public void SnapToNearestSample(TraceSignal signal)
		{
			// If the handler finds no sample, the cursor stays where it is.
			double? snappedXValue = GetSnappedAxisX(signal);
			if (snappedXValue!=null)
			{
				double realXValue = snappedXValue.GetValueOrDefault();
				MoveXValue(realXValue);
			}
		}
		
		internal void SnapCursorAfterZoomToStoredSampleBeforeZoom(TraceSignal signal)
		{
			// A null result leaves the cursor unmoved. The helper below returns the current value
			// instead of null when it has nothing stored.
			double? timestampOfSampleBeforeZoom = GetTimestampOfSampleBeforeZoom(signal);
			if (timestampOfSampleBeforeZoom != null)
			{
				MoveXValue((double)timestampOfSampleBeforeZoom);
			}
		}

		private double? GetTimestampOfSampleBeforeZoom(TraceSignal signal)
		{
			// With no signal, no buffer or no stored sample, the current axis value is returned,
			// so the snap after a zoom keeps the cursor in place.
			if (signal == null || signal.Buffer == null)
			{
				return GetXValue();
			}
			if (!SampleBeforeZoom.HasValue)
			{
				return GetXValue();
			}
			// Converts the stored sample's tick count back to an axis value. For example,
			// timestamp 250 with TimeScale 0.001 gives 0.25.
			return (double)(SampleBeforeZoom.Value.TimeStamp * signal.Buffer.TimeScale);
		}

		public override string ToString()
		{
			return m_XCoordinate.ToString(CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// Read by GetTimestampOfSampleBeforeZoom. While it has no value, snapping after a zoom
		/// keeps the current position.
		/// </summary>
		internal TraceSample? SampleBeforeZoom { get; set; }
	}
}
