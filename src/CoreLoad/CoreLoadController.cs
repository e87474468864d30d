using System;
using System.Collections.Generic;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.ObjectManagerUtilities;
using PELTELOR.ElreVia.TraceEditor;
using PELTELOR.ElreVia.TraceObject;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.TaskConfig;
using PELTELOR.ElreVia.Core.LanguageModel;

namespace PELTELOR.ElreVia.Trace.CoreLoad
{
    /// <summary>
    /// implements the controller for the core load solution
    /// </summary>
    internal sealed class CoreLoadController : ICoreLoadViewListener
    {
        #region Private Fields

        /// <summary>
        /// This name is the only key used to find the hidden trace again, so creation and lookup
        /// must use the same string.
        /// </summary>
        private const String DEVICE_TRACE_NAME = "__CoreLoadDeviceTrace";

        private readonly ICoreLoadModelListener _coreLoadModelListener;
        
        private IEmbeddableTraceEditor _traceEditor;

        private ITaskConfigEditor _owingTaskConfigEditor;
        
        #endregion // Fields

        #region Constructor/Destructor
        
        internal CoreLoadController(ICoreLoadModelListener coreLoadModelListener, ITaskConfigEditor owingTaskConfigEditor)
        {
            _coreLoadModelListener = coreLoadModelListener;
            _owingTaskConfigEditor = owingTaskConfigEditor;
        }
        
        #endregion // Constructor/Destructor

        #region Private Methods

        /// <summary>
        /// gets the YAxisLabel for a specified cpu core
        /// </summary>
        /// <param name="stVariableName"></param>
        /// <returns></returns>
        private string GetYAxisLabel( string stVariableName)
        {
            string stYVariableLabel = null;
            // "CpuLoad.Core-3" becomes the localised word for "Core", a space, and "3".
            if (stVariableName.StartsWith("CpuLoad.Core-"))
            {
                // for each processor core a separate diagram is drawn
                stYVariableLabel = Helper.I18N("Core") + " " + stVariableName.Substring("CpuLoad.Core-".Length);
            }
            // calculated variable "average load" - diagram contains only the average as a calculated variable
            else if ("CpuLoad-Average" == stVariableName)
            {
                stYVariableLabel = Helper.I18N("Average");
            }
            else
            {
                // Any other name is used unchanged as the label.
                stYVariableLabel = stVariableName;
            }
            return stYVariableLabel;
        }

        /// <summary>
        /// sets the axis settings for the specified trace record
        /// </summary>
        /// <param name="traceRecord"></param>
        private void AdjustDisplaySettings(ITraceRecord6 traceRecord)
        {
            if (traceRecord != null)
            {
                ITraceDiagramCollection diagramCollection = traceRecord.Diagrams;

                //
                // This is an additional call just in case the record is an outdated one
                //
                if (diagramCollection.CompatibilityOption == DiagramCompatibilityOption.BackwardsCompatible)
                {
                    // Backwards-compatible records also get axis descriptions from their
                    // variables; with several variables in one diagram, the last one sets the
                    // label.
                    foreach (ITraceDiagram diagram in diagramCollection)
                    {
                        // adjust the display settings of the diagrams to 0..100%
                        IAxisSettings2 axisLabel = diagram.Appearance.YAxisDefault;
                        axisLabel.MaxVal = 100;
                        axisLabel.MinVal = 0;
                        axisLabel.Mode = EAxisScaleMode.Constant;

                        foreach (ITraceDiagramVariable diagramVariable in diagram.Variables)
                        {
                            ITraceVariable traceVariable = diagramVariable.GetVariable(traceRecord);
                            if (traceVariable != null)
                            {
                                // The variable is renamed to the label, so on a later pass the
                                // name no longer has the "CpuLoad.Core-" prefix and is kept
                                // unchanged.
                                axisLabel.Description = GetYAxisLabel(traceVariable.stVariableName);
                                axisLabel.DrawDescription = true;
                                // adjust the name of the variable: for displaying in the plotter the name of the core
                                traceVariable.stVariableName = axisLabel.Description;
                            }
                        }
                    }
                }
                // Every diagram gets a fixed 0..100 scale whatever the compatibility option, so
                // load values are never autoscaled.
                foreach (ITraceDiagram diagram in diagramCollection)
                {
                    // adjust the display settings of the diagrams to 0..100% -
                    IAxisSettings2 axisLabel = diagram.Appearance.YAxisDefault;
                    axisLabel.MaxVal = 100;
                    axisLabel.MinVal = 0;
                    axisLabel.Mode = EAxisScaleMode.Constant;
                }
            }
        }

