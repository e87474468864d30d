// Stand-in for the host IDE's plot library (axes, plots, diagrams, sheets): not the real one. It holds
// only the members the Trace plug-in calls.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Globalization;

namespace PELTELOR.ElreVia.FPlot
{
	/// <summary>Strategy that sets the ranges of the axes before they are drawn.</summary>
	public interface IAxisScaler
	{
		/// <param name="axes">All axes, X and Y.</param>
		/// <param name="diags">All diagrams.</param>
		void SetAxisRanges(IList<PlotAxis> axes, IList<PlotDiagram> diags);
	}

	/// <summary>
	/// An axis in screen coordinates. Pos is its start: an X axis runs Length pixels to the right of
	/// it, a Y axis runs Length pixels up from it.
	/// </summary>
	public class PlotAxis : IDisposable
	{
		private const double MIN_LABEL_SPACING_X = 80;
		private const double MIN_LABEL_SPACING_Y = 30;
		private const double MIN_MINOR_SPACING = 4;
		private const int MAX_TICKS = 2000;

		private readonly IDisplayDriver m_driver;
		private PlotAxisConfig m_config;
		private Interval m_range = Interval.Identity();
		private bool m_bUseFixedDistance;
		private Font m_fntLabel;

		public PlotAxis(PlotAxisConfig config, Vector2 pos, double length, IDisplayDriver driver)
		{
			m_config = config ?? throw new ArgumentNullException(nameof(config));
			Pos = pos;
			Length = length;
			m_driver = driver ?? throw new ArgumentNullException(nameof(driver));
		}

		public PlotAxisConfig Config
		{
			get { return m_config; }
			internal set
			{
				m_config = value ?? throw new ArgumentNullException(nameof(value));
				DisposeFont();
			}
		}

		public PlotAxisConfig.EType Type
		{
			get { return m_config.m_type; }
		}

		public Vector2 Pos { get; internal set; }

		public double Length { get; internal set; }

		/// <summary>The value at the start of the axis.</summary>
		public double MinVal
		{
			get
			{
				GetScale(out double dMin, out double dSpan);
				return dMin;
			}
		}

		public void SetRange(Interval range)
		{
			m_range = range;
		}

		/// <summary>Whether the ticks use the configured fixed distance instead of a computed one.</summary>
		public void SetUseTickMarkFixedDistance(bool bUse)
		{
			m_bUseFixedDistance = bUse;
		}

		/// <summary>Axis value at a screen point; only the coordinate along the axis counts.</summary>
		public double GlobalToAxis(Vector2 p)
		{
			GetScale(out double dMin, out double dSpan);
			double dPixels = IsX ? p.x - Pos.x : Pos.y - p.y;
			return dMin + dPixels / PixelLength * dSpan;
		}

		/// <summary>Screen point of an axis value, on the axis line.</summary>
		public Vector2 AxisToGlobal(double dValue)
		{
			GetScale(out double dMin, out double dSpan);
			double dPixels = (dValue - dMin) / dSpan * PixelLength;
			return IsX ? new Vector2(Pos.x + dPixels, Pos.y) : new Vector2(Pos.x, Pos.y - dPixels);
		}

		public void Dispose()
		{
			DisposeFont();
		}

		internal bool IsX
		{
			get { return Type == PlotAxisConfig.EType.X; }
		}

		private double PixelLength
		{
			get { return Length > 0 ? Length : 1; }
		}

		/// <summary>The range used for drawing: an empty or unusable range maps to [0, 1], a flat one is widened by 1.</summary>
		internal void GetScale(out double dMin, out double dSpan)
		{
			dMin = m_range.Min;
			dSpan = m_range.Max - m_range.Min;
			if (m_range.IsIdentity() || double.IsNaN(dMin) || double.IsInfinity(dMin) || double.IsNaN(dSpan) || double.IsInfinity(dSpan))
			{
				dMin = 0;
				dSpan = 1;
			}
			else if (dSpan <= 0)
			{
				dMin -= 0.5;
				dSpan = 1;
			}
		}

		/// <summary>Screen coordinate along the axis of a value, limited to what GDI+ can draw.</summary>
		internal float ToScreen(double dValue)
		{
			Vector2 v = AxisToGlobal(dValue);
			return Clamp(IsX ? v.x : v.y);
		}

