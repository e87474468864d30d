/*
 * An IAxisScaler that sets every axis range from stored settings rather than from plotted data.
 * The X axis takes the time-axis settings, and every other axis takes the Y settings. Ranges are
 * clamped so that the upper bound is never below the lower bound.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using PELTELOR.ElreVia.FPlot;
using PELTELOR.ElreVia.TraceObject;

namespace PELTELOR.ElreVia.Trace.Configuration.Appearance
{
	internal sealed class FixedScaler : IAxisScaler
	{
		private readonly IAxisSettings2 _timeAxisSettings;
		private readonly IAxisSettings2 _yAxisSettings;

		internal FixedScaler(IAxisSettings2 timeAxisSettings, IAxisSettings2 yAxisSettings)
		{
			_timeAxisSettings = timeAxisSettings;
			_yAxisSettings = yAxisSettings;
		}

		#region IAxisScaler Members
		public void SetAxisRanges(IList<PlotAxis> axes, IList<PlotDiagram> diags)
		{
			foreach (var axis in axes)
			{
				IAxisSettings2 axisSettings = null;
				bool bTickmarkFixedSpacing = false;
				// Any axis type other than X is treated as a Y axis.
				if (axis.Type == PlotAxisConfig.EType.X)
				{
					axis.SetRange(GetTInterval());
					axisSettings = _timeAxisSettings;
				}
				else
				{
					axis.SetRange(GetYInterval());
					axisSettings = _yAxisSettings;
				}
				if (axisSettings != null)
					bTickmarkFixedSpacing = axisSettings.TickMarkFixedSpacing;
				// Tick spacing follows the settings of whichever axis set the range.
				axis.SetUseTickMarkFixedDistance(bTickmarkFixedSpacing);
			}
		}

		private Interval GetTInterval()
		{
			IAxisSettings timeAxisSettings = _timeAxisSettings;
			// Scale modes other than the three listed keep Interval.Identity().
			Interval t = Interval.Identity();
			switch (timeAxisSettings.Mode)
			{
				case EAxisScaleMode.AXIS_MODE_FULLSCALE:
				case EAxisScaleMode.AXIS_MODE_FIXED:
					// The Math.Max clamp turns an inverted pair into an empty span: MinVal 10 and
					// MaxVal 4 give [10, 10].
					t = new Interval(timeAxisSettings.MinVal, Math.Max(timeAxisSettings.MinVal, timeAxisSettings.MaxVal));
					break;
				case EAxisScaleMode.AXIS_MODE_FIXEDRANGE:
					// Fixed-range mode always starts at 0. Range 50 gives [0, 50], and Range -3
					// gives [0, 0].
					t = new Interval(0.0, Math.Max(0.0, timeAxisSettings.Range));
					break;
			}
			return t;
		}

		private Interval GetYInterval()
		{
			// The Y range ignores the scale mode and always uses MinVal and MaxVal with the same
			// clamp.
			return new Interval(_yAxisSettings.MinVal, Math.Max(_yAxisSettings.MinVal, _yAxisSettings.MaxVal));
		}

		#endregion
	}
}
