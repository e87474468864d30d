using System;
using System.Collections.Generic;
using System.Diagnostics;
using PELTELOR.ElreVia.FPlot;

namespace PELTELOR.ElreVia.Trace
{
    /// <summary>
    /// Strategy to compute the range of plot axes
    /// </summary>
    internal class FPlotScaler : IAxisScaler
    {
        /// <summary>
        /// Create a scaler
        /// </summary>
        public FPlotScaler()
        {
        }

        /// <summary>
        /// Set the range pf the axes, as determined by this instance.
        /// If some collected data does not fit into (the previously set) x-range,
        /// <see cref="TraceSignal.SetOutOfRange"/>. Sets Y-range for diagrams.
        /// </summary>
        /// <param name="axes">x-axes</param>
        /// <param name="diags">diagrams</param>
        public void SetAxisRanges(IList<PlotAxis> axes, IList<PlotDiagram> diags)
        {
            // Fallback used when no axis has the X type; every plot then gets this range.
            Interval xRange = new Interval(0, 10000);

            foreach (PlotAxis axX in axes)
            {
                if (axX.Type == PlotAxisConfig.EType.Xaxis)
                {
                    Configuration.Appearance.AxisViewSettings vs = (Configuration.Appearance.AxisViewSettings)axX.Config.tag;
    
                    // Max keeps the range from being inverted: dTMin 5, dTMax 3 gives [5,5].
                    xRange = new Interval(vs.dTMin, Math.Max(vs.dTMin, vs.dTMax));

                    axX.SetRange(xRange);
                    axX.SetUseTickMarkFixedDistance(HasFixedSpacing(vs));
                    // Only the first X axis is used; any further X axes keep their range.
                    break;
                }
            }

            foreach (PlotDiagram diag in diags)
            {
                Configuration.Appearance.AxisViewSettings vs = (Configuration.Appearance.AxisViewSettings)diag.AxisY.Config.tag;
                // Identity is the empty start for the union; it stays so when there are no plots
                // or the mode is not auto online.
                Interval yRange = Interval.Identity();
                
                // set the x-range of each plot and collect the y-range of the measurements
                foreach (Plot plot in diag.Plots)
                {
                    plot.SetXRange(xRange);

                    // Using yRange as a cumulative min/max variable.
                    if (vs.mode == TraceObject.EAxisScaleMode.eAutoOnline)
                    {
                        Interval yPlot = plot.ComputeMinMaxY();
                        yRange = Interval.Union(yRange, yPlot);
                    }

                    TraceSignal ts = (TraceSignal)plot.Config.tag;
                    // Marks a signal whose buffered time range lies wholly outside the visible
                    // x-range, whatever the scale mode.
                    ts.SetOutOfRange(!Interval.Intersects(xRange, ts.Buffer.GetTimeRange(-1)));
                } // next plot

                Interval yNew = Interval.Identity();

                // Margin: 5% of the span, e.g. [10,30] gives [9,31]. A flat line at 4 uses half
                // its magnitude, giving [2,6]; a flat line at 0 gives [-1,1].
                if (vs.mode == TraceObject.EAxisScaleMode.eAutoOnline
                    && !yRange.IsIdentity())
                {
                    // At this point we have valid values for Xrange and YRange
                    double length = (yRange.Length == 0) ?
                        ((yRange.Min == 0) ?
                            /*If no values, set y-axis to 1*/ 1 :
                            /*Use half of the magnitude of the value*/ Math.Abs(yRange.Min) * 0.5) :
                        yRange.Length * 0.05;
                    // Subtracting the margin can overflow to infinity; Max and Min pull it back to
                    // the finite extremes.
                    double min = Math.Max(double.MinValue, yRange.Min - length);
                    double max = Math.Min(double.MaxValue, yRange.Max + length);

                    // chosen without any scientific reason, just to have some space between the graph and the edge of the diagram

                    if (-min > (1.7976931348623121e+308 - max))
                    {
                        // case for exceeding max interval extends.
                        // extend to the end of plattform values.
                        double center = min / 2 + max / 2;
                        min = center - 8.98846567431157e+307;
                        max = center + 8.98846567431157e+307;
                    }

                    yNew = new Interval(min, max);
                }
                else
                {
                    // Manual and offline modes keep the stored range, with the same guard against
                    // inversion.
                    yNew = new Interval(vs.dTMin, Math.Max(vs.dTMin, vs.dTMax));
                }
                diag.AxisY.SetRange(yNew);
                // The settings are overwritten on every call, so an automatic range becomes the
                // stored range.
                vs.dTMin = yNew.Min;
                vs.dTMax = yNew.Max;
                diag.AxisY.SetUseTickMarkFixedDistance(HasFixedSpacing(vs));
            } // next diagram
        }

