/*
 * Drives the trace configuration dialog for one trace record. It builds two tree-table models: one
 * for the record and its variables, and one for the presentation (time axis plus diagrams). It
 * tracks the node selection the view reports, and turns selections and user commands into changes
 * on a working record, plus enable and visible updates sent to the dialog's model listener. The
 * constructor attaches event handlers, and Initialize must run next: it binds the concrete
 * sub-controllers, builds both models and applies the edit action that opened the dialog. Add,
 * delete, cut, copy, paste, drag-and-drop and assignment all read the shared selection array, edit
 * the working record's variable list and diagrams, and then mirror each change in the tree-table
 * models. SaveChanges hands back the working record after loading or removing visualization
 * support when the generate flag changed.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Forms;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.Trace.Configuration.Appearance;
using PELTELOR.ElreVia.Trace.Configuration.Appearance.Axis;
using PELTELOR.ElreVia.Trace.Configuration.Common;
using PELTELOR.ElreVia.Trace.Configuration.Objects;
using PELTELOR.ElreVia.Trace.Configuration.Record;
using PELTELOR.ElreVia.Trace.Configuration.TableModel;
using PELTELOR.ElreVia.Trace.Configuration.Variable;
using PELTELOR.ElreVia.TraceObject;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.Trace.Configuration
{
    /// <summary>
    /// General control for TraceEditor.TraceRecord that has not-UI specific code of the
    /// TraceEditor sub-controls.
    /// </summary>
    internal sealed class TraceConfigDialogController : ITraceConfigDialogViewListener
    {
        #region Properties

        /// <summary>
        /// Is something selected ?
        /// </summary>
        private bool HasSelection
        {
            // True only for a non-null, non-empty selection array. Most commands test this before
            // touching SingleSelection, which indexes element 0 and would throw on an empty array.
            get
            {
                return null != _currSelection && 0 != _currSelection.Length;
            }
        }

        /// <summary>
        /// TraceNode kind of selection
        /// </summary> 
        private EKindOfNode SelectionKindOf
        {
            get
            {
                // Gives the kind shared by every selected node, or Undefined when nothing is
                // selected or kinds are mixed. For example, two variable nodes give Variable,
                // while a variable node plus a diagram node give Undefined.
                if (!HasSelection)
                {
                    return EKindOfNode.Undefined;
                }

                // The dictionary acts as a set of the distinct node kinds in the selection; its
                // values are never read, only its key count.
                Dictionary<EKindOfNode, object> htTypes = new Dictionary<EKindOfNode, object>();
                foreach (ITraceNode node in _currSelection)
                {
                    htTypes[node.WhichNode] = null;
                }

                if (1 < htTypes.Count)
                {
                    return EKindOfNode.Undefined;
                }

                // This loop returns on its first pass, so it yields the kind of element 0. After
                // the count check that kind equals the kind of every other element.
                foreach (ITraceNode node in _currSelection)
                {
                    return node.WhichNode;
                }

                return EKindOfNode.Undefined;
            }
        }

        /// <summary>
        /// SingleSelection
        /// </summary>
        private ITraceNode SingleSelection
        {
            get
            {
                // Element 0 of the selection, or null when no array is set. With a multi-selection
                // this is only the first node, so callers that act on one node check the kind or
                // the row count first.
                return _currSelection?[0];
            }
            set
            {
                // Setting replaces the whole selection with a new one-element array and leaves the
                // previous array object unchanged. Paste and EndDragDrop rely on this: they keep
                // the old array and assign it back afterwards.
                _currSelection = new ITraceNode[1];
                _currSelection[0] = value;
            }
        }

        /// <summary>
        /// Selection
        /// </summary>
        private ITraceNode[] Selection
        {
            get
            {
                return _currSelection;
            }
            set
            {
                // Stores the caller's array reference as it is; no copy is made.
                _currSelection = value;
            }
        }

        /// <summary>
        /// SelectedVariables
        /// </summary>
        private VariableNode[] SelectedVariables
        {
            get
            {
                ITraceNode[] nodes = Selection;
                // The result has the same length and order as the selection. Any node that is not
                // a VariableNode becomes a null entry, so callers first check that the selection
                // kind is Variable, or test each entry as SetEnabled does.
                VariableNode[] variableNodes = new VariableNode[nodes.Length];
                for (int i = 0; i < nodes.Length; i++)
                {
                    variableNodes[i] = nodes[i] as VariableNode;
                }

                return variableNodes;
            }
        }

        /// <summary>
        /// ClipboardData
        /// </summary>
        private TraceClipboardData ClipboardData
        {
            get
            {
                TraceClipboardData clipboardData = null;
                // Reads the clipboard's "TraceNode" entry as a byte array and deserializes it with
                // the binary archive reader. The result is null when the clipboard has no data
                // object, no such entry, or a loaded object that is not TraceClipboardData. Each
                // read builds new objects, so two reads give distinct node instances.
                IDataObject dataObject = Clipboard.GetDataObject();
                byte[] byteArr = null;
                if (null != dataObject)
                {
                    byteArr = dataObject.GetData("TraceNode") as byte[];
                }

                if (null != byteArr)
                {
                    MemoryStream memoryStream = new MemoryStream(byteArr);
                    IArchiveReader reader = APEnvironment.CreateBinaryArchiveReader();
                    reader.Initialize(memoryStream);

                    clipboardData = reader.Load() as TraceClipboardData;
                }

                return clipboardData;
            }
        }

        /// <summary>
        /// ClipboardData kind of
        /// </summary>
        private EKindOfNode ClipboardDataKindOf
        {
            get
            {
                // Undefined when the clipboard holds no trace data. Paste uses this to choose its
                // branch, and the popup-menu check uses it to enable the paste entry.
                EKindOfNode eKind = EKindOfNode.Undefined;
                TraceClipboardData clipboardData = ClipboardData;
                if (null != clipboardData)
                {
                    eKind = clipboardData.KindOf;
                }


                return eKind;
            }
        }
        #endregion

        #region Fields

        /// <summary>
        /// Receives every selection report, enable and visible flag, table model and assignable
        /// list produced here; all feedback to the view goes through it.
        /// </summary>
        private readonly ITraceConfigDialogModelListener _traceConfigDialogModelListener;
        /// <summary>
        /// Read only by SaveChanges, to compare the visualization-code flag with the working
        /// record.
        /// </summary>
        private readonly ITraceRecord6 _traceRecordOriginal;
        /// <summary>
        /// Every edit in this controller goes to this record, and both tree-table models are built
        /// from its variable list and diagrams.
        /// </summary>
        private readonly ITraceRecord6 _traceRecordWorkingCopy;
        private RecordSetTreeTableModel _recordSetTreeTableModel;
        private TracePresentationTreeTableModel _tracePresentationTreeTableModel;
        /// <summary>
        /// Seeded from the working record's diagrams in Initialize, then asked for a name for each
        /// new or pasted diagram that allows renaming.
        /// </summary>
        private readonly DiagramUniqueIdGenerator _diagramUniqueIdGenerator;

        /// <summary>
        /// These five fields are null until Initialize casts the listener interfaces it receives to
        /// these concrete controller types.
        /// </summary>
        private RecordSettingsControlController _recordSettingsControlController;
        private VariableSettingsControlController _variableSettingsControlController;
        private AppearanceSettingsControlController _appearanceSettingsControlController;
        private AxisSettingsControlController _timeAxisSettingsControlController;
        private AxisSettingsControlController _yAxisSettingsControlController;

        private readonly ITraceEditor _traceEditor;
        /// <summary>
        /// Decides what Initialize does once the models exist. It also limits the deferred error
        /// selection in TraceNodesSelected to the add-variable action.
        /// </summary>
        private readonly EditAction _editAction;

        /// <summary>
        /// The selection shared by all commands. It is replaced on each selection change and by the
        /// SingleSelection setter.
        /// </summary>
        private ITraceNode[] _currSelection;
        /// <summary>
        /// The row count the view reported with the last selection; it tells single from
        /// multi-selection. It is kept as passed and is not derived from the array length.
        /// </summary>
        private int _iSelectedNodesCount;
        /// <summary>
        /// Together with the three fields below, this holds the node and text position saved by the
        /// public Select. TraceNodesSelected uses them to reapply the error selection when that
        /// node arrives as a single selection, and then clears the node.
        /// </summary>
        private ITraceNode _selectedNode;
        private InputPosition _inputPosition;
        private short _sOffset;
        private int _nLength;

        #endregion

        #region c'tor for TraceEditor.TraceRecord

        /// <summary>
        /// Initializes a new instance of the <see cref="TraceConfigDialogController"/> class for
        /// TraceEditor->TraceRecord.
        /// </summary>
        /// <param name="traceConfigDialogModelListener">The trace config dialog model listener.</param>
        /// <param name="variableSettingsControlViewListener">The variable settings control view listener.</param>
        /// <param name="traceRecordOriginal">The trace record original.</param>
        /// <param name="traceEditor">The trace editor.</param>
        /// <param name="editAction">The edit action.</param>
        internal TraceConfigDialogController(
            ITraceConfigDialogModelListener traceConfigDialogModelListener,
            IVariableSettingsControlViewListener variableSettingsControlViewListener,
            IAxisSettingsControlViewListener timeAxisSettingsControlController,
            IAxisSettingsControlViewListener yAxisSettingsControlController,
            ITraceRecord6 traceRecordOriginal,
            ITraceEditor traceEditor,
            EditAction editAction)
        {
            // Handlers are attached here to the listener interfaces passed to the constructor. The
            // concrete controllers are stored only later in Initialize, and OnPreviewRequired
            // compares the sender against those stored fields.
            _traceConfigDialogModelListener = traceConfigDialogModelListener;
            variableSettingsControlViewListener.ConfigChanged += OnVariableConfigChanged;
            timeAxisSettingsControlController.PreviewRequired += OnPreviewRequired;
            yAxisSettingsControlController.PreviewRequired += OnPreviewRequired;
            // The original field keeps a clone of the record as it was passed in, so SaveChanges
            // sees what the dialog changed; the working-copy field is the caller's record itself.
            _traceRecordOriginal = (ITraceRecord6)traceRecordOriginal.Clone();
            // Used to query the selected signal, the active diagram index and whether the trace
            // runs on a device; a device trace keeps most editing commands off.
            _traceEditor = traceEditor;
            _editAction = editAction;
            _traceRecordWorkingCopy = traceRecordOriginal;
            // Holds no diagram names until Initialize seeds it.
            _diagramUniqueIdGenerator = new DiagramUniqueIdGenerator();
        }

        #endregion

        #region public Interface


        #region Internal

        /// <summary>
        /// Initializes this controller.
        /// </summary>
        /// <param name="recordSettingsControlViewListener">The record settings control view listener.</param>
        /// <param name="variableSettingsControlViewListener">The variable settings control view listener.</param>
        /// <param name="appearanceSettingsControlController">The appearance settings control listener</param>
        /// <param name="diagram">The diagram</param>
        public void Initialize(
            IRecordSettingsControlViewListener recordSettingsControlViewListener,
            IVariableSettingsControlViewListener variableSettingsControlViewListener,
            IAppearanceSettingsControlViewListener appearanceSettingsControlController,
            IAxisSettingsControlViewListener timeAxisSettingsControlController,
            IAxisSettingsControlViewListener yAxisSettingsControlController,
            ITraceDiagram diagram)
        {
            // Each cast gives null when the listener is not the concrete controller type. Only a
            // debug assertion reports that; the fields are used without further null checks
            // afterwards.
            _recordSettingsControlController = recordSettingsControlViewListener as RecordSettingsControlController;
            // if false initialization fails of recordSettingsControlViewListener does not have a corresponding model
            Debug.Assert(
                null != _recordSettingsControlController,
                "TraceConfigDialogController: Initialize needs RecordSettingsControlController instance");

            _variableSettingsControlController = variableSettingsControlViewListener as VariableSettingsControlController;
            // if false initialization fails of variableSettingsControlViewListener does not have a corresponding model
            Debug.Assert(
                null != _variableSettingsControlController,
                "TraceConfigDialogController: Initialize needs VariableSettingsControlController instance");

            _appearanceSettingsControlController = appearanceSettingsControlController as AppearanceSettingsControlController;
            // if false initialization fails the appearanceSettingsControlController does not have a corresponding model
            Debug.Assert(
                null != _appearanceSettingsControlController,
                "TraceConfigDialogController: Initialize needs AppearanceSettingsControlController instance");

            _timeAxisSettingsControlController = timeAxisSettingsControlController as AxisSettingsControlController;
            // if false initialization fails the timeAxisSettingsControlController does not have a corresponding model
            Debug.Assert(
                null != _timeAxisSettingsControlController,
                "TraceConfigDialogController: Initialize needs AxisSettingsControlController instance");

            _yAxisSettingsControlController = yAxisSettingsControlController as AxisSettingsControlController;
            // if false initialization fails the yAxisSettingsControlController does not have a corresponding model
            Debug.Assert(
                null != _yAxisSettingsControlController,
                "TraceConfigDialogController: Initialize needs AxisSettingsControlController instance");

            // Binds the record settings control to the working record.
            _recordSettingsControlController.Initialize(_traceRecordWorkingCopy);

            // The record model is built first. It ends by selecting the record node, which runs
            // TraceNodesSelected, so the sub-controllers must already be bound above. The
            // presentation model follows, and it is needed by the edit-action branches below.
            CreateTableModel();
            CreateTableModelPresentation();
            // Seeded before the switch, because the AddVariableAndDiagram case calls AddDiagram,
            // which asks the generator for a name.
            _diagramUniqueIdGenerator.Initialize(_traceRecordWorkingCopy.Diagrams);

            ITraceNode nodeToSelect = null;
            // Picks the initial content and selection for the action that opened the dialog. The
            // two add actions create nodes and select them directly; the other branches only look
            // up a node to select.
            switch (_editAction)
            {
                case EditAction.AddVariableAndDiagram:
                {
                    // Creates a diagram first, then adds a new variable to the record and to that
                    // diagram. The new variable becomes the selection.
                    ITraceDiagram traceDiagram = AddDiagram(null);
                    AddVariable((VariableNode)null, traceDiagram);
                    break;
                }
                case EditAction.AddVariable:
                {
                    // Adds a new variable to the record and to the diagram passed to Initialize,
                    // using the record or variable selection left by CreateTableModel as the
                    // insertion point.
                    AddVariable((VariableNode) null, diagram);
                    break;
                }
                case EditAction.EditAppearance:
                {
                    // Selects the diagram that shows the editor's selected signal. When no signal
                    // is selected, it selects the Y axis of the active diagram instead.
                    TraceSignal signal = _traceEditor.GetSelectedSignal();
                    if (null == signal)
                    {
                        nodeToSelect = TrySelectYAxisNode();
                    }
                    else
                    {
                        DiagramNode diagramNode = _tracePresentationTreeTableModel.SelectDiagram(signal.guid);
                        if (null != diagramNode)
                        {
                            SingleTraceNodeSelected(EditorPosition.Diagrams, diagramNode);
                            nodeToSelect = diagramNode;
                        }
                    }

                    break;
                }
                case EditAction.EditYAxisConfiguration:
                {
                    nodeToSelect = TrySelectYAxisNode();
                    break;
                }
                default:
                {
                    // For any other action, the record-tree variable matching the editor's
                    // selected signal becomes the node to select, if one exists.
                    TraceSignal signal = _traceEditor.GetSelectedSignal();
                    if (null != signal)
                    {
                        nodeToSelect = _recordSetTreeTableModel.SelectVariable(signal.guid);
                    }

                    break;
                }
            }

            // Only the appearance, Y-axis and default branches set this node; the add branches
            // have already selected the new variable themselves.
            if (null != nodeToSelect)
            {
                // Select VariableNode in the Trace.Editor (Only there "SelectVariable does select and show" )
                // Invoking needed, because otherwise selection gets reset afterwards.  
                APEnvironment.Engine.InvokeInPrimaryThread(new TraceNodeSelectDelegate(SelectTraceNode),
                    new object[] { nodeToSelect }, true);
            }
        }

        /// <summary>
        /// Saves the changes the trace record.
        /// </summary>
        /// <returns>The changed trace record</returns>
        public ITraceRecord6 SaveChanges()
        {
            // Acts only when the visualization-code flag differs from the clone taken in the
            // constructor. Turning the flag on loads the needed libraries, and turning it off
            // removes the language model. The returned record is the same instance the caller
            // passed to the constructor.
            if (_traceRecordWorkingCopy.bGenerateVisuCode != _traceRecordOriginal.bGenerateVisuCode)
            {
                if (_traceRecordWorkingCopy.bGenerateVisuCode)
                {
                    _recordSettingsControlController.LoadNeededLibraries();
                }
                else
                {
                    _recordSettingsControlController.RemoveLanguageModel();
                }
            }

            return _traceRecordWorkingCopy;
        }

        /// <summary>
        /// Selected TraceNodes
        /// </summary>
        /// <param name="eInWhichControl">Selection for which control</param>
        /// <param name="selectedNodes">Selected TraceNodes</param>
        /// <param name="iSelectedNodesCount">selected entries in treetable of trace package</param>
        [SuppressMessage("Critical Code Smell", "S3776:Cognitive Complexity of methods should not be too high", Justification = "Will be fixed with TRACE-213")]
        public void TraceNodesSelected(EditorPosition eInWhichControl, ITraceNode[] selectedNodes, int iSelectedNodesCount)
        {
            // Stores the selection and row count before anything else, because SelectionKindOf,
            // SingleSelection and the sub-controllers read them. Only then is the selection
            // reported to the view.
            Selection = selectedNodes;
            _iSelectedNodesCount = iSelectedNodesCount;
            _traceConfigDialogModelListener.TraceNodesSelected(eInWhichControl, selectedNodes, SelectionKindOf);

            // All command flags start off. A device trace keeps the add and delete flags off in
            // every branch, while settings controls can still be enabled.
            bool bAddExistingVariableEnabled = false;
            bool bAddOrDeleteVariableEnabled = false;
            // Add-diagram starts visible only for an empty selection in the diagrams tree; the
            // Diagram branch below may set it again.
            bool bAddOrDeleteDiagramEnabled = iSelectedNodesCount == 0 && eInWhichControl == EditorPosition.Diagrams;
            bool bDeleteDiagramEnabled = false;
            bool bControlEnabled = false;
            bool bAddVariableEnabled = false;
            bool bDeleteEnabled = false;

            bool bIsDeviceTrace = _traceEditor.IsDeviceTrace();

            if (HasSelection)
            {
                if (EKindOfNode.Variable == SelectionKindOf)
                {
                    // Record-level actions apply only when the first selected variable sits
                    // directly under the record node. A variable under a diagram's shown-variables
                    // node leaves them off.
                    bool isRecord = EKindOfNode.Record == (SingleSelection.Parent as ITraceNode).WhichNode;
                    bAddVariableEnabled = !bIsDeviceTrace && isRecord;
                    bDeleteEnabled = !bIsDeviceTrace && isRecord;
                    bAddOrDeleteVariableEnabled = !bIsDeviceTrace && isRecord;
                    bAddExistingVariableEnabled = !bIsDeviceTrace && isRecord;

                    // Loads the variable settings control with every selected variable, and offers
                    // for assignment only the diagrams that show none of them.
                    VariableNode[] variableNodes = SelectedVariables;
                    _variableSettingsControlController.Initialize(variableNodes, false);
                    _traceConfigDialogModelListener.SetAssignableDiagrams(
                        DetermineAssignableDiagrams(variableNodes));
                    // Replays a pending error selection saved by the public Select. This happens
                    // only when this single selected row is the saved node and the dialog was
                    // opened to add a variable. The replay is invoked on the primary thread, and
                    // the saved node is cleared so it runs once.
                    if ((1 == _iSelectedNodesCount)
                        && ((object)variableNodes[0] == (object)_selectedNode)
                        && _editAction == EditAction.AddVariable)
                    {
                        APEnvironment.Engine.InvokeInPrimaryThread(new SelectDelegate(Select), new object[] { _selectedNode, _inputPosition, _sOffset, _nLength }, true);
                        _selectedNode = null;
                    }

                    // Sends the enabled state of each selected variable to the view, in selection
                    // order.
                    foreach (VariableNode variableNode in variableNodes)
                    {
                        _traceConfigDialogModelListener.TraceVariableSelected(
                            Common.Utils.IsEnabled(variableNode.Variable));
                    }
                }
                else
                {
                    // A single non-variable row configures the matching settings control. Several
                    // rows of mixed or non-variable kinds only make adding a variable available.
                    if ( 1 == iSelectedNodesCount )
                    {
                        switch ( SelectionKindOf )
                        {
                            case EKindOfNode.Record:
                                bAddVariableEnabled = !bIsDeviceTrace;
                                bAddOrDeleteVariableEnabled = !bIsDeviceTrace;
                                break;
                            case EKindOfNode.Diagram:
                                {
                                    // A diagram row loads the appearance settings for that
                                    // diagram. Reset appearance is enabled even for a device
                                    // trace, but delete and add-diagram are not.
                                    DiagramNode diagramNode = SingleSelection as DiagramNode;
                                    if (null != diagramNode)
                                    {
                                        _appearanceSettingsControlController.Initialize(_traceRecordWorkingCopy,
                                            diagramNode.Diagram);
                                        bDeleteDiagramEnabled = !bIsDeviceTrace;
                                        bAddOrDeleteDiagramEnabled = !bIsDeviceTrace;
                                        bControlEnabled = true;
                                    }

                                    break;
                                }
                            case EKindOfNode.TimeAxis:
                                // The time axis belongs to the whole record, so its settings are
                                // loaded from the working record and not from a diagram.
                                _timeAxisSettingsControlController.Initialize(_traceRecordWorkingCopy.TimeAxis, EAxis.TimeAxis, _traceRecordWorkingCopy);
                                bControlEnabled = true;
                                break;
                            case EKindOfNode.YAxis:
                                {
                                    // A Y-axis node sits under its diagram node; the diagram's
                                    // default Y axis is the one edited.
                                    DiagramNode diagramNode = SingleSelection.Parent as DiagramNode;
                                    if (null != diagramNode)
                                    {
                                        _yAxisSettingsControlController.Initialize(diagramNode.Diagram.Appearance.YAxisDefault, EAxis.YCommon, _traceRecordWorkingCopy);
                                        bControlEnabled = true;
                                    }

                                    break;

                                }
                            case EKindOfNode.ShownVariables:
                                {
                                    // Refreshes the list of record variables that this diagram
                                    // does not show yet.
                                    DiagramNode diagramNode = SingleSelection.Parent as DiagramNode;
                                    if (null != diagramNode)
                                    {
                                        _traceConfigDialogModelListener.SetAssignableVariables(
                                            DetermineAssignableVariables(diagramNode.Diagram));
                                    }

                                    break;
                                }
                        }
                    }
                    else
                    {
                        // For a multi-row selection, add-variable is enabled, but it is shown only
                        // when the record tree raised the selection.
                        bAddVariableEnabled = !bIsDeviceTrace;
                        bAddOrDeleteVariableEnabled = EditorPosition.TraceRecord == eInWhichControl && !bIsDeviceTrace;
                    }
                }
            }

            // Reset appearance follows bControlEnabled. The DeleteVariable entry's visibility
            // takes bAddExistingVariableEnabled, which the Variable branch sets together with the
            // other record-variable flags.
            _traceConfigDialogModelListener.SetEnabled(EditorPosition.AddVariable, bAddVariableEnabled);
            _traceConfigDialogModelListener.SetEnabled(EditorPosition.Delete, bDeleteEnabled);
            _traceConfigDialogModelListener.SetEnabled(EditorPosition.ResetAppearance, bControlEnabled);
            _traceConfigDialogModelListener.SetVisible(EditorPosition.AddVariable, bAddOrDeleteVariableEnabled);
            _traceConfigDialogModelListener.SetVisible(EditorPosition.DeleteVariable, bAddExistingVariableEnabled);
            _traceConfigDialogModelListener.SetVisible(EditorPosition.AddDiagram, bAddOrDeleteDiagramEnabled);
            _traceConfigDialogModelListener.SetVisible(EditorPosition.DeleteDiagram, bDeleteDiagramEnabled);

            // With no selection, the popup-menu flags for the reporting control are recomputed as
            // well.
            if (false == HasSelection)
            {
                EnablePopupMenuEntries(eInWhichControl);
            }
        }

        /// <summary>
        /// Adds a cloned variable or a new variable to the record if no variable is selected. Otherwise adds a cloned variable or a new variable.
        /// In case of presentation table model also adds the variable to the currently selected diagram.
        /// </summary>
        /// <param name="copiedVariableNode"></param>
        /// <param name="diagram"></param>
        public void AddVariable(VariableNode copiedVariableNode, ITraceDiagram diagram = null)
        {
            // The parent defaults to the record root. A selected record node is used as the parent
            // directly. A selected variable supplies its own index under its parent as the
            // insertion index; for example, selecting the third record variable passes index 2.
            // Every other case passes -1.
            RecordNode parentNode = null;
            int iIndex = -1;

            if (HasSelection)
            {
                if (EKindOfNode.Record == SelectionKindOf)
                {
                    parentNode = SingleSelection as RecordNode;
                }
                else if (EKindOfNode.Variable == SelectionKindOf)
                {
                    iIndex = SingleSelection.Parent.GetIndex(SingleSelection);
                    parentNode = SingleSelection.Parent as RecordNode;
                }
            }

            // Also covers a selected variable whose parent is not a RecordNode, such as one under
            // a diagram; the root record node then takes the new variable at that index.
            if (null == parentNode)
            {
                parentNode = _recordSetTreeTableModel.RecordNode;
            }

            // The public path always adds the variable to the presentation model as well, in the
            // given diagram.
            AddVariable(copiedVariableNode, parentNode, iIndex, true, diagram);
        }

        public void AddNewVariable()
        {
	        try
	        {
            // Works only when the first selected node is a shown-variables node. The diagram
            // configuration is ensured, a new variable is added to the record without a
            // presentation entry, and that variable is then added to the diagram as an existing
            // variable.
            if (HasSelection)
            {
                if (SingleSelection is ShownVariablesNode shownVariablesNode)
                {
                    _tracePresentationTreeTableModel.AssureDiagramConfiguration(_traceRecordWorkingCopy);

                    RecordNode recordNodeParentNode = _recordSetTreeTableModel.RecordNode;

                    ITraceVariable newTraceVariable = 
                        AddVariable(null, recordNodeParentNode, -1, false);

                    if (null != newTraceVariable)
                    {
                        // Restores the shown-variables selection. The private AddVariable has
                        // selected the new record variable, and AddExistingVariable reads
                        // SingleSelection.
                        SingleSelection = shownVariablesNode;
                        AddExistingVariable(newTraceVariable);

                        _traceConfigDialogModelListener.SetVisible(EditorPosition.AddVariable, false);
                        _traceConfigDialogModelListener.SetVisible(EditorPosition.DeleteVariable, false);
                    }
                }
            }
	        }
	        catch (CancelledByUserException)
	        {
		        // A user cancellation anywhere in the add stops it with an error message; steps
		        // already done stay applied.
		        HandleStorageFormatUpgradeCancelled();
	        }
        }


        /// <summary>
        /// Delete selected node(s).
        /// </summary>  
        public void Delete()
        {
            if (HasSelection)
            {
                // Only homogeneous variable or diagram selections are deleted. Deleting a diagram
                // here moves variables that only it showed into the first remaining diagram; Cut
                // does not do this.
                switch (SelectionKindOf)
                {
                    case EKindOfNode.Variable: 
						DeleteVariable();
                        break;
                    case EKindOfNode.Diagram:
                        DeleteDiagram(true);
                        break;
                     default:
                        break;
                }
            }
        }

        /// <summary>
        /// Figures out what entries of the popup menu should be enabled and disabled, sends the
        /// result to the control having focus, on mouse right click.
        /// </summary>
        /// <param name="eControlHavingFocus">The e control having focus.</param>
        public void EnablePopupMenuEntries(EditorPosition eControlHavingFocus)
        {
            // For a device trace every entry stays off. Otherwise CheckEnablePopupMenuEntries
            // computes all flags for the focused control, and they are then sent to the view.
            bool bAddVariableVisible = false;
            bool bAddNewVariableVisible = false;
            bool bAddExistingVariableVisible = false;
            bool bAddExistingVariableEnabled = false;
            bool bAssignToDiagramVisible = false;
            bool bAssignToDiagramEnabled = false;
            bool bAddDiagramVisible = false;
            bool bCutEnabled = false;
            bool bCopyEnabled = false;
            bool bPasteEnabled = false;
            bool bDeleteEnabled = false;
            bool bEnable = false;

            if (!_traceEditor.IsDeviceTrace())
            {
                CheckEnablePopupMenuEntries(
                    eControlHavingFocus,
                    out bAddVariableVisible,
                    out bAddNewVariableVisible,
                    out bAddExistingVariableVisible,
                    out bAddExistingVariableEnabled,
                    out bAssignToDiagramVisible,
                    out bAssignToDiagramEnabled,
                    out bAddDiagramVisible,
                    out bCutEnabled,
                    out bCopyEnabled,
                    out bPasteEnabled,
                    out bDeleteEnabled,
                    out bEnable);
            }

            _traceConfigDialogModelListener.SetEnabled(EditorPosition.Cut, bCutEnabled);
            _traceConfigDialogModelListener.SetEnabled(EditorPosition.Copy, bCopyEnabled);
            _traceConfigDialogModelListener.SetEnabled(EditorPosition.Paste, bPasteEnabled);
            _traceConfigDialogModelListener.SetEnabled(EditorPosition.Delete, bDeleteEnabled);
            _traceConfigDialogModelListener.SetEnabled(EditorPosition.AssignToDiagram, bAssignToDiagramEnabled);
            _traceConfigDialogModelListener.SetEnabled(EditorPosition.AddExistingVariable, bAddExistingVariableEnabled);
            _traceConfigDialogModelListener.SetEnabled(EditorPosition.Enable, bEnable);
            _traceConfigDialogModelListener.SetVisible(EditorPosition.AddVariable, bAddVariableVisible);
            _traceConfigDialogModelListener.SetVisible(EditorPosition.AddNewVariable, bAddNewVariableVisible);
            _traceConfigDialogModelListener.SetVisible(EditorPosition.AddExistingVariable, bAddExistingVariableVisible);
            _traceConfigDialogModelListener.SetVisible(EditorPosition.AssignToDiagram, bAssignToDiagramVisible);
            _traceConfigDialogModelListener.SetVisible(EditorPosition.AddDiagram, bAddDiagramVisible);
            // Add-variable and add-diagram are enabled exactly when they are visible.
            _traceConfigDialogModelListener.SetEnabled(EditorPosition.AddVariable, bAddVariableVisible);
            _traceConfigDialogModelListener.SetEnabled(EditorPosition.AddDiagram, bAddDiagramVisible);
        }

        /// <summary>
        /// Copies selected node(s) and deletes them.
        /// </summary>  
        public void Cut()
        {
            if (HasSelection)
            {
                // Deletes only after Copy reports success. A cut diagram is removed without moving
                // its orphaned variables to another diagram.
                if (Copy())
                {
                    switch (SelectionKindOf)
                    {
                        case EKindOfNode.Variable:
                            DeleteVariable();
                            break;
                        case EKindOfNode.Diagram:
                            DeleteDiagram(false);
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Copies selected node(s).
        /// </summary>  
        /// <returns>True if nodes copied to clipboard, false otherwise</returns>
        public bool Copy()
        {
            bool bCopied = false;
	        try
	        {
            if (HasSelection)
            {
                VariableNode[] variableNodes;
                switch (SelectionKindOf)
                {
                    case EKindOfNode.Variable:
                    {
                        // Serializes the selected variable nodes to the clipboard as one data
                        // item.
                        variableNodes = SelectedVariables;
                        CopyToClipboard(new TraceClipboardData(variableNodes));
                        bCopied = true;
                        break;
                    }
                    case EKindOfNode.Diagram:
	                    {
		                    DiagramNode diagramNode = SingleSelection as DiagramNode;
		                    // Ensures the diagram configuration first, then stores a duplicate of
		                    // the diagram made against the working record.
		                    _tracePresentationTreeTableModel.AssureDiagramConfiguration(_traceRecordWorkingCopy);
		                    CopyToClipboard(new TraceClipboardData(diagramNode.Duplicate(_traceRecordWorkingCopy)));
		                    bCopied = true;

		                    break;
	                    }
                }
            }
	        }
	        catch (CancelledByUserException)
	        {
		        HandleStorageFormatUpgradeCancelled();
	        }

            // False when the selection kind has no copy path or the user cancelled; Cut relies on
            // this to skip deleting.
            return bCopied;
        }

        /// <summary>
        /// Pastes nodes from the clipboard either unter selected node or on same level.
        /// </summary>  
        public void Paste()
        {
	        try
	        {
            // The clipboard is read twice: here for the nodes and again below for their kind. Each
            // read deserializes the same stored data.
            ITraceNode[] traceNodes = GetFromClipboard();
            switch (ClipboardDataKindOf)
            {
                case EKindOfNode.Variable:
                {
                    if (HasSelection)
                    {
                        // The first pass saves the selection array, and later passes restore it,
                        // because each AddVariable replaces the selection with the new variable.
                        // For example, pasting two variables onto the record node adds both at the
                        // end under the record; otherwise the second one would be inserted at the
                        // first one's index.
                        ITraceNode[] dummySelection = null;
                        foreach (VariableNode node in traceNodes)
                        {
                            if (null == dummySelection)
                            {
                                dummySelection = Selection;
                            }
                            else
                            {
                                Selection = dummySelection;
                            }

                            // Under a record selection, variables are added to the record. Under a
                            // shown-variables selection, they go into that diagram. Other
                            // selection kinds ignore the pasted nodes.
                            switch (SelectionKindOf)
                            {
                                case EKindOfNode.Record:
                                {
                                    AddVariable(node);
                                    break;
                                }
                                case EKindOfNode.ShownVariables:
                                {
                                    _tracePresentationTreeTableModel.AssureDiagramConfiguration(
                                        _traceRecordWorkingCopy);
                                    ITraceVariableList traceVariableListWorkingCopy =
                                        _traceRecordWorkingCopy.VariableList;
                                    ITraceVariable traceVariable = node.Variable;
                                    // Linear search by guid, so that pasting into a diagram reuses
                                    // a variable already in the record instead of adding a
                                    // duplicate.
                                    int i = 0;
                                    bool bFound = false;
                                    while (!bFound && i < traceVariableListWorkingCopy.Count)
                                    {
                                        bFound = (traceVariableListWorkingCopy[i].guid == traceVariable.guid);
                                        if (!bFound)
                                        {
                                            i++;
                                        }
                                    }

                                    // Saved before AddVariable runs, because AddVariable changes
                                    // the selection.
                                    ShownVariablesNode savedHomeNodeShownVariableNode 
                                        = SingleSelection as ShownVariablesNode;
                                    if (!bFound)
                                    {
                                        // A variable not yet in the record is first attached to
                                        // the record model and added there without a presentation
                                        // entry. The variable AddVariable returns is the one the
                                        // diagram then receives.
                                        RecordNode recordNodeParentNode = _recordSetTreeTableModel.RecordNode;
                                        node.OwningModel = _recordSetTreeTableModel;
                                        node.Parent = recordNodeParentNode;

                                        traceVariable =
                                            AddVariable(node, recordNodeParentNode, -1, false);
                                    }

                                    SingleSelection = savedHomeNodeShownVariableNode;
                                    AddExistingVariable(traceVariable);
                                    // Replaces the presentation model with a new one built from
                                    // the working record and sends it to the view.
                                    CreateTableModelPresentation();

                                    break;
                                }
                            }
                        }
                    }

                    break;
                }
                case EKindOfNode.Diagram:
                {
                    // Only the first node of diagram data is pasted.
                    AddDiagram((DiagramNode)traceNodes[0]);
                    break;
                }
            }
	        }
	        catch (CancelledByUserException)
	        {
		        HandleStorageFormatUpgradeCancelled();
	        }
        }

        /// <summary>
        /// Raise KeyDown event for TreeTableView.
        /// </summary>
        /// <param name="eForWhichControl">For which control</param>
        /// <param name="keyCode">Key code</param>
        /// <param name="bControlPressed">Ctrl pressed key</param>
        public void TreeTableViewKeyDown(EditorPosition eForWhichControl, Keys keyCode, bool bControlPressed)
        {
            // find out, what will be enabled in the next step
            bool bAddVariableVisible = false;
            bool bAddNewVariableVisible = false;
            bool bAddExistingVariableVisible = false;
            bool bAddExistingVariableEnabled = false;
            bool bAssignToDiagramVisible = false;
            bool bAssignToDiagramEnabled = false;
            bool bAddDiagramVisible = false;
            bool bCutEnabled = false;
            bool bCopyEnabled = false;
            bool bPasteEnabled = false;
            bool bDeleteEnabled = false;
            bool bEnable = false;

            if (!_traceEditor.IsDeviceTrace())
            {
                CheckEnablePopupMenuEntries(
                    eForWhichControl,
                    out bAddVariableVisible,
                    out bAddNewVariableVisible,
                    out bAddExistingVariableVisible,
                    out bAddExistingVariableEnabled,
                    out bAssignToDiagramVisible,
                    out bAssignToDiagramEnabled,
                    out bAddDiagramVisible,
                    out bCutEnabled,
                    out bCopyEnabled,
                    out bPasteEnabled,
                    out bDeleteEnabled,
                    out bEnable);
            }

            // Ctrl+C, Ctrl+V and Ctrl+X run their command only when the popup-menu check would
            // enable it; Delete needs no Ctrl. For a device trace every flag stays off, so no
            // shortcut acts.
            switch (keyCode)
            {
                case Keys.C:
                {
                    if (bControlPressed && bCopyEnabled)
                    {
                        Copy();
                    }

                    break;
                }
                case Keys.V:
                {
                    if (bControlPressed && bPasteEnabled)
                    {
                        Paste();
                    }

                    break;
                }
                case Keys.X:
                {
                    if (bControlPressed && bCutEnabled)
                    {
                        Cut();
                    }

                    break;
                }
                case Keys.Delete:
                {
                    if (bDeleteEnabled)
                    {
                        Delete();
                    }

                    break;
                }
            }
        }

        /// <summary>
        /// Returns URL of relevant online help page.
        /// </summary>
        public string GetOnlineHelpUrl()
        {
            string url = null;
            // Null for no selection, for mixed kinds, and for kinds with no page, such as axes or
            // shown variables.
            if ( HasSelection )
            {
                switch ( SelectionKindOf )
                {
                    case EKindOfNode.Variable:
                        url = "elrevia.chm::/_cds_dlg_trace_configuration.htm";
                        break;
                    case EKindOfNode.Record:
                        url = "elrevia.chm::/_cds_dlg_trace_configuration.htm";
                        break;
                    case EKindOfNode.Diagram:
                        url = "elrevia.chm::/_cds_dlg_trace_display_settings.htm";
                        break;
                }
            }

            return url;
        }

        /// <summary>
        /// Gets the modified trace package
        /// </summary>
        /// <returns>TracePackage or null, if nothing changed</returns>
        public ITraceRecord6 GetModifiedPackage()
        {
            // Always returns the working record, even when nothing changed.
            return _traceRecordWorkingCopy;
        }

        /// <summary>
        /// Selects the node with the given list index in the variables.
        /// The table view is shown and the block is selected and the corresponding
        /// table row is shown.
        /// </summary>
        /// <param name="nListEntry">List index of the ST declaration error list to select in</param>
        /// <param name="inputPosition">Input area where the error occured</param>
        /// <param name="sOffset">Offset of the error message</param>
        /// <param name="nLength">Length of the error message</param>
        public void Select(int nListEntry, InputPosition inputPosition, short sOffset, int nLength)
        {
            // Looks up the record-model node for the error list entry. If it is found, the
            // position is remembered for TraceNodesSelected, and the private Select overload is
            // invoked on the primary thread with the same values.
            ITraceNode traceNodeSelected = _recordSetTreeTableModel.SelectError(nListEntry);
            if (null != traceNodeSelected)
            {
                _selectedNode = traceNodeSelected;
                _inputPosition = inputPosition;
                _sOffset = sOffset;
                _nLength = nLength;
                APEnvironment.Engine.InvokeInPrimaryThread(new SelectDelegate(Select),
                    new object[] { traceNodeSelected, inputPosition, sOffset, nLength }, true);
            }
        }

        /// <summary>
        /// Adds new or cloned diagram
        /// </summary>
        /// <param name="copiedDiagramNode">Optional copied diagram node or <c>null</c> if new diagram should be created.</param>
        /// <returns>The added diagram</returns>
        public ITraceDiagram AddDiagram(DiagramNode copiedDiagramNode)
        {
            ITraceDiagram newTraceDiagram = null;
	        try
	        {
            // The diagram configuration is ensured before the record's diagram list is changed.
            _tracePresentationTreeTableModel.AssureDiagramConfiguration(_traceRecordWorkingCopy);

			        if (null == copiedDiagramNode)
			        {
				        // A new diagram is created by the diagram list, named by the generator if
				        // it allows renaming, added to the record and given a node in the
				        // presentation model.
				        newTraceDiagram = _traceRecordWorkingCopy.Diagrams.CreateDiagram();
                        if (newTraceDiagram.CanRename)
                        {
                            newTraceDiagram.Name = _diagramUniqueIdGenerator.GetUniqueName();
                        }

                        _traceRecordWorkingCopy.Diagrams.Add(newTraceDiagram);
                        _tracePresentationTreeTableModel.AddDiagram(newTraceDiagram);
			        }
                    else
                    {
                        // For a paste, the deserialized diagram object itself is added; no further
                        // copy is made.
                        ITraceDiagram traceDiagram = copiedDiagramNode.Diagram;
                        // Each paste reads the same diagram identification from the clipboard.
                        (traceDiagram as ITraceDiagram3)?.EnsureUniqueDiagramIdentification();
                        if (traceDiagram.CanRename)
                        {
                            traceDiagram.Name = _diagramUniqueIdGenerator.GetUniqueName();
                        }

                        _traceRecordWorkingCopy.Diagrams.Add(traceDiagram);
                        newTraceDiagram = traceDiagram;

                        // The new diagram node's shown-variables node receives one child per
                        // variable that resolves in the working record. The model is then sent to
                        // the view again.
                        ShownVariablesNode shownVariablesNode 
                            = _tracePresentationTreeTableModel.AddDiagram(traceDiagram).ShownVariablesNode 
                            as ShownVariablesNode;
                        if (null != shownVariablesNode)
                        {
                            foreach (ITraceDiagramVariable diagramVariable in traceDiagram.Variables)
                            {
                                // Entries whose variable is not in this record are not shown.
                                ITraceVariable traceVariable = diagramVariable.GetVariable(_traceRecordWorkingCopy);
                                if (null != traceVariable)
                                {
                                    shownVariablesNode.AddChild(
                                        new VariableNode(traceVariable, shownVariablesNode, _tracePresentationTreeTableModel));
                                }
                            }

                            _traceConfigDialogModelListener.SetTableModel(_tracePresentationTreeTableModel);
                        }
                    }
	        }
	        catch (CancelledByUserException)
	        {
		        HandleStorageFormatUpgradeCancelled();
	        }

	        // Null when the user cancelled before the diagram was created.
	        return newTraceDiagram;
        }

        /// <summary>
        /// Deletes a diagram
        /// </summary>
        /// <param name="bMoveOrphanedVariablesTo1stDiagram">Orphaned variables should be moved to the first diagram</param>
        public void DeleteDiagram(bool bMoveOrphanedVariablesTo1stDiagram)
        {
	        try
	        {
            if (SingleSelection is DiagramNode diagramNode)
            {
                // Works on the diagram object returned after ensuring the configuration; the list
                // removal below uses this object.
                ITraceDiagram diagramIn = _tracePresentationTreeTableModel.AssureDiagramConfiguration(
                    diagramNode.Diagram, _traceRecordWorkingCopy);

                if (bMoveOrphanedVariablesTo1stDiagram)
                {
                    // Collects the deleted diagram's variables by related variable id, keeping the
                    // first entry for each id.
                    Dictionary<Guid, ITraceDiagramVariable> htOrphanedVariables =
                        new Dictionary<Guid, ITraceDiagramVariable>();
                    foreach (ITraceDiagramVariable variable in diagramIn.Variables)
                    {
                        if (false == htOrphanedVariables.ContainsKey(variable.RelatedVariableIdentification))
                        {
                            htOrphanedVariables.Add(variable.RelatedVariableIdentification, variable);
                        }
                    }

                    ITraceDiagram firstDiagram = null;
                    // Drops every id that another diagram also shows, leaving only variables that
                    // would otherwise vanish from all diagrams. The first other diagram in list
                    // order becomes the target. For example, deleting D1 (showing A and B) while
                    // D2 shows B moves only A into D2.
                    foreach (ITraceDiagram diagram in _traceRecordWorkingCopy.Diagrams)
                    {
                        if (diagram != diagramIn)
                        {
                            if (null == firstDiagram)
                            {
                                firstDiagram = diagram;
                            }

                            foreach (ITraceDiagramVariable variable in diagram.Variables)
                            {
                                if (htOrphanedVariables.ContainsKey(variable.RelatedVariableIdentification))
                                {
                                    htOrphanedVariables.Remove(variable.RelatedVariableIdentification);
                                }
                            }
                        }
                    }

                    // When no other diagram exists, nothing is moved.
                    if (null != firstDiagram)
                    {
                        foreach (ITraceDiagramVariable diagramVariable in htOrphanedVariables.Values)
                        {
                            // The same diagram-variable object is added to the target and then
                            // shown in the presentation model.
                            firstDiagram.Variables.Add(diagramVariable);
                            _tracePresentationTreeTableModel.AddVariable(
                                diagramVariable.GetVariable(_traceRecordWorkingCopy), firstDiagram);
                        }
                    }
                }

                // Removed from the record's diagrams first, then from the presentation tree.
                _traceRecordWorkingCopy.Diagrams.Remove(diagramIn);
                _tracePresentationTreeTableModel.RemoveNode(diagramNode);
            }
	        }
	        catch (CancelledByUserException)
	        {
		        HandleStorageFormatUpgradeCancelled();
	        }
        }

        /// <summary>
        /// Resets the appearance
        /// </summary>
        public void ResetAppearance()
        {
            // Copies the default settings onto the record's time axis, and for each diagram onto
            // its diagram settings and its default Y axis.
            IAppearanceSettings defaultAppearanceSettings = Common.Utils.GetDefaultAppearanceSettings();
            AxisSettingsControlController.CopyTo(defaultAppearanceSettings.TimeAxis, _traceRecordWorkingCopy.TimeAxis);
            foreach (ITraceDiagram traceDiagram in _traceRecordWorkingCopy.Diagrams)
            {
                AppearanceSettingsControlController.CopyTo(defaultAppearanceSettings.Diagram, traceDiagram.Appearance.DiagramSettings);
                AxisSettingsControlController.CopyTo(defaultAppearanceSettings.YAxisCommon, traceDiagram.Appearance.YAxisDefault);
            }

            // Running the selection handler again reloads the open settings control, so it shows
            // the reset values.
            if (HasSelection)
            {
                TraceNodesSelected(EditorPosition.Diagrams, Selection, _iSelectedNodesCount);
            }
        }

        /// <summary>
        /// Reassign variables of selected diagram to the given diagram
        /// </summary>
        /// <param name="diagram">The diagram</param>
        public void AssignDiagram(ITraceDiagram diagram)
        {
	        try
	        {
            // For each selected variable, a new diagram variable is added to the given diagram,
            // together with a presentation node. The variables also stay in the diagrams that
            // already show them.
            if (EKindOfNode.Variable == SelectionKindOf)
            {
                foreach (VariableNode variableNode in SelectedVariables)
                {
                    ITraceVariable traceVariable = variableNode.Variable;
                    ITraceDiagram workingDiagram = _tracePresentationTreeTableModel.AssureDiagramConfiguration(
                        diagram, _traceRecordWorkingCopy);
                    ITraceDiagramVariable diagramVariable = workingDiagram.Variables.CreateVar(traceVariable);
                    workingDiagram.Variables.Add(diagramVariable);
                    _tracePresentationTreeTableModel.AddVariable(traceVariable, workingDiagram);
                }
            }
	        }
	        catch (CancelledByUserException)
	        {
		        HandleStorageFormatUpgradeCancelled();
	        }
        }

        /// <summary>
        /// Adds an existing variable to the selected diagram.
        /// </summary>
        /// <param name="variable">Variable to add</param>
        public void AddExistingVariable(ITraceVariable variable)
        {
	        try
	        {
            // Works only when the first selected node is a shown-variables node under a diagram
            // node; otherwise nothing happens. Callers set SingleSelection to the target first for
            // that reason.
            if (SingleSelection is ShownVariablesNode shownVariablesNode)
            {
                if (shownVariablesNode.Parent is DiagramNode diagramNode)
                {
                    ITraceDiagram diagramWorkingCopy = _tracePresentationTreeTableModel.AssureDiagramConfiguration(
                        diagramNode.Diagram, _traceRecordWorkingCopy);
                    ITraceDiagramVariable diagramVariable = diagramWorkingCopy.Variables.CreateVar(variable);
                    diagramWorkingCopy.Variables.Add(diagramVariable);
                    _tracePresentationTreeTableModel.AddVariable(variable, diagramWorkingCopy);
                }
            }
	        }
	        catch (CancelledByUserException)
	        {
		        HandleStorageFormatUpgradeCancelled();
	        }
        }

        /// <summary>
        /// Data to drag was dragged such distance that the system begins a drag-and-drop operation.
        /// </summary>
        /// <param name="eInWhichControl">Which control</param>
        /// <param name="eDragDropEffects">Desired drag drop behavior</param>
        public TraceDragDropDataObject BeginDrag(EditorPosition eInWhichControl, out DragDropEffects eDragDropEffects)
        {
            // A drag starts, as a copy, only when the first selected node in the record tree is a
            // VariableNode. Otherwise the result is null with effect None.
            TraceDragDropDataObject dragDropDataObject = null;
            eDragDropEffects = DragDropEffects.None;

            // correct control?
            if (eInWhichControl == EditorPosition.TraceRecord)
            {
                // any selection?
                if (HasSelection)
                {
                    // only variable dragging supported
                    if (SingleSelection is VariableNode variableNode)
                    {
                        dragDropDataObject = new TraceDragDropDataObject(variableNode, eInWhichControl);
                        eDragDropEffects = DragDropEffects.Copy;
                    }
                }
            }

            return dragDropDataObject;
        }

        /// <summary>
        /// Determines and gets the drag drop effect.
        /// </summary>
        /// <param name="eInWhichControl">In which control</param>
        /// <param name="traceNodePotentialDropTarget">The potential target</param>
        /// <param name="dataObject">Data object</param>
        public DragDropEffects GetDragDropEffects(EditorPosition eInWhichControl,
            ITraceNode traceNodePotentialDropTarget, TraceDragDropDataObject dataObject)
        {
            DragDropEffects eDragDropEffect = DragDropEffects.None;

            // Copy is allowed only when a record-tree variable is dropped on a shown-variables
            // node in the diagrams tree, and that node's diagram does not yet show the variable
            // (matched by guid).
            if ((null != traceNodePotentialDropTarget) &&
                (eInWhichControl == EditorPosition.Diagrams) &&
                (EditorPosition.TraceRecord == dataObject.Origin) &&
                (EKindOfNode.ShownVariables == traceNodePotentialDropTarget.WhichNode))
            {
                if (dataObject.TraceNode is VariableNode variableNode)
                {
                    if (traceNodePotentialDropTarget is ShownVariablesNode shownVariablesNode)
                    {
                        if (shownVariablesNode.Parent is DiagramNode diagramNode)
                        {
                            ICollection<ITraceVariable> assignableVariables =
                                DetermineAssignableVariables(diagramNode.Diagram);
                            foreach (ITraceVariable traceVariable in assignableVariables)
                            {
                                if (traceVariable.guid == variableNode.Variable.guid)
                                {
                                    eDragDropEffect = DragDropEffects.Copy;
                                    break;
                                }
                            }
                        }
                    }
                }
            }

            return eDragDropEffect;
        }

        /// <summary>
        /// drag drop is performed, adds the variable represented  by dataObject to shown variables represented by traceNodeDropTarget.
        /// </summary>
        /// <param name="eInWhichControl">Which control, where drop occurs</param>
        /// <param name="traceNodeDropTarget">Node, where drop occurs represents shown variables</param>
        /// <param name="dataObject">Data object to drop</param>
        public void EndDragDrop(EditorPosition eInWhichControl, ITraceNode traceNodeDropTarget,
            TraceDragDropDataObject dataObject)
        {
            // Acts only for drops from the record tree into the diagrams tree onto a
            // shown-variables node.
            if (dataObject != null && eInWhichControl == EditorPosition.Diagrams && EditorPosition.TraceRecord == dataObject.Origin)
            {
                if (EKindOfNode.ShownVariables == traceNodeDropTarget.WhichNode)
                {
                    VariableNode variableNode = dataObject.TraceNode as VariableNode;
                    ShownVariablesNode shownVariablesNode = traceNodeDropTarget as ShownVariablesNode;

                    // Selects the drop target temporarily so AddExistingVariable sees it, then
                    // restores the saved array so the user's selection stays the same.
                    ITraceNode[] saveSelection = Selection;
                    SingleSelection = shownVariablesNode;
                    AddExistingVariable(variableNode.Variable);
                    Selection = saveSelection;
                }
            }
        }

        /// <summary>
        /// Selected traceVariables will be de/ activated depending on the boolean parameter. If trace is running and the page operates on variables  
        /// the active state of the variables also will be switched.
        /// </summary>
        /// <param name="bEnabled">If true selected  variables will be activated, else deactivated</param>
        public void SetEnabled(bool bEnabled)
        {
	        try
	        {
            // Skips null entries and variables that do not implement ITraceVariable4. Each change
            // goes through the same handler the variable settings control raises, which refreshes
            // both tree models.
            if (EKindOfNode.Variable == SelectionKindOf)
            {
                foreach (VariableNode variableNode in SelectedVariables)
                {
                    if (null != variableNode && variableNode.Variable is ITraceVariable4)
                    {
                        ITraceVariable4 traceVariable = (ITraceVariable4)variableNode.Variable;
                        traceVariable.Enabled = bEnabled;
                        OnVariableConfigChanged(this, new VariableChangedEventArgs(traceVariable));
                    }
                }
            }
	        }
	        catch (CancelledByUserException)
	        {
		        HandleStorageFormatUpgradeCancelled();
	        }
        }

        /// <summary>
        /// Tries to select the YAxis. Only possible on active diagram.
        /// </summary>
        /// <returns>Selected node or null</returns>
        private AxisNode TrySelectYAxisNode()
        {
            AxisNode axisNode = null;
            // A negative index means there is no active diagram, so nothing is selected. Otherwise
            // the active diagram's Y-axis node is looked up and, when found, selected in the
            // diagrams tree.
            int diagramIndexOfActiveDiagram = _traceEditor.GetSelectedDiagramIndex();
            if (0 <= diagramIndexOfActiveDiagram)
            {
                axisNode = _tracePresentationTreeTableModel.SelectDiagramYAxisNode(diagramIndexOfActiveDiagram);
                if (null != axisNode)
                {
                    SingleTraceNodeSelected(EditorPosition.Diagrams, axisNode);
                }
            }

            return axisNode;
        }

        /// <summary>
        /// Target of the deferred invoke in Initialize; it reports the node as a single selection
        /// in the record tree.
        /// </summary>
        private void SelectTraceNode(ITraceNode traceNode)
        {
            TraceNodesSelected(EditorPosition.TraceRecord, new ITraceNode[]{ traceNode }, 1);
        }

        /// <summary>
        /// Delegate use for select
        /// </summary>
        private delegate void SelectDelegate(ITraceNode selectectedNode, InputPosition inputPosition, short sOffset, int nLength);
        private delegate void TraceNodeSelectDelegate(ITraceNode traceNode);

        /// <summary>
        /// Record nodes forward the text position to the record settings control. Variable nodes
        /// are first reported and loaded into the variable settings control, which then receives
        /// the position. Other node kinds are ignored.
        /// </summary>
        private void Select(ITraceNode selectectedNode, InputPosition inputPosition, short sOffset, int nLength)
        {
            if (EKindOfNode.Record == selectectedNode.WhichNode)
            {
                _recordSettingsControlController.Select(inputPosition, sOffset, nLength);
            }
            else if (EKindOfNode.Variable == selectectedNode.WhichNode)
            {
                VariableNode[] variableNodes = new VariableNode[] {(VariableNode)selectectedNode};
                _traceConfigDialogModelListener.TraceNodesSelected(
                    EditorPosition.Variables, variableNodes, EKindOfNode.Variable);
                _variableSettingsControlController.Initialize(variableNodes, false);
                _variableSettingsControlController.Select(inputPosition, sOffset, nLength);
            }
        }

        /// <summary>
        /// Picks the node to select after variables are deleted from the record. For a single row
        /// it takes the next sibling, else the previous one, else the record itself. For example,
        /// with 5 variables, deleting index 2 selects index 3, deleting index 4 selects index 3,
        /// and deleting the only variable selects the record.
        /// </summary>
        private ITraceNode DetermineToSelectAfterDeleteVariables(RecordNode recordNode, VariableNode[] variableNodes)
        {
            ITraceNode toSelect = null;
            if(1 == _iSelectedNodesCount)
            {
                if (null != recordNode)
                {
                    int iIndex = recordNode.GetIndex(SingleSelection);
                    int iChildCount = recordNode.ChildCount;
                    if (iIndex < iChildCount - 1)
                    {
                        toSelect = (ITraceNode) recordNode.GetChild(iIndex + 1);
                    }
                    else if (0 < iIndex)
                    {
                        toSelect = (ITraceNode)recordNode.GetChild(iIndex - 1);
                    }
                    else 
                    {
                        toSelect = recordNode;
                    }
                }
            }
            else
            {
                // take first remaining variable
                Dictionary<ITreeTableNode, object> htDeleted = new Dictionary<ITreeTableNode, object>();
                // Builds the set of nodes being deleted; the first record child not in the set is
                // chosen, compared by reference. For example, deleting indexes 0 and 1 of 4
                // selects index 2.
                foreach (var node in variableNodes)
                {
                    htDeleted[node] = null;
                }

                bool bFound = false;
                int i = 0;
                while (!bFound && i < recordNode.ChildCount)
                {
                    ITraceNode child = (ITraceNode)recordNode.GetChild(i);
                    if(htDeleted.ContainsKey(child))
                    {
                        i++;
                    }
                    else
                    {
                        bFound = true;
                        toSelect = child;
                    }
                }

                if (!bFound)
                {
                    // no variables left, so
                    toSelect = recordNode;
                }
            }

            return toSelect;
        }

        private void DeleteVariable()
        {
	        try
	        {
            if ( EKindOfNode.Variable == SelectionKindOf )
            {
                // Captured before any removal. The parent of the first selected node decides
                // whether variables are removed from the record or only from one diagram.
                VariableNode[] deletedVariableNodes = SelectedVariables;
                if (SingleSelection.Parent is ITraceNode parentNode)
                {
                    // Which node is parent ?
                    switch (parentNode.WhichNode)
                    {
                        case EKindOfNode.Record:
                        {
                            RecordNode recordNodeParentNode = parentNode as RecordNode;
                            // The follow-up selection is computed before any node is removed,
                            // because it reads child indexes under the record.
                            ITraceNode toSelect = DetermineToSelectAfterDeleteVariables(recordNodeParentNode, deletedVariableNodes);
                            ITraceVariableList traceVariableListWorkingCopy = _traceRecordWorkingCopy.VariableList;
                            foreach (VariableNode variableNode in deletedVariableNodes)
                            {
                                // A record deletion removes the variable from the record list,
                                // every diagram entry that refers to its guid, its record-tree
                                // node and all of its presentation nodes.
                                traceVariableListWorkingCopy.Remove(variableNode.Variable);
                                foreach (ITraceDiagram diagram in _traceRecordWorkingCopy.Diagrams)
                                {
                                    // Matches are collected first and removed afterwards, so the
                                    // diagram's variable list is not changed while it is being
                                    // enumerated.
                                    List<ITraceDiagramVariable> toRemove = new List<ITraceDiagramVariable>();
                                    foreach (ITraceDiagramVariable diagramVariable in diagram.Variables)
                                    {
                                        if (diagramVariable.RelatedVariableIdentification ==
                                            variableNode.Variable.guid)
                                        {
                                            toRemove.Add(diagramVariable);
                                        }
                                    }

                                    foreach (ITraceDiagramVariable diagramVariable in toRemove)
                                    {
                                        diagram.Variables.Remove(diagramVariable);
                                    }
                                }

                                _recordSetTreeTableModel.RemoveNode(variableNode);

                                _tracePresentationTreeTableModel.RemoveNodes(variableNode.Variable, _traceRecordWorkingCopy);
                            }

                            // Both models are sent to the view again, the record model together
                            // with the node chosen before the removal.
                            _traceConfigDialogModelListener.SetTableModel(_recordSetTreeTableModel, toSelect);
                            _traceConfigDialogModelListener.SetTableModel(_tracePresentationTreeTableModel);
                            break;
                        }
                        case EKindOfNode.ShownVariables:
                        {
                            // shown variable(s) selected ?
                            _tracePresentationTreeTableModel.AssureDiagramConfiguration(_traceRecordWorkingCopy);
                            // A shown-variables node's parent is the diagram node. For each
                            // variable, the first diagram entry with its guid is removed, and the
                            // record keeps the variable.
                            DiagramNode diagramNode = parentNode.Parent as DiagramNode;
                            foreach (VariableNode variableNode in deletedVariableNodes)
                            {
                                if (null != diagramNode)
                                {
                                    ITraceDiagram traceDiagramWorkingCopy = diagramNode.Diagram;
                                    ITraceVariable traceVariable = variableNode.Variable;
                                    ITraceDiagramVariable diagramVariable = null;
                                    foreach (ITraceDiagramVariable variable in traceDiagramWorkingCopy.Variables)
                                    {
                                        if (variable.RelatedVariableIdentification == traceVariable.guid)
                                        {
                                            diagramVariable = variable;
                                            break;
                                        }
                                    }

                                    if (null != diagramVariable)
                                    {
                                        traceDiagramWorkingCopy.Variables.Remove(diagramVariable);
                                    }
                                }

                                _tracePresentationTreeTableModel.RemoveNode(variableNode);
                            }

                            break;
                        }
                    }
                }
            }
	        }
	        catch (CancelledByUserException)
	        {
		        HandleStorageFormatUpgradeCancelled();
	        }
        }

        /// <summary>
        /// Shared add path. A new variable gets a random graph color, while a pasted one is
        /// duplicated and reparented. Either way, the variable joins the working record's list,
        /// loads the variable settings control and is inserted into the record model at iIndex.
        /// </summary>
        private ITraceVariable AddVariable(VariableNode copiedVariableNode, RecordNode parentNode, int iIndex,
            bool bAddToPresentationTableMode, ITraceDiagram diagram = null )
        {
            VariableNode variableNode;
            ITraceVariable newTraceVariable;
            if (null == copiedVariableNode)
            {
                newTraceVariable = APEnvironment.CreateTraceVariable();
                newTraceVariable.nGraphColor = APEnvironment.TraceVariableColorPalette.GetRandomColor();

                variableNode = new VariableNode(newTraceVariable, parentNode, _recordSetTreeTableModel);
            }
            else
            {
                variableNode = copiedVariableNode.Duplicate(true) as VariableNode;
                variableNode.Parent = parentNode;
                newTraceVariable = variableNode.Variable;
            }

            _traceRecordWorkingCopy.VariableList.Add(newTraceVariable);
            VariableNode[] variableNodes = new VariableNode[1];
            variableNodes[0] = variableNode;
            _variableSettingsControlController.Initialize(variableNodes, true);
            _recordSetTreeTableModel.AddVariableNode(parentNode, variableNode, iIndex);

            // When a presentation entry is requested, the presentation model places a node using
            // the given diagram. Only when the diagrams' compatibility option is 0 is a diagram
            // variable also created in that diagram.
            if (bAddToPresentationTableMode)
            {
                DiagramNode diagramNode = _tracePresentationTreeTableModel.AddVariableNode(
                    variableNode.Variable, _traceRecordWorkingCopy, diagram);
                if (_traceRecordWorkingCopy.Diagrams.CompatibilityOption == 0)
                {
                    if (null != diagramNode)
                    {
                        ITraceDiagramVariable diagramVariable
                            = diagramNode.Diagram.Variables.CreateVar(variableNode.Variable);
                        diagramNode.Diagram.Variables.Add(diagramVariable);
                    }
                }
            }

            _traceConfigDialogModelListener.SetTableModel(_recordSetTreeTableModel, variableNode);

            // Selecting the new node runs TraceNodesSelected and replaces the current selection;
            // callers that need the old selection save it first.
            SingleTraceNodeSelected(EditorPosition.Undefined, variableNode);

            if (bAddToPresentationTableMode)
            {
                _traceConfigDialogModelListener.SetTableModel(_tracePresentationTreeTableModel);
            }

            // Returns the record variable that was added, which callers use to add it to a
            // diagram.
            return newTraceVariable;
        }

        /// <summary>
        /// Determines whether given node belongs to given control.
        /// </summary>
        /// <param name="eKindOfNode">Kind of node</param>
        /// <param name="eControl">Control</param>
        /// <returns>True if given node belongs to given control, false otherwise</returns>
        private bool NodeBelongsToControl(EKindOfNode eKindOfNode, EditorPosition eControl)
        {
            // The record tree owns record and variable nodes. The diagrams tree owns diagram,
            // shown-variables, axis and variable nodes. Any other control owns nothing, so
            // variables count for both trees.
            bool bRet = false;
            switch (eControl)
            {
                case EditorPosition.TraceRecord:
                    {
                        switch (eKindOfNode)
                        {
                            case EKindOfNode.Record:
                            case EKindOfNode.Variable:
                                bRet = true;
                                break;
                        }

                        break;
                    }
                case EditorPosition.Diagrams:
                    {
                        switch (eKindOfNode)
                        {
                            case EKindOfNode.Diagram:
                            case EKindOfNode.ShownVariables:
                            case EKindOfNode.TimeAxis:
                            case EKindOfNode.YAxis:
                            case EKindOfNode.Variable:
                                bRet = true;
                                break;
                        }

                        break;
                    }
            }

            return bRet;
        }

        /// <summary>
        /// Figures out what entries of the popup menu should be enabled and disabled, if mouse
        /// right click occurs on control given by parameter.
        /// </summary>
        /// <param name="eControlHavingFocus">The control that intends to show the popup menu</param>
        /// <param name="bAddVariableVisible">if set to <c>true</c> variable could be added</param>
        /// <param name="bAddNewVariableVisible">if set to <c>true</c> variable could be added</param>
        /// <param name="bAddExistingVariableVisible">if set to <c>true</c> diagrams could be added</param>
        /// <param name="bAddExistingVariableEnabled">if set to <c>true</c> adding existing variables is enabled</param>
        /// <param name="bAssignToDiagramVisible">if set to <c>true</c> variables could be assigned to another diagram</param>
        /// <param name="bAssignToDiagramEnabled">if set to <c>true</c> assigning variables to another diagram is enabled</param>
        /// <param name="bAddDiagramVisible">if set to <c>true</c> diagram could be added</param>
        /// <param name="bCutEnabled">If set to <c>true</c> nodes could be cut</param>
        /// <param name="bCopyEnabled">If set to <c>true</c> nodes could be copied</param>
        /// <param name="bPasteEnabled">If set to <c>true</c> nodes could be pasted</param>
        /// <param name="bDeleteEnabled">If set to <c>true</c> nodes could be deleted</param>
        /// <param name="bEnable">If set to <c>true</c> nodes could be enabled</param>
        private void CheckEnablePopupMenuEntries(EditorPosition eControlHavingFocus,
            out bool bAddVariableVisible, out bool bAddNewVariableVisible,
            out bool bAddExistingVariableVisible, out bool bAddExistingVariableEnabled, out bool bAssignToDiagramVisible,
            out bool bAssignToDiagramEnabled, out bool bAddDiagramVisible, out bool bCutEnabled,
            out bool bCopyEnabled, out bool bPasteEnabled, out bool bDeleteEnabled, out bool bEnable)
        {
            bAddVariableVisible = false;
            bAddNewVariableVisible = false;
            bAddExistingVariableVisible = false;
            bAddExistingVariableEnabled = false;
            bAssignToDiagramVisible = false;
            bAssignToDiagramEnabled = false;
            bAddDiagramVisible = false;
            bCutEnabled = false;
            bCopyEnabled = false;
            bPasteEnabled = false;
            bDeleteEnabled = false;
            bEnable = false;

            // Set when the selection gives no specific menu. At the end it shows the generic
            // add-variable or add-diagram entry for the focused control.
            bool bAnyMenuEntryEnabled = false;
            switch (SelectionKindOf)
            {
                case EKindOfNode.Variable:
                {
                    bool bParentIsUniquify;
                    // For variables, the parent decides. A single shared record parent in the
                    // record tree allows assign-to-diagram, which is enabled only when some
                    // diagram shows none of the selected variables.
                    ITraceNode uniqueNodeParentNode = GetUniqueParentNode(out bParentIsUniquify);
                    EKindOfNode eParentKindOfNode = EKindOfNode.Undefined;
                    if (null != uniqueNodeParentNode)
                    {
                        eParentKindOfNode = uniqueNodeParentNode.WhichNode;
                    }

                    if (!bParentIsUniquify
                        && (EKindOfNode.Record == eParentKindOfNode)
                        && (EditorPosition.TraceRecord == eControlHavingFocus))
                    {
                        bAssignToDiagramVisible = true;
                        VariableNode[] variableNodes = SelectedVariables;
                        ICollection<ITraceDiagram> assignableDiagrams =
                            DetermineAssignableDiagrams(variableNodes);
                        bAssignToDiagramEnabled = 0 < assignableDiagrams.Count;
                        _traceConfigDialogModelListener.SetAssignableDiagrams(assignableDiagrams);
                    }

                    // Cut, copy, delete and enable depend on the parent's kind. A variable under
                    // the record counts for the record tree only, and one under a shown-variables
                    // node counts for the diagrams tree only.
                    bool bSelectionBelongsToAssignedControl =
                        NodeBelongsToControl(eParentKindOfNode, eControlHavingFocus);
                    bDeleteEnabled = bSelectionBelongsToAssignedControl;
                    bCutEnabled = bSelectionBelongsToAssignedControl;
                    bCopyEnabled = bSelectionBelongsToAssignedControl;
                    bEnable = bSelectionBelongsToAssignedControl;
                    bAddVariableVisible = EditorPosition.TraceRecord == eControlHavingFocus;
                    break;
                }
                default:
                {
                    // Non-variable or mixed selections: zero or several rows fall back to the
                    // generic entries, and one row is examined further. The reported row count is
                    // used here, not the array length.
                    switch (_iSelectedNodesCount)
                    {
                        case 0:
                        {
                            bAnyMenuEntryEnabled = true;
                            break;
                        }
                        case 1:
                        {
                            ITraceNode selectedNode = SingleSelection;
                            ITraceNode parentNode = selectedNode.Parent as ITraceNode;
                            EKindOfNode eParentKindOfNode = EKindOfNode.Undefined;
                            if (null != parentNode)
                            {
                                eParentKindOfNode = parentNode.WhichNode;
                            }

                            bool bParentBelongsToAssignedControl =
                                NodeBelongsToControl(eParentKindOfNode, eControlHavingFocus);
                            bool bSelectionBelongsToAssignedControl =
                                NodeBelongsToControl(selectedNode.WhichNode, eControlHavingFocus);
                            // A single node outside the focused control, or with a parent outside
                            // it, also gets the generic entries. Root nodes have no parent, so
                            // their parent kind is Undefined, which no control owns. For example,
                            // a diagram root in the diagrams tree shows add-diagram and allows
                            // pasting diagram data.
                            if (!bSelectionBelongsToAssignedControl || !bParentBelongsToAssignedControl)
                            {
                                bAnyMenuEntryEnabled = true;
                            }

                            // Selected TreeTableNode is record node
                            switch (selectedNode.WhichNode)
                            {
                                case EKindOfNode.Record:
                                {
                                    if (EditorPosition.TraceRecord == eControlHavingFocus)
                                    {
                                        bAddVariableVisible = true;
                                        // Paste needs variable data on the clipboard.
                                        bPasteEnabled = (EKindOfNode.Variable == ClipboardDataKindOf);
                                    }

                                    break;
                                }
                                case EKindOfNode.ShownVariables:
                                {
                                    if (bSelectionBelongsToAssignedControl)
                                    {
                                        // Add-existing is enabled only if the record has variables
                                        // that this diagram does not show.
                                        bAddNewVariableVisible = true;
                                        bAddExistingVariableVisible = true;
                                        DiagramNode diagramNode = parentNode as DiagramNode;
                                        if (null != diagramNode)
                                        {
                                            bAddExistingVariableEnabled =
                                                0 < DetermineAssignableVariables(diagramNode.Diagram).Count;
                                        }

                                        bPasteEnabled = (EKindOfNode.Variable == ClipboardDataKindOf);
                                    }

                                    break;
                                }
                                case EKindOfNode.Diagram:
                                {
                                    bCutEnabled = bSelectionBelongsToAssignedControl;
                                    bCopyEnabled = bSelectionBelongsToAssignedControl;
                                    bDeleteEnabled = bSelectionBelongsToAssignedControl;

                                    bAddDiagramVisible = bSelectionBelongsToAssignedControl;
                                    break;
                                }
                            }

                            break;
                        }
                        default:
                        {
                            bAnyMenuEntryEnabled = true;
                            break;
                        }
                    }

                    break;
                }
            }
            
            if (bAnyMenuEntryEnabled)
            {
                // Also applies to the branches above, so generic entries are added on top of
                // whatever they set.
                bAddVariableVisible = EditorPosition.TraceRecord == eControlHavingFocus;
                if (EditorPosition.Diagrams == eControlHavingFocus)
                {
                    bAddDiagramVisible = true;
                    bPasteEnabled = (EKindOfNode.Diagram == ClipboardDataKindOf);
                }
            }
        }

        /// <summary>
        /// Creates the table model of the record with its variables.
        /// </summary>
        private void CreateTableModel()
        {
            // Creates one VariableNode per record variable, in list order, under the record root.
            // The model is then sent to the view, and the record node becomes the selection.
            _recordSetTreeTableModel = new RecordSetTreeTableModel(_traceRecordWorkingCopy);
            RecordNode recordNode = _recordSetTreeTableModel.RecordNode;
            ITraceVariableList traceVariableList = _traceRecordWorkingCopy.VariableList;
            for (int i = 0; i < traceVariableList.Count; i++)
            {
                recordNode.AddChild(new VariableNode(traceVariableList[i], recordNode, _recordSetTreeTableModel));
            }

            _traceConfigDialogModelListener.SetTableModel(_recordSetTreeTableModel, recordNode);
            SingleTraceNodeSelected(EditorPosition.TraceRecord, recordNode);
        }

        /// <summary>
        /// Creates the table model of the presentation with time axis and diagrams.
        /// </summary>
        private void CreateTableModelPresentation()
        {
            // Builds a new model with a time-axis root, then one diagram node per diagram. Each
            // diagram's shown-variables node lists the diagram's variables that resolve in the
            // working record; unresolved entries stay in the diagram but get no node.
            _tracePresentationTreeTableModel = new TracePresentationTreeTableModel();
            _tracePresentationTreeTableModel.AddRootNode(
                new AxisNode(_tracePresentationTreeTableModel, EKindOfNode.TimeAxis, (ITreeTableNode)null));
            foreach (ITraceDiagram traceDiagram in _traceRecordWorkingCopy.Diagrams)
            {
                DiagramNode diagramNode = null;
                ShownVariablesNode shownVariablesNode = null;
                _tracePresentationTreeTableModel.CreateDiagramNode(traceDiagram, out diagramNode, out shownVariablesNode);
                foreach (ITraceDiagramVariable diagramVariable in traceDiagram.Variables)
                {
                    ITraceVariable traceVariable = diagramVariable.GetVariable(_traceRecordWorkingCopy);
                    if (null != traceVariable)
                    {
                        shownVariablesNode.AddChild(
                            new VariableNode(traceVariable, shownVariablesNode, _tracePresentationTreeTableModel));
                    }
                }

                _tracePresentationTreeTableModel.AddRootNode(diagramNode);
            }

            _traceConfigDialogModelListener.SetTableModel(_tracePresentationTreeTableModel);
        }

        /// <summary>
        /// Gets the parent node of the first selected node and whether the selected nodes
        /// have different parents.
        /// </summary>
        private ITraceNode GetUniqueParentNode(out bool bNotUnique)
        {
            // Returns the first node's parent. bNotUnique is true for an empty selection, for
            // differing parents, or for a mix of nodes with and without a parent. For example, two
            // variables under the record give the record and false, while one under the record and
            // one under a shown-variables node give true.
            bNotUnique = true;
            if (false == HasSelection)
            {
                return null;
            }

            ITraceNode[] selection = Selection;
            ITraceNode parentNode = selection[0].Parent as ITraceNode;
            if (1 == selection.Length)
            {
                bNotUnique = false;
            }
            else
            {
                Dictionary<ITraceNode, object> parent = new Dictionary<ITraceNode, object>();
                // A set of booleans recording whether some node had a parent and some had none;
                // two entries mean both cases occurred.
                Dictionary<bool, object> bNonTrace = new Dictionary<bool, object>();
                for (int i = 0; i < selection.Length; i++)
                {
                    ITraceNode nodeParentNode = selection[i].Parent as ITraceNode;
                    if (null == nodeParentNode)
                    {
                        bNonTrace[false] = null;
                    }
                    else
                    {
                        bNonTrace[true] = null;
                        parent[nodeParentNode] = null;
                    }
                }

                bNotUnique = (1 < parent.Count || 1 < bNonTrace.Count);
            }

            return parentNode;
        }

        /// <summary>
        /// Selected single TracePackage node
        /// </summary>
        /// <param name="eInWhichControl">selection for which control</param>
        /// <param name="selectedNode">selected node</param>
        private void SingleTraceNodeSelected(EditorPosition eInWhichControl, ITraceNode selectedNode)
        {
            ITraceNode[] selection = new ITraceNode[1];
            selection[0] = selectedNode;
            TraceNodesSelected(eInWhichControl, selection, 1);
        }

        /// <summary>
        /// Copy trace node data to the clipboard
        /// </summary>
        /// <param name="clipboardData">Clipboard data to copy</param>
        private void CopyToClipboard(TraceClipboardData clipboardData)
        {
            // Serializes the data into memory with the binary archive writer, then places the
            // bytes on the clipboard under the data's own format name. The true argument asks the
            // clipboard to keep the data after the application exits.
            IArchiveWriter writer = APEnvironment.CreateBinaryArchiveWriter();
            MemoryStream memoryStream = new MemoryStream();

            writer.Initialize(memoryStream, Encoding.Unicode);
            writer.Save(clipboardData);
            memoryStream.Close();
            byte[] byteArr = memoryStream.GetBuffer();

            DataObject dataObject = new DataObject(clipboardData.Format, byteArr);
            Clipboard.SetDataObject(dataObject, true);
        }

        /// <summary>
        /// Restores the trace node data from clipboard
        /// </summary>
        private ITraceNode[] GetFromClipboard()
        {
            // Returns null when the clipboard holds no trace data. Diagram nodes are returned as
            // loaded.
            ITraceNode[] nodes = null;

            TraceClipboardData clipboard = ClipboardData;
            if (null != clipboard)
            {
                nodes = clipboard.TraceNodes;
                switch (clipboard.KindOf)
                {
                    case EKindOfNode.Variable:
                    {
                        // Each pasted variable node is attached to the record model and parented
                        // to the selected record node, or to the selected node's parent, so that
                        // later adds start from a suitable parent.
                        foreach (ITraceNode node in nodes)
                        {
                            if (node is VariableNode variableNode)
                            {
                                variableNode.OwningModel = _recordSetTreeTableModel;
                                if (HasSelection)
                                {
                                    if (EKindOfNode.Record == SelectionKindOf)
                                    {
                                        variableNode.Parent = SingleSelection;
                                    }
                                    else
                                    {
                                        variableNode.Parent = SingleSelection.Parent;
                                    }
                                }
                            }
                        }

                        break;
                    }
                    // reference conserved
                    case EKindOfNode.Diagram:
                    {
                        break;
                    }
                }
            }

            return nodes;
        }

        /// <summary>
        /// Both trees redraw the rows showing this variable, because one variable can appear in the
        /// record tree and in several diagrams.
        /// </summary>
        private void OnVariableConfigChanged(object sender, VariableChangedEventArgs e)
        {
            _recordSetTreeTableModel.RaiseChanged(e.TraceVariable);
            _tracePresentationTreeTableModel.RaiseChanged(e.TraceVariable);
        }

        private void OnPreviewRequired(object sender, EventArgs e)
        {
            if (HasSelection)
            {
                // The sender is compared with the concrete controllers stored in Initialize.
                if (sender == _timeAxisSettingsControlController)
                {
                    // presentation view is only drawn completely, if no diagram is selected!
                    if (EKindOfNode.TimeAxis == SelectionKindOf)
                    {
                        _tracePresentationTreeTableModel.SelectDiagram((DiagramNode) null);
                    }
                }
                else if (sender == _yAxisSettingsControlController)
                {
                    // presentation view is only drawn completely, if specific diagram is selected!
                    if (EKindOfNode.YAxis == SelectionKindOf)
                    {
                        DiagramNode diagramNode = SingleSelection.Parent as DiagramNode;
                        if (null != diagramNode)
                        {
                            _tracePresentationTreeTableModel.SelectDiagram(diagramNode);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the diagrams that show none of the given variables, matching each diagram
        /// entry's related id against the variable guids. For example, with A selected, a diagram
        /// showing A and B is excluded and one showing only C is kept.
        /// </summary>
        private ICollection<ITraceDiagram> DetermineAssignableDiagrams(VariableNode[] variableNodes)
        {
            Dictionary<Guid, object> variables = new Dictionary<Guid, object>();
            foreach (VariableNode variableNode in variableNodes)
            {
                variables[variableNode.Variable.guid] = null;
            }

            List<ITraceDiagram> traceDiagrams = new List<ITraceDiagram>();
            foreach (ITraceDiagram trace in _traceRecordWorkingCopy.Diagrams)
            {
                bool bVariableOf = false;
                foreach (ITraceDiagramVariable variable in trace.Variables)
                {
                    if (variables.ContainsKey(variable.RelatedVariableIdentification))
                    {
                        bVariableOf = true;
                        break;
                    }
                }

                if (!bVariableOf)
                {
                    traceDiagrams.Add(trace);
                }
            }

            return traceDiagrams;
        }

        /// <summary>
        /// Returns the record variables, in list order, whose guid no entry of the diagram refers
        /// to. For example, a record with A, B and C and a diagram showing B gives A and C.
        /// </summary>
        private ICollection<ITraceVariable> DetermineAssignableVariables(ITraceDiagram traceDiagram)
        {
            List<ITraceVariable> traceVariables = new List<ITraceVariable>();
            Dictionary<Guid, object> variableOf = new Dictionary<Guid, object>();
            foreach (ITraceDiagramVariable diagramVariable in traceDiagram.Variables)
            {
                if (false == variableOf.ContainsKey(diagramVariable.RelatedVariableIdentification))
                {
                    variableOf.Add(diagramVariable.RelatedVariableIdentification, null);
                }
            }

            foreach (ITraceVariable traceVariable in _traceRecordWorkingCopy.VariableList)
            {
                if (false == variableOf.ContainsKey(traceVariable.guid))
                {
                    traceVariables.Add(traceVariable);
                }
            }

            return traceVariables;
        }

        /// <summary>
        /// Shows the localized error together with its message key. Work done before the
        /// cancellation is not undone here.
        /// </summary>
        private void HandleStorageFormatUpgradeCancelled()
	    {
		    APEnvironment.MessageService.Error(Strings.StorageFormatUpgradeCancelledErrMsg,
			    "StorageFormatUpgradeCancelledErrMsg");
	    }

        #endregion

        #endregion
    }
}