		internal static float Clamp(double d)
		{
			if (double.IsNaN(d))
			{
				return 0;
			}
			return (float)Math.Max(-1e6, Math.Min(1e6, d));
		}

		/// <summary>Major and minor tick distance in axis units; minor is 0 when no minor ticks are drawn.</summary>
		internal void ComputeTicks(out double dMajor, out double dMinor)
		{
			GetScale(out double dMin, out double dSpan);
			double dPixelsPerUnit = PixelLength / dSpan;
			double dMinSpacing = IsX ? MIN_LABEL_SPACING_X : MIN_LABEL_SPACING_Y;
			dMinor = 0;
			if (m_bUseFixedDistance && m_config.dTickMarkFixedDistance > 0
				&& m_config.dTickMarkFixedDistance * dPixelsPerUnit >= MIN_MINOR_SPACING)
			{
				dMajor = m_config.dTickMarkFixedDistance;
				if (m_config.iTickMarkFixedSubdivisions > 1)
				{
					dMinor = dMajor / m_config.iTickMarkFixedSubdivisions;
				}
			}
			else
			{
				dMajor = m_config.dTickMarkBaseDistance > 0 ? m_config.dTickMarkBaseDistance : 1.0;
				if (dMajor * dPixelsPerUnit < dMinSpacing)
				{
					// grow until the labels are far enough apart; the last too small step gives the minor ticks
					using (IEnumerator<uint> e = (m_config.eTickMarkGrowFactors ?? new uint[0]).GetEnumerator())
					{
						for (int i = 0; i < 2000 && dMajor * dPixelsPerUnit < dMinSpacing && !double.IsInfinity(dMajor); i++)
						{
							uint uiFactor = e.MoveNext() && e.Current > 1 ? e.Current : 10u;
							dMinor = dMajor;
							dMajor *= uiFactor;
						}
					}
				}
				else
				{
					// shrink while the labels stay far enough apart; the first too small step gives the minor ticks
					using (IEnumerator<uint> e = (m_config.eTickMarkShrinkDivisors ?? new uint[0]).GetEnumerator())
					{
						for (int i = 0; i < 2000 && dMajor > 0; i++)
						{
							uint uiDivisor = e.MoveNext() && e.Current > 1 ? e.Current : 10u;
							double dNext = dMajor / uiDivisor;
							if (dNext * dPixelsPerUnit < dMinSpacing)
							{
								dMinor = dNext;
								break;
							}
							dMajor = dNext;
						}
					}
				}
			}
			if (dMinor * dPixelsPerUnit < MIN_MINOR_SPACING)
			{
				dMinor = 0;
			}
		}

		/// <summary>Tick values that are multiples of dDist inside the range.</summary>
		internal IEnumerable<double> TickValues(double dDist)
		{
			GetScale(out double dMin, out double dSpan);
			if (!(dDist > 0))
			{
				yield break;
			}
			double dFirst = Math.Ceiling(dMin / dDist - 1e-9);
			double dLast = Math.Floor((dMin + dSpan) / dDist + 1e-9);
			if (double.IsInfinity(dFirst) || double.IsInfinity(dLast) || dLast - dFirst > MAX_TICKS)
			{
				yield break;
			}
			for (double k = dFirst; k <= dLast; k++)
			{
				yield return k * dDist;
			}
		}

		/// <summary>Grid lines across the other direction, from fFrom to fTo (screen coordinates).</summary>
		internal void DrawGrid(Graphics g, float fFrom, float fTo)
		{
			ComputeTicks(out double dMajor, out double dMinor);
			if (dMinor > 0 && m_config.sclMinor != null && m_config.sclMinor.bGrid)
			{
				DrawLines(g, m_config.sclMinor.penGrid, TickValues(dMinor), fFrom, fTo);
			}
			if (m_config.sclMajor != null && m_config.sclMajor.bGrid)
			{
				DrawLines(g, m_config.sclMajor.penGrid, TickValues(dMajor), fFrom, fTo);
			}
		}

