/*
 * Static helpers that turn trace axis, diagram and font settings into FPlot configuration objects
 * and format axis labels. They also convert axis settings to and from AxisViewSettings. Time-axis
 * values are multiplied by 1000 unless the record uses microsecond resolution, and this factor is
 * applied consistently in CnvtAxisSettings, CopyViewSettings, CreateViewSettings and
 * ViewSettingsEqualToConfig. Time labels go through an IEC converter that is created once and then
 * reused.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Collections.Generic;

using PELTELOR.ElreVia.Core.LanguageModel;

using PELTELOR.ElreVia.FPlot;
using PELTELOR.ElreVia.Utilities;

using PELTELOR.ElreVia.TraceObject;

namespace PELTELOR.ElreVia.Trace.Configuration.Appearance
{
	public static class CnfH
	{
		#region BasePlot conversion
		/// <summary>
		/// Created on the first IECConverter read and then reused for every later call.
		/// </summary>
		private static IConverterToIEC2 s_converter;
		private static IConverterToIEC2 IECConverter
		{
			get
			{
				if (s_converter == null)
					s_converter = ((ILanguageModelManager21)APEnvironment.LanguageModelMgr).GetConverterToIEC(true, true, DisplayMode.IL) as IConverterToIEC2;
				return s_converter;
			}
		}

		/// <summary>
		/// ac must also implement IAxisSettings2, or the cast throws. tag is stored in the config
		/// unchanged.
		/// </summary>
		public static PlotAxisConfig CnvtAxisSettings(IAxisSettings ac, PlotAxisConfig.EType type, object tag, bool bMicroSeconds)
		{
			IAxisSettings2 ac2 = (IAxisSettings2)ac;
			// The X fixed tick distance is scaled like the axis limits, so 5 becomes 5000 unless
			// in microseconds; Y passes unchanged. Minor grid lines use the grid colour with
			// luminance changed by 3.0. Major ticks are 8 long and minor ticks 5.
			PlotAxisConfig ret = new PlotAxisConfig(type)
			{
				bDrawDescription = ac.DrawDescription,
				bLabelMajorTickMarks = true,
				colLabel = ac.Color,
				dTickMarkBaseDistance = 1.0,	//ignored for given factors
				dTickMarkFixedDistance = ac2.TickMarkFixedDistance * ScaleFactorFor(type == PlotAxisConfig.EType.X, bMicroSeconds),
				iTickMarkFixedSubdivisions = ac2.TickMarkFixedSubdivisions,
				stDescription = ac.Description,
				fntLabel = FontDesc2Config(ac.Font),
				sclMajor = CreateAxisScaleConfig(ac.Color, 8.0, ac.DrawGrid, ac.GridColor),
				sclMinor = CreateAxisScaleConfig(ac.Color, 5.0, ac.DrawGrid, ColH.ChangeLuminance(ac.GridColor, 3.0)),
				eTickMarkGrowFactors = GetDefaultTickGrowFactors(type),
				eTickMarkShrinkDivisors = GetDefaultTickShrinkDivisors(),
				tValueToStr = GetValueToStr(type, bMicroSeconds),
				tag = tag
			};
			return ret;
		}

		internal static PlotDiagramConfig CnvtDiagSettings(IDiagramSettings diagSettings)
		{
			Debug.Assert(diagSettings != null, "diagSettings != null");
			return new PlotDiagramConfig(diagSettings.BgColor, diagSettings.BgColorSel);
		}

		private static FontConfig FontDesc2Config(IFontDesc fd)
		{
			return new FontConfig(fd.Name, fd.Size, GetStyleFlags(fd));
		}

		/// <summary>
		/// Style bits are passed through as a number. A descriptor that is not IFontDesc2 keeps its
		/// previous flags.
		/// </summary>
		public static void Font2Desc(IFontDesc fd, Font font)
		{
			fd.Name = font.Name;
			fd.Size = font.Size;
			FontSetStyleFlags(fd, (FontStyleFlags)(ushort)font.Style);
		}

		private static void FontSetStyleFlags(IFontDesc fd, FontStyleFlags style)
		{
			IFontDesc2 fd2 = fd as IFontDesc2;
			if (fd2 != null)
				fd2.Flags = (uint)style;
		}

		/// <summary>
		/// Returns no flags for a descriptor that is not IFontDesc2. The ushort cast drops the
		/// upper 16 bits of Flags.
		/// </summary>
		public static FontStyleFlags GetStyleFlags(IFontDesc fd)
		{
			FontStyleFlags st = 0;
			IFontDesc2 fd2 = fd as IFontDesc2;
			if (fd2 != null)
				st = (FontStyleFlags)(ushort)fd2.Flags;
			return st;
		}

		/// <summary>
		/// The axis line is drawn solid and the grid lines dashed.
		/// </summary>
		private static AxisScaleConfig CreateAxisScaleConfig(Color col, double dTickMarkLength, bool bGrid, Color colGrid)
		{
			return new AxisScaleConfig
			{
				pen = new PenConfig(col, EDashing.Solid),
				dTickMarkLength = dTickMarkLength,
				bGrid = bGrid,
				penGrid = new PenConfig(colGrid, EDashing.Dashed)
			};
		}

		/// <summary>
		/// X labels use LTimeToStr when microseconds are in use and TimeToStr otherwise. Y labels
		/// use ValueToStr.
		/// </summary>
		private static TValueToStr GetValueToStr(PlotAxisConfig.EType type, bool bMicroSeconds)
		{
			switch (type)
			{
				case PlotAxisConfig.EType.X:
					return bMicroSeconds ? (TValueToStr)LTimeToStr : TimeToStr;
				case PlotAxisConfig.EType.Y:
					return ValueToStr;
				default:
					Debug.Fail("Internal error");
					return null;
			}
		}
		/// <summary>
		/// X gets fixed leading sequences (tick1 twice, tick2, tick3) followed by a cyclic 5,2. Y,
		/// like the shrink divisors, uses a cyclic 2,5.
		/// </summary>
		private static IEnumerable<uint> GetDefaultTickGrowFactors(PlotAxisConfig.EType type)
		{
			switch (type)
			{
				case PlotAxisConfig.EType.X:
					var tick1 = Fun.Tuple<uint>(5, 2, 5, 2, 5, 2);
					var tick2 = Fun.Tuple<uint>(10, 3, 2, 10, 3, 2);
					var tick3 = Fun.Tuple<uint>(6, 2, 2);
					return Fun.Join(tick1, tick1, tick2, tick3, Util.CyclicEnum(5, 2));
				case PlotAxisConfig.EType.Y:
					return Util.CyclicEnum(2, 5);
				default:
					Debug.Fail("Internal error");
					return null;
			}
		}
		private static IEnumerable<uint> GetDefaultTickShrinkDivisors()
		{
			return Util.CyclicEnum(2, 5);
		}
		#endregion
		#region AxisViewSettings
		/// <summary>
		/// Fills an existing object with scaled values. MinVal 2 and MaxVal 7 on a time axis
		/// without microseconds become 2000 and 7000.
		/// </summary>
		public static void CopyViewSettings(AxisViewSettings vsDst, IAxisSettings ac, bool bTimeAxis, bool bMicroSeconds)
		{
			int iScaleFactor = ScaleFactorFor(bTimeAxis, bMicroSeconds);
			vsDst.mode = ac.Mode;
			vsDst.dTMin = ac.MinVal * iScaleFactor;
			vsDst.dTMax = ac.MaxVal * iScaleFactor;
			vsDst.dTRange = ac.Range * iScaleFactor;
			vsDst.bTickMarkFixedDistance = ((IAxisSettings2)ac).TickMarkFixedSpacing;
		}

		private static int ScaleFactorFor(bool bTimeAxis, bool bMicroSeconds)
		{
			// The factor is 1000 only for a time axis not in microseconds, and 1 otherwise.
			return (bTimeAxis && !bMicroSeconds) ? 1000 : 1;
		}
		#endregion
		#region ValueToStr (16.04.2008)
		/// <summary>
		/// Decimal output with E+ and E- exponent symbols, shared by every value formatter below.
		/// </summary>
		private class FormatTraitsTrace : IFormatTraits
		{
			private static readonly FormatTraitsTrace s_instance = new FormatTraitsTrace();
			public static FormatTraitsTrace Instance
			{
				get { return s_instance; }
			}
			#region IFormatTraits Members
			public int OutputBase
			{
				get { return 10; }
			}
			/// <summary>
			/// An exponent is shown only when its magnitude exceeds 6, truncated toward zero to a
			/// multiple of 3: 7 gives 6, -8 gives -6, and 5 gives 0.
			/// </summary>
			public int GetOutputExponent(int iExp)
			{
				if (Math.Abs(iExp) > 6)
					return (iExp / 3) * 3;
				return 0;
			}
			public string NegativeExponentSymbol
			{
				get { return "E-"; }
			}
			public string PositiveExponentSymbol
			{
				get { return "E+"; }
			}
			#endregion
		}

		/// <summary>
		/// TIME divides by 1000 and rounds, and LTIME rounds and multiplies by 1000. For input
		/// 2500, TIME gives Math.Round(2.5) = 2 (ties to even) and LTIME gives 2500000.
		/// </summary>
		private static string TToStr(double dMicros, TypeClass tc)
		{
			double d = 0;
			switch (tc)
			{
				case TypeClass.TIME:
					d = Math.Round(dMicros / 1e3);
					break;
				case TypeClass.LTIME:
					d = Math.Round(dMicros) * 1e3;
					break;
				default:
					Debug.Fail("Internal error, expected Time or LTime");
					break;
			}
			// An unexpected TypeClass also ends here, because d stays 0.
			if (d == 0)
				return "0";
			// The range check keeps Convert.ToInt64 from receiving out-of-range values. NaN fails
			// both comparisons and also yields "overflow".
			if (long.MinValue <= d && d <= long.MaxValue)
			{
				if (tc == TypeClass.TIME)
				{
					return CutPrefix(IECConverter.GetDuration(Convert.ToInt64(d)));
				}
				// Negative LTIME values are formatted by their magnitude with a leading minus
				// sign.
				if (d < 0 && (-d) <= long.MaxValue)
					return "-" + CutPrefix(IECConverter.GetLDuration(Convert.ToInt64(-d)));

				if (d >= 0)
					return CutPrefix(IECConverter.GetLDuration(Convert.ToInt64(d)));
			}

			return "overflow";
		}
		private static string CutPrefix(string st)
		{
			//cut off type prefix T#...
			int iPrefix = st.IndexOf('#');
			// Text without '#' is returned unchanged. "X#abc" becomes "abc".
			return (iPrefix != -1) ? st.Substring(iPrefix + 1) : st;
		}
		/// <summary>
		/// The tick distance is not used for time labels.
		/// </summary>
		public static string TimeToStr(double dTMicros, double dTickDist)
		{
			return TToStr(dTMicros, TypeClass.TIME);
		}
		public static string LTimeToStr(double dTMicros, double dTickDist)
		{
			return TToStr(dTMicros, TypeClass.LTIME);
		}

		public static string ValueToStr(double dT, double dTickDist)
		{
			// The digit position comes from the tick distance: 0.25 gives floor(-0.60) = -1, and
			// 100 gives 2.
			return ValueToStrAbs(dT, (int)Math.Floor(Math.Log10(dTickDist)));
		}

		public static string ValueToStrAbs(double dT, int iAbsDigitPos)
		{
			return FloatFormat.FixedAbs(FPTraitsDouble.Inst, FormatTraitsTrace.Instance, dT, iAbsDigitPos);
		}

		/// <summary>
		/// Free format, with no fixed digit position, using the same exponent rules.
		/// </summary>
		public static string ValueToStrFree<T>(T dT, IFPTraits<T> traits)
		{
			return FloatFormat.Free(traits, FormatTraitsTrace.Instance, dT);
		}
		#endregion

		/// <summary>
		/// Full-scale mode matches whenever the modes agree. Other modes compare scaled values with
		/// exact double equality, so rounding differences count as a change.
		/// </summary>
		public static bool ViewSettingsEqualToConfig(AxisViewSettings vs, IAxisSettings ac, bool bTimeAxis, bool bMicroSeconds)
		{
			if (vs.mode != ac.Mode)
				return false;
			int iScaleFactor = ScaleFactorFor(bTimeAxis, bMicroSeconds);
			IAxisSettings2 ac2 = (IAxisSettings2)ac;
			switch (vs.mode)
			{
				case EAxisScaleMode.AXIS_MODE_FIXEDRANGE:
					return vs.dTRange == ac.Range * iScaleFactor && vs.bTickMarkFixedDistance == ac2.TickMarkFixedSpacing;

				case EAxisScaleMode.AXIS_MODE_FIXED:
					return vs.dTMin == ac.MinVal * iScaleFactor
							&& vs.dTMax == ac.MaxVal * iScaleFactor
							&& vs.bTickMarkFixedDistance == ac2.TickMarkFixedSpacing;

				case EAxisScaleMode.AXIS_MODE_FULLSCALE:
					return true;
			}
			Debug.Fail("Internal error");
			return false;
		}


		/// <summary>
		/// Scaled version. It casts to IAxisSettings2, so ac must implement it.
		/// </summary>
		public static AxisViewSettings CreateViewSettings(IAxisSettings ac, bool bTimeAxis, bool bMicroSeconds)
		{
			int iScaleFactor = ScaleFactorFor(bTimeAxis, bMicroSeconds);
			return new AxisViewSettings(ac.Mode, ac.MinVal * iScaleFactor, ac.MaxVal * iScaleFactor,
								   ac.Range * iScaleFactor, ((IAxisSettings2)ac).TickMarkFixedSpacing);
		}
		/// <summary>
		/// Unscaled version. If ac is not IAxisSettings2, fixed spacing defaults to false instead
		/// of throwing.
		/// </summary>
		public static AxisViewSettings CreateViewSettings(IAxisSettings ac)
		{
			IAxisSettings2 ac2 = ac as IAxisSettings2;
			bool bFixedSpacing = false;
			if (ac2 != null)
				bFixedSpacing = ac2.TickMarkFixedSpacing;
			return new AxisViewSettings(ac.Mode, ac.MinVal, ac.MaxVal,
								   ac.Range, bFixedSpacing);
		}
	}
}
