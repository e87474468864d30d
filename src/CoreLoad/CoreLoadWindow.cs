using System;
using System.Windows.Forms;

using PELTELOR.ElreVia.TaskConfig;
using PELTELOR.ElreVia.TraceEditor;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.DeviceObject;
using System.Diagnostics;

namespace PELTELOR.ElreVia.Trace.CoreLoad
{
    /// <summary>
    /// implements the core load view of the software trace
    /// </summary>
    public partial class CoreLoadWindow : UserControl, ICoreLoadModelListener, ITaskConfigEditorExtension, IEmbeddableTraceEditorOwner
    {
        private readonly ICoreLoadViewListener _coreLoadViewListener;
        private IEmbeddableTraceEditor _traceEditor;
        
        /// <summary>
        /// constructor of CoreLoadWindow - creates a view and a controller
        /// </summary>
        /// <param name="owingTaskConfigEditor"></param>
        public CoreLoadWindow(ITaskConfigEditor owingTaskConfigEditor)
        {
            InitializeComponent();
            // The controller gets this window as its model listener and calls EmbedTraceEditor on
            // it after a successful Initialize.
            _coreLoadViewListener = new CoreLoadController(this, owingTaskConfigEditor);
        }

        #region ICoreLoadModelListener Member

        public bool Initialize(int projectHandle, Guid objectGuid)
        {
            return _coreLoadViewListener.Initialize(projectHandle, objectGuid);
        }

        /// <summary>
        /// wrapper for trace editor's IsCommandVisible()
        /// </summary>
        /// <param name="eWhichCommand"></param>
        /// <returns></returns>
        public bool IsCommandVisible(ETraceEditorCommand eWhichCommand)
        {
            return _coreLoadViewListener.IsCommandVisible(eWhichCommand);
        }
        #endregion // ICoreLoadModelListener Member

        #region IEmbeddableTraceEditorOwner Members
        
        /// <summary>
        /// the embedded trace editor of the core load solution
        /// </summary>
        public IEmbeddableTraceEditor EmbeddableTraceEditor
        {
            get { return _traceEditor; }
        }

        /// <summary>
        /// gets a value indicating wether the EmbeddableTraceEditor is embedded in the user control
        /// </summary>
        public Boolean IsEmbeddableTraceEditorInFront
        {
            // True once EmbedTraceEditor has stored a non-null editor, even if that editor was not
            // added as a control.
            get { return (null != EmbeddableTraceEditor); }
        }

        /// <summary>
        /// embed the trace editor into the user control
        /// </summary>
        /// <param name="traceEditor"></param>
        public void EmbedTraceEditor(IEmbeddableTraceEditor traceEditor)
        {
            // Stored before the type check, so an editor that is not a UserControl is kept but not
            // shown.
            _traceEditor = traceEditor;
            
            // embed the trace editor in the control
            UserControl ctrlTraceEditor = traceEditor as UserControl;
            if (ctrlTraceEditor != null)
            {
                // do the layout
                ctrlTraceEditor.Dock = DockStyle.Fill;
                Controls.Add(ctrlTraceEditor);
            }
        }

        #endregion // IEmbeddableTraceEditorOwner Members

        #region ITaskConfigEditorExtension Members

        public Control Control
        {
            get { return this; }
        }

        public string Caption
        {
            get { return Helper.I18N("TabCoreLoad"); }
        }

        /// <summary>
        /// determines if the solution needs to be online and with online communication active
        /// </summary>
        /// <param name="projectHandle"></param>
        /// <param name="objectGuid"></param>
        /// <param name="tco"></param>
        /// <param name="online"></param>
        /// <returns></returns>
        public bool IsVisible(int projectHandle, Guid objectGuid, ITaskConfigObject tco, bool online)
        {
            // the software trace only works with task groups (V3.5 SP12), online and not in simulation mode
            bool bVisible = (tco as TaskConfig.ITaskConfigObject7)?.UseTaskGroups == true 
                && APEnvironment.CompilerVersionMgr.CompilerVersionGreaterEq(3, 5, 12, 0) 
                && online;
            if (bVisible)
            {
                // If no IDeviceObject4 is found, simulation mode is not checked and the tab stays
                // visible.
                IDeviceObject4 device = Helper.FindDeviceObject(projectHandle, objectGuid) as IDeviceObject4;
                if (device != null)
                {
                    bVisible = !device.SimulationMode;
                }
            }
            return bVisible;
        }
#endregion // ITaskConfigEditor Members
    }
}
