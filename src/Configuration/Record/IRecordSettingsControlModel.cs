namespace PELTELOR.ElreVia.Trace.Configuration.Record
{
    using System.Collections.Generic;

    using PELTELOR.ElreVia.Core.Online;

    using PELTELOR.ElreVia.IECTextEditor;
    using PELTELOR.ElreVia.InputAssistant;

    using PELTELOR.ElreVia.Trace.Configuration.Common;
    using PELTELOR.ElreVia.Trace.Configuration.Common.Task;

    using PELTELOR.ElreVia.TraceObject;

    /// <summary>
    /// This enum defines the various controls positions and is able to be used with <see cref="IRecordSettingsControlModelListener.SetVisible(EditorPosition, bool)"/> and <see cref="IRecordSettingsControlModelListener.SetEnabled(EditorPosition, bool)"/>.
    /// A control needs to know what it refers to.
    /// </summary>
    public enum EditorPosition
    {
        /// <summary>
        /// This value is used to determine that there is no special position within the record control.
        /// </summary>
        Undefined,
        /// <summary>
        /// This position determines the position of the task selection.
        /// </summary>
        Task,
        /// <summary>
        /// This position determines the position of the trigger selection.
        /// </summary>
        Trigger,
        /// <summary>
        /// This position determines the position of the parameter selection.
        /// </summary>
        ParameterSelection,
        /// <summary>
        /// This position determines the position of the trigger variable.
        /// </summary>
        TriggerVariable,
        /// <summary>
        /// This position determines the position of the trigger edge.
        /// </summary>
        TriggerEdge,
        /// <summary>
        /// This position determines the position of the post trigger.
        /// </summary>
        PostTrigger,
        /// <summary>
        /// This position determines the position of the trigger level.
        /// </summary>
        TriggerLevel,
        /// <summary>
        /// This position determines the position of the trigger level variable.
        /// </summary>
        TriggerLevelVariable,
        /// <summary>
        /// This position determines the position of the comment.
        /// </summary>
        Comment,
        /// <summary>
        /// This position determines the position of the record condition.
        /// </summary>
        RecordCondition,
        /// <summary>
        /// This position determines the position of the persistent record option.
        /// </summary>
        PersistentRecord,
        /// <summary>
        /// This position determines the position of the option sampling resolution.
        /// </summary>
        Resolution,
        /// <summary>
        /// This position determines the position of the option generate visualisation code.
        /// </summary>
        GenerateVisuCode,
    }

    /// <summary>
    /// This interface defines what the record model wants from views.
    /// </summary>
    interface IRecordSettingsControlModelListener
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
        /// Displays an error
        /// </summary>
        /// <param name="editorPosition">The control to be handled which has the failure</param>
        /// <param name="stErrorMsg">The message what has failed</param>
        void ShowError(EditorPosition editorPosition, string stErrorMsg);

        /// <summary>
        /// Selects the given view input postion in the given offset.
        /// The length parameter determines how long the selection will take.
        /// </summary>
        /// <param name="inputPosition">The view input position</param> where the selection takes place <see cref="InputPosition"/>
        /// <param name="sOffset">From where the selection shall be</param>
        /// <param name="nLength">How long the selection will be</param>
        void Select(InputPosition inputPosition, short sOffset, int nLength);

        /// <summary>
        /// Sets up the input assistant categories and the completion callback for the trigger
        /// variable field.
        /// </summary>
        void InitializeTriggerVariableSelection(IInputAssistantCategory[] inputAssistantCategories, IntelliSenseItemsCallback callback);
        /// <summary>
        /// Sets up the input assistant categories and the completion callback for the trigger level
        /// variable field.
        /// </summary>
        void InitializeTriggerLevelVariableSelection(IInputAssistantCategory[] inputAssistantCategories, IntelliSenseItemsCallback callback);
        /// <summary>
        /// Sets up the input assistant categories and the completion callback for the record
        /// condition field.
        /// </summary>
        void InitializeRecordConditionSelection(IInputAssistantCategory[] inputAssistantCategories, IntelliSenseItemsCallback callback);

        /// <summary>
        /// Displays whether trigger or parameter is selected.
        /// </summary>
        /// <param name="eSignal">The determination if trigger or parameter is selected</param>
        void ShowTriggerSignal(ESignal eSignal);

        /// <summary>
        /// Displays if the trigger is enabled or not (configured).
        /// </summary>
        /// <param name="bEnabled">Determines if the trigger shall be enabled (<c>true</c>) or disabled (<c>false</c>)</param>
        void ShowTriggerEnabled(bool bEnabled);


        /// <summary>
        /// Displays the given trigger variable.
        /// </summary>
        /// <param name="stVariable">The trigger variable (or expression) to be displayed</param>
        void ShowTriggerVariable(string stVariable);

        /// <summary>
        /// Displays the given trigger level.
        /// </summary>
        /// <param name="stValue">The trigger level to show</param>
        void ShowTriggerLevel(string stValue);

        /// <summary>
        /// Displays the given condition.
        /// </summary>
        /// <param name="stVariable">The condition to be displayed</param>
        void ShowRecordCondition(string stVariable);

        /// <summary>
        /// Displays the type of signal.
        /// </summary>
        /// <param name="eSignal">The type of signal, can be for example a variable or a parameter</param>
        void ShowSignal(ESignal eSignal);

        /// <summary>
        /// Displays the autostart option.
        /// </summary>
        /// <param name="bAutostart">Autostart option shall the shown.</param>
        void ShowAutostartOption(bool bAutostart);

        /// <summary>
        /// Displays the generate visualization code option.
        /// </summary>
        /// <param name="bGenerateVisuCode">The generate visualization code option</param>
        void ShowGenerateVisuCode(bool bGenerateVisuCode);

        /// <summary>
        /// Displays the given comment.
        /// </summary>
        /// <param name="stComment">The comment to be displayed</param>
        void ShowComment(string stComment);

        /// <summary>
        /// Shows the trigger edges.
        /// </summary>
        /// <param name="triggerEdges">The trigger edges to show the user can choose of.</param>
        void ShowTriggerEdges(ICollection<TriggerEdge> triggerEdges);

        /// <summary>
        /// Shows the trigger edge
        /// </summary>
        /// <param name="eTriggerEdge">The trigger edge to show as <see cref="TriggerEdge"/>.</param>
        void ShowTriggerEdge(TriggerEdge eTriggerEdge);

        /// <summary>
        /// Displays the resolution that is expected to be used for acquisition of samples.
        /// </summary>
        /// <param name="eResolution">The resolution to show as <see cref="EResolution"/>.</param>
        void ShowResolution(EResolution eResolution);

        /// <summary>
        /// Fills the task choice with every task that can be selected.
        /// </summary>
        void ShowTasks(ICollection<ITaskWrapper> allTasks);

        /// <summary>
        /// Selects the given task; it is expected to be one of the tasks passed to ShowTasks.
        /// </summary>
        void ShowTask(ITaskWrapper task);

        /// <summary>
        /// Shows the post trigger value.
        /// </summary>
        /// <param name="uiValue">The value to show.</param>
        void ShowPostTrigger(uint uiValue);

        /// <summary>
        /// The displays the duration of the buffer.
        /// </summary>
        /// <param name="stDuration">The duration of the buffer shown as a number string with unit (e.g. 1230 ms).</param>
        void ShowBufferDuration(string stDuration);
    }
}