		/// <summary>Axis line, tick marks, labels and description.</summary>
		internal void DrawScale(Graphics g)
		{
			ComputeTicks(out double dMajor, out double dMinor);
			float fX = Clamp(Pos.x);
			float fY = Clamp(Pos.y);
			float fMajorLen = (float)(m_config.sclMajor != null ? m_config.sclMajor.dTickMarkLength : 5);
			using (Pen pen = m_driver.CreatePen(m_config.sclMajor?.pen))
			{
				if (IsX)
				{
					g.DrawLine(pen, fX, fY, Clamp(Pos.x + Length), fY);
				}
				else
				{
					g.DrawLine(pen, fX, fY, fX, Clamp(Pos.y - Length));
				}
			}
			if (dMinor > 0 && m_config.sclMinor != null)
			{
				DrawTicks(g, m_config.sclMinor.pen, TickValues(dMinor), (float)m_config.sclMinor.dTickMarkLength);
			}
			DrawTicks(g, m_config.sclMajor?.pen, TickValues(dMajor), fMajorLen);

			if (m_fntLabel == null)
			{
				m_fntLabel = m_driver.CreateFont(m_config.fntLabel);
			}
			Color colLabel = m_config.colLabel.IsEmpty ? Color.Black : m_config.colLabel;
			using (var brush = new SolidBrush(colLabel))
			{
				if (m_config.bLabelMajorTickMarks)
				{
					foreach (double d in TickValues(dMajor))
					{
						string st = m_config.tValueToStr != null ? m_config.tValueToStr(d, dMajor) : d.ToString("G6", CultureInfo.InvariantCulture);
						SizeF size = g.MeasureString(st, m_fntLabel);
						float f = ToScreen(d);
						if (IsX)
						{
							g.DrawString(st, m_fntLabel, brush, f - size.Width / 2, fY + fMajorLen + 2);
						}
						else
						{
							g.DrawString(st, m_fntLabel, brush, fX - fMajorLen - 2 - size.Width, f - size.Height / 2);
						}
					}
				}
				if (m_config.bDrawDescription && !string.IsNullOrEmpty(m_config.stDescription))
				{
					SizeF size = g.MeasureString(m_config.stDescription, m_fntLabel);
					if (IsX)
					{
						float fRight = Clamp(Pos.x + Length);
						g.DrawString(m_config.stDescription, m_fntLabel, brush, fRight - size.Width, fY + fMajorLen + 2 + size.Height);
					}
					else
					{
						// written upwards along the left edge, centred on the axis
						GraphicsState state = g.Save();
						g.TranslateTransform(2, Clamp(Pos.y - Length / 2 + size.Width / 2));
						g.RotateTransform(-90);
						g.DrawString(m_config.stDescription, m_fntLabel, brush, 0, 0);
						g.Restore(state);
					}
				}
			}
		}

		private void DrawTicks(Graphics g, PenConfig pc, IEnumerable<double> values, float fLength)
		{
			if (fLength <= 0)
			{
				return;
			}
			using (Pen pen = m_driver.CreatePen(pc))
			{
				foreach (double d in values)
				{
					float f = ToScreen(d);
					if (IsX)
					{
						g.DrawLine(pen, f, Clamp(Pos.y), f, Clamp(Pos.y + fLength));
					}
					else
					{
						g.DrawLine(pen, Clamp(Pos.x - fLength), f, Clamp(Pos.x), f);
					}
				}
			}
		}

		private void DrawLines(Graphics g, PenConfig pc, IEnumerable<double> values, float fFrom, float fTo)
		{
			using (Pen pen = m_driver.CreatePen(pc))
			{
				foreach (double d in values)
				{
					float f = ToScreen(d);
					if (IsX)
					{
						g.DrawLine(pen, f, fFrom, f, fTo);
					}
					else
					{
						g.DrawLine(pen, fFrom, f, fTo, f);
					}
				}
			}
		}

		private void DisposeFont()
		{
			if (m_fntLabel != null)
			{
				m_fntLabel.Dispose();
				m_fntLabel = null;
			}
		}
	}

	/// <summary>One curve of a diagram, drawn from its data source.</summary>
	public class Plot
	{
		private const float MARK_SIZE = 3;
		private readonly PlotDiagram m_diagram;
		private Interval m_xRange = Interval.Identity();