        /// <summary>
        /// Search if a hidden device trace was already created
        /// </summary>
        /// <param name="iProjectHandle">Project handle</param>
        /// <param name="gdDevice">guid of the device object</param>
        /// <returns>guid of the hidden device trace or Guid.Empty if none exists</returns>
        private Guid FindHiddenDeviceTrace(int iProjectHandle, Guid gdDevice)
        {
            Guid gdDeviceTrace = Guid.Empty;
            List<IObject> devicesTraces = APEnvironment.ObjectMgrUtilities.GetAllObjects( 
                                                   iProjectHandle, typeof(TraceObject.ITraceObject), gdDevice);

            bool bFoundDeviceTrace = false;
            int i = 0;
            // Linear scan that stops at the first name match; returns Guid.Empty for an empty list
            // or no match.
            while (!bFoundDeviceTrace && (i < devicesTraces.Count))
            {
                bFoundDeviceTrace = (devicesTraces[i].MetaObject.Name == DEVICE_TRACE_NAME);
                if (bFoundDeviceTrace)
                {
                    gdDeviceTrace = devicesTraces[i].MetaObject.ObjectGuid;
                }
                else
                {
                    i += 1;
                }
            }

            return gdDeviceTrace;
        }
        
        #endregion // Private Methods

        #region ICoreLoadViewListener Members

