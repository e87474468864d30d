/*
 * A mutable holder for an axis's scale mode, limits, range and tick-spacing flag, filled from axis
 * settings by CnfH.
 */
namespace PELTELOR.ElreVia.Trace.Configuration.Appearance
{
	using PELTELOR.ElreVia.TraceObject;
	public class AxisViewSettings
	{
		public AxisViewSettings(EAxisScaleMode m, double dTMin_, double dTMax_, double dTRange_, bool bTickMarkFixedDistance_)
		{
			this.mode = m;
			this.dTMin = dTMin_;
			this.dTMax = dTMax_;
			this.dTRange = dTRange_;
			this.bTickMarkFixedDistance = bTickMarkFixedDistance_;
		}
		/// <summary>
		/// Copies only the five constructor values. The internal current values start at their
		/// defaults.
		/// </summary>
		public AxisViewSettings(AxisViewSettings avs) : this(avs.mode, avs.dTMin, avs.dTMax, avs.dTRange, avs.bTickMarkFixedDistance) { }

		public EAxisScaleMode mode { get; set; }
        //where scale mode = EAxisScaleMode.AXIS_MODE_FULLSCALE || EAxisScaleMode.AXIS_MODE_FIXED:
		public double dTMin { get; set; }
		public double dTMax { get; set; }
        //where scale mode == EAxisScaleMode.AXIS_MODE_FIXEDRANGE:
        public double dTRange { get; set; }
		public bool bTickMarkFixedDistance { get; set; }

		/// <summary>
		/// Not set by either constructor. They keep their defaults until assigned.
		/// </summary>
		internal double dTMinCurrent { get; set; }
        internal double dTMaxCurrent { get; set; }
        internal bool bCurrentValuesAvailable { get; set; }
	}
}
