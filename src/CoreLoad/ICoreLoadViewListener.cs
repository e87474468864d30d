using System;

using PELTELOR.ElreVia.TraceEditor;

namespace PELTELOR.ElreVia.Trace.CoreLoad
{
    /// <summary>
    /// interface of the controller
    /// </summary>
    internal interface ICoreLoadViewListener
    {
        #region Methods
        
        /// <summary>
        /// True only when the hidden device trace was loaded and its editor was handed to the view.
        /// </summary>
        bool Initialize(Int32 projectHandle, Guid objectGuid);
        
        /// <summary>
        /// forwarding to the _traceEditor.IsCommandVisible()
        /// </summary>
        bool IsCommandVisible(ETraceEditorCommand eWhichCommand);
        #endregion //  Methods 
    }
}