		internal Plot(PlotConfig config, PlotDiagram diagram)
		{
			Config = config ?? throw new ArgumentNullException(nameof(config));
			m_diagram = diagram;
		}

		public PlotConfig Config { get; }

		/// <summary>The X range ComputeMinMaxY looks at.</summary>
		public void SetXRange(Interval xRange)
		{
			m_xRange = xRange;
		}

		/// <summary>Smallest and largest y of the samples inside the X range; Identity() if there are none.</summary>
		public Interval ComputeMinMaxY()
		{
			Interval result = Interval.Identity();
			IPlotDataSource ds = Config.m_dataSource;
			if (ds == null || m_xRange.IsIdentity())
			{
				return result;
			}
			int n = ds.Count;
			for (int i = LowerBound(ds, m_xRange.Min); i < n; i++)
			{
				Vector2 p = ds.GetPoint(i);
				if (p.x > m_xRange.Max)
				{
					break;
				}
				if (!double.IsNaN(p.y))
				{
					result = Interval.Union(result, new Interval(p.y, p.y));
				}
			}
			return result;
		}

		/// <summary>First index whose x is at least dX (samples are sorted by x).</summary>
		private static int LowerBound(IPlotDataSource ds, double dX)
		{
			int lo = 0;
			int hi = ds.Count;
			while (lo < hi)
			{
				int mid = lo + (hi - lo) / 2;
				if (ds.GetPoint(mid).x < dX)
				{
					lo = mid + 1;
				}
				else
				{
					hi = mid;
				}
			}
			return lo;
		}

		/// <summary>Screen points of the samples in the X axis range, plus one neighbour on each side.</summary>
		private List<PointF> SamplePoints()
		{
			var pts = new List<PointF>();
			IPlotDataSource ds = Config.m_dataSource;
			if (ds == null || ds.Count == 0)
			{
				return pts;
			}
			PlotAxis ax = m_diagram.AxisX;
			PlotAxis ay = m_diagram.AxisY;
			ax.GetScale(out double dMin, out double dSpan);
			int n = ds.Count;
			int iFirst = Math.Max(0, LowerBound(ds, dMin) - 1);
			for (int i = iFirst; i < n; i++)
			{
				Vector2 p = ds.GetPoint(i);
				if (!double.IsNaN(p.y))
				{
					pts.Add(new PointF(ax.ToScreen(p.x), ay.ToScreen(p.y)));
				}
				if (p.x > dMin + dSpan)
				{
					break;
				}
			}
			return pts;
		}

		/// <summary>The line as drawn: a stair line holds each value until the next sample.</summary>
		private List<PointF> LinePoints(List<PointF> samples)
		{
			if (Config.m_lineType != PlotConfig.ELineType.Stair)
			{
				return samples;
			}
			var pts = new List<PointF>();
			for (int i = 0; i < samples.Count; i++)
			{
				if (i > 0)
				{
					pts.Add(new PointF(samples[i].X, samples[i - 1].Y));
				}
				pts.Add(samples[i]);
			}
			return pts;
		}

		internal void Draw(Graphics g, IDisplayDriver driver, bool bSelected, RectangleF area)
		{
			List<PointF> samples = SamplePoints();
			using (Pen pen = driver.CreatePen(Config.m_pen))
			{
				pen.Width = bSelected ? 2 : 1;
				if (Config.m_dataSource != null && Config.m_dataSource.MonitoringBad)
				{
					pen.DashStyle = DashStyle.Dot;
				}
				switch (Config.m_lineType)
				{
					case PlotConfig.ELineType.Straight:
					case PlotConfig.ELineType.Stair:
						List<PointF> line = LinePoints(samples);
						if (line.Count > 1)
						{
							g.DrawLines(pen, line.ToArray());
						}
						break;
					case PlotConfig.ELineType.Dot:
						using (var brush = new SolidBrush(pen.Color))
						{
							foreach (PointF p in samples)
							{
								g.FillRectangle(brush, p.X - 1, p.Y - 1, 2, 2);
							}
						}
						break;
				}
				DrawMarks(g, pen, samples);
			}
			DrawLimit(g, driver, Config.m_maxWarning, area);
			DrawLimit(g, driver, Config.m_minWarning, area);
		}

