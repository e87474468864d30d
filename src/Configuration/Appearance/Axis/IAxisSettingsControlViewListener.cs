namespace PELTELOR.ElreVia.Trace.Configuration.Appearance.Axis
{
    using System;
    using System.Drawing;

    using PELTELOR.ElreVia.Trace.Configuration.Objects;
    using PELTELOR.ElreVia.TraceObject;

    /// <summary>
    /// This interface determines for what is needed in the view of <see cref="TraceAxisSettingsControl"/>
    /// </summary>
    interface IAxisSettingsControlViewListener
    {
        /// <summary>
        /// Determines if the settings of this axis ares valid.
        /// </summary>
        bool HasValidConfiguration { get; }
        
        /// <summary>
        /// A new axis will be edited and therefore configured.
        /// </summary>
        /// <param name="axisSettings">is the axis from the trace record which will be configured</param>
        /// <param name="eAxis">is the axis to configure. It is of importance to know the axis as for should for example only be able to configure a Y-axis.</param>
        /// <param name="traceRecordWorkingCopy">Is the working copy of the trace record. This copy is the copy that is modified</param>
        void Initialize(
            IAxisSettings axisSettings,
            EAxis eAxis, 
            ITraceRecord6 traceRecordWorkingCopy);

        /// <summary>
        /// Occurs when the new setting for this axis needs to be previewed.
        /// </summary>
        event EventHandler PreviewRequired;

        /// <summary>
        /// The display mode has changed.
        /// </summary>
        /// <param name="eAxisScaleMode">This value describes the new display mode</param>
        void DisplayModeChanged(EAxisScaleMode eAxisScaleMode);

        /// <summary>
        /// The minimum value has changed.
        /// </summary>
        /// <param name="stMinimumValue">The new minimum value.</param>
        /// <param name="stMaximumValue">The new maximum value.</param>
        void MinimumValueChanged(string stMinimumValue, string stMaximumValue);

        /// <summary>
        /// The maximum value has changed.
        /// </summary>
        /// <param name="stMinimumValue">The new minimum value.</param>
        /// <param name="stMaximumValue">The new maximum value.</param>
        void MaximumValueChanged(string stMinimumValue, string stMaximumValue);

        /// <summary>
        /// The range has changed. This event signals that the minimum value stays constant.
        /// Only the second argument (<paramref name="stLength"/>) changes accordingly to the previous range.
        /// </summary>
        /// <param name="stLength">The new range (>0ms)</param>
        void LengthChanged(string stLength);

        /// <summary>
        /// The grid has changed.
        /// </summary>
        /// <param name="bGrid">The grid is visible (<c>true</c>) or invisible, is not shown.</param>
        void GridChanged(bool bGrid);

        /// <summary>
        /// The color of the grid has changed.
        /// </summary>
        /// <param name="color">The new color for the grid configuration</param>
        void GridColorChanged(Color color);
        
        /// <summary>
        /// Signals if a description is shown or will not be shown at all.
        /// </summary>
        /// <param name="bDescriptionAvailable">The description is shown (<c>true</c>) or is not shown at all (<c>false</c>).</param>
        void DescriptionChanged(bool bDescriptionAvailable);

        /// <summary>
        /// The description itself has changed.
        /// </summary>
        /// <param name="stDescriptionText">The new text for the description.</param>
        void DescriptionChanged(string stDescriptionText);

        /// <summary>
        /// The font for the description changed.
        /// </summary>
        /// <param name="font">The new font for the description.</param>
        void FontChanged(Font font);

        /// <summary>
        /// Signals if the spacing of the ticks are fixed.
        /// </summary>
        /// <param name="bFixedSpacing">The tick marks have a fix spacing (<c>true</c>) or they can be configured individually in <see cref="TickMarkDistanceChanged"/> and <see cref="TickMarkSubdivisionsChanged"/>.</param>
        void FixedSpacingChanged(bool bFixedSpacing);
        
        /// <summary>
        /// The distance between the tick marks has changed.
        /// </summary>
        /// <param name="stDistance">The new distance between the tick marks.</param>
        void TickMarkDistanceChanged(string stDistance);

        /// <summary>
        /// The number of subdivisions for the tick marks has changed.
        /// </summary>
        /// <param name="stCountSubdivisions">The new number of subdivisions for the tick marks.</param>
        void TickMarkSubdivisionsChanged(string stCountSubdivisions);

        /// <summary>
        /// The values of every control must be reset to the model values.
        /// </summary>
        void Reset();
        
        /// <summary>
        /// It is expected that the current settings must be taken as default settings for new diagrams.
        /// </summary>
        void UseAsDefault();

        /// <summary>
        /// The current axis settings shall be previewed.
        /// Therefore an event mus be raised (<see cref="PreviewRequired"/>
        /// </summary>
        void Preview();
    }
}
