namespace PELTELOR.ElreVia.Trace.Configuration.Appearance.Axis
{
    using System.Drawing;

    using PELTELOR.ElreVia.TraceObject;

    /// <summary>
    /// This enum defines the various controls positions and is able to be used with <see cref="IAxisSettingsControlModelListener.SetVisible(EditorPosition, bool)"/> and <see cref="IAxisSettingsControlModelListener.SetEnabled(EditorPosition, bool)"/>.
    /// A control needs to know what it refers to.
    /// </summary>
    public enum EditorPosition
    {
        /// <summary>
        /// This value is used to determine that there is no special position within the record control.
        /// </summary>
        Undefined,
        /// <summary>
        /// This position determines the position of the axis display mode.
        /// </summary>
        DisplayMode,
        /// <summary>
        /// This position determines the position of the axis update mode.
        /// </summary>
        FixedLength,
        /// <summary>
        /// This position determines the position of the minimum value.
        /// </summary>
        Minimum,
        /// <summary>
        /// This position determines the position of the maximum value.
        /// </summary>
        Maximum,
        /// <summary>
        /// This position determines the position of the length of the axis.
        /// </summary>
        Length,
        /// <summary>
        /// This position determines the position of the color for the grid.
        /// </summary>
        GridColor,
        /// <summary>
        /// This position determines the position of the option to show a description.
        /// </summary>
        DescriptionAvailable,
        /// <summary>
        /// This position determines the position of the input field of the description.
        /// </summary>
        DescriptionText,
        /// <summary>
        /// This position determines the position of option to show ticks.
        /// </summary>
        TickMarks,
        /// <summary>
        /// This position determines the position of the fixed spacing.
        /// </summary>
        FixedSpacing,
        /// <summary>
        /// This position determines the position of the input field of the tick mark distance.
        /// </summary>
        TickMarkDistance,
        /// <summary>
        /// This position determines the position of the input field of the tick marks subdivisions.
        /// </summary>
        TickMarkSubdivisions
    }

    /// <summary>
    /// This interface defines what the axis model wants from views.
    /// </summary>
    interface IAxisSettingsControlModelListener
    {
        /// <summary>
        /// Makes the given control visible or invisible.
        /// </summary>
        /// <param name="editorPosition">The control to be handled</param>
        /// <param name="bVisible">The flag determines if the given control shall be visible or invisible</param>
        void SetVisible(EditorPosition editorPosition, bool bVisible);

        /// <summary>
        /// Enables or disables the given control.
        /// </summary>
        /// <param name="editorPosition">The control to be handled</param>
        /// <param name="bEnable">The flag determines if the given control shall be enabled (<c>true</c>) or disabled (<c>false</c>)</param>
        void SetEnabled(EditorPosition editorPosition, bool bEnable);

        /// <summary>
        /// Marks the control at the given position with an error message; this is how axis input
        /// that fails to parse or to validate is reported.
        /// </summary>
        void ShowError(EditorPosition editorPosition, string stErrorMsg);

        /// <summary>
        /// Displays the display mode.
        /// </summary>
        /// <param name="eAxisScaleMode">The display mode to display</param>
        void ShowDisplayMode(EAxisScaleMode eAxisScaleMode);

        /// <summary>
        /// Displays the given value for the minimum.
        /// </summary>
        /// <param name="stValue">The minimum value to display.</param>
        void ShowMinimumValue(string stValue);

        /// <summary>
        /// Displays the given value for the maximum.
        /// </summary>
        /// <param name="stValue">The maximum value to display.</param>
        void ShowMaximumValue(string stValue);

        /// <summary>
        /// Displays the given value for the range.
        /// </summary>
        /// <param name="stRange">The range to display.</param>
        void ShowRange(string stRange);

        /// <summary>
        /// Displays the grid
        /// </summary>
        /// <param name="bGrid">Determines if the grid will be shown (<c>true</c>) or hidden (<c>false</c>)</param>
        void ShowGrid(bool bGrid);

        /// <summary>
        /// Displays the given color for the grid.
        /// </summary>
        /// <param name="color">The color for the grid</param>
        void ShowGridColor(Color color);

        /// <summary>
        /// Displays the given decision if a description will be shown or not.
        /// </summary>
        /// <param name="bDescriptionAvailable">Determines if the description will be shown (<c>true</c>) or hidden (<c>false</c>)</param>
        void ShowDescription(bool bDescriptionAvailable);

        /// <summary>
        /// Displays the given description.
        /// </summary>
        /// <param name="stDescriptionText">The description</param>
        void ShowDescription(string stDescriptionText);

        /// <summary>
        /// Displays that the tick marks have a fixed spacing.
        /// </summary>
        /// <param name="bFixedSpacing">Determines wether the spacing is fixed (<c>true</c>) or not fixed (<c>false</c>)</param>
        void ShowFixedSpacing(bool bFixedSpacing);

        /// <summary>
        /// Displays the distance between the tick marks.
        /// </summary>
        /// <param name="stDistance">The distance between the tick marks.</param>
        void ShowTickMarkDistance(string stDistance);

        /// <summary>
        /// Displays the tick marks subdivisions.
        /// </summary>
        /// <param name="iCountSubdivisions">The number of the tick marks subdivisions.</param>
        void ShowTickMarkSubdivisions(int iCountSubdivisions);

        /// <summary>
        /// Displays the font for the description.
        /// </summary>
        /// <param name="font">The font </param>
        void ShowFont(Font font);

        /// <summary>
        /// Shows a hint that goes with the axis description field.
        /// </summary>
        void ShowAxisDescriptionHint(string stHint);
    }
}