		private void DrawMarks(Graphics g, Pen pen, List<PointF> samples)
		{
			using (var solid = new Pen(pen.Color, 1))
			{
				foreach (PointF p in samples)
				{
					switch (Config.m_pointType)
					{
						case PlotConfig.EPointType.Dot:
							g.DrawEllipse(solid, p.X - MARK_SIZE / 2, p.Y - MARK_SIZE / 2, MARK_SIZE, MARK_SIZE);
							break;
						case PlotConfig.EPointType.Cross:
							g.DrawLine(solid, p.X - MARK_SIZE, p.Y - MARK_SIZE, p.X + MARK_SIZE, p.Y + MARK_SIZE);
							g.DrawLine(solid, p.X - MARK_SIZE, p.Y + MARK_SIZE, p.X + MARK_SIZE, p.Y - MARK_SIZE);
							break;
						case PlotConfig.EPointType.Triangle:
							g.DrawPolygon(solid, new[] { new PointF(p.X, p.Y - MARK_SIZE), new PointF(p.X - MARK_SIZE, p.Y + MARK_SIZE), new PointF(p.X + MARK_SIZE, p.Y + MARK_SIZE) });
							break;
						case PlotConfig.EPointType.Square:
							g.DrawRectangle(solid, p.X - MARK_SIZE, p.Y - MARK_SIZE, 2 * MARK_SIZE, 2 * MARK_SIZE);
							break;
					}
				}
			}
		}

		private void DrawLimit(Graphics g, IDisplayDriver driver, WarningLimit limit, RectangleF area)
		{
			if (limit == null || !limit.m_bActive)
			{
				return;
			}
			float fY = m_diagram.AxisY.ToScreen(limit.m_dLimit);
			using (Pen pen = driver.CreatePen(new PenConfig(limit.m_color, EDashing.Dashed)))
			{
				g.DrawLine(pen, area.Left, fY, area.Right, fY);
			}
		}

		/// <summary>Distance in pixels from p to the drawn curve (line or points).</summary>
		internal double DistanceTo(PointF p)
		{
			List<PointF> samples = SamplePoints();
			double dBest = double.PositiveInfinity;
			bool bLine = Config.m_lineType == PlotConfig.ELineType.Straight || Config.m_lineType == PlotConfig.ELineType.Stair;
			List<PointF> pts = bLine ? LinePoints(samples) : samples;
			for (int i = 0; i < pts.Count; i++)
			{
				double d = bLine && i > 0 ? SegmentDistance(p, pts[i - 1], pts[i]) : Hypot(p.X - pts[i].X, p.Y - pts[i].Y);
				dBest = Math.Min(dBest, d);
			}
			return dBest;
		}

		private static double SegmentDistance(PointF p, PointF a, PointF b)
		{
			double dx = b.X - a.X;
			double dy = b.Y - a.Y;
			double dLen2 = dx * dx + dy * dy;
			double t = dLen2 > 0 ? ((p.X - a.X) * dx + (p.Y - a.Y) * dy) / dLen2 : 0;
			t = Math.Max(0, Math.Min(1, t));
			return Hypot(p.X - (a.X + t * dx), p.Y - (a.Y + t * dy));
		}

		private static double Hypot(double dx, double dy)
		{
			return Math.Sqrt(dx * dx + dy * dy);
		}
	}

	/// <summary>A plot area spanned by an X and a Y axis, holding plots.</summary>
	public class PlotDiagram
	{
		private readonly List<Plot> m_plots = new List<Plot>();
		private readonly IDisplayDriver m_driver;
		private readonly bool m_bPrint;

		/// <param name="bPrint">Drawn for a printout: the background is not filled, so the paper stays white.</param>
		public PlotDiagram(PlotDiagramConfig config, PlotAxis axisX, PlotAxis axisY, IDisplayDriver driver, bool bPrint)
		{
			Config = config;
			AxisX = axisX ?? throw new ArgumentNullException(nameof(axisX));
			AxisY = axisY ?? throw new ArgumentNullException(nameof(axisY));
			m_driver = driver ?? throw new ArgumentNullException(nameof(driver));
			m_bPrint = bPrint;
		}

