using PELTELOR.ElreVia.TraceEditor;

namespace PELTELOR.ElreVia.Trace.CoreLoad
{
    /// <summary>
    /// interface provided by the view for the controller
    /// </summary>
    internal interface ICoreLoadModelListener
    {
        #region Methods

        /// <summary>
        /// embed the trace editor in the view
        /// </summary>
        /// <param name="traceEditor"></param>
        void EmbedTraceEditor(IEmbeddableTraceEditor traceEditor);
        
        #endregion // Methods
    }
}
