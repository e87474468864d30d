namespace PELTELOR.ElreVia.Trace.Configuration.Record
{
    using System.Windows.Forms;

    using PELTELOR.ElreVia.Core.Online;
    using PELTELOR.ElreVia.Trace.Configuration.Common;
    using PELTELOR.ElreVia.Trace.Configuration.Common.Task;
    using PELTELOR.ElreVia.TraceObject;

    /// <summary>
    /// This interface determines for what is needed in the view of <see cref="TraceSignalsSettingsTabControl"/>
    /// </summary>
    interface IRecordSettingsControlViewListener
    {
        /// <summary>
        /// The user changed the option if a trigger shall be used or not.
        /// </summary>
        /// <param name="bEnabled">Determines if the trigger shall be used (<c>true</c>) or not used (<c>false</c>)</param>
        void TriggerEnabledChanged(bool bEnabled);

        /// <summary>
        /// The user selected whether trigger or parameter shall be used.
        /// </summary>
        /// <param name="eTriggerSignal">The determination if trigger or parameter is selected</param>
        void TriggerSignalChanged(ESignal eTriggerSignal);

        /// <summary>
        /// The user has changed the trigger variable. This event does not signal the trigger level.
        /// </summary>
        /// <param name="stVariable">The new value for the trigger variable</param>
        void TriggerVariableChanged(string stVariable);

        /// <summary>
        /// The user has changed the trigger level in the trigger level control.
        /// </summary>
        /// <param name="stVariable">The new value for the trigger level</param>
        void TriggerLevelChanged(string stVariable);

        /// <summary>
        /// The user has changed the record condition.
        /// </summary>
        /// <param name="stVariable">The new value for the rocord condition</param>
        void RecordConditionChanged(string stVariable);

        /// <summary>
        /// Called before a variable selection starts for the given field, so that field can be
        /// prepared first.
        /// </summary>
        void BeforeVariableSelection(EKindOfVariable eKindOfVariable);

        /// <summary>
        /// Opens the input assistant over the owner window for the given kind of variable.
        /// </summary>
        void LauchInputAssistant(IWin32Window owner, EKindOfVariable eKindOfVariable);

        /// <summary>
        /// Opens the advanced settings dialog over the owner window.
        /// </summary>
        void OpenAdvancedSettingsDialog(IWin32Window owner);

        /// <summary>
        /// The user has changed the autostart option.
        /// </summary>
        /// <param name="bAutostart">Determines if autostart is on (<c>true</c>) or off (<c>false</c>)</param>
        void AutostartOptionChanged(bool bAutostart);

        /// <summary>
        /// The user has changed the generate visualization code option.
        /// </summary>
        /// <param name="bGenerateVisuCode">The decision if the visualization code shall be generated or not</param>
        void GenerateVisuCodeChanged(bool bGenerateVisuCode);
        
        /// <summary>
        /// The user has changed the comment.
        /// </summary>
        /// <param name="stComment">The new value for the comment</param>
        void CommentChanged(string stComment);

        /// <summary>
        /// The user has changed the trigger edge.
        /// </summary>
        /// <param name="eTriggerEdge">The new trigger edge as <see cref="TriggerEdge"/>.</param>
        void TriggerEdgeChanged(TriggerEdge eTriggerEdge);

        /// <summary>
        /// The user has changed the sampling resolution.
        /// </summary>
        /// <param name="eResolution">The new trigger resolution <see cref="EResolution"/></param>
        void ResolutionChanged(EResolution eResolution);

        /// <summary>
        /// The user has changed the task.
        /// </summary>
        /// <param name="task">The new task</param>
        void TaskChanged(ITaskWrapper task);

        /// <summary>
        /// The user has changed the post trigger value.
        /// </summary>
        /// <param name="stValue">The post trigger value.</param>
        void PostTriggerChanged(string stValue);
    }
}
