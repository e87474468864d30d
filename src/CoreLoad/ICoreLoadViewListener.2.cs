namespace PELTELOR.ElreVia.Trace.CoreLoad
{
    using System;

    using PELTELOR.ElreVia.TraceEditor;

    /// <summary>
    /// What the core load view asks of its model.
    /// </summary>
    public interface ICoreLoadViewListener
    {
        /// <summary>
        /// Sets up the model for the object in the given project; the result reports whether this
        /// succeeded.
        /// </summary>
        bool Initialize(int projectHandle, Guid objectGuid);

        /// <summary>
        /// Tells whether the given editor command is to be shown.
        /// </summary>
        bool IsCommandVisible(ETraceEditorCommand eWhichCommand);
    }
}
