namespace PELTELOR.ElreVia.Trace.CoreLoad
{
    using PELTELOR.ElreVia.TraceEditor;

    /// <summary>
    /// What the core load model asks of its view.
    /// </summary>
    interface ICoreLoadModelListener
    {
        /// <summary>
        /// Hosts the given trace editor inside the view.
        /// </summary>
        void EmbedTraceEditor(IEmbeddableTraceEditor traceEditor);
    }
}
