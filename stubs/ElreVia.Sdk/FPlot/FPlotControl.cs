// Stand-in for the host IDE's plot library (plot control): not the real one. It holds only the members
// the Trace plug-in calls.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace PELTELOR.ElreVia.FPlot
{
	/// <summary>
	/// Shows diagrams stacked from top to bottom, each with its own Y axis, above one shared X axis.
	/// Axis ranges are set by the scaler in ScaleAxes; scrolling and zooming only change the ranges.
	/// </summary>
	public class FPlotControl : Control
	{
		private const int BORDER_TOP = 10;
		private const int BORDER_RIGHT = 20;
		private const int BORDER_BOTTOM = 40;
		private const int DIAGRAM_GAP = 10;
		private const int MIN_DIAGRAM_HEIGHT = 60;
		private const double PLOT_HIT_DISTANCE = 4;

		private readonly DisplayDriverWinForms m_driver = new DisplayDriverWinForms();
		private readonly List<PlotDiagram> m_diagrams = new List<PlotDiagram>();
		private readonly List<Plot> m_plots = new List<Plot>();
		private readonly PlotAxis m_xAxis;
		private IAxisScaler m_scaler;
		private PlotDiagramConfig m_commonDiagramConfig;
		private int m_iLeftBorder = 60;
		private int m_iSelectedDiagram = -1;
		private int m_iSelectedPlot = -1;
		private int m_iUpdateDepth;

		public FPlotControl()
		{
			SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer
				| ControlStyles.ResizeRedraw | ControlStyles.Selectable, true);
			m_xAxis = new PlotAxis(new PlotAxisConfig(PlotAxisConfig.EType.X), new Vector2(0, 0), 1, m_driver);
			LayoutAxes();
		}

		public bool MultiChannel { get; set; }

		public bool MixedChannel { get; set; }

		/// <summary>The shared X axis; the same object for the life of the control.</summary>
		public PlotAxis XAxis
		{
			get { return m_xAxis; }
		}

		public int NumDiagrams
		{
			get { return m_diagrams.Count; }
		}

		/// <summary>Height at which every diagram still gets its minimum height.</summary>
		public int MinimumHeight
		{
			get { return BORDER_TOP + BORDER_BOTTOM + Math.Max(1, m_diagrams.Count) * MIN_DIAGRAM_HEIGHT; }
		}

		/// <summary>Width left of the plot area, for the Y axis labels.</summary>
		public void SetLeftBorder(int iPixels)
		{
			m_iLeftBorder = Math.Max(0, iPixels);
			LayoutAxes();
			Redraw();
		}

		public void ChangeScaler(IAxisScaler scaler)
		{
			m_scaler = scaler;
		}

		/// <summary>Suspends redrawing until the matching EndUpdate.</summary>
		public void BeginUpdate()
		{
			m_iUpdateDepth++;
		}

		/// <summary>Ends a BeginUpdate; the last one rescales the axes and redraws.</summary>
		public void EndUpdate()
		{
			if (m_iUpdateDepth > 0 && --m_iUpdateDepth == 0)
			{
				ScaleAxes();
			}
		}

		public void SetCommonXAxisConfig(PlotAxisConfig config)
		{
			m_xAxis.Config = config;
			Redraw();
		}

		/// <summary>Gives every diagram this Y axis config; a control without diagrams gets one.</summary>
		public void SetCommonYAxisConfig(PlotAxisConfig config)
		{
			if (m_diagrams.Count == 0)
			{
				AddDiagram(config, m_commonDiagramConfig);
				return;
			}
			foreach (PlotDiagram d in m_diagrams)
			{
				d.AxisY.Config = config;
			}
			Redraw();
		}

		/// <summary>Gives every diagram this config; also used for a diagram added without one.</summary>
		public void SetCommonDiagramConfig(PlotDiagramConfig config)
		{
			m_commonDiagramConfig = config;
			foreach (PlotDiagram d in m_diagrams)
			{
				d.Config = config;
			}
			Redraw();
		}

		/// <summary>Adds a diagram below the existing ones and gives its index.</summary>
		public int AddDiagram(PlotAxisConfig yAxisConfig, PlotDiagramConfig diagramConfig)
		{
			var axisY = new PlotAxis(yAxisConfig, new Vector2(0, 0), 1, m_driver);
			m_diagrams.Add(new PlotDiagram(diagramConfig ?? m_commonDiagramConfig, m_xAxis, axisY, m_driver, false));
			LayoutAxes();
			Redraw();
			return m_diagrams.Count - 1;
		}

		/// <summary>Adds a plot to diagram iDiagram and gives its index among all plots of the control.</summary>
		public int AddPlot(PlotConfig config, int iDiagram)
		{
			m_plots.Add(m_diagrams[iDiagram].AddPlot(config));
			Redraw();
			return m_plots.Count - 1;
		}

		/// <summary>Removes all diagrams with their plots; nothing is selected afterwards.</summary>
		public void RemoveAllPlots()
		{
			foreach (PlotDiagram d in m_diagrams)
			{
				d.AxisY.Dispose();
			}
			m_diagrams.Clear();
			m_plots.Clear();
			m_iSelectedDiagram = -1;
			m_iSelectedPlot = -1;
			LayoutAxes();
			Redraw();
		}

		public PlotDiagram GetDiagram(int iDiagram)
		{
			return (iDiagram >= 0 && iDiagram < m_diagrams.Count) ? m_diagrams[iDiagram] : null;
		}

		/// <summary>
		/// Y axis of diagram iDiagram. An index outside the diagrams is clamped to the nearest one;
		/// null when there are no diagrams.
		/// </summary>
		public PlotAxis GetYAxis(int iDiagram)
		{
			if (m_diagrams.Count == 0)
			{
				return null;
			}
			return m_diagrams[Math.Max(0, Math.Min(m_diagrams.Count - 1, iDiagram))].AxisY;
		}

		/// <summary>Index of the diagram whose plot area contains the point, or -1.</summary>
		public int GetDiagramAt(int iX, int iY)
		{
			for (int i = 0; i < m_diagrams.Count; i++)
			{
				if (m_diagrams[i].Contains(iX, iY))
				{
					return i;
				}
			}
			return -1;
		}

		/// <summary>Index of the plot whose curve is nearest to the point (within a few pixels), or -1.</summary>
		public int GetPlotAt(int iX, int iY)
		{
			int iDiagram = GetDiagramAt(iX, iY);
			if (iDiagram < 0)
			{
				return -1;
			}
			var p = new PointF(iX, iY);
			int iBest = -1;
			double dBest = PLOT_HIT_DISTANCE;
			foreach (Plot plot in m_diagrams[iDiagram].Plots)
			{
				double d = plot.DistanceTo(p);
				if (d <= dBest)
				{
					dBest = d;
					iBest = m_plots.IndexOf(plot);
				}
			}
			return iBest;
		}

		public int GetSelectedDiagram()
		{
			return m_iSelectedDiagram;
		}

		/// <summary>Selects a diagram; -1 or an index outside the diagrams clears the selection.</summary>
		public void SelectDiagram(int iDiagram)
		{
			int iNew = (iDiagram >= 0 && iDiagram < m_diagrams.Count) ? iDiagram : -1;
			if (iNew != m_iSelectedDiagram)
			{
				m_iSelectedDiagram = iNew;
				Redraw();
			}
		}

		public int GetSelectedPlot()
		{
			return m_iSelectedPlot;
		}

		/// <summary>Selects a plot (drawn wider); -1 or an index outside the plots clears the selection.</summary>
		public void SelectPlot(int iPlot)
		{
			int iNew = (iPlot >= 0 && iPlot < m_plots.Count) ? iPlot : -1;
			if (iNew != m_iSelectedPlot)
			{
				m_iSelectedPlot = iNew;
				Redraw();
			}
		}

		/// <summary>Lays out the axes for the current size, lets the scaler set their ranges and redraws.</summary>
		public void ScaleAxes()
		{
			LayoutAxes();
			if (m_scaler != null)
			{
				var axes = new List<PlotAxis> { m_xAxis };
				foreach (PlotDiagram d in m_diagrams)
				{
					axes.Add(d.AxisY);
				}
				m_scaler.SetAxisRanges(axes.AsReadOnly(), m_diagrams.AsReadOnly());
			}
			Redraw();
		}

		/// <summary>Vertical line at X value dX over the whole control height.</summary>
		public void DrawVLine(Graphics g, Pen pen, double dX)
		{
			DrawVLine(g, 0, m_xAxis, pen, dX);
		}

		/// <summary>Vertical line at X value dX from iTop down to the X axis; nothing if dX is outside the axis.</summary>
		public static void DrawVLine(Graphics g, int iTop, PlotAxis axisX, Pen pen, double dX)
		{
			double dPixel = axisX.AxisToGlobal(dX).x;
			if (dPixel < axisX.Pos.x || dPixel > axisX.Pos.x + axisX.Length)
			{
				return;
			}
			float f = (float)dPixel;
			g.DrawLine(pen, f, iTop, f, PlotAxis.Clamp(axisX.Pos.y));
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			using (var dc = new DrawContextWinForms(e.Graphics))
			{
				Graphics g = dc.Graphics;
				Plot selectedPlot = m_iSelectedPlot >= 0 ? m_plots[m_iSelectedPlot] : null;
				for (int i = 0; i < m_diagrams.Count; i++)
				{
					m_diagrams[i].Draw(g, i == m_iSelectedDiagram, selectedPlot);
				}
				foreach (PlotDiagram d in m_diagrams)
				{
					d.AxisY.DrawScale(g);
				}
				m_xAxis.DrawScale(g);
			}
			// raises Paint, so handlers draw on top of the diagrams
			base.OnPaint(e);
		}

		protected override void OnSizeChanged(EventArgs e)
		{
			LayoutAxes();
			base.OnSizeChanged(e);
		}

		protected override void OnMouseDown(MouseEventArgs e)
		{
			Focus();
			base.OnMouseDown(e);
		}

		/// <summary>Arrow keys and Tab reach KeyDown instead of moving the focus.</summary>
		protected override bool IsInputKey(Keys keyData)
		{
			switch (keyData & Keys.KeyCode)
			{
				case Keys.Up:
				case Keys.Down:
				case Keys.Left:
				case Keys.Right:
				case Keys.Tab:
					return true;
			}
			return base.IsInputKey(keyData);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				foreach (PlotDiagram d in m_diagrams)
				{
					d.AxisY.Dispose();
				}
				m_xAxis.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>Places the X axis at the bottom and splits the height above it evenly between the diagrams.</summary>
		private void LayoutAxes()
		{
			Size size = ClientSize;
			double dLength = Math.Max(1, size.Width - m_iLeftBorder - BORDER_RIGHT);
			double dAxisY = Math.Max(BORDER_TOP + 1, size.Height - BORDER_BOTTOM);
			m_xAxis.Pos = new Vector2(m_iLeftBorder, dAxisY);
			m_xAxis.Length = dLength;
			if (m_diagrams.Count == 0)
			{
				return;
			}
			double dSlot = (dAxisY - BORDER_TOP) / m_diagrams.Count;
			for (int i = 0; i < m_diagrams.Count; i++)
			{
				PlotAxis axisY = m_diagrams[i].AxisY;
				double dTop = BORDER_TOP + i * dSlot;
				double dBottom = dTop + dSlot - (i == m_diagrams.Count - 1 ? 0 : DIAGRAM_GAP);
				axisY.Pos = new Vector2(m_iLeftBorder, dBottom);
				axisY.Length = Math.Max(1, dBottom - dTop);
			}
		}

		private void Redraw()
		{
			if (m_iUpdateDepth == 0)
			{
				Invalidate();
			}
		}
	}
}
