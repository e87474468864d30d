namespace PELTELOR.ElreVia.Trace.Configuration.Appearance
{
    using System.Drawing;

    using PELTELOR.ElreVia.TraceObject;

    /// <summary>
    /// This interface determines for what is needed in the view of <see cref="TraceAppearanceTabControl"/>
    /// </summary>
    interface IAppearanceSettingsControlViewListener
    {
        /// <summary>
        /// A new diagram will be edited and therefore configured.
        /// </summary>
        /// <param name="traceRecordWorkingCopy">Is the working copy of the trace record. This copy is the copy that is modified</param>
        /// <param name="traceDiagram">Is the diagram of the trace record which will be configured</param>
        void Initialize(
            ITraceRecord6 traceRecordWorkingCopy,
            ITraceDiagram traceDiagram);

        /// <summary>
        /// The background color for the plot control has changed.
        /// </summary>
        /// <param name="color">This color will be the background color of the graph.</param>
        void BackColorChanged(Color color);

        /// <summary>
        /// The background color on a screenshot for the plot control has changed.
        /// </summary>
        /// <param name="color">This color will be the background color of a screenshot from this graph.</param>
        void BackColorOnSelectionChanged(Color color);

        /// <summary>
        /// The values of every control must be reset to the model values.
        /// </summary>
        void Reset();

        /// <summary>
        /// It is expected that the current settings must be taken as default settings for new diagrams.
        /// </summary>
        void UseAsDefault();
    }
}