		public PlotAxis AxisY { get; }

		public IList<Plot> Plots
		{
			get { return m_plots.AsReadOnly(); }
		}

		public Plot AddPlot(PlotConfig config)
		{
			var plot = new Plot(config, this);
			m_plots.Add(plot);
			return plot;
		}

		internal PlotAxis AxisX { get; }

		internal PlotDiagramConfig Config { get; set; }

		/// <summary>Screen rectangle between the axes.</summary>
		internal RectangleF Area
		{
			get
			{
				float fLeft = PlotAxis.Clamp(AxisX.Pos.x);
				float fRight = PlotAxis.Clamp(AxisX.Pos.x + AxisX.Length);
				float fTop = PlotAxis.Clamp(AxisY.Pos.y - AxisY.Length);
				float fBottom = PlotAxis.Clamp(AxisY.Pos.y);
				return RectangleF.FromLTRB(fLeft, fTop, Math.Max(fLeft, fRight), Math.Max(fTop, fBottom));
			}
		}

		internal bool Contains(int iX, int iY)
		{
			RectangleF r = Area;
			return r.Left <= iX && iX <= r.Right && r.Top <= iY && iY <= r.Bottom;
		}

		/// <summary>Background, grids and plots; the axis scales are drawn by the owner.</summary>
		internal void Draw(Graphics g, bool bSelected, Plot selectedPlot)
		{
			RectangleF r = Area;
			if (!m_bPrint && Config != null)
			{
				using (var brush = new SolidBrush(bSelected ? Config.m_colBgSel : Config.m_colBg))
				{
					g.FillRectangle(brush, r);
				}
			}
			AxisX.DrawGrid(g, r.Top, r.Bottom);
			AxisY.DrawGrid(g, r.Left, r.Right);
			GraphicsState state = g.Save();
			g.SetClip(r);
			foreach (Plot plot in m_plots)
			{
				plot.Draw(g, m_driver, plot == selectedPlot, r);
			}
			g.Restore(state);
			g.DrawRectangle(Pens.Gray, r.X, r.Y, r.Width, r.Height);
		}
	}

	/// <summary>A page of diagrams and axes drawn in one go, e.g. for printing.</summary>
	public class PlotSheet : IDisposable
	{
		private readonly Vector2 m_size;
		private readonly IAxisScaler m_scaler;
		private readonly List<PlotAxis> m_axes = new List<PlotAxis>();
		private readonly List<PlotDiagram> m_diagrams = new List<PlotDiagram>();

		/// <param name="size">Size of the drawing area; nothing is drawn outside it.</param>
		/// <param name="driver">Not used here: axes and diagrams bring their own driver.</param>
		/// <param name="bPrint">Not used here: each diagram has its own print flag.</param>
		public PlotSheet(Vector2 size, IAxisScaler scaler, IDisplayDriver driver, bool bPrint)
		{
			m_size = size;
			m_scaler = scaler;
		}

		public void AddAxis(PlotAxis axis)
		{
			m_axes.Add(axis ?? throw new ArgumentNullException(nameof(axis)));
		}

		public void AddDiagram(PlotDiagram diagram)
		{
			m_diagrams.Add(diagram ?? throw new ArgumentNullException(nameof(diagram)));
		}

		public void ScaleAxes()
		{
			if (m_scaler != null)
			{
				m_scaler.SetAxisRanges(m_axes.AsReadOnly(), m_diagrams.AsReadOnly());
			}
		}

		public void Draw(DrawContextWinForms dc)
		{
			Graphics g = dc.Graphics;
			GraphicsState state = g.Save();
			g.SetClip(new RectangleF(0, 0, PlotAxis.Clamp(m_size.x), PlotAxis.Clamp(m_size.y)));
			foreach (PlotDiagram d in m_diagrams)
			{
				d.Draw(g, false, null);
			}
			foreach (PlotAxis a in m_axes)
			{
				a.DrawScale(g);
			}
			g.Restore(state);
		}

		/// <summary>Disposes the axes added to the sheet.</summary>
		public void Dispose()
		{
			foreach (PlotAxis a in m_axes)
			{
				a.Dispose();
			}
		}
	}
}
