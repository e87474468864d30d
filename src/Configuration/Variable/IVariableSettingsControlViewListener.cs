namespace PELTELOR.ElreVia.Trace.Configuration.Variable
{
    using PELTELOR.ElreVia.Trace.Configuration.Common;
    using System.Drawing;
    using System.Windows.Forms;

    /// <summary>
    /// This interface determines for what is needed in the view of <see cref="TraceSignalSettingsControl"/>
    /// </summary>
    interface IVariableSettingsControlViewListener
    {
        /// <summary>
        /// The signal has changed. This may mean that a variable was switched to a parameter or vice versa.
        /// </summary>
        /// <param name="eSignal">Describes if the signal is a variable or a parameter.</param>
        void SignalChanged(ESignal eSignal);

        /// <summary>
        /// The variable has changed.
        /// </summary>
        /// <param name="stVariable">Has the new value for the variable. The value may be empty.</param>
        void VariableChanged(string stVariable);

        /// <summary>
        /// Opens the input assistant over the owner window for the field at the given position.
        /// </summary>
        void LauchInputAssistant(IWin32Window owner, EditorPosition eForWhichVariable);

        /// <summary>
        /// The user changes the color of the line.
        /// </summary>
        /// <param name="color">With this color the user whishes to display the variable</param>
        /// <param name="bUnknownColor"><c>true</c> if <see param="color"/> is unknown tracing color</param>
        void GraphColorChanged(Color color, bool bUnknownColor);

        /// <summary>
        /// The user changed the option of a line type.
        /// </summary>
        /// <param name="eLineType">This determines the new line type</param>
        void LineTypeChanged(ELineType eLineType);

        /// <summary>
        /// The user changed the option of a point type.
        /// </summary>
        /// <param name="ePointType">This determines the point type</param>
        void PointTypeChanged(EPointType ePointType);

        /// <summary>
        /// The variable configuration shall change so that a minimum warning influences the display
        /// </summary>
        /// <param name="bActiveWarning">The decision for activating warning (<c>true</c>) or not displaying warnings (<c>false</c>)</param>
        void ActivateMinWarningOptionChanged(bool bActiveWarning);

        /// <summary>
        /// The user changed the value for a variable. The value must lie within the included type value range.
        /// </summary>
        /// <param name="stValue">The new value for the minimum value of the variable</param>
        void LowerLimitChanged(string stValue);

        /// <summary>
        /// The user changed the color of a (minimum) mark within the plot area. These values must lie in the valid range.
        /// </summary>
        /// <param name="color">This color will be used to display marks within the plot area</param>
        /// <param name="bUnknownColor"><c>true</c> if <see param="color"/> is unknown tracing color</param>
        void MinWarningColorChanged(Color color, bool bUnknownColor);
        
        /// <summary>
        /// The variable configuration shall change so that a maximum warning influences the display
        /// </summary>
        /// <param name="bActiveWarning">The decision for activating warning (<c>true</c>) or not displaying warnings (<c>false</c>)</param>
        void ActivateMaxWarningOptionChanged(bool bActiveWarning);

        /// <summary>
        /// The user changed the value for a variable. The value must lie within the included type value range.
        /// </summary>
        /// <param name="stValue">The new value for the maximum value of the variable</param>
        void UpperLimitChanged(string stValue);

        /// <summary>
        /// The user changed the color of a (maximum) mark within the plot area. These values must lie in the valid range.
        /// </summary>
        /// <param name="color">This color will be used to display marks within the plot area</param>
        /// <param name="bUnknownColor"><c>true</c> if <see param="color"/> is unknown tracing color</param>
        void MaxWarningColorChanged(Color color, bool bUnknownColor);

        /// <summary>
        /// There was a configuration or a color changed somewhere.
        /// </summary>
        event VariableChangedEventHandler ConfigChanged;
    }
}