        /// <summary>
        /// initializes the trace editor of the core load solution and sets the trace environment
        /// </summary>
        /// <param name="projectHandle"></param>
        /// <param name="objectGuid"></param>
        /// <returns></returns>
        public bool Initialize(int projectHandle, Guid objectGuid)
        {
            bool bSuccess = false;

            //
            //  Create or find the hidden device trace
            //
            IObjectFactory traceObjectfactory = APEnvironment.CreateDeviceTraceObjectFactory();
            IDeviceTraceObjectFactory dtFac = traceObjectfactory as IDeviceTraceObjectFactory;
            IMetaObjectStub deviceStub = APEnvironment.ObjectMgrUtilities.FindOwningObject(projectHandle, objectGuid, typeof(IDeviceObject));
            // With no owning device, or a factory that is not an IDeviceTraceObjectFactory, no
            // editor is created and Initialize returns false.
            if (null != deviceStub && null != dtFac)
            {
                _traceEditor = new TraceEditor();

                Guid gdDeviceTrace = FindHiddenDeviceTrace(deviceStub.ProjectHandle, deviceStub.ObjectGuid);
                if (Guid.Empty == gdDeviceTrace)
                {
                    // Only created when no hidden trace exists yet, so repeated calls reuse the
                    // same object.
                    IObject metaObj = dtFac.Create(EDeviceTraceCreationFlags.ECF_CoreLoad | EDeviceTraceCreationFlags.ECF_Hidden);
                    gdDeviceTrace = Guid.NewGuid();
                    // Skipped when OnlineUIMgr is null.
                    APEnvironment.OnlineUIMgr?.BeginAllowOnlineModification();
                    try
                    {
                        // The dirty flag is read before the object is added. If the project was clean
                        // before, adding the hidden trace must not leave it marked modified: it is
                        // reset through IProject3, or else the project is saved.
                        bool alreadyDirty = APEnvironment.Engine.Projects.PrimaryProject.Dirty;
                        APEnvironment.ObjectMgr.AddObject(deviceStub.ProjectHandle, deviceStub.ObjectGuid, gdDeviceTrace, metaObj, DEVICE_TRACE_NAME, -1);
                        traceObjectfactory.ObjectCreated(deviceStub.ProjectHandle, gdDeviceTrace);
                        if(!alreadyDirty && APEnvironment.Engine.Projects.PrimaryProject.Dirty)
                        {
                            if (APEnvironment.Engine.Projects.PrimaryProject is IProject3)
                            {
                                ((IProject3)APEnvironment.Engine.Projects.PrimaryProject).SetDirty(false);
                            }
                            else
                            {
                                APEnvironment.Engine.Projects.PrimaryProject.Save();
                            }
                        }
                    }
                    finally
                    {
                        APEnvironment.OnlineUIMgr?.EndAllowOnlineModification();
                    }
                }

                _traceEditor.SetObject(projectHandle, gdDeviceTrace);
                _traceEditor.Reload();                          // this resets the TraceEditor (new record if project is not yet saved in file system)
                
                // Attention, after _traceEditor.Reload() the Record object is invalid
                ITraceRecord6 traceRec = _traceEditor.LoadDeviceTrace("CpuCoreLoad");
                // If the device trace cannot be loaded, the editor is created but never embedded,
                // and false is returned.
                bSuccess = (traceRec != null);
                if (bSuccess)
                {
                    AdjustDisplaySettings(traceRec);

                    // Must follow AdjustDisplaySettings so the changed axes and names reach the
                    // editor before Start.
                    _traceEditor.ConfigChanged();   // new Record object contains changes
                    _traceEditor.ResetViewSettings();
                    _traceEditor.Start();

                    // disable unneccessary commands of the context menu
                    _traceEditor.HideCommand(ETraceEditorCommand.AddFCursor);
                    _traceEditor.HideCommand(ETraceEditorCommand.AddTrace);
                    _traceEditor.HideCommand(ETraceEditorCommand.RemoveTrace);
                    _traceEditor.HideCommand(ETraceEditorCommand.Configure);
                    _traceEditor.HideCommand(ETraceEditorCommand.AddDiagram);
                    _traceEditor.HideCommand(ETraceEditorCommand.RemovePlotter);
                    _traceEditor.HideCommand(ETraceEditorCommand.AddPlotter);
                    _traceEditor.HideCommand(ETraceEditorCommand.ConfigureDiagram);
                    _traceEditor.HideCommand(ETraceEditorCommand.AddTraceToDiagram);
                    _traceEditor.HideCommand(ETraceEditorCommand.RemoveAllSignals);
                    
                    _coreLoadModelListener.EmbedTraceEditor(_traceEditor);
                }
            }
            return bSuccess;
        }

        /// <summary>
        /// used by the trace editor to determine wether the context menu command for the specified trace editor command should be enabled
        /// </summary>
        /// <param name="eWhichCommand"></param>
        /// <returns></returns>
        public bool IsCommandVisible(ETraceEditorCommand eWhichCommand)
        {
            // Only the commands listed below are visible; every other command returns false.
            bool bVisibel = false;
            switch (eWhichCommand)
            {
                case ETraceEditorCommand.AssignTypes:
                case ETraceEditorCommand.Copy:                      // allows to print
                case ETraceEditorCommand.RemoveSignal:              // removes a signal from a plotter
                case ETraceEditorCommand.ZoomToSelectionHorizontal:
                case ETraceEditorCommand.ZoomToSelectionVertical:
                case ETraceEditorCommand.ZoomToSelectionAll:
                case ETraceEditorCommand.ToggleUnit:
                    bVisibel = true;
                break;
            }
            return bVisibel;
        }
        #endregion //  ICoreLoadViewListener Members
    }
}
