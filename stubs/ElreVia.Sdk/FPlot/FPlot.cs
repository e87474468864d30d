// Stand-in for the host IDE's plot library (geometry and configuration): not the real one. It holds
// only the members the Trace plug-in calls.
using System;
using System.Collections.Generic;
using System.Drawing;

namespace PELTELOR.ElreVia.FPlot
{
	public struct Vector2
	{
		public double x;
		public double y;

		public Vector2(double x, double y)
		{
			this.x = x;
			this.y = y;
		}
	}

	/// <summary>Closed interval [Min, Max]. Min &gt; Max means empty; Identity() is the empty start of a Union.</summary>
	public struct Interval
	{
		public Interval(double dMin, double dMax)
		{
			Min = dMin;
			Max = dMax;
		}

		public double Min { get; }
		public double Max { get; }

		/// <summary>Max - Min, and 0 for an empty interval.</summary>
		public double Length
		{
			get { return Max > Min ? Max - Min : 0; }
		}

		public static Interval Identity()
		{
			return new Interval(double.PositiveInfinity, double.NegativeInfinity);
		}

		public bool IsIdentity()
		{
			return Min > Max;
		}

		public static Interval Union(Interval a, Interval b)
		{
			if (a.IsIdentity())
			{
				return b;
			}
			if (b.IsIdentity())
			{
				return a;
			}
			return new Interval(Math.Min(a.Min, b.Min), Math.Max(a.Max, b.Max));
		}

		public static bool Intersects(Interval a, Interval b)
		{
			return !a.IsIdentity() && !b.IsIdentity() && a.Min <= b.Max && b.Min <= a.Max;
		}
	}

	/// <summary>Formats an axis value; dTickDist is the distance between labelled ticks.</summary>
	public delegate string TValueToStr(double dValue, double dTickDist);

	[Flags]
	public enum FontStyleFlags : ushort
	{
	}

	public enum EDashing
	{
		Solid,
		Dashed
	}

	public class PenConfig
	{
		internal readonly Color m_color;
		internal readonly EDashing m_dashing;

		public PenConfig(Color color) : this(color, EDashing.Solid)
		{
		}

		public PenConfig(Color color, EDashing dashing)
		{
			m_color = color;
			m_dashing = dashing;
		}
	}

	public class FontConfig
	{
		internal readonly string m_stName;
		internal readonly float m_fSize;
		internal readonly FontStyleFlags m_style;

		/// <summary>The style bits are those of System.Drawing.FontStyle.</summary>
		public FontConfig(string stName, float fSize, FontStyleFlags style)
		{
			m_stName = stName;
			m_fSize = fSize;
			m_style = style;
		}
	}

	/// <summary>Look of one kind of tick mark (major or minor) and of its grid lines.</summary>
	public class AxisScaleConfig
	{
		public PenConfig pen;
		public double dTickMarkLength;
		public bool bGrid;
		public PenConfig penGrid;
	}

	public class PlotAxisConfig
	{
		public enum EType { X = 0, Xaxis = 0, T = 0, Y = 1, Left = 1 }

		internal readonly EType m_type;

		public PlotAxisConfig(EType type)
		{
			m_type = type;
		}

		public bool bDrawDescription;
		public bool bLabelMajorTickMarks;
		public Color colLabel;
		/// <summary>Tick distance from which the grow factors and shrink divisors are applied.</summary>
		public double dTickMarkBaseDistance;
		/// <summary>Major tick distance used while the axis uses a fixed tick distance.</summary>
		public double dTickMarkFixedDistance;
		/// <summary>Minor ticks per major tick while the axis uses a fixed tick distance.</summary>
		public int iTickMarkFixedSubdivisions;
		public string stDescription;
		public FontConfig fntLabel;
		public AxisScaleConfig sclMajor;
		public AxisScaleConfig sclMinor;
		/// <summary>Factors applied one after the other to the base distance until ticks are far enough apart.</summary>
		public IEnumerable<uint> eTickMarkGrowFactors;
		/// <summary>Divisors applied one after the other while ticks still stay far enough apart.</summary>
		public IEnumerable<uint> eTickMarkShrinkDivisors;
		public TValueToStr tValueToStr;
		/// <summary>Caller data; the plot library does not look at it.</summary>
		public object tag;
	}

	public class PlotDiagramConfig
	{
		internal readonly Color m_colBg;
		internal readonly Color m_colBgSel;

		/// <param name="colBg">Background of the diagram.</param>
		/// <param name="colBgSel">Background while the diagram is selected.</param>
		public PlotDiagramConfig(Color colBg, Color colBgSel)
		{
			m_colBg = colBg;
			m_colBgSel = colBgSel;
		}
	}

	/// <summary>A horizontal limit line drawn in a diagram while active.</summary>
	public class WarningLimit
	{
		internal readonly bool m_bActive;
		internal readonly double m_dLimit;
		internal readonly Color m_color;

		public WarningLimit(bool bActive, double dLimit, Color color)
		{
			m_bActive = bActive;
			m_dLimit = dLimit;
			m_color = color;
		}
	}

	/// <summary>
	/// The samples a plot draws, sorted by ascending x. x is in units of the X axis, y in units of
	/// the Y axis.
	/// </summary>
	public interface IPlotDataSource
	{
		int Count { get; }

		Vector2 GetPoint(int index);

		/// <summary>Set while the values are not reliable; the curve is then drawn dotted.</summary>
		bool MonitoringBad { get; }
	}

	public class PlotConfig
	{
		public enum ELineType { None, Straight, Stair, Dot }
		public enum EPointType { None, Dot, Cross, Triangle, Square }

		internal readonly IPlotDataSource m_dataSource;
		internal readonly PenConfig m_pen;
		internal readonly ELineType m_lineType;
		internal readonly EPointType m_pointType;
		internal readonly WarningLimit m_maxWarning;
		internal readonly WarningLimit m_minWarning;

		public PlotConfig(IPlotDataSource dataSource, PenConfig pen, ELineType lineType, EPointType pointType,
			WarningLimit maxWarning, WarningLimit minWarning, object tag)
		{
			m_dataSource = dataSource;
			m_pen = pen;
			m_lineType = lineType;
			m_pointType = pointType;
			m_maxWarning = maxWarning;
			m_minWarning = minWarning;
			this.tag = tag;
		}

		/// <summary>Caller data; the plot library does not look at it.</summary>
		public object tag;
	}
}
