namespace PELTELOR.ElreVia.Trace.Configuration.Variable
{
    using System.Collections.Generic;
    using System.Drawing;

    using PELTELOR.ElreVia.IECTextEditor;
    using PELTELOR.ElreVia.InputAssistant;

    using PELTELOR.ElreVia.Trace.Configuration.Common;

    using PELTELOR.ElreVia.TraceObject;

    /// <summary>
    /// This enum defines the various controls positions within the variable settings control.
    /// A control needs to know what it refers to.
    /// </summary>
    public enum EditorPosition
    {
        /// <summary>
        /// This value is used to determine that there is no special position within the variable control.
        /// </summary>
        Undefined,
        /// <summary>
        /// This position determines the position of the parameter selection.
        /// </summary>
        ParameterSelection,
        /// <summary>
        /// This position determines the position of the variable.
        /// </summary>
        Variable,
        /// <summary>
        /// This position determines the position of the minimum warning area.
        /// </summary>
        MinWarningArea,
        /// <summary>
        /// This position determines the position of the minimum warning color.
        /// </summary>
        MinColor,
        /// <summary>
        /// This position determines the position of the maximum warning area.
        /// </summary>
        MaxWarningArea,
        /// <summary>
        /// This position determines the position of the maximum warning color.
        /// </summary>
        MaxColor,
        /// <summary>
        /// This position determines the position of the input assistant for the variable.
        /// </summary>
        LauchInputAssistantVariable
    }

    /// <summary>
    /// This interface defines what the variable model wants from views.
    /// </summary>
    interface IVariableSettingsControlModelListener
    {
        /// <summary>
        /// Enables or disables the given control.
        /// </summary>
        /// <param name="editorPosition">The control to be handled</param>
        /// <param name="bEnable">The flag determines if the given control shall be enabled (<c>true</c>) or disabled (<c>false</c>)</param>
        void SetEnabled(EditorPosition editorPosition, bool bEnable);

        /// <summary>
        /// Makes the given control visible or invisible.
        /// </summary>
        /// <param name="editorPosition">The control to be handled</param>
        /// <param name="bVisible">The flag determines if the given control shall be visible or invisible</param>
        void SetVisible(EditorPosition editorPosition, bool bVisible);

        /// <summary>
        /// Sets the focus to the given control.
        /// </summary>
        /// <param name="editorPosition">The control to be focused</param>
        void SetFocus(EditorPosition editorPosition);

        /// <summary>
        /// Displays an error
        /// </summary>
        /// <param name="editorPosition">The control to be handled which has the failure</param>
        /// <param name="eKindOfError">The kind of the failure</param>
        /// <param name="stErrorMsg">The message what has failed</param>
        void ShowError(EditorPosition editorPosition, EKindOfError eKindOfError, string stErrorMsg);

        /// <summary>
        /// Selects the given view input postion in the given offset.
        /// </summary>
        /// <param name="inputPosition">The view input position</param>
        /// <param name="sOffset">From where the selection shall be</param>
        /// <param name="nLength">How long the selection will be</param>
        void Select(InputPosition inputPosition, short sOffset, int nLength);

        /// <summary>
        /// Sets up the input assistant categories and the completion callback for the variable
        /// field.
        /// </summary>
        void InitializeVariableSelection(IInputAssistantCategory[] inputAssistantCategories, IntelliSenseItemsCallback callback);

        /// <summary>
        /// Shows the variable name or expression.
        /// </summary>
        void ShowVariable(string stVariable);

        /// <summary>
        /// Shows whether the signal is a variable or a parameter; bNotUnique is true when the
        /// selected nodes disagree on it.
        /// </summary>
        void ShowSignal(ESignal eSignal, bool bNotUnique);

        /// <summary>
        /// Shows the graph color; bNotUnique is true when the selected variables have different
        /// colors.
        /// </summary>
        void ShowGraphColor(Color color, bool bNotUnique);

        /// <summary>
        /// Fills the line type choice with the given types.
        /// </summary>
        void ShowLineTypes(ICollection<ELineType> lineTypes);

        /// <summary>
        /// Shows the line type; bNotUnique is true when the selection holds mixed values.
        /// </summary>
        void ShowLineType(ELineType eLineType, bool bNotUnique);

        /// <summary>
        /// Fills the point type choice with the given types.
        /// </summary>
        void ShowPointTypes(ICollection<EPointType> pointTypes);

        /// <summary>
        /// Shows the point type; bNotUnique is true when the selection holds mixed values.
        /// </summary>
        void ShowPointType(EPointType ePointType, bool bNotUnique);

        /// <summary>
        /// Shows whether the minimum warning is active; bNotUnique is true when the selection holds
        /// mixed values.
        /// </summary>
        void ShowActivateMinWarningOption(bool bActiveWarning, bool bNotUnique);

        /// <summary>
        /// Shows the lower limit as text; bNotUnique is true when the selection holds mixed values.
        /// </summary>
        void ShowLowerLimit(string stLimit, bool bNotUnique);

        /// <summary>
        /// Shows the minimum warning color; bNotUnique is true when the selection holds mixed
        /// values.
        /// </summary>
        void ShowMinWarningColor(Color color, bool bNotUnique);

        /// <summary>
        /// Shows whether the maximum warning is active; bNotUnique is true when the selection holds
        /// mixed values.
        /// </summary>
        void ShowActivateMaxWarningOption(bool bActiveWarning, bool bNotUnique);

        /// <summary>
        /// Shows the upper limit as text; bNotUnique is true when the selection holds mixed values.
        /// </summary>
        void ShowUpperLimit(string stLimit, bool bNotUnique);

        /// <summary>
        /// Shows the maximum warning color; bNotUnique is true when the selection holds mixed
        /// values.
        /// </summary>
        void ShowMaxWarningColor(Color color, bool bNotUnique);
    }
}
