/*
 * Shows the signals of a trace in a tree-table view, either as a flat list or grouped under one
 * root node per diagram, with an options button and a pop-up menu for display options. Refill
 * rebuilds the model from a trace record, adds cursor value columns, restores stored column widths
 * and expansion state, and reselects the previously selected signal or diagram. Clicks, keys, drag
 * and drop, copy and paste become requests forwarded to the owning editor's signal pane handler,
 * or option changes stored per trace guid. Diagram selections go out to registered listeners, and
 * selections arriving through DiagramSelected are flagged so they are not echoed back. Most
 * handlers dereference the owning editor, so SetOwningEditor must run before user interaction.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.TraceObject;
using PELTELOR.ElreVia.Utilities;
using TD.SandBar;

namespace PELTELOR.ElreVia.Trace.SignalPane
{
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Major Code Smell", "S1200:Classes should not be coupled to too many other classes", Justification = "Will be fixed with TRACE-159")]
    internal class SignalPane : UserControl, ISelectionChangeListener
    {
        /// <summary>
        /// WM_NCHITTEST is the Win32 non-client hit-test message, and HTVSCROLL is the value it
        /// returns for a point on a vertical scroll bar. IsVerticalScrollBarVisible compares the
        /// reply against it.
        /// </summary>
        private const int WM_NCHITTEST = 0x84;
        private const int HTVSCROLL = 7;

        /// <summary>
        /// Created on the first Refill and null before it, so GetDiagram returns null and most
        /// other members fail until a refill has happened.
        /// </summary>
        private SignalPaneTreeTableModel m_model;
        /// <summary>
        /// True while at least one cursor is shown. It is set in Refill and read by AddChildNodes,
        /// which resolves enum signatures only in this mode.
        /// </summary>
        private bool m_bCursorMode;
        /// <summary>
        /// Key under which column widths, expanded nodes and the hide flags are stored for this
        /// trace. It is Guid.Empty until Refill assigns it.
        /// </summary>
        private Guid m_gdTrace;

        /// <summary>
        /// The renderer receives a delegate, not a value, so it reads the hide-instance-paths
        /// option again every time it draws.
        /// </summary>
        private readonly VariableTTVRenderer m_renderer;
        private TraceEditor _owningEditor;
        private ColumnWidthAdjuster _columnWidthAdjuster;
        private readonly List<ISelectionChangeListener> _lstSelectionChangeListeners;
        /// <summary>
        /// True only while DiagramSelected runs. HandleTTVSelectionChanged then skips notifying
        /// listeners about a selection they caused themselves.
        /// </summary>
        private bool _bSelectionChangedFromOutside;
        private readonly DragDropSupportHelper _dragDropSupportHelper;
        /// <summary>
        /// Raised for the duration of OnLayout so that size changes caused by layout do not rescale
        /// the stored column widths.
        /// </summary>
        private bool _bDisableLayoutSensitiveEventHandler;
        private IUserProjectOptions _options;

        private System.ComponentModel.IContainer components;
        private TreeTableView m_ttv;
        private Button m_btOptions;
        private MenuBar m_menuBar;

        internal ICopyPasteHelper CopyPasteHelper { get; set; }

        /// <summary>
        /// Designer mode skips all wiring, which leaves the readonly helpers and the listener list
        /// null there.
        /// </summary>
        public SignalPane()
        {
            InitializeComponent();

            if (!DesignMode)
            {
                m_renderer = new VariableTTVRenderer(GetHideInstancePaths);
                m_bCursorMode = false;
                m_gdTrace = Guid.Empty;

                m_ttv.MouseUp += OnTreeTableViewMouseUp;

                // I could not find a way to add hot key handling
                // via menu structures to this. I could not
                // set a keyboard shortcut in the properties tool
                // window the menuStrip EditText.
                // May be, if more effort is spent, one could win.. 
                m_ttv.KeyUp += OnTreeTableView_KeyUp;

                _dragDropSupportHelper = new DragDropSupportHelper(this);
                m_ttv.NodeDrag += _dragDropSupportHelper.OnNodeDragTTV;
                m_ttv.DragDrop += OnDragDrop;
                m_ttv.DragEnter += _dragDropSupportHelper.OnDragEnterTTV;
                // DragOver reuses the enter handler, so the drop effect is computed again as the
                // pointer moves over different nodes.
                m_ttv.DragOver += _dragDropSupportHelper.OnDragEnterTTV;
                m_ttv.ColumnWidthChanged += OnColumnWidthChanged;
                m_ttv.AfterExpand += OnNodeExpansionStateChanging;
                m_ttv.AfterCollapse += OnNodeExpansionStateChanging;
                m_ttv.SizeChanged += OnTreeTableViewSizeChanged;
                _lstSelectionChangeListeners = new List<ISelectionChangeListener>();

                // Starts with a single column that takes 98 percent of the width.
                // AddOrRemoveCursorValueColumns replaces these percentages whenever the cursor
                // columns change.
                _columnWidthAdjuster = new ColumnWidthAdjuster(m_ttv, new[] { 98 });
                CopyPasteHelper = new CopyPasteHelper();
            }
        }

        internal IUserProjectOptions Options
        {
            // Created lazily on first access unless a caller has injected an implementation
            // through the setter.
            get => _options ?? (_options = new UserProjectOptionsWrapper());
            set => _options = value;
        }

        private void OnDragDrop(object sender, DragEventArgs e)
        {
            _dragDropSupportHelper.OnDragDropTTV(sender, e);
        }

        /// <summary>
        /// Lets callers outside the control drive the drop path with the view as sender, exactly as
        /// a real drop would.
        /// </summary>
        public void OnDragDropTest(DragEventArgs e)
        {
            OnDragDrop(m_ttv, e);
        }

        /// <summary>
        /// When the view is resized, the stored column widths for this trace are rescaled to the
        /// new width. This is skipped while OnLayout is running.
        /// </summary>
        private void OnTreeTableViewSizeChanged(object sender, EventArgs e)
        {
            if (_bDisableLayoutSensitiveEventHandler)
            {
                return;
            }
            StoredColumnWidthsAdjuster.AdjustStoredColumnWidthsToCurrentWidth(m_gdTrace, m_ttv.Size.Width);
        }

        /// <summary>
        /// The flag is cleared in finally, so an exception from base layout cannot leave the size
        /// handler permanently disabled.
        /// </summary>
        protected override void OnLayout(LayoutEventArgs e)
        {
            try
            {
                _bDisableLayoutSensitiveEventHandler = true;
                base.OnLayout(e);
            }
            finally
            {
                _bDisableLayoutSensitiveEventHandler = false;
            }
        }

        /// <summary>
        /// Every expand or collapse persists the complete list of expanded root indices, not just
        /// the node that changed.
        /// </summary>
        private void OnNodeExpansionStateChanging(object sender, TreeTableViewEventArgs e)
        {
            int[] iA = GetExpandedNodes();
            Options.SetListsOfExpandedNodes(m_gdTrace, iA);
        }

        /// <summary>
        /// With a single column the view only fills, so nothing is stored. Otherwise each width is
        /// stored by column index, column count and online state. Two-column and four-column
        /// layouts, online or offline, therefore keep separate sets of widths.
        /// </summary>
        private void OnColumnWidthChanged(object sender, EventArgs e)
        {
            int countColumns = m_ttv.Columns.Count;
            if (1 == countColumns)
            {
                return; // Fill, + / - expands/collapses
            }
            for (int i = 0; i < countColumns; i++)
            {
                Options.SetColumnWidthOfSet(m_gdTrace, i, countColumns, m_ttv.Columns[i].Width, _owningEditor.IsOnline());
            }
        }

        /// <summary>
        /// Reads back the widths that OnColumnWidthChanged stored, using the same key. A negative
        /// result means nothing is stored, and the current width is kept.
        /// </summary>
        internal void RestoreColumnWidths()
        {
            int countColumns = m_ttv.Columns.Count;
            if (1 == countColumns)
            {
                return; // Fill, + / - expands/collapses
            }
            for (int i = 0; i < countColumns; i++)
            {
                int newColumnWidth = Options.GetColumnWidthOfSet(m_gdTrace, i, countColumns, _owningEditor.IsOnline());
                if (newColumnWidth >= 0)
                {
                    m_ttv.Columns[i].Width = newColumnWidth;
                }
            }
        }

        internal void SetOwningEditor(TraceEditor owningEditor)
        {
            _owningEditor = owningEditor;
        }

        /// <summary>
        /// Listeners are never removed. A listener added twice is notified twice.
        /// </summary>
        internal void AddSelectionChangeListener(ISelectionChangeListener selectionChangeListener)
        {
            _lstSelectionChangeListeners.Add(selectionChangeListener);
        }
        
        private void NotifySelectionChangeListeners(int iSelectedDiagram)
        {
            foreach (var selectionChangeListener in _lstSelectionChangeListeners)
            {
                selectionChangeListener.DiagramSelected(iSelectedDiagram);
            }
        }

        /// <summary>
        /// Returns null while no model has been built yet.
        /// </summary>
        internal ITraceDiagram GetDiagram(ITraceDiagram diagram)
        {
            return m_model?.GetDiagram(diagram);
        }

        #region overrides controlling option displaying
        
        /// <summary>
        /// The subscription to the global option storage lives only as long as the handle.
        /// OnHandleDestroyed removes it, so no events reach a pane without a window.
        /// </summary>
        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            if (!DesignMode)
            {
                APEnvironment.OptionStorage.OptionChanged += OnOptionChanged;

                // initial position must be done when handle is created. Due to WF.Control.CreateHandle
                // and W.Control.SetParentHandle subsequent code of InitializeComponent would overwrite
                // it.
                // because of display bug this code will be called a next time
                // browse to PlaceOptionsButton
                PlaceOptionsButton ();
            }
        }

        protected override void OnHandleDestroyed(EventArgs e)
        {
            base.OnHandleDestroyed(e);
            if (!DesignMode)
            {
                APEnvironment.OptionStorage.OptionChanged -= OnOptionChanged;
            }
        }
        #endregion

        /// <summary>
        /// Obtains the editable object. If its trace record carries a diagram compatibility option
        /// other than None, it brings the diagram configuration up to date. The finally block
        /// always hands the object back when one was obtained and restores the project's earlier
        /// dirty flag, so this upgrade alone never marks the project dirty. The editor reloads only
        /// when something changed.
        /// </summary>
        private void UpdateDiagrammsIfNecessary()
        {
            IMetaObject moToModify = null;
            bool bRefreshNeeded = false;
            var project = (IProject3)APEnvironment.Engine.Projects.GetProjectByHandle(_owningEditor.ProjectHandle);
            // Captured before any modification, because SetObject may change the dirty state that
            // is restored afterwards.
            bool bKeepDirtyFlag = project.Dirty;
            try
            {
                moToModify = _owningEditor.GetObjectToModify();
                if (moToModify != null)
                {
                    if (moToModify.Object is ITraceObject6 to)
                    {
                        if (to.Record is ITraceRecord6 tr)
                        {
                            if (tr.Diagrams.CompatibilityOption != DiagramCompatibilityOption.None)
                            {
                                tr.AssureDiagramConfiguration();
                                bRefreshNeeded = true;
                            }
                        }
                    }
                }
            }
            finally
            {
                if (moToModify != null)
                {
                    // Called even when nothing changed. The bRefreshNeeded argument tells the
                    // object manager whether the object was modified.
                    APEnvironment.ObjectMgr.SetObject(moToModify, bRefreshNeeded, _owningEditor);
                    project.SetDirty(bKeepDirtyFlag);
                }
                if (bRefreshNeeded)
                {
                    _owningEditor.Reload();
                }
            }
        }



        /// <summary>
        /// Ctrl+A selects all signal nodes. Modifiers must equal Control exactly, so Ctrl+Shift+A
        /// is ignored, as are views whose model is not a SignalPaneTreeTableModel.
        /// </summary>
        private void OnTreeTableView_KeyUp(object sender, KeyEventArgs e)
        {
            if (!(sender is TreeTableView ttvSender))
            {
                return;
            }

            if (Keys.A == e.KeyCode
                && Keys.Control == e.Modifiers)
            {
                var itt = ttvSender.Model as SignalPaneTreeTableModel;
                if (null == itt)
                {
                    return;
                }
                itt.SelectAllSignalNodes(ttvSender);
            }
        }

        /// <summary>
        /// True when the editor's control sits directly inside a core load window. Mouse clicks
        /// then skip the diagram upgrade.
        /// </summary>
        private bool IsEmbeddedCoreLoadTrace()
        {
            if (_owningEditor?.Control == null)
            {
                return false;
            }
            return _owningEditor.Control.Parent is CoreLoad.CoreLoadWindow;
        }

        /// <summary>
        /// A left click toggles visibility when it lands in a node's checkbox. GetSelectedModelNode
        /// yields null unless exactly one node is selected, so clicks during a multi-selection do
        /// nothing. Any other click on a node only runs the diagram upgrade.
        /// </summary>
        private void OnTreeTableViewMouseUp(object sender, MouseEventArgs e)
        {
            if (MouseButtons.Left != e.Button)
            {
                return;
            }
            if (null == GetSelectedModelNode())
            {
                return;
            }
            TreeTableViewNode vnd = m_ttv.GetNodeAt(e.X, e.Y);
            if (vnd == null)
            {
                return;
            }
            if (!IsEmbeddedCoreLoadTrace())
            {
                UpdateDiagrammsIfNecessary();
            }
            var sn = m_ttv.GetModelNode(vnd) as SignalNode;
            var dn = m_ttv.GetModelNode(vnd) as DiagramNode;
            // The renderer decides from the click position and the node kind whether the checkbox
            // was hit.
            if (!m_renderer.IsWithinCheckbox(e, sn != null, dn != null))
            {
                return;
            }
            if (sn == null)
            {
                // On a diagram node, the diagram and all of its child signals are toggled
                // together.
                m_model.ToggleDiagramAndChildrenVisibilityState(dn);
            }
            else
            {
                // Signal visibility is kept per diagram. In the flat list the parent is not a
                // DiagramNode, so the diagram passed is null and no diagram toggle is called.
                var dm = sn.Parent as DiagramNode;
                ITraceDiagram diagram = dm?.Diag?.Diagram;
                sn.Signal.SetVisible(diagram, !sn.Signal.IsVisible(diagram));
                dm?.ToggleDiagramVisibilityState();
            }
            // After repainting, the editor refills the pane and modifies the object so the new
            // visibility reaches the trace object.
            InvalidateValues();
            _owningEditor?.RefillSignalPaneAndModifyObject();
        }

        /// <summary>
        /// Only the hide-instance-paths option triggers a repaint. Every other option change is
        /// ignored here.
        /// </summary>
        private void OnOptionChanged(object sender, Core.Options.OptionEventArgs e)
        {
            if (Options.IsHideInstancePathsKey(e.OptionKey, e.Value))
            {
                InvalidateValues();
            }
        }

        private bool GetHideInstancePaths()
        {
            return Options.GetHideInstancePaths(m_gdTrace);
        }

        public Control ViewControl => m_ttv;

        /// <summary>
        /// Creates one SignalNode per enabled signal of the record, passing the signal's index in
        /// tr.Signals, not in the diagram. Without a parent node, signals become root nodes of the
        /// flat list. With a parent diagram, only signals the diagram uses are added; its children
        /// are then sorted into diagram order and each is also appended to the flat list. Signals
        /// that match the previous selection are collected in nodesToSelect.
        /// </summary>
        private void AddChildNodes(TraceRec tr, GetCursorsDrawInfo getCursorsDrawInfo, ITreeTableNode rootNode,
            Guid gdApplication, Guid gdSelected, List<ITreeTableNode> nodesToSelect, TraceDiag theOneAndOnlyDiagram,
            DiagramNode parentNode = null, TraceDiag parentDiagramOfSelectedSignal = null)
        {
            for (int i = 0; i < tr.Signals.Count; i++)
            {
                TraceSignal ts = tr.Signals[i];
                bool bUsesVariable = true;
                // Without a parent diagram every signal qualifies. With one, a signal that diagram
                // does not use is skipped.
                if (parentNode?.TraceDiagram != null)
                {
                    bUsesVariable = parentNode.TraceDiagram.UsesVariable(ts.Variable);
                }
                if (bUsesVariable && Configuration.Common.Utils.IsEnabled(ts.Variable))
                {
                    var sn = new SignalNode(m_model, _owningEditor, ts, getCursorsDrawInfo, rootNode, i)
                    {
                        TheOneAndOnlyDiagram = theOneAndOnlyDiagram,
                    };
                    if (parentNode == null)
                    {
                        m_model.AddRootNodeFlatList(sn);
                    }
                    else
                    {
                        parentNode.AddChildNode(sn);
                    }
                    // Enum signatures are resolved only in cursor mode, against the given
                    // application guid.
                    if (m_bCursorMode)
                    {
                        ts.DetermineEnumSignatureIfPossible(gdApplication);
                    }
                    if (IsSignalToConsiderInNewSelection(gdSelected, ts, parentNode, parentDiagramOfSelectedSignal))
                    {
                        nodesToSelect.Add(sn);
                    }
                }
            }
            if (parentNode == null)
            {
                return;
            }
            // Sorting happens before the children are copied to the flat list, so the flat list
            // follows diagram order within each diagram.
            parentNode.SortChildrenAccordingToDiagram();

            foreach (SignalNode sn in parentNode.Children)
            {
                m_model.AddRootNodeFlatList(sn);
            }
        }

        /// <summary>
        /// A signal is reselected when its guid matches the previous selection. If the previously
        /// selected signal had no parent diagram, or this node has none, any match counts.
        /// Otherwise the diagrams must be equal. Example: signal S appears in diagrams A and B and
        /// was selected under B, so only the node under B is reselected.
        /// </summary>
        private static bool IsSignalToConsiderInNewSelection(Guid gdSelected, TraceSignal ts, 
            DiagramNode parentNode, TraceDiag parentDiagramOfSelectedSignal)
        {
            if (ts.guid != gdSelected)
            {
                return false;
            }
            if (parentDiagramOfSelectedSignal == null)
            {
                return true;
            }

            if (parentNode?.Diag == null)
            {
                return true;
            }
            return EqualityComparer<ITraceDiagram>.Default.Equals(parentNode.Diag.Diagram, parentDiagramOfSelectedSignal.Diagram);
        }

        /// <summary>
        /// Zero cursors give no header, no grid lines and one column at 98 percent. Each nonzero
        /// case adds columns only when the model currently shows exactly one fewer cursor, so
        /// repeating the same count leaves the columns unchanged. One cursor gives two columns at
        /// 48/48, and two cursors give four columns at 30/20/20/18. Stored widths are restored over
        /// these defaults in both cases. The single-column case has none to restore.
        /// </summary>
        private void AddOrRemoveCursorValueColumns(int iCountCursors)
        {
            bool bAddCursorValueColumns = 0 < iCountCursors;
            m_ttv.HeaderStyle = bAddCursorValueColumns
                ? ColumnHeaderStyle.Nonclickable
                : ColumnHeaderStyle.None;
            m_ttv.GridLines = bAddCursorValueColumns;
            if (1 <= iCountCursors)
            {
                switch (iCountCursors)
                {
                    case 1:
                        if (m_model.IsDisplayNoCursor)
                        {
                            m_model.Add1stCursorColumn();
                            _columnWidthAdjuster.UpdateDefaultColumnWidthPercentages(new[] { 48, 48 });
                            _columnWidthAdjuster.SetColumnsWidths();
                            RestoreColumnWidths();
                        }
                        break;
                    case 2:
                        if (m_model.IsDisplayOneCursor)
                        {
                            m_model.Add2ndCursorColumnAndDeltaColumn();
                            _columnWidthAdjuster.UpdateDefaultColumnWidthPercentages(new[] { 30, 20, 20, 18 });
                            _columnWidthAdjuster.SetColumnsWidths();
                            RestoreColumnWidths();
                        }
                        break;
                    default:
                        // Only one or two cursors are handled. Larger counts assert in debug
                        // builds and leave the columns as they are.
                        Debug.Assert(false, String.Format("unsupported usecase {0} cursors", iCountCursors));
                        break;
                }
            }
            else
            {
                m_model.RemoveCursorColumns();
                _columnWidthAdjuster.UpdateDefaultColumnWidthPercentages(new[] { 98 });
                _columnWidthAdjuster.SetColumnsWidths();
            }
        }
        
        /// <summary>
        /// Refills without cursors, without cursor draw information and without the trace manager.
        /// </summary>
        public void RefillTest(int iProjectHandle, Guid gdTrace, TraceRec tr, Guid gdApplication)
        {
            Refill(iProjectHandle, gdTrace, tr, null, 0, false, gdApplication);
        }

        /// <summary>
        /// Rebuilds the whole pane from a trace record. The first call also creates the model with
        /// its inline text editor. Selection and the top visible node are captured before clearing
        /// so they can be restored afterwards. More than one diagram gives a hierarchical tree with
        /// indent 20 and plus/minus lines; one or no diagram gives a flat list with indent 5.
        /// Example: three diagrams yield three diagram roots, and one diagram yields a flat list
        /// tied to that diagram.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Critical Code Smell", "S3776:Cognitive Complexity of methods should not be too high", Justification = "Will be fixed with TRACE-159")]
        public void Refill(int iProjectHandle, Guid gdTrace, TraceRec tr, GetCursorsDrawInfo getCursorsDrawInfo,
            int iCountCursors, bool bTraceManagerUsed, Guid gdApplication)
        {
            if (null == m_model)
            {
                var tteditor = new SingleLineIECTextEditorControlTreeTableViewEditor(iProjectHandle, gdApplication,
                    InputAssistantHelper.GetTraceVariableInputAssistant(bTraceManagerUsed),
                    InputAssistantHelper.TraceVariableIntelliSense);
                m_model = SignalPaneTreeTableModel.CreateOneColumnTableModelAndAssignToTreeTableView(m_ttv, m_renderer, tteditor, gdTrace, Options);
                _columnWidthAdjuster?.SetColumnsWidths();
            }

            // The trace guid is assigned before AddOrRemoveCursorValueColumns and the option
            // lookups, because they all key on it.
            bool bCursorMode = (0 != iCountCursors);
            m_gdTrace = gdTrace;
            m_bCursorMode = bCursorMode;
            _dragDropSupportHelper.SetTraceGuid(gdTrace, bTraceManagerUsed);
            // The top visible node is recorded before the rebuild and reapplied in finally after
            // EndUpdate, which keeps the scroll position across refills.
            var top = NodeDescription.IdentifyTopNode(m_ttv);
            m_ttv.BeginUpdate();
            TraceSignal selectedSignal = GetSelectedSignal();
            Guid gdSelected = selectedSignal?.guid ?? Guid.Empty;
            // The selected diagram node, if any, is remembered so the same diagram can be
            // reselected in the new tree.
            var theOneAndOnlyDiagram = GetSelectedDiagramNode()?.TraceDiagram;
            TraceDiag parentDiagramOfSelectedSignal = null;
            if (GetSelectedModelNode() is SignalNode selectedSignalNode)
            {
                if (selectedSignalNode.Parent is DiagramNode parentDiagramOfSelectedSignalNode)
                {
                    parentDiagramOfSelectedSignal = parentDiagramOfSelectedSignalNode.Diag;
                }
            }

            try
            {
                
                m_model.ClearRootNodes();
                AddOrRemoveCursorValueColumns(iCountCursors);
                TraceDiag[] tds = tr.Diagrams.ToArray();
                bool bHierarchical = 1 < tds.Length;
                m_ttv.ShowPlusMinus = bHierarchical;
                m_ttv.ShowRootLines = bHierarchical;
                m_ttv.ShowLines = bHierarchical;
                m_ttv.Indent = bHierarchical ? 20 : 5;
                var nodesToSelect = new List<ITreeTableNode>();
                if (bHierarchical)
                {
                    foreach (TraceDiag td in tds)
                    {
                        var dm = new DiagramNode(m_model, _owningEditor, td);
                        AddChildNodes(tr, getCursorsDrawInfo, dm, gdApplication, gdSelected, nodesToSelect, null,
                            dm, parentDiagramOfSelectedSignal);
                        m_model.AddRootNodeHierarchical(dm);
                        if (EqualityComparer<ITraceDiagram>.Default.Equals(theOneAndOnlyDiagram, td.Diagram))
                        {
                            nodesToSelect.Add(dm);
                        }
                    }
                }
                else
                {
                    // theOneAndOnlyDiag is set only when exactly one diagram exists. With none,
                    // the signal nodes carry no diagram.
                    TraceDiag theOneAndOnlyDiag = null;
                    if (1 == tds.Length)
                    {
                        theOneAndOnlyDiag = tds[0];
                    }

                    AddChildNodes(tr, getCursorsDrawInfo, m_model.Sentinel, gdApplication, gdSelected, nodesToSelect,
                        theOneAndOnlyDiag); // single column
                }
                // Diagram nodes are displayed only in hierarchical mode and only while the
                // per-trace hide-diagrams option is off.
                m_model.SetPresentationStyle(bHierarchical && !Options.GetHideDiagrams(m_gdTrace));
                // Expansion is restored by root index when a state was saved. Otherwise every node
                // is expanded.
                if (Options.NodeExpansionStateSaved(m_gdTrace))
                {
                    RestoreExpansionState(Options.GetListsOfExpandedNodes(m_gdTrace));
                }
                else
                {
                    m_ttv.ExpandAll ();
                }
                // Model nodes that have no view node are skipped, and nodes that are already
                // selected are not set again.
                foreach (ITreeTableNode modelNode in nodesToSelect)
                {
                    var viewNode = m_ttv.GetViewNode(modelNode);
                    if (null != viewNode && !viewNode.Selected)
                    {
                        viewNode.Selected = true;
                    }
                }
            }
            finally
            {
                m_ttv.EndUpdate();
                top?.SetTopNode(m_ttv, m_model);
            }
            // browse to OnHandleCreated
            PlaceOptionsButton ();
        }

        internal void RestoreExpansionState(int[] expandedNodes)
        {
            if (expandedNodes != null)
            {
                ExpandNodes(expandedNodes);
            }
        }

        /// <summary>
        /// Returns the positions of expanded root-level nodes. Example: roots 0 and 2 expanded out
        /// of three gives [0, 2]. Because the positions are indices, they refer to whichever roots
        /// occupy those places when the state is restored.
        /// </summary>
        internal int[] GetExpandedNodes()
        {
            var expandedNodes = new List<int>();
            if (m_ttv != null)
            {
                int countOfRootLevelNodes = m_ttv.Model.Sentinel.ChildCount;
                for (int i = 0; i < countOfRootLevelNodes; i++)
                {
                    ITreeTableNode node4Id = m_ttv.Model.Sentinel.GetChild(i);
                    TreeTableViewNode node = m_ttv.GetViewNode(node4Id);
                    if (node != null)
                    {
                        if (node.Expanded)
                        {
                            expandedNodes.Add(i);
                        }
                    }
                }
            }

            return expandedNodes.ToArray();
        }

        /// <summary>
        /// The indices are first collected into a set, so duplicates cost nothing. Then each root
        /// whose position is in the set is expanded. Indices beyond the root count are simply never
        /// reached. Layout and update are both resumed in finally.
        /// </summary>
        internal void ExpandNodes(int[] rootNodesToExpand)
        {
            if (m_ttv != null)
            {
                if (rootNodesToExpand != null)
                {
                    var rnt4 = new HashSet<int>();
                    for (var idx = 0; idx < rootNodesToExpand.Count(); idx++)
                    {
                        rnt4.Add(rootNodesToExpand.ElementAt(idx));
                    }

                    try
                    {
                        m_ttv.BeginUpdate();
                        // don't ask me why to freeze, but it is now essential and has a 
                        // poisitve side effect also. Scrolling process occurs now in time as well.
                        m_ttv.SuspendLayout();
                        int countOfRootLevelNodes = m_ttv.Model.Sentinel.ChildCount;
                        for (int i = 0; i < countOfRootLevelNodes; i++)
                        {
                            if (rnt4.Contains(i))
                            {
                                ITreeTableNode node4Id = m_ttv.Model.Sentinel.GetChild(i);
                                var node = m_ttv.GetViewNode(node4Id);
                                node?.Expand();
                            }
                        }
                    }
                    finally
                    {
                        m_ttv.ResumeLayout();
                        m_ttv.EndUpdate();
                    }
                }
            }
        }

        /// <summary>
        /// The model invalidation is wrapped in BeginUpdate/EndUpdate so the view repaints only
        /// once.
        /// </summary>
        public void InvalidateValues()
        {
            m_ttv.BeginUpdate();
            try
            {
                m_model.InvalidateValues();
            }
            finally
            {
                m_ttv.EndUpdate();
            }
        }

        public TraceSignal GetSelectedSignal()
        {
            return GetSelectedNode()?.Signal;
        }

        /// <summary>
        /// Removes the single selected signal node from the model and returns its signal, or null
        /// when no single signal node is selected. owningDiagram is the parent diagram in
        /// hierarchical mode. bLastSignalRemoved is true when the node had no following sibling in
        /// the view. The node to select next is chosen while the view node still exists and is then
        /// selected after removal.
        /// </summary>
        public TraceSignal RemoveSelectedSignal(out ITreeTableNode modelNodeToSelectAfterRemove, 
            out bool bLastSignalRemoved, out ITraceDiagram owningDiagram)
        {
            modelNodeToSelectAfterRemove = null;
            bLastSignalRemoved = false;
            owningDiagram = null;
            m_ttv.BeginUpdate();

            try
            {
                ISignalNode sn = GetSelectedNode();
                if (null == sn)
                {
                    return null;
                }

                if (sn.Parent is DiagramNode parentDiagramNode)
                {
                    owningDiagram = parentDiagramNode.Diag.Diagram;
                }

                var vnd = m_ttv.GetViewNode(sn);
                bLastSignalRemoved = null != vnd && null == vnd.NextNode;
                TreeTableViewNode vndToSelectAfterDelete = DetermineViewNodeToSelectAfterRemoveVariable(vnd);

                m_model.RemoveRootNode(sn);

                if (null != vndToSelectAfterDelete)
                {
                    vndToSelectAfterDelete.Selected = true;
                    modelNodeToSelectAfterRemove = m_ttv.GetModelNode(vndToSelectAfterDelete);
                }

                return sn.Signal;
            }
            finally
            {
                m_ttv.EndUpdate();
            }
        }

        /// <summary>
        /// Prefers the next sibling, then the previous one. For the only signal under a diagram, it
        /// moves to a neighbouring diagram: the previous one when this was the last diagram,
        /// otherwise the next one. Example with three diagrams: removing the sole signal of diagram
        /// 1 selects the first signal of diagram 2, and removing that of diagram 2 selects the last
        /// signal of diagram 1, when these are expanded. A lone signal in the flat list yields
        /// null.
        /// </summary>
        private TreeTableViewNode DetermineViewNodeToSelectAfterRemoveVariable(TreeTableViewNode vnd)
        {
            TreeTableViewNode vndToSelectAfterDelete;
            if (null != vnd.NextNode)
            {
                vndToSelectAfterDelete = vnd.NextNode;
            }
            else
            {
                if (null != vnd.PrevNode)
                {
                    vndToSelectAfterDelete = vnd.PrevNode;
                }                
                else 
                {
                    var currentSignal = m_ttv.GetModelNode(vnd);
                    if (currentSignal.Parent is DiagramNode dn)
                    {
                        int index = dn.Parent.GetIndex(dn);
                        if (index < 0
                            || index >= dn.Parent.ChildCount)
                        {
                            return null;
                        }
                        int lastDiagramNodeIndex = dn.Parent.ChildCount - 1;
                        if (index == lastDiagramNodeIndex)
                        {
                            var diagramNodeModel = dn.Parent.GetChild(index - 1);
                            return GetDiagramNodeOrDedicatedSignalNode(diagramNodeModel, true);
                        }
                        else
                        {
                            var diagramNodeModel = dn.Parent.GetChild(index + 1);
                            return GetDiagramNodeOrDedicatedSignalNode(diagramNodeModel, false);
                        }
                    }
                    vndToSelectAfterDelete = null;
                }
            }
            return vndToSelectAfterDelete;
        }

        /// <summary>
        /// Returns the diagram's own view node when it is collapsed or empty. Otherwise it returns
        /// the view node of the diagram's last or first child, as the flag selects.
        /// </summary>
        private TreeTableViewNode GetDiagramNodeOrDedicatedSignalNode(ITreeTableNode diagramNode, bool bLastAndNotFirst)
        {
            var diagramNodeView = m_ttv.GetViewNode(diagramNode);
            if (null == diagramNodeView)
            {
                return null;
            }
            if (!diagramNodeView.Expanded)
            {
                return diagramNodeView;
            }
            if (0 == diagramNode.ChildCount)
            {
                return diagramNodeView;
            }
            int iIndex = bLastAndNotFirst ? diagramNode.ChildCount - 1 : 0;
            var modelNode = diagramNode.GetChild(iIndex);
            if (modelNode == null)
            {
                return diagramNodeView;
            }
            return m_ttv.GetViewNode(modelNode);
        }

        /// <summary>
        /// Yields a node only when exactly one is selected. With zero or several, every helper
        /// built on it returns null, so CanCopy, CanCut and CanDelete are false during a
        /// multi-selection.
        /// </summary>
        private ITreeTableNode GetSelectedModelNode()
        {
            TreeTableViewNodeCollection selectedNodes = m_ttv.SelectedNodes;
            if (1 == selectedNodes.Count)
            {
                return m_ttv.GetModelNode(selectedNodes[0]);
            }
            return null;
        }

        internal ISignalNode GetSelectedNode()
        {
            return GetSelectedModelNode() as ISignalNode;
        }

        internal DiagramNode GetSelectedDiagramNode()
        {
            return GetSelectedModelNode() as DiagramNode;
        }

        /// <summary>
        /// Position of the selected diagram among the root nodes. It is -1 when the selection is
        /// not a single diagram node or the model is not a DefaultTreeTableModel.
        /// </summary>
        internal int GetSelectedDiagramNodeIndex()
        {
            if (!(GetSelectedModelNode() is DiagramNode selectedDiagramNode))
            {
                return -1;
            }
            if (!(m_ttv.Model is DefaultTreeTableModel ttm))
            {
                return -1;
            }
            return ttm.Sentinel.GetIndex(selectedDiagramNode);
        }

        /// <summary>
        /// Returns the selected diagram itself or the parent diagram of a selected signal. It is
        /// null in the flat list or when nothing, or more than one node, is selected.
        /// </summary>
        internal DiagramNode GetOwingDiagramNode()
        {
            DiagramNode dn = null;
            var selectedModelNode = GetSelectedModelNode();
            if (null != selectedModelNode)
            {
                dn = selectedModelNode as DiagramNode ?? selectedModelNode.Parent as DiagramNode;
            }
            return dn;
        }

        /// <summary>
        /// Runs lazily, so the selection is read when the sequence is enumerated, not when this
        /// method is called. Selected nodes that are not AbstractEditableNode are skipped.
        /// </summary>
        internal IEnumerable<AbstractEditableNode> GetSelectedNodes()
        {
            TreeTableViewNodeCollection selNodes = m_ttv.SelectedNodes;
            int iCountSelectedNodes = selNodes.Count;
            for (int i = 0; i < iCountSelectedNodes; i++)
            {
                if (m_ttv.GetModelNode(selNodes[i]) is AbstractEditableNode node)
                {
                    yield return node;
                }
            }
        }

        /// <summary>
        /// Works out where pasted signals go. After a selected signal they go right behind it in
        /// its parent, with a null diagram when that parent is the root. Into a selected diagram
        /// they go at position 0. In a non-empty flat list without a selection they go at the end.
        /// Otherwise they go at 0 with no diagram.
        /// </summary>
        private void GetInsertionPosition(out DiagramNode diagramNode, out int insertionIndex)
        {
            diagramNode = null;
            insertionIndex = 0;
            if (GetSelectedModelNode() is ISignalNode signalNode && signalNode.Parent != null)
            {
                diagramNode = signalNode.Parent as DiagramNode;
                insertionIndex = signalNode.Parent.GetIndex(signalNode) + 1;
            }
            else if (GetSelectedModelNode() is DiagramNode diagramNodeSelected)
            {
                diagramNode = diagramNodeSelected;
                insertionIndex = 0;
            }
            else if(WeAreInSingleDiagramMode())
            {
                insertionIndex = m_ttv.Model.Sentinel.ChildCount;
            }
        }

        /// <summary>
        /// True only when the root level has at least one node and every root is a signal node. An
        /// empty pane counts as not single-diagram.
        /// </summary>
        private bool WeAreInSingleDiagramMode()
        {
            bool bIsSingleDiagramMode = true;
            for (int i = 0; i < m_ttv.Model.Sentinel.ChildCount; ++i)
            {
                bIsSingleDiagramMode = bIsSingleDiagramMode && m_ttv.Model.Sentinel.GetChild(i) is ISignalNode;
            }
            return m_ttv.Model.Sentinel.HasChildren && bIsSingleDiagramMode;
        }

        /// <summary>
        /// Rebuilds the menu on each click from the current option values and shows it just below
        /// the button. The hide-diagrams item is visible only when the editor can display diagrams.
        /// </summary>
        private void m_btOptions_Click (object sender, System.EventArgs e)
        {
            var rootMenu = new MenuBarItem();
            m_menuBar.Items.Add (rootMenu);

            var menuItem = new MenuButtonItem();
            menuItem.Text = Strings.Cmd_HideInstancePaths;
            menuItem.Icon = default;
            menuItem.BeginGroup = true;
            menuItem.Checked = GetHideInstancePaths();
            menuItem.Activate += OnHideInstancePath;
            rootMenu.Items.Add (menuItem);

            menuItem = new MenuButtonItem();
            menuItem.Text = Strings.Cmd_HideDiagrams;
            menuItem.Icon = default;
            menuItem.Checked = Options.GetHideDiagrams(m_gdTrace);
            menuItem.Visible = _owningEditor.CanDisplayDiagrams();
            menuItem.Activate += OnHideDiagrams;
            rootMenu.Items.Add (menuItem);

            rootMenu.Show (this, new Point (m_btOptions.Left, m_btOptions.Bottom + 1));
            // release menu items to prevent sandbar to
            // dispose them (when compiler tools options change or other window operations occur.
            m_menuBar.Items.Clear();
        }

        /// <summary>
        /// Flips the per-trace hide-diagrams option, then tells the editor through ConfigChanged.
        /// </summary>
        private void OnHideDiagrams(object sender, EventArgs e)
        {
            Options.ToggleHideDiagrams(m_gdTrace);
            _owningEditor.ConfigChanged();
        }

        private void OnHideInstancePath(object sender, System.EventArgs e)
        {
            Options.ToggleHideInstancePaths(m_gdTrace);
        }

        /// <summary>
        /// Hides the whole options button, which also removes access to the hide-diagrams entry.
        /// </summary>
        internal void HideInstancePathOption()
        {
            m_btOptions.Visible = false;
        }

        protected override void OnSizeChanged(EventArgs e)
        {
            base.OnSizeChanged(e);
            PlaceOptionsButton();
        }

        /// <summary>
        /// Puts the button in the top-right corner, one scroll bar wide and one thumb high. When
        /// the vertical scroll bar is visible, the button moves left by one more scroll bar width.
        /// Example: width 300 and scroll bar width 17 give x = 265 with the bar and x = 282 without
        /// it.
        /// </summary>
        void PlaceOptionsButton ()
        {
            if (IsVerticalScrollBarVisible())
            {
                m_btOptions.Bounds = new Rectangle (Width - 2 * SystemInformation.VerticalScrollBarWidth - 1, SystemInformation.BorderSize.Height, SystemInformation.VerticalScrollBarWidth, SystemInformation.VerticalScrollBarThumbHeight);
            }
            else
            {
                m_btOptions.Bounds = new Rectangle (Width - SystemInformation.VerticalScrollBarWidth - 1, SystemInformation.BorderSize.Height, SystemInformation.VerticalScrollBarWidth, SystemInformation.VerticalScrollBarThumbHeight);
            }
        }

        /// <summary>
        /// Hit-tests a point three pixels inside the view's top-right corner. The message goes to
        /// the view's first child control, with the screen coordinates packed as X in the low 16
        /// bits and Y in the high 16 bits.
        /// </summary>
        bool IsVerticalScrollBarVisible()
        {
            Point point = new Point (m_ttv.Width - 3, 3);
            point = m_ttv.PointToScreen (point);
            var lh = PInvoke.User32.SendMessage (m_ttv.Controls[0].Handle, WM_NCHITTEST, 0, (uint)(point.X | (point.Y << 16)));
            return lh == HTVSCROLL;
        }

        /// <summary>
        /// Each of these request methods forwards to the editor's signal pane handler. When the
        /// editor has no handler, the request is dropped without effect.
        /// </summary>
        private void OnAddSignalVariableRequested(ITraceVariable variable, int index, ITraceDiagram diagram)
        {
            _owningEditor.SignalPaneHandler?.OnSignalPaneAddSignalVariableRequested(variable, index, diagram);
        }

        internal void OnAddSignalRequested(string stExp, int idxDst, ITraceDiagram diagram)
        {
            _owningEditor.SignalPaneHandler?.OnSignalPaneAddSignalRequested(stExp, idxDst, diagram);
        }

        internal void OnAddSignalNodeRequested(TraceSignal ts, int idxDst, ITraceDiagram diagram = null)
        {
            _owningEditor.SignalPaneHandler?.OnSignalPaneAddSignalNodeRequested(ts, idxDst, diagram);
        }
        
        internal void OnMoveSignalRequested(int idxSrcIndexInSignallist, int idxDstIndexInControl, int iParentNodeIndexSrc, int iParentNodeIndexDst, bool bCopy = false)
        {
            _owningEditor.SignalPaneHandler?.OnSignalPaneMoveSignalRequested(idxSrcIndexInSignallist, idxDstIndexInControl, iParentNodeIndexSrc, iParentNodeIndexDst, bCopy);
        }

        internal void OnMoveDiagramRequested(int idxSrc, int idxDst)
        {
            _owningEditor.SignalPaneHandler?.OnSignalPaneMoveDiagramRequested(idxSrc, idxDst);
        }

        private void OnAddDiagramRequested(ITraceDiagram diagram, int idxDst)
        {
            _owningEditor.SignalPaneHandler?.OnSignalPaneAddDiagramRequested(diagram, idxDst, _owningEditor);
        }

        protected void OnSelectedSignalChanged()
        {
            _owningEditor.SignalPaneHandler?.HandleSelectedSignalChanged(GetSelectedSignal(), _owningEditor);
        }

        /// <summary>
        /// Copy works for a single selected signal or diagram, while cut and delete need a single
        /// selected signal.
        /// </summary>
        internal bool CanCopy
        {
            get
            {
                return null != GetSelectedNode() || null != GetSelectedDiagramNode();
            }
        }

        internal bool CanCut
        {
            get
            {
                return null != GetSelectedNode();
            }
        }

        internal bool CanDelete
        {
            get
            {
                return null != GetSelectedNode();
            }
        }
        internal bool CanPaste
        {
            get
            {
                return CopyPasteHelper.CanPaste;
            }
        }

        /// <summary>
        /// A selected diagram is copied as a diagram. A selected signal is copied on its own,
        /// except when diagrams are hidden and the signal belongs to a diagram; then the whole
        /// parent diagram is copied.
        /// </summary>
        public void Copy()
        {
            var sn = GetSelectedNode();
            if (sn == null)
            {
                var diagramNode = GetSelectedDiagramNode();
                if (diagramNode != null)
                {
                    CopyPasteHelper.Copy(diagramNode);    
                }
            }
            else
            {
                if (Options.GetHideDiagrams(m_gdTrace))
                {
                    if (sn.Parent is DiagramNode diagramNode)
                    {
                        CopyPasteHelper.Copy(diagramNode);
                        return;
                    }
                }
                CopyPasteHelper.Copy(sn);
            }
        }

        /// <summary>
        /// A pasted diagram gets a fresh identity and an empty variable list. It is added at the
        /// index derived from the current selection, and the signals stored with it on the
        /// clipboard are then added at positions 0, 1, 2 and so on. A pasted signal or variable
        /// goes to the position computed by GetInsertionPosition. A diagram matches neither of
        /// those later branches.
        /// </summary>
        internal void Paste()
        {
            object pastedObject = CopyPasteHelper.Paste();

            if (pastedObject is ITraceDiagram3 diagram)
            {
                diagram.EnsureUniqueDiagramIdentification();
                // The variables are cleared so that the signals are added one by one through the
                // handler, in clipboard order.
                diagram.Variables.Clear();
                int idxDst = m_model.GetIndexOfSelectedDiagramNode(GetSelectedModelNode());
                OnAddDiagramRequested(diagram, idxDst);

                List<TraceSignal> lstAdditionalClipboardData = CopyPasteHelper.GetAdditionalClipboardDataForDiagramNode();
                int iCount = 0;
                foreach (TraceSignal ts in lstAdditionalClipboardData)
                {
                    OnAddSignalNodeRequested(ts, iCount++, diagram);
                }
            }

            DiagramNode dnInsert;
            int iIndex;
            GetInsertionPosition(out dnInsert, out iIndex);
            var td = dnInsert?.TraceDiagram;

            if (pastedObject is TraceSignal signal)
            {
                OnAddSignalNodeRequested(signal, iIndex, td);
            }
            else if (pastedObject is ITraceVariable3 variable)
            {
                OnAddSignalVariableRequested(variable, iIndex, td);
            }
        }

        /// <summary>
        /// The editor hears about every selection change. Listeners hear only about diagram
        /// selections that did not come in through DiagramSelected, translated to visible-diagram
        /// indices.
        /// </summary>
        private void HandleTTVSelectionChanged(Object sender, System.EventArgs e)
        {
            OnSelectedSignalChanged();
            if (!_bSelectionChangedFromOutside)
            {
                ITreeTableNode selectedNode = GetSelectedModelNode();
                if (m_model.HandleDiagramSelected(selectedNode, out int iSelectedDiagram))
                {
                    NotifySelectionChangeListeners(SkipHiddenDiagrams(iSelectedDiagram));
                }
            }
        }

        /// <summary>
        /// Converts a model diagram index into an index among visible diagrams. Example:
        /// visibilities [true, false, true] and index 2 find one hidden diagram at or before it,
        /// giving 1. Index 1 is hidden and gives -1. With diagrams hidden and no visibility
        /// entries, the index passes through unchanged.
        /// </summary>
        private int SkipHiddenDiagrams(int iSelectedDiagram)
        {
            var bVisibilities = m_model.GetVisibilityOfNodes ().ToArray ();
            if (Options.GetHideDiagrams(_owningEditor.ObjectGuid) && 0 == bVisibilities.Length)
            {
                return iSelectedDiagram;
            }
            if (iSelectedDiagram < 0
                || iSelectedDiagram >= bVisibilities.Length
                || !bVisibilities[iSelectedDiagram])
            {
                return -1;
            }
            int iB = 0;
            int iRes = iSelectedDiagram;
            for (; iB <= iSelectedDiagram; iB++)
            {
                if (!bVisibilities[iB])
                {
                    iRes--;
                }
            }
            return iRes;
        }

        internal void SelectNthRootNode(int iWhichSignalNodeToSelect)
        {
            m_model.SelectNthRootNode(iWhichSignalNodeToSelect);
        }

        internal void SelectNthChildNodeOfMthRootNode(int iWhichChildNodeToSelect, int iWhichRootNodeToConsider)
        {
            m_model.SelectNthChildNodeOfMthRootNode(iWhichChildNodeToSelect, iWhichRootNodeToConsider);
        }

        /// <summary>
        /// Unlike GetSelectedNode, this works with multi-selection. It is true when any selected
        /// node is a signal node.
        /// </summary>
        internal bool AtLeastOneVariableSelected
        {
            get
            {
                var selectedNodes = m_ttv.SelectedNodes.Select((viewNode) => m_ttv.GetModelNode(viewNode));
                return selectedNodes.OfType<SignalNode>().Any();
            }
        }

        /// <summary>
        /// Sets each selected signal's variable name as the y-axis description of its diagram.
        /// Flat-list nodes use TheOneAndOnlyDiagram, which exists only when the record has exactly
        /// one diagram; otherwise nothing changes. With several selected signals in one diagram,
        /// the last one processed wins.
        /// </summary>
        internal void UseVariableNameAsYAxisLabel()
        {
            var selectedNodes = m_ttv.SelectedNodes.Select((viewNode) => m_ttv.GetModelNode(viewNode));
            var selectedSignalNodes = selectedNodes.OfType<SignalNode>();
            foreach (SignalNode signalNode in selectedSignalNodes)
            {
                if (signalNode.Parent is DiagramNode diagramNode)
                {
                    diagramNode.Diag.Diagram.Appearance.YAxisDefault.DrawDescription = true;
                    diagramNode.Diag.Diagram.Appearance.YAxisDefault.Description = signalNode.Signal.VariableName;
                }
                else
                {
                    if(signalNode.TheOneAndOnlyDiagram != null)
                    {
                        signalNode.TheOneAndOnlyDiagram.Diagram.Appearance.YAxisDefault.DrawDescription = true;
                        signalNode.TheOneAndOnlyDiagram.Diagram.Appearance.YAxisDefault.Description = signalNode.Signal.VariableName;
                    }
                }
            }
        }

        internal void GetIndicesOfSelectedNode(ITreeTableNode selectedModelNode, bool bLastSignalRemoved,
            bool bDiagramsHidden, out int iIndexDiagramNode, out int iIndexSignalNode)
        {
            m_model.GetIndicesOfSelectedNode(selectedModelNode, bLastSignalRemoved, bDiagramsHidden, 
                out iIndexDiagramNode,
                out iIndexSignalNode);
        }

        /// <summary>
        /// The flag is set in try/finally around the model call. Selection events raised while the
        /// model selects the diagram are therefore not passed back to listeners, even if the call
        /// throws.
        /// </summary>
        public void DiagramSelected(int iWhichDiagram)
        {
            try
            {
                _bSelectionChangedFromOutside = true;
                bool bDiagramsHidden = Options.GetHideDiagrams(_owningEditor.ObjectGuid);
                m_model.DiagramSelected(iWhichDiagram, bDiagramsHidden);
            }
            finally
            {
                _bSelectionChangedFromOutside = false;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary>
        /// Controls added earlier sit higher in the z-order, so the menu bar and the options button
        /// lie on top of the view and can overlay its scroll area.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            var resources = new System.ComponentModel.ComponentResourceManager(typeof(SignalPane));
            m_ttv = new TreeTableView();
            m_btOptions = new Button();
            m_menuBar = new MenuBar();
            SuspendLayout();
            // 
            // m_ttv
            // 
            m_ttv.AllowColumnReorder = false;
            m_ttv.AllowDrop = true;
            m_ttv.AutoRestoreSelection = false;
            m_ttv.BackColor = SystemColors.Window;
            m_ttv.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            resources.ApplyResources(m_ttv, "m_ttv");
            m_ttv.DoNotShrinkColumnsAutomatically = true;
            m_ttv.ForceFocusOnClick = false;
            m_ttv.GridLines = false;
            m_ttv.HeaderStyle = ColumnHeaderStyle.None;
            m_ttv.HideSelection = false;
            m_ttv.ImmediateEdit = false;
            m_ttv.Indent = 5;
            m_ttv.KeepColumnWidthsAdjusted = false;
            m_ttv.Model = null;
            m_ttv.MultiSelect = true;
            m_ttv.Name = "m_ttv";
            m_ttv.NoSearchStrings = false;
            m_ttv.OnlyWhenFocused = false;
            m_ttv.OpenEditOnDblClk = false;
            m_ttv.ReadOnly = false;
            m_ttv.Scrollable = true;
            m_ttv.ShowLines = false;
            m_ttv.ShowPlusMinus = false;
            m_ttv.ShowRootLines = false;
            m_ttv.ToggleOnDblClk = false;
            m_ttv.SelectionChanged += HandleTTVSelectionChanged;
            // 
            // m_btOptions
            // 
            resources.ApplyResources(m_btOptions, "m_btOptions");
            m_btOptions.Name = "m_btOptions";
            m_btOptions.UseVisualStyleBackColor = true;
            m_btOptions.Click += m_btOptions_Click;
            // 
            // m_menuBar
            // 
            m_menuBar.Guid = new Guid("34cc6f8f-c31f-4ea1-8b56-e2d137495e87");
            resources.ApplyResources(m_menuBar, "m_menuBar");
            m_menuBar.Name = "m_menuBar";
            m_menuBar.OwnerForm = null;
            // 
            // SignalPane
            // 
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
            Controls.Add(m_menuBar);
            Controls.Add(m_btOptions);
            Controls.Add(m_ttv);
            resources.ApplyResources(this, "$this");
            Name = "SignalPane";
            ResumeLayout(false);
        }

        #endregion
    }
}