        private static bool HasFixedSpacing(PELTELOR.ElreVia.Trace.Configuration.Appearance.AxisViewSettings vs)
        {
            // Automatic online scaling never uses fixed tick spacing; an unknown mode fails in
            // debug builds and gives false otherwise.
            switch (vs.mode)
            {
                case PELTELOR.ElreVia.TraceObject.EAxisScaleMode.eAutoOnline:
                    return false;
                case PELTELOR.ElreVia.TraceObject.EAxisScaleMode.eManual:
                case PELTELOR.ElreVia.TraceObject.EAxisScaleMode.eAutoOffline:
                    return vs.bTickMarkFixedDistance;
                default:
                    Debug.Fail("Internal error");
                    return false;
            }
        }
    }

    /// <summary>
    /// Strategy to compute the axis range defined by delegates
    /// </summary>
    internal class FixedScaler : IAxisScaler
    {
        private readonly Utilities.Fun1<PlotAxis, Interval> m_getXInterval;
        private readonly Utilities.Fun1<PlotAxis, Interval> m_getYInterval;
        private readonly Utilities.Fun1<PlotAxis, bool> m_getXTickMarkFixedSpacing;
        private readonly Utilities.Fun1<PlotAxis, bool> m_getYTickMarkFixedSpacing;

        /// <summary>
        /// Create a scaler
        /// </summary>
        public FixedScaler(Utilities.Fun1<PlotAxis, Interval> getXInterval, Utilities.Fun1<PlotAxis, Interval> getYInterval, Utilities.Fun1<PlotAxis, bool> getXTickMarkFixedSpacing, Utilities.Fun1<PlotAxis, bool> getYTickMarkFixedSpacing)
        {
            m_getXInterval = getXInterval;
            m_getYInterval = getYInterval;
            m_getXTickMarkFixedSpacing = getXTickMarkFixedSpacing;
            m_getYTickMarkFixedSpacing = getYTickMarkFixedSpacing;
        }

        /// <summary>
        /// Set the range of the axes, as determined by delegates <see cref="FixedScaler(Utilities.Fun1{PlotAxis,Interval},Utilities.Fun1{PlotAxis,Interval},Utilities.Fun1{PlotAxis,bool},Utilities.Fun1{PlotAxis,bool})"/>
        /// </summary>
        /// <param name="axes">x-axes</param>
        /// <param name="diags">diagrams</param>
        public void SetAxisRanges(IList<PlotAxis> axes, IList<PlotDiagram> diags)
        {
            // Every axis not of X type is treated as a Y axis. The diagrams are not touched: plot
            // x-ranges and out-of-range flags stay as they were.
            foreach (PlotAxis ax in axes)
            {
                if (ax.Type == PlotAxisConfig.EType.Xaxis)
                {
                    ax.SetRange(m_getXInterval(ax));
                    ax.SetUseTickMarkFixedDistance(m_getXTickMarkFixedSpacing(ax));
                }
                else
                {
                    ax.SetRange(m_getYInterval(ax));
                    ax.SetUseTickMarkFixedDistance(m_getYTickMarkFixedSpacing(ax));
                }
            } // next axis
        }
    }
}
