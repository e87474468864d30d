using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;

using PELTELOR.ElreVia.TaskConfig;
using System.Diagnostics;

namespace PELTELOR.ElreVia.Trace.CoreLoad
{
    /// <summary>
    /// factoryclass for the CoreLoadWindow
    /// When the plug-in is loaded, one factory instance will be
    /// created to create a CoreLoadWindow when needed by the task configuration editor.
    /// </summary>
    [TypeGuid("{6927B57B-EE02-4FE2-AD3D-2BF8DF441232}")]       // GUID must unique for all GDS classes
    public class CoreLoadWindowFactory : ITaskConfigEditorExtensionFactory
    {
        /// <summary>
        /// Each call builds a new window with its own controller; host is passed on as the owning
        /// task configuration editor.
        /// </summary>
        public ITaskConfigEditorExtension Create(ITaskConfigEditor host)
        {
            return new CoreLoadWindow(host);
        }
    }
}
