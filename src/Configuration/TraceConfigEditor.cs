/*
 * Hosts a trace configuration editor: a user control with two tree-table views (the trace record
 * with its variables, and a second tree for diagrams), a settings panel, link labels and a context
 * menu. Initialize builds the controls and pairs each settings control with its own controller,
 * then creates one dialog controller. Every user action is forwarded to that dialog controller,
 * which calls back through the ITraceConfigDialogModelListener methods to set models, selections,
 * visibility and enabled states. The _bFromController flag is raised during those callbacks so
 * that the selection events they cause are not sent back. A nested layout engine places the
 * controls by hand, scaled by screen factors, and the inner splitter position is stored and
 * restored per trace guid.
 */
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.Controls.Controls;

using PELTELOR.ElreVia.Trace.Configuration.TableModel;
using PELTELOR.ElreVia.Trace.Configuration.Common;

using PELTELOR.ElreVia.Core.Objects;

using PELTELOR.ElreVia.TraceObject;

using PELTELOR.ElreVia.Trace.Configuration.Variable;
using PELTELOR.ElreVia.Trace.Configuration.Appearance;
using PELTELOR.ElreVia.Trace.Configuration.Record;
using PELTELOR.ElreVia.Trace.Configuration.Appearance.Axis;

using System.Drawing;
using System.Windows.Forms;
using System.Windows.Forms.Layout;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.InputAssistant;
using System;
using System.ComponentModel;
using System.Collections.Generic;

namespace PELTELOR.ElreVia.Trace.Configuration
{
    /// <summary>
    /// Acts as the view for the dialog controller. It implements the model-listener interface that
    /// the controller calls, and turns control events into calls on ITraceConfigDialogViewListener.
    /// Apart from the parameter category, nothing is built until Initialize has run.
    /// </summary>
    public class TraceConfigEditor : UserControl, ITraceConfigDialogModelListener
    {
        #region members

        /// <summary>
        /// Dialog controller that receives every user action. It is assigned in Initialize, so the
        /// event handlers that use it must not fire before then.
        /// </summary>
        ITraceConfigDialogViewListener _traceConfigDialogViewListener;
        /// <summary>
        /// set while the controller updates the view, so that view events are not passed back
        /// </summary>
        bool _bFromController;

        /// <summary>
        /// Settings controls are created once in Initialize and reused. TraceNodesSelected docks at
        /// most one of them into _panelSettings, chosen by the kind of the selected node. The time
        /// and y axes use two separate instances of the same control type, each with its own
        /// controller.
        /// </summary>
        RecordSettingsControl _recordSettingsControl;
        VariableSettingsControl _variableSettingsControl;
        AppearanceSettingsControl _appearanceSettingsControl;
        AxisSettingsControl _timeAxisSettingsControl;
        AxisSettingsControl _yAxisSettingsControl;

        /// <summary>
        /// Created in the constructor and handed to both the record and the variable settings
        /// controllers, so the two share one instance.
        /// </summary>
        readonly IInputAssistantCategory _catParams;

        /// <summary>
        /// Guid of the trace object, taken from moTrace in Initialize. It is the key under which
        /// the inner splitter position is stored and restored.
        /// </summary>
        private System.Guid _gdTrace;

        /// <summary>
        /// we do not want to hanlde any splitter movement and store it within the options during layouting
        /// </summary>
        bool _bDuringLayouting;

        /// <summary>
        /// The tree that last got focus, or Undefined after either tree lost it. It is passed to
        /// the controller just before the context menu pops up, so the entries can be set for that
        /// tree.
        /// </summary>
        EditorPosition _eTreetableviewHavingFocus;

        #endregion

        #region construction/destruction

        /// <summary>
        /// Only the parameter category is built here. Child controls, menu and controllers come
        /// from Initialize, which callers must invoke before the control is shown.
        /// </summary>
        public TraceConfigEditor()
        {
            _catParams = ConfH.CreateParamInputCategory();
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // components is created by InitializeComponent, so it stays null if Initialize was
            // never called; the null check covers that case.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the child controls from resources and hooks both trees to the same selection,
        /// drag, drop and focus handlers, which tell the trees apart by sender. The outer split
        /// container holds the inner one in its first panel and the settings panel in its second.
        /// The inner one holds the record tree in its first panel and the diagram tree in its
        /// second.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(TraceConfigEditor));
            this._divider = new System.Windows.Forms.Label();
            this._linkAddVariable = new System.Windows.Forms.LinkLabel();
            this._linkDeleteVariable = new System.Windows.Forms.LinkLabel();
            this._menuBar = new TD.SandBar.MenuBar();
            this._contextMenu = new TD.SandBar.MenuBarItem();
            this._treeTableViewDiagrams = new PELTELOR.ElreVia.Controls.Controls.TreeTableView();
            this._treeTableView = new PELTELOR.ElreVia.Controls.Controls.TreeTableView();
            this._tt = new System.Windows.Forms.ToolTip(this.components);
            this._panelSettings = new System.Windows.Forms.Panel();
            this._linkAddDiagram = new System.Windows.Forms.LinkLabel();
            this._linkDeleteDiagram = new System.Windows.Forms.LinkLabel();
            this._linkResetAppearance = new System.Windows.Forms.LinkLabel();
            this._splitContainerOuter = new System.Windows.Forms.SplitContainer();
            this._splitContainerInner = new System.Windows.Forms.SplitContainer();
            ((System.ComponentModel.ISupportInitialize)(this._splitContainerOuter)).BeginInit();
            this._splitContainerOuter.Panel1.SuspendLayout();
            this._splitContainerOuter.Panel2.SuspendLayout();
            this._splitContainerOuter.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this._splitContainerInner)).BeginInit();
            this._splitContainerInner.Panel1.SuspendLayout();
            this._splitContainerInner.Panel2.SuspendLayout();
            this._splitContainerInner.SuspendLayout();
            this.SuspendLayout();
            // 
            // _divider
            // 
            resources.ApplyResources(this._divider, "_divider");
            this._divider.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this._divider.Name = "_divider";
            // 
            // _linkAddVariable
            // 
            resources.ApplyResources(this._linkAddVariable, "_linkAddVariable");
            this._linkAddVariable.Name = "_linkAddVariable";
            this._linkAddVariable.TabStop = true;
            this._linkAddVariable.UseCompatibleTextRendering = true;
            this._linkAddVariable.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.OnLinkAddVariable_LinkClicked);
            // 
            // _linkDeleteVariable
            // 
            resources.ApplyResources(this._linkDeleteVariable, "_linkDeleteVariable");
            this._linkDeleteVariable.Name = "_linkDeleteVariable";
            this._linkDeleteVariable.TabStop = true;
            this._linkDeleteVariable.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.OnLinkDeleteVariable_LinkClicked);
            // 
            // _menuBar
            // 
            this._menuBar.Guid = new System.Guid("079112fd-b55e-44ed-b74d-1406c4df02fb");
            this._menuBar.Items.AddRange(new TD.SandBar.ToolbarItemBase[] {
            this._contextMenu});
            resources.ApplyResources(this._menuBar, "_menuBar");
            this._menuBar.MdiButtonDisplay = TD.SandBar.MenuBar.MdiButtonDisplayMode.None;
            this._menuBar.Name = "_menuBar";
            this._menuBar.OwnerForm = null;
            this._menuBar.SetSandBarMenu(this._menuBar, this._contextMenu);
            this._menuBar.ShowMdiSystemMenu = false;
            // 
            // _contextMenu
            // 
            resources.ApplyResources(this._contextMenu, "_contextMenu");
            this._contextMenu.BeforePopup += new TD.SandBar.MenuItemBase.BeforePopupEventHandler(this._contextMenu_BeforePopup);
            // 
            // _treeTableViewDiagrams
            // 
            this._treeTableViewDiagrams.AllowColumnReorder = false;
            resources.ApplyResources(this._treeTableViewDiagrams, "_treeTableViewDiagrams");
            this._treeTableViewDiagrams.AutoRestoreSelection = false;
            this._treeTableViewDiagrams.BackColor = System.Drawing.SystemColors.Window;
            this._treeTableViewDiagrams.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this._treeTableViewDiagrams.DoNotShrinkColumnsAutomatically = false;
            this._treeTableViewDiagrams.ForceFocusOnClick = false;
            this._treeTableViewDiagrams.GridLines = false;
            this._treeTableViewDiagrams.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
            this._treeTableViewDiagrams.HideSelection = false;
            this._treeTableViewDiagrams.ImmediateEdit = false;
            this._treeTableViewDiagrams.Indent = 20;
            this._treeTableViewDiagrams.KeepColumnWidthsAdjusted = true;
            this._treeTableViewDiagrams.Model = null;
            this._treeTableViewDiagrams.MultiSelect = true;
            this._treeTableViewDiagrams.Name = "_treeTableViewDiagrams";
            this._treeTableViewDiagrams.NoSearchStrings = false;
            this._treeTableViewDiagrams.OnlyWhenFocused = false;
            this._treeTableViewDiagrams.OpenEditOnDblClk = false;
            this._treeTableViewDiagrams.ReadOnly = false;
            this._menuBar.SetSandBarMenu(this._treeTableViewDiagrams, this._contextMenu);
            this._treeTableViewDiagrams.Scrollable = true;
            this._treeTableViewDiagrams.ShowLines = true;
            this._treeTableViewDiagrams.ShowPlusMinus = true;
            this._treeTableViewDiagrams.ShowRootLines = true;
            this._treeTableViewDiagrams.ToggleOnDblClk = false;
            this._treeTableViewDiagrams.SelectionChanged += new System.EventHandler(this.OnTableViewSelectionChanged);
            this._treeTableViewDiagrams.NodeDrag += new PELTELOR.ElreVia.Controls.Controls.TreeTableViewDragEventHandler(this.OnTreeTableViewNodeDrag);
            this._treeTableViewDiagrams.DragDrop += new System.Windows.Forms.DragEventHandler(this.OnDragDrop);
            this._treeTableViewDiagrams.DragEnter += new System.Windows.Forms.DragEventHandler(this.OnDragEnter);
            this._treeTableViewDiagrams.DragOver += new System.Windows.Forms.DragEventHandler(this.OnDragOver);
            this._treeTableViewDiagrams.GotFocus += new System.EventHandler(this.OnTreeTable_GotFocus);
            this._treeTableViewDiagrams.LostFocus += new System.EventHandler(this.OnTreeTable_LostFocus);
            // 
            // _treeTableView
            // 
            this._treeTableView.AllowColumnReorder = false;
            resources.ApplyResources(this._treeTableView, "_treeTableView");
            this._treeTableView.AutoRestoreSelection = false;
            this._treeTableView.BackColor = System.Drawing.SystemColors.Window;
            this._treeTableView.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this._treeTableView.DoNotShrinkColumnsAutomatically = false;
            this._treeTableView.ForceFocusOnClick = false;
            this._treeTableView.GridLines = false;
            this._treeTableView.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
            this._treeTableView.HideSelection = false;
            this._treeTableView.ImmediateEdit = false;
            this._treeTableView.Indent = 20;
            this._treeTableView.KeepColumnWidthsAdjusted = true;
            this._treeTableView.Model = null;
            this._treeTableView.MultiSelect = true;
            this._treeTableView.Name = "_treeTableView";
            this._treeTableView.NoSearchStrings = false;
            this._treeTableView.OnlyWhenFocused = false;
            this._treeTableView.OpenEditOnDblClk = false;
            this._treeTableView.ReadOnly = false;
            this._menuBar.SetSandBarMenu(this._treeTableView, this._contextMenu);
            this._treeTableView.Scrollable = true;
            this._treeTableView.ShowLines = true;
            this._treeTableView.ShowPlusMinus = true;
            this._treeTableView.ShowRootLines = true;
            this._treeTableView.ToggleOnDblClk = false;
            this._treeTableView.SelectionChanged += new System.EventHandler(this.OnTableViewSelectionChanged);
            this._treeTableView.NodeDrag += new PELTELOR.ElreVia.Controls.Controls.TreeTableViewDragEventHandler(this.OnTreeTableViewNodeDrag);
            this._treeTableView.DragDrop += new System.Windows.Forms.DragEventHandler(this.OnDragDrop);
            this._treeTableView.DragEnter += new System.Windows.Forms.DragEventHandler(this.OnDragEnter);
            this._treeTableView.DragOver += new System.Windows.Forms.DragEventHandler(this.OnDragOver);
            this._treeTableView.GotFocus += new System.EventHandler(this.OnTreeTable_GotFocus);
            this._treeTableView.LostFocus += new System.EventHandler(this.OnTreeTable_LostFocus);
            // 
            // _panelSettings
            // 
            resources.ApplyResources(this._panelSettings, "_panelSettings");
            this._panelSettings.Name = "_panelSettings";
            // 
            // _linkAddDiagram
            // 
            resources.ApplyResources(this._linkAddDiagram, "_linkAddDiagram");
            this._linkAddDiagram.Name = "_linkAddDiagram";
            this._linkAddDiagram.TabStop = true;
            this._linkAddDiagram.UseCompatibleTextRendering = true;
            this._linkAddDiagram.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.OnLinkAddDiagram_LinkClicked);
            // 
            // _linkDeleteDiagram
            // 
            resources.ApplyResources(this._linkDeleteDiagram, "_linkDeleteDiagram");
            this._linkDeleteDiagram.Name = "_linkDeleteDiagram";
            this._linkDeleteDiagram.TabStop = true;
            this._linkDeleteDiagram.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.OnLinkDeleteDiagram_LinkClicked);
            // 
            // _linkResetAppearance
            // 
            resources.ApplyResources(this._linkResetAppearance, "_linkResetAppearance");
            this._linkResetAppearance.Name = "_linkResetAppearance";
            this._linkResetAppearance.TabStop = true;
            this._linkResetAppearance.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.OnLinkResetAppearance_LinkClicked);

            // 
            // _splitContainerOuter
            // 
            resources.ApplyResources(this._splitContainerOuter, "_splitContainerOuter");
            this._splitContainerOuter.Name = "_splitContainerOuter";

            this._splitContainerOuter.Panel1.Controls.Add(this._splitContainerInner);
            this._splitContainerOuter.Panel2.Controls.Add(this._panelSettings);
            // 
            // _splitContainerInner
            // 
            resources.ApplyResources(this._splitContainerInner, "_splitContainerInner");
            this._splitContainerInner.Name = "_splitContainerInner";
            this._splitContainerInner.Panel1.Controls.Add(this._treeTableView);
            this._splitContainerInner.Panel2.Controls.Add(this._treeTableViewDiagrams);
            //
            // TraceConfigEditor
            // 
            this.Controls.Add(_splitContainerOuter);
            this.Controls.Add(this._linkResetAppearance);
            this.Controls.Add(this._linkDeleteDiagram);
            this.Controls.Add(this._linkAddDiagram);
            this.Controls.Add(this._menuBar);
            this.Controls.Add(this._linkDeleteVariable);
            this.Controls.Add(this._linkAddVariable);
            this.Controls.Add(this._divider);
            resources.ApplyResources(this, "$this");

            this.MinimumSize = new System.Drawing.Size(760, 423);
            this.Name = "TraceConfigEditor";
            this._splitContainerOuter.Panel1.ResumeLayout(false);
            this._splitContainerOuter.Panel2.ResumeLayout(false);
            this._splitContainerOuter.Panel2.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this._splitContainerOuter)).EndInit();
            this._splitContainerOuter.ResumeLayout(false);
            this._splitContainerInner.Panel1.ResumeLayout(false);
            this._splitContainerInner.Panel1.PerformLayout();
            this._splitContainerInner.Panel2.ResumeLayout(false);
            this._splitContainerInner.Panel2.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this._splitContainerInner)).EndInit();
            this._splitContainerInner.ResumeLayout(false);
            this.ResumeLayout(false);

        }


        /// <summary>
        /// Resets to Undefined so that a popup opened while neither tree has focus gets no tree
        /// position. When focus moves between the trees, WinForms raises LostFocus on the old tree
        /// before GotFocus on the new one, so the new tree's value is the one that remains.
        /// </summary>
        void OnTreeTable_LostFocus(object sender, EventArgs e)
        {
            _eTreetableviewHavingFocus = EditorPosition.Undefined;
        }

        /// <summary>
        /// Records which of the two trees now has focus; any other sender leaves the value
        /// unchanged.
        /// </summary>
        void OnTreeTable_GotFocus(object sender, EventArgs e)
        {
            if (sender == this._treeTableView)
            {
                _eTreetableviewHavingFocus = EditorPosition.TraceRecord;
            }
            else if (sender == this._treeTableViewDiagrams)
            {
                _eTreetableviewHavingFocus = EditorPosition.Diagrams;
            }
        }

        /// <summary>
        /// Creates the context menu items and returns them in display order. It also stores them in
        /// fields that SetVisible, SetEnabled and the SetAssignable methods change later. The 'add
        /// existing variable' and 'assign to diagram' entries get no Activate handler of their own;
        /// their submenu items are built by SetAssignableVariables and SetAssignableDiagrams.
        /// </summary>
        TD.SandBar.ToolbarItemBase[] CreateContextMenu()
        {
            _menuButtonItemAddVariable = new TD.SandBar.MenuButtonItem();
            _menuButtonItemAddNewVariable = new TD.SandBar.MenuButtonItem();
            _menuButtonItemAddExistingVariable = new TD.SandBar.MenuButtonItem();
            _menuButtonItemAssignToDiagram = new TD.SandBar.MenuButtonItem();
            _menuButtonItemAddDiagram = new TD.SandBar.MenuButtonItem();
            _menuButtonItemCut = new TD.SandBar.MenuButtonItem();
            _menuButtonItemCopy = new TD.SandBar.MenuButtonItem();
            _menuButtonItemPaste = new TD.SandBar.MenuButtonItem();
            _menuButtonItemDelete = new TD.SandBar.MenuButtonItem();
            _menuButtonItemEnabled = new TD.SandBar.MenuButtonItem();

            // menu entry 'add variable'
            _menuButtonItemAddVariable.Text = Strings.MenuItemAddVariable;
            // The menu entry and the 'add variable' link both end in the same AddVariable(null,
            // null) call.
            _menuButtonItemAddVariable.Activate += this._menuButtonItemNewVariable_Activate;
            _menuButtonItemAddNewVariable.Text = Strings.MenuItemAddNewVariable;
            _menuButtonItemAddNewVariable.Activate += this._menuButtonItemAddNewVariable_Activate;
            _menuButtonItemAddExistingVariable.Text = Strings.MenuItemAddExistingVariable;

            // menu entry 'add diagram'
            _menuButtonItemAddDiagram.Text = Strings.MenuItemAddDiagram;
            _menuButtonItemAddDiagram.Activate += this._menuButtonItemNewDiagram_Activate;
            _menuButtonItemAssignToDiagram.Text = Strings.MenuItemAssignToDiagram;

            // menu entry 'record variable active'
            _menuButtonItemEnabled.Text = Strings.MenuItemEnabled;
            _menuButtonItemEnabled.Activate += this._menuButtonItemEnabled_Activate;

            // menu entry 'cut'
            _menuButtonItemCut.BeginGroup = true;
            // BeginGroup draws a separator before Cut, which splits the add and enable entries
            // from the clipboard and delete entries.
            _menuButtonItemCut.Shortcut = System.Windows.Forms.Shortcut.CtrlX;
            _menuButtonItemCut.Text = Strings.MenuItemCut;
            _menuButtonItemCut.Activate += this._menuButtonItemCut_Activate;
            // menu entry 'copy'
            _menuButtonItemCopy.Shortcut = System.Windows.Forms.Shortcut.CtrlC;
            _menuButtonItemCopy.Text = Strings.MenuItemCopy;
            _menuButtonItemCopy.Activate += this._menuButtonItemCopy_Activate;
            // menu entry 'paste'
            _menuButtonItemPaste.Shortcut = System.Windows.Forms.Shortcut.CtrlV;
            _menuButtonItemPaste.Text = Strings.MenuItemPaste;
            _menuButtonItemPaste.Activate += this._menuButtonItemPaste_Activate;
            // menu entry 'delete'
            _menuButtonItemDelete.Shortcut = System.Windows.Forms.Shortcut.Del;
            _menuButtonItemDelete.Text = Strings.MenuItemDelete;
            _menuButtonItemDelete.Activate += this._menuButtonItemDelete_Activate;

            // The resource name is built from the short name. For example, "EditCopy" gives
            // "PELTELOR.ElreVia.Trace.Resources.EditCopy.ico".
            AssignIcon(_menuButtonItemAddVariable, "AddSmall");
            AssignIcon(_menuButtonItemAddNewVariable, "AddSmall");
            AssignIcon(_menuButtonItemAddDiagram, "AddSmall");
            AssignIcon(_menuButtonItemCopy, "EditCopy");
            AssignIcon(_menuButtonItemCut, "EditCut");
            AssignIcon(_menuButtonItemPaste, "EditPaste");
            AssignIcon(_menuButtonItemDelete, "EditDelete");
            return new TD.SandBar.ToolbarItemBase[] 
            { 
                _menuButtonItemAddVariable,
                _menuButtonItemAddNewVariable,
                _menuButtonItemAddExistingVariable, 
                _menuButtonItemAddDiagram,
                _menuButtonItemAssignToDiagram,
                _menuButtonItemEnabled, 
                _menuButtonItemCut, 
                _menuButtonItemCopy, 
                _menuButtonItemPaste, 
                _menuButtonItemDelete 
            };
        }

        /// <summary>
        /// Builds the control and wires the controllers; it must be called once, before the control
        /// is shown. Order matters here. InitializeComponent must create the trees and split
        /// containers before handlers are attached, and _gdTrace must be set before splitter moves
        /// are stored. Every view and its controller exist before the dialog controller is created
        /// and initialized last.
        /// </summary>
        internal void Initialize(int iProjectHandle, System.Guid gdApplication,
            IMetaObject moTrace, ITraceRecord6 traceRecord, ITraceSettings traceSettings,
            ITraceEditor traceEditor, int iRefreshRateMillis,
            EditAction editAction, ITraceDiagram diagram)
        {
            InitializeComponent();

            // KeyDown is hooked here rather than in InitializeComponent. Both trees share one
            // handler, which maps the sender to a tree position.
            this._treeTableView.KeyDown += this.OnTreeTableView_KeyDown;
            this._treeTableViewDiagrams.KeyDown += this.OnTreeTableView_KeyDown;
            // Only the inner splitter is watched; the outer split container's position is never
            // stored.
            this._splitContainerInner.SplitterMoved += this.OnSplitterMoved;

            _gdTrace = moTrace.ObjectGuid;

            // Fills the menu item fields. SetVisible and SetEnabled dereference them, so neither
            // may run before this line.
            this._contextMenu.Items.AddRange(CreateContextMenu());

            _recordSettingsControl = new RecordSettingsControl();
            _variableSettingsControl = new VariableSettingsControl();
            _appearanceSettingsControl = new AppearanceSettingsControl();

            _timeAxisSettingsControl = new AxisSettingsControl();
            _yAxisSettingsControl = new AxisSettingsControl();

            // Each controller is paired with its view both ways: it is built around the control
            // and then set as that control's Controller.
            IRecordSettingsControlViewListener recordSettingsControlViewListener = new RecordSettingsControlController(
                _recordSettingsControl,
                iProjectHandle,
                gdApplication, moTrace, traceSettings,
                traceEditor, iRefreshRateMillis, this._catParams);
            _recordSettingsControl.Controller = recordSettingsControlViewListener;

            // Besides the shared parameter category, the variable controller also gets the
            // environment facade singleton. Its listener is handed to the dialog controller twice:
            // once in the constructor and once in Initialize.
            IVariableSettingsControlViewListener variableSettingsControlViewListener = new VariableSettingsControlController(
                APEnvironmentFacade.Singleton,
                _variableSettingsControl,
                iProjectHandle, gdApplication, traceEditor, _catParams);

            _variableSettingsControl.Controller = variableSettingsControlViewListener;

            IAppearanceSettingsControlViewListener appearanceSettingsControlViewListener = new AppearanceSettingsControlController(
                this._appearanceSettingsControl,
                iProjectHandle);
            _appearanceSettingsControl.Controller = appearanceSettingsControlViewListener;

            // The time-axis and y-axis controllers are built the same way and are also passed to
            // the dialog controller both in its constructor and in Initialize.
            IAxisSettingsControlViewListener timeAxisSettingsControlViewListener = new AxisSettingsControlController(
                _timeAxisSettingsControl);
            _timeAxisSettingsControl.Controller = timeAxisSettingsControlViewListener;

            IAxisSettingsControlViewListener yAxisSettingsControlViewListener = new AxisSettingsControlController(
                _yAxisSettingsControl);
            _yAxisSettingsControl.Controller = yAxisSettingsControlViewListener;

            _traceConfigDialogViewListener = new TraceConfigDialogController(this,
                variableSettingsControlViewListener, timeAxisSettingsControlViewListener, yAxisSettingsControlViewListener,
                traceRecord, traceEditor, editAction);
            _traceConfigDialogViewListener.Initialize(
                recordSettingsControlViewListener,
                variableSettingsControlViewListener,
                appearanceSettingsControlViewListener,
                timeAxisSettingsControlViewListener,
                yAxisSettingsControlViewListener,
                diagram);
        }

        /// <summary>
        /// Scrolls the record tree so that the variable named stVariableName is the top visible
        /// row. Only the children of the sentinel's first child are searched, and that child must
        /// be a RecordNode. Children that are not VariableNode are skipped, and the search stops at
        /// the first name match. Example: children a, b and c with the name b stop with iCountVars
        /// at 1 and make b's view node the top node. If there is no match, no record node or an
        /// empty sentinel, the top node is left as it is.
        /// </summary>
        void SetTopNode(string stVariableName, RecordSetTreeTableModel model)
        {
            bool bFound = false;
            int iCountVars = 0;
            VariableNode variableNode = null;
            RecordNode recordNode = null;

            if (model.Sentinel.HasChildren)
            {
                recordNode = model.Sentinel.GetChild(0) as RecordNode;
                if (recordNode != null)
                {
                    int iCountChildren = recordNode.ChildCount;

                    while (!bFound && iCountVars < iCountChildren)
                    {
                        variableNode = recordNode.GetChild(iCountVars) as VariableNode;
                        if (variableNode != null)
                        {
                            // Equals is called on the given name, so stVariableName must not be
                            // null. A node with no variable compares against null and gives false.
                            bFound = stVariableName.Equals(variableNode?.Variable?.stVariableName);
                        }
                        if (!bFound)
                        {
                            iCountVars++;
                        }
                    }
                    if (bFound)
                    {
                        TreeTableViewNode ttvn = _treeTableView.GetViewNode(variableNode);
                        _treeTableView.TopNode = ttvn;
                    }
                }
            }
        }

        /// <summary>
        /// Does nothing for a null item. The icon is looked up among the resources of this
        /// control's type.
        /// </summary>
        private void AssignIcon(TD.SandBar.MenuButtonItem menuItem, string stIconName)
        {
            if (menuItem != null)
            {
                menuItem.Icon = APEnvironment.Engine.ResourceManager.GetIcon(
                    this.GetType(), String.Format("PELTELOR.ElreVia.Trace.Resources.{0}.ico", stIconName));
            }
        }

        /// <summary>
        /// Maps a sender to the tree it is; any other sender gives Undefined.
        /// </summary>
        private EditorPosition GetEditorPosition(object sender)
        {
            EditorPosition eWhichTreeTableView = EditorPosition.Undefined;
            if (this._treeTableView == sender)
            {
                eWhichTreeTableView = EditorPosition.TraceRecord;
            }
            else if (this._treeTableViewDiagrams == sender)
            {
                eWhichTreeTableView = EditorPosition.Diagrams;
            }
            return eWhichTreeTableView;
        }

        /// <summary>
        /// determines ITraceNode which is at drop position
        /// </summary>
        private ITraceNode GetTraceNodeDuringDrag(EditorPosition eInWhichTreeTableView, System.Windows.Forms.DragEventArgs e)
        {
            ITraceNode node = null;

            // DragEventArgs gives the mouse position in screen coordinates, so each branch
            // converts it to its tree's client coordinates before hit-testing.
            Point target = new Point(e.X, e.Y);

            // which TreeTableView is the receiver?
            switch (eInWhichTreeTableView)
            {
                case EditorPosition.TraceRecord:
                    // convert target to tree tableview's client coordinates
                    target = this._treeTableView.PointToClient(target);
                    // retrieve the node at that location
                    TreeTableViewNode receiver = this._treeTableView.GetNodeAt(target.X, target.Y);
                    // A point over empty space yields no view node and so a null result. A model
                    // node that is not an ITraceNode also gives null.
                    if (receiver != null)
                    {
                        // determine if this is a good node to drop it onto...
                        node = this._treeTableView.GetModelNode(receiver) as ITraceNode;
                    }
                    break;

                case EditorPosition.Diagrams:
                    // convert target to tree tableview's client coordinates
                    target = this._treeTableViewDiagrams.PointToClient(target);
                    // retrieve the node at that location
                    receiver = this._treeTableViewDiagrams.GetNodeAt(target.X, target.Y);
                    if (receiver != null)
                    {
                        // determine if this is a good node to drop it onto...
                        node = this._treeTableViewDiagrams.GetModelNode(receiver) as ITraceNode;
                    }
                    break;
            }
            // An Undefined position leaves node null, as does a miss in either tree.
            return node;
        }

        #endregion

        #region Base form event handling

        /// <summary>
        /// link label 'add variable' has been clicked
        /// </summary>
        private void OnLinkAddVariable_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
        {
            // Passes two nulls, which is the same call the 'add variable' menu entry makes.
            this._traceConfigDialogViewListener.AddVariable(null, null);
        }

        /// <summary>
        /// link label 'delete variable' has been clicked
        /// </summary>
        private void OnLinkDeleteVariable_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
        {
            // The link and the menu's Delete entry both go to the same Delete call; the controller
            // decides which nodes it removes.
            this._traceConfigDialogViewListener.Delete();
        }

        /// <summary>
        /// link label 'delete diagram' has been clicked
        /// </summary>
        private void OnLinkDeleteDiagram_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
        {
            // Passes true to DeleteDiagram. The context menu has no separate diagram delete and
            // uses Delete instead.
            this._traceConfigDialogViewListener.DeleteDiagram(true);
        }
        /// <summary>
        /// link label 'add diagram' has been clicked
        /// </summary>
        private void OnLinkAddDiagram_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
        {
            this._traceConfigDialogViewListener.AddDiagram(null);
        }

        /// <summary>
        /// link label 'reset appearance' has been clicked
        /// </summary>
        private void OnLinkResetAppearance_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
        {
            this._traceConfigDialogViewListener.ResetAppearance();
        }

        /// <summary>
        /// Selection changes made by the controller itself, inside SetTableModel or
        /// TraceNodesSelected, are ignored; only user changes are reported. When nothing is
        /// selected, the array is null and the count is 0.
        /// </summary>
        private void OnTableViewSelectionChanged(object sender, System.EventArgs e)
        {
            if (!this._bFromController)
            {
                EditorPosition eWhichTreeTableViewIsCalling = GetEditorPosition(sender);
                int iCountSelectedNodes;
                // GetSelectedNodes also clears the other tree's selection, so only one tree has a
                // selection at a time.
                ITraceNode[] selectedNodes = GetSelectedNodes(sender as TreeTableView, out iCountSelectedNodes);
                this._traceConfigDialogViewListener.TraceNodesSelected(eWhichTreeTableViewIsCalling, selectedNodes, iCountSelectedNodes);
            }
        }

        /// <summary>
        /// The controller decides whether a drag starts. A null data object cancels it; otherwise
        /// the drag uses the allowed effects the controller returned.
        /// </summary>
        private void OnTreeTableViewNodeDrag(object sender, TreeTableViewDragEventArgs e)
        {
            EditorPosition eWhichTreeTableViewIsCalling = GetEditorPosition(sender);
            System.Windows.Forms.DragDropEffects dde = DragDropEffects.None;
            System.Windows.Forms.DataObject dataObject = this._traceConfigDialogViewListener.BeginDrag(eWhichTreeTableViewIsCalling, out dde);
            if (dataObject != null)
            {
                this._treeTableView.DoDragDrop(dataObject, dde);
            }
        }

        /// <summary>
        /// On drop, the controller gets the tree, the model node under the pointer (null over empty
        /// space) and the dragged data. Data of any other type arrives as null through the as cast.
        /// </summary>
        private void OnDragDrop(object sender, DragEventArgs e)
        {
            EditorPosition eWhichTreeTableViewIsCalling = GetEditorPosition(sender);
            ITraceNode node = GetTraceNodeDuringDrag(eWhichTreeTableViewIsCalling, e);
            this._traceConfigDialogViewListener.EndDragDrop(eWhichTreeTableViewIsCalling, node, e.Data as TraceDragDropDataObject);
        }

        /// <summary>
        /// Enter and over both ask the controller for the effect for the node now under the
        /// pointer, so the allowed effect is re-evaluated as the pointer moves across nodes.
        /// </summary>
        private void OnDragEnter(object sender, System.Windows.Forms.DragEventArgs e)
        {
            EditorPosition eWhichTreeTableViewIsCalling = GetEditorPosition(sender);
            ITraceNode node = GetTraceNodeDuringDrag(eWhichTreeTableViewIsCalling, e);
            e.Effect = this._traceConfigDialogViewListener.GetDragDropEffects(eWhichTreeTableViewIsCalling, node, e.Data as TraceDragDropDataObject);
        }

        private void OnDragOver(object sender, System.Windows.Forms.DragEventArgs e)
        {
            EditorPosition eWhichTreeTableViewIsCalling = GetEditorPosition(sender);
            ITraceNode node = GetTraceNodeDuringDrag(eWhichTreeTableViewIsCalling, e);
            e.Effect = this._traceConfigDialogViewListener.GetDragDropEffects(eWhichTreeTableViewIsCalling, node, e.Data as TraceDragDropDataObject);
        }

        /// <summary>
        /// stores the position of the splitter, unless it is moved during layouting
        /// </summary>
        private void OnSplitterMoved(object sender, System.Windows.Forms.SplitterEventArgs e)
        {
            // Layout restores the stored splitter position and so moves the splitter itself; the
            // flag keeps that move from being written back.
            if (!_bDuringLayouting)
            {
                OptionHelper.StoreSplitContainerExState(_gdTrace, _splitContainerInner);
            }
        }
        #endregion

        #region popup menu handling

        /// <summary>
        /// Tells the controller which tree had focus last, just before the menu is shown.
        /// </summary>
        private void _contextMenu_BeforePopup(object sender, TD.SandBar.MenuPopupEventArgs e)
        {
            this._traceConfigDialogViewListener.EnablePopupMenuEntries(_eTreetableviewHavingFocus);
        }

        /// <summary>
        /// Uses the same sender mapping as GetEditorPosition. The key code and whether Ctrl is held
        /// go to the controller, so keys in either tree are handled there.
        /// </summary>
        private void OnTreeTableView_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            EditorPosition position = EditorPosition.Undefined;

            if (this._treeTableView == sender)
            {
                position = EditorPosition.TraceRecord;
            }
            else if (this._treeTableViewDiagrams == sender)
            {
                position = EditorPosition.Diagrams;
            }

            this._traceConfigDialogViewListener.TreeTableViewKeyDown(position, e.KeyCode, e.Control);
        }


        private void _menuButtonItemAddNewVariable_Activate(object sender, EventArgs e)
        {
            this._traceConfigDialogViewListener.AddNewVariable();
        }

        /// <summary>
        /// Handler for each submenu item built by SetAssignableDiagrams. The diagram is read back
        /// from the item's Tag, and an item without a diagram in its Tag is ignored.
        /// </summary>
        private void _menuButtonItemAssignDiagram_Activate(object sender, EventArgs e)
        {
            TD.SandBar.MenuButtonItem item = sender as TD.SandBar.MenuButtonItem;
            if (item != null)
            {
                ITraceDiagram diagram = item.Tag as ITraceDiagram;
                if (diagram != null)
                {
                    this._traceConfigDialogViewListener.AssignDiagram(diagram);
                }
            }
        }


        /// <summary>
        /// Handler for each submenu item built by SetAssignableVariables. The variable comes back
        /// from the item's Tag, and an item without a variable in its Tag is ignored.
        /// </summary>
        private void _menuButtonItemAddExistingVariable_Activate(object sender, EventArgs e)
        {
            TD.SandBar.MenuButtonItem item = sender as TD.SandBar.MenuButtonItem;
            if (item != null)
            {
                ITraceVariable variable = item.Tag as ITraceVariable;
                if (variable != null)
                {
                    this._traceConfigDialogViewListener.AddExistingVariable(variable);
                }
            }
        }

        private void _menuButtonItemNewVariable_Activate(object sender, EventArgs e)
        {
            this._traceConfigDialogViewListener.AddVariable(null, null);
        }

        private void _menuButtonItemNewDiagram_Activate(object sender, EventArgs e)
        {
            this._traceConfigDialogViewListener.AddDiagram(null);
        }

        private void _menuButtonItemCut_Activate(object sender, EventArgs e)
        {
            this._traceConfigDialogViewListener.Cut();
        }

        private void _menuButtonItemCopy_Activate(object sender, EventArgs e)
        {
            this._traceConfigDialogViewListener.Copy();
        }

        private void _menuButtonItemPaste_Activate(object sender, EventArgs e)
        {
            this._traceConfigDialogViewListener.Paste();
        }

        private void _menuButtonItemDelete_Activate(object sender, EventArgs e)
        {
            this._traceConfigDialogViewListener.Delete();
        }

        /// <summary>
        /// Toggles the check mark first and then sends the new state, so the menu and the
        /// controller agree. TraceVariableSelected sets the mark from the controller side.
        /// </summary>
        private void _menuButtonItemEnabled_Activate(object sender, EventArgs e)
        {
            this._menuButtonItemEnabled.Checked = !this._menuButtonItemEnabled.Checked;
            this._traceConfigDialogViewListener.SetEnabled(this._menuButtonItemEnabled.Checked);
        }

        #endregion


        /// <summary>
        /// Returns the model nodes for the tree's selection together with their count, or null and
        /// 0 for a null tree or an empty selection. A view node whose model node is not an
        /// ITraceNode becomes a null entry, so the array length equals the count.
        /// </summary>
        private ITraceNode[] GetSelectedNodes(TreeTableView treeTableView,
            out int iCountSelectedNodes)
        {
            ITraceNode[] selectedNodes = null;
            iCountSelectedNodes = 0;

            if ((treeTableView != null) && (0 < (treeTableView.SelectedNodes).Count))
            {
                SelectedTreeTableViewNodeCollection selectedViewNodes = treeTableView.SelectedNodes;
                iCountSelectedNodes = selectedViewNodes.Count;

                if (0 < iCountSelectedNodes)
                {
                    // A selection in either tree clears the other, so a click on a node still
                    // highlighted there selects it again.
                    if (this._treeTableView == treeTableView)
                    {
                        this._treeTableViewDiagrams.DeselectAll();
                    }
                    else
                    {
                        this._treeTableView.DeselectAll();
                    }

                    List<ITraceNode> modelNodes = new List<ITraceNode>();
                    foreach (TreeTableViewNode viewNode in selectedViewNodes)
                    {
                        modelNodes.Add(treeTableView.GetModelNode(viewNode) as ITraceNode);
                    }
                    selectedNodes = modelNodes.ToArray();
                }
            }

            return selectedNodes;
        }


        #region ITraceConfigDialogModelListener implementation

        /// <summary>
        /// set the position of the editor visible or not
        /// </summary>
        public void SetVisible(EditorPosition editorPosition, bool bVisible)
        {
            // For 'add variable' and 'add diagram', both the link and the menu entry are shown or
            // hidden; the delete positions have only a link. Delete, Cut, Copy, Paste and any
            // other position change nothing.
            switch (editorPosition)
            {
                case EditorPosition.AddVariable:
                    this._linkAddVariable.Visible = bVisible;
                    this._menuButtonItemAddVariable.Visible = bVisible;
                    break;

                case EditorPosition.AddNewVariable:
                    this._menuButtonItemAddNewVariable.Visible = bVisible;
                    break;

                case EditorPosition.AddExistingVariable:
                    this._menuButtonItemAddExistingVariable.Visible = bVisible;
                    break;

                case EditorPosition.AssignToDiagram:
                    this._menuButtonItemAssignToDiagram.Visible = bVisible;
                    break;

                case EditorPosition.AddDiagram:
                    this._linkAddDiagram.Visible = bVisible;
                    this._menuButtonItemAddDiagram.Visible = bVisible;
                    break;

                case EditorPosition.DeleteVariable:
                    this._linkDeleteVariable.Visible = bVisible;
                    break;

                case EditorPosition.DeleteDiagram:
                    this._linkDeleteDiagram.Visible = bVisible;
                    break;

                case EditorPosition.Delete:
                case EditorPosition.Cut:
                case EditorPosition.Copy:
                case EditorPosition.Paste:
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// enable or disable the position of the editor
        /// </summary>
        public void SetEnabled(EditorPosition editorPosition, bool bEnable)
        {
            // Delete and DeleteDiagram both write the menu's Delete entry, so whichever call comes
            // last decides its state. DeleteVariable and AddNewVariable are accepted but change
            // nothing here.
            switch (editorPosition)
            {
                case EditorPosition.AddVariable:
                    this._menuButtonItemAddVariable.Enabled = bEnable;
                    break;

                case EditorPosition.Delete:
                    this._linkDeleteVariable.Enabled = bEnable;
                    this._menuButtonItemDelete.Enabled = bEnable;
                    break;

                case EditorPosition.Cut:
                    this._menuButtonItemCut.Enabled = bEnable;
                    break;

                case EditorPosition.Copy:
                    this._menuButtonItemCopy.Enabled = bEnable;
                    break;

                case EditorPosition.Paste:
                    this._menuButtonItemPaste.Enabled = bEnable;
                    break;

                case EditorPosition.AddDiagram:
                    this._menuButtonItemAddDiagram.Enabled = bEnable;
                    break;

                case EditorPosition.DeleteDiagram:
                    this._linkDeleteDiagram.Enabled = bEnable;
                    this._menuButtonItemDelete.Enabled = bEnable;
                    break;

                case EditorPosition.ResetAppearance:
                    this._linkResetAppearance.Enabled = bEnable;
                    break;

                case EditorPosition.AssignToDiagram:
                    this._menuButtonItemAssignToDiagram.Enabled = bEnable;
                    break;

                case EditorPosition.AddExistingVariable:
                    this._menuButtonItemAddExistingVariable.Enabled = bEnable;
                    break;

                case EditorPosition.DeleteVariable:
                case EditorPosition.AddNewVariable:
                    break;

                case EditorPosition.Enable:
                    this._menuButtonItemEnabled.Enabled = bEnable;
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Shows the message through the environment's message service, with an empty string and
        /// null for the other two arguments.
        /// </summary>
        public void ShowErrorMessage(string stErrorMessage)
        {
            APEnvironment.MessageService.Error(stErrorMessage, string.Empty, null);
        }


        /// <summary>
        /// Swaps in a new record model while keeping the scroll position. The variable in the top
        /// row is remembered by name; the model is then set and expanded and traceNode is selected.
        /// After EndUpdate, that variable is scrolled back to the top if the new model still has
        /// it. traceNode must not be null, because its WhichNode gives the kind that picks the
        /// settings control.
        /// </summary>
        public void SetTableModel(RecordSetTreeTableModel tableModel, ITraceNode traceNode)
        {
            this._bFromController = true;
            string stVariableName = null;
            try
            {
                TreeTableViewNode ttvn = this._treeTableView.TopNode;
                // If the current top node is not a variable (the record row, for example), no name
                // is kept and no scroll position is restored.
                VariableNode vn = this._treeTableView.GetModelNode(ttvn) as VariableNode;
                if (vn != null)
                {
                    stVariableName = vn.Variable.stVariableName;
                }

                _treeTableView.BeginUpdate();
                try
                {
                    // The model is told its view before it becomes the view's model.
                    tableModel.TreeTableView = this._treeTableView;
                    this._treeTableView.Model = tableModel;

                    this._treeTableView.ExpandAll();

                    TraceNodesSelected(EditorPosition.TraceRecord, new ITraceNode[] { traceNode }, traceNode.WhichNode);
                }
                finally
                {
                    this._treeTableView.EndUpdate();
                    // Scrolling runs after EndUpdate, so the tree already has its new rows.
                    // Because it sits in finally, it also runs if setting the model threw.
                    if (stVariableName != null)
                    {
                        SetTopNode(stVariableName, tableModel);
                    }
                }
            }
            finally
            {
                this._bFromController = false;
            }
        }


        /// <summary>
        /// Runs the same sequence for the diagram tree, without selection or scroll restore.
        /// _bFromController stays set so that selection events raised by the swap are not
        /// forwarded.
        /// </summary>
        public void SetTableModel(TracePresentationTreeTableModel tableModel)
        {
            this._bFromController = true;
            try
            {
                _treeTableViewDiagrams.BeginUpdate();
                try
                {
                    tableModel.TreeTableView = this._treeTableViewDiagrams;
                    this._treeTableViewDiagrams.Model = tableModel;

                    this._treeTableViewDiagrams.ExpandAll();
                }
                finally
                {
                    this._treeTableViewDiagrams.EndUpdate();
                }
            }
            finally
            {
                this._bFromController = false;
            }
        }

        /// <summary>
        /// Applies a selection decided by the controller. First the matching tree's selection is
        /// replaced by the given nodes, then the settings panel shows the control for eKindOfNode.
        /// A position other than the two trees skips the selection step but still updates the
        /// panel, and null nodes clear the panel. Nodes that have no view node in the tree are
        /// skipped.
        /// </summary>
        public void TraceNodesSelected(EditorPosition eInWhichControl, ITraceNode[] selectedNodes, EKindOfNode eKindOfNode)
        {
            this._bFromController = true;
            try
            {

                // select node now within model
                TreeTableView receiver = null;
                switch (eInWhichControl)
                {
                    case EditorPosition.TraceRecord:
                        receiver = this._treeTableView;
                        break;

                    case EditorPosition.Diagrams:
                        receiver = this._treeTableViewDiagrams;
                        break;
                }

                // select node now within model
                if ((receiver != null) && (selectedNodes != null))
                {
                    // set selection
                    receiver.DeselectAll();
                    foreach (ITraceNode selectedNode in selectedNodes)
                    {
                        TreeTableViewNode viewNode = receiver.GetViewNode(selectedNode);
                        if (viewNode != null)
                        {
                            viewNode.Selected = true;
                        }
                    }
                }

                this.SuspendLayout();
                try
                {
                    if (selectedNodes == null)
                    {
                        this._panelSettings.Controls.Clear();
                    }
                    else
                    {
                        UserControl controlToAdd = null;

                        switch (eKindOfNode)
                        {
                            case EKindOfNode.Record:
                                controlToAdd = this._recordSettingsControl;
                                break;

                            case EKindOfNode.Variable:
                                controlToAdd = this._variableSettingsControl;
                                break;

                            case EKindOfNode.Diagram:
                                controlToAdd = this._appearanceSettingsControl;
                                break;

                            case EKindOfNode.TimeAxis:
                                controlToAdd = this._timeAxisSettingsControl;
                                break;

                            case EKindOfNode.YAxis:
                                controlToAdd = this._yAxisSettingsControl;
                                break;
                        }

                        // A control that is already in the panel is left as it is, so selecting
                        // another node of the same kind keeps it and avoids a relayout. Otherwise
                        // the panel is emptied and resized, and the new control is docked to fill
                        // it.
                        if (controlToAdd != null)
                        {
                            if (0 > this._panelSettings.Controls.IndexOf(controlToAdd))
                            {
                                this._panelSettings.Controls.Clear();
                                // The width is this control's width minus the record tree's width
                                // minus 50, and the height is the outer split container's height
                                // minus 6. Example: an 800 wide control with a 300 wide tree and a
                                // 400 high split container gives 450 by 394.
                                System.Drawing.Rectangle bounds = new Rectangle(_panelSettings.Bounds.X,
                                                                                _panelSettings.Bounds.Y,
                                                                                (this.Bounds.Width - this._treeTableView.Bounds.Width - 50),
                                                                                (this._splitContainerOuter.Bounds.Height - 6));
                                this._panelSettings.Bounds = bounds;
                                controlToAdd.Dock = DockStyle.Fill;
                                this._panelSettings.Controls.Add(controlToAdd);
                            }
                        }
                        else
                        {
                            // A kind with no settings control empties the panel.
                            this._panelSettings.Controls.Clear();
                        }
                    }
                }
                finally
                {
                    this.ResumeLayout();
                }
            }
            finally
            {
                this._bFromController = false;
            }
        }

        /// <summary>
        /// Rebuilds the 'assign to diagram' submenu with one item per diagram, named after the
        /// diagram and carrying it in Tag for the Activate handler. The old items are removed only
        /// after the new list is built. An empty collection leaves an empty submenu, and diagrams
        /// must not be null.
        /// </summary>
        public void SetAssignableDiagrams(ICollection<ITraceDiagram> diagrams)
        {
            List<TD.SandBar.MenuButtonItem> itemList = new List<TD.SandBar.MenuButtonItem>();
            foreach (ITraceDiagram diagram in diagrams)
            {
                TD.SandBar.MenuButtonItem menuItem = new TD.SandBar.MenuButtonItem();
                menuItem.Text = diagram.Name;
                menuItem.Tag = diagram;
                menuItem.Activate += this._menuButtonItemAssignDiagram_Activate;
                itemList.Add(menuItem);
            }
            this._menuButtonItemAssignToDiagram.Items.Clear();
            this._menuButtonItemAssignToDiagram.Items.AddRange(itemList.ToArray());
        }

        /// <summary>
        /// Rebuilds the 'add existing variable' submenu the same way, with one item per variable
        /// named by its stVariableName.
        /// </summary>
        public void SetAssignableVariables(ICollection<ITraceVariable> variables)
        {
            List<TD.SandBar.MenuButtonItem> itemList = new List<TD.SandBar.MenuButtonItem>();
            foreach (ITraceVariable variable in variables)
            {
                TD.SandBar.MenuButtonItem menuItem = new TD.SandBar.MenuButtonItem();
                menuItem.Text = variable.stVariableName;
                menuItem.Tag = variable;
                menuItem.Activate += this._menuButtonItemAddExistingVariable_Activate;
                itemList.Add(menuItem);
            }
            this._menuButtonItemAddExistingVariable.Items.Clear();
            this._menuButtonItemAddExistingVariable.Items.AddRange(itemList.ToArray());
        }

        /// <summary>
        /// Sets only the check mark and makes no call to the controller, unlike the menu entry's
        /// own Activate handler.
        /// </summary>
        public void TraceVariableSelected(bool bEnabled)
        {
            this._menuButtonItemEnabled.Checked = bEnabled;
        }

        public string GetOnlineHelpUrl()
        {
            return this._traceConfigDialogViewListener.GetOnlineHelpUrl();
        }
        #endregion

        /// <summary>
        /// Delegates to the controller and returns the trace record it produces.
        /// </summary>
        public ITraceRecord6 SaveChanges()
        {
            return this._traceConfigDialogViewListener.SaveChanges();
        }

        internal void Select(int nListEntry, InputPosition inputPosition, short sOffset, int nLength)
        {
            this._traceConfigDialogViewListener.Select(nListEntry, inputPosition, sOffset, nLength);
        }


        /// <summary>
        /// layout engine for managing placement of controls
        /// </summary>
        private class TraceConfigDialogLayoutEngine : LayoutEngine
        {
            /// <summary>
            /// Screen scaling factors, read once at construction; every pixel value in Layout is
            /// multiplied by them.
            /// </summary>
            private readonly float _fScaleFactorX;
            private readonly float _fScaleFactorY;

            internal TraceConfigDialogLayoutEngine()
            {
                SizeF factors = ScalingMeasuringForm.ScalingFactors;
                this._fScaleFactorX = factors.Width;
                this._fScaleFactorY = factors.Height;
            }

            /// <summary>
            /// The cast truncates toward zero: 15 at a factor of 1.25 gives 18, not 19.
            /// </summary>
            private int ScaleHorizontally(int iWidth)
            {
                return (int)(iWidth * this._fScaleFactorX);
            }

            private int ScaleVertically(int iHeight)
            {
                return (int)(iHeight * this._fScaleFactorY);
            }


            /// <summary>
            /// Places every child by hand on each layout pass. While the fields are still null,
            /// before InitializeComponent, it returns true, which in WinForms asks the parent to
            /// lay out again; otherwise it returns false. _bDuringLayouting stays true for the
            /// whole pass, including the early return, so splitter moves caused here are not
            /// stored.
            /// </summary>
            public override bool Layout(object container, LayoutEventArgs layoutEventArgs)
            {
                TraceConfigEditor epivConfigDialog = (TraceConfigEditor)container;

                try
                {
                    epivConfigDialog._bDuringLayouting = true;

                    // ok, we cannot do any layouting yet... will do it next time...
                    if ((epivConfigDialog._splitContainerOuter == null)
                    || (epivConfigDialog._divider == null)
                    || (epivConfigDialog._linkAddVariable == null)
                    || (epivConfigDialog._linkDeleteVariable == null))
                    {
                        return true;
                    }

                    // The height subtracts the caption height from the control's height. Example
                    // at factor 1 with an 800 by 500 control and a caption of 23: the height is
                    // 477, and the split container is placed at (19, 9) with a size of 762 by 402.
                    int iClientAreaWidth = epivConfigDialog.Bounds.Width;
                    int iClientAreaHeight = (epivConfigDialog.Bounds.Height -
                        SystemInformation.CaptionHeight);

                    // some fixed coordinates...
                    int iGapHorizontal = ScaleHorizontally(2);

                    int iDividerStarLeftGap = ScaleHorizontally(10);      // gap of divider from right
                    int iLinkLabelWidth = ScaleHorizontally(130);         // width of a link label
                    int iWideLinkLabelWidth = ScaleHorizontally(220);     // width of a link label

                    int iLinkLabelHeight = ScaleVertically(15);           // height of a link label

                    int iLinkLabelLeftGap = ScaleHorizontally(19);        // gap for linkLabels from left
                    int iLinkLabelRightGap = ScaleHorizontally(19);        // gap for linkLabels from right
                    int iLinkLabelTopGap = ScaleVertically(9);          // gap for linkLabels from top
                    int iLinkLabelBottomGap = ScaleVertically(66);         // gap for linkLabels from bottom

                    int iContentWidth = iClientAreaWidth - iLinkLabelRightGap - iLinkLabelLeftGap;
                    int iContentHeight = iClientAreaHeight - iLinkLabelTopGap - iLinkLabelBottomGap;

                    int iUpperLine = ScaleVertically(38);          // heigth of the upper link label
                    int iLowerLine = ScaleVertically(20);          // height of the lower link label
                    int iBetweenLinkLabelsHorizontal = ScaleHorizontally(10);

                    // position the split container within the content area
                    epivConfigDialog._splitContainerOuter.SetBounds(
                        iLinkLabelLeftGap,
                        iLinkLabelTopGap,
                        iContentWidth,
                        iContentHeight);

                    // Restoring here, while the flag is set, re-applies the stored inner splitter
                    // position on every layout pass.
                    OptionHelper.RestoreSplitContainerExState(epivConfigDialog._gdTrace, epivConfigDialog._splitContainerInner);

                    // determine coordinates for Divider
                    System.Drawing.Rectangle bounds;
                    bounds = epivConfigDialog._divider.Bounds;
                    // determine the width by reducing the total with with the
                    // left and right gap
                    bounds.Width = iClientAreaWidth - iGapHorizontal - iDividerStarLeftGap;
                    bounds.Height = ScaleVertically(2);
                    bounds.X = iGapHorizontal;
                    // The divider sits 59 scaled pixels above the bottom. In the example it is at
                    // Y 418, 2 high, and runs from X 2 to 10 short of the right edge.
                    bounds.Y = (iClientAreaHeight - ScaleVertically(59));
                    epivConfigDialog._divider.Bounds = bounds;

                    // determine coordinates for AddVariable
                    bounds = epivConfigDialog._linkAddVariable.Bounds;
                    bounds.Width = iLinkLabelWidth;
                    bounds.Height = iLinkLabelHeight;
                    bounds.X = iLinkLabelLeftGap;
                    // The add links sit on the upper line and the delete links on the lower one.
                    // In the example the Y values are 477 - 38 - 15 = 424 and 477 - 20 - 15 = 442.
                    bounds.Y = (iClientAreaHeight - iUpperLine - iLinkLabelHeight);
                    epivConfigDialog._linkAddVariable.Bounds = bounds;

                    // determine coordinates for DeleteVariable
                    bounds = epivConfigDialog._linkDeleteVariable.Bounds;
                    bounds.Width = iLinkLabelWidth;
                    bounds.Height = iLinkLabelHeight;
                    bounds.X = iLinkLabelLeftGap;
                    bounds.Y = (iClientAreaHeight - iLowerLine - iLinkLabelHeight);
                    epivConfigDialog._linkDeleteVariable.Bounds = bounds;

                    // determine coordinates for AddDiagram
                    bounds = epivConfigDialog._linkAddDiagram.Bounds;
                    bounds.Width = iLinkLabelWidth;
                    bounds.Height = iLinkLabelHeight;
                    // The diagram links form the second column: 19 + 130 + 10 = 159 at factor 1.
                    bounds.X = iLinkLabelLeftGap + iLinkLabelWidth + iBetweenLinkLabelsHorizontal;
                    bounds.Y = (iClientAreaHeight - iUpperLine - iLinkLabelHeight);
                    epivConfigDialog._linkAddDiagram.Bounds = bounds;

                    // determine coordinates for DeleteDiagram
                    bounds = epivConfigDialog._linkDeleteDiagram.Bounds;
                    bounds.Width = iLinkLabelWidth;
                    bounds.Height = iLinkLabelHeight;
                    bounds.X = iLinkLabelLeftGap + iLinkLabelWidth + iBetweenLinkLabelsHorizontal;
                    bounds.Y = (iClientAreaHeight - iLowerLine - iLinkLabelHeight);
                    epivConfigDialog._linkDeleteDiagram.Bounds = bounds;

                    // determine coordinates for ResetAppearance
                    bounds = epivConfigDialog._linkResetAppearance.Bounds;
                    bounds.Width = iWideLinkLabelWidth;
                    bounds.Height = iLinkLabelHeight;
                    // Reset appearance is a third, wider column on the upper line: 220 wide at X
                    // 19 + 260 + 20 = 299 at factor 1.
                    bounds.X = iLinkLabelLeftGap + 2 * iLinkLabelWidth + 2 * iBetweenLinkLabelsHorizontal;
                    bounds.Y = (iClientAreaHeight - iUpperLine - iLinkLabelHeight);
                    epivConfigDialog._linkResetAppearance.Bounds = bounds;
                }
                finally
                {
                    epivConfigDialog._bDuringLayouting = false;
                }
                return false;
            }
        }

        /// <summary>
        /// Replaces the default layout engine with the custom one, which is created on first access
        /// and reused afterwards.
        /// </summary>
        public override LayoutEngine LayoutEngine
        {
            get
            {
                if (this._layoutEngine == null)
                {
                    this._layoutEngine = new TraceConfigDialogLayoutEngine();
                }
                return this._layoutEngine;
            }
        }

        TraceConfigDialogLayoutEngine _layoutEngine;

        private Label _divider;
        private Controls.Controls.TreeTableView _treeTableView;
        private LinkLabel _linkAddVariable;
        private Panel _panelSettings;
        private LinkLabel _linkDeleteVariable;
        private TD.SandBar.MenuBar _menuBar;
        private TD.SandBar.MenuBarItem _contextMenu;
        private TD.SandBar.MenuButtonItem _menuButtonItemAddVariable;
        private TD.SandBar.MenuButtonItem _menuButtonItemAddNewVariable;
        private TD.SandBar.MenuButtonItem _menuButtonItemAddExistingVariable;
        private TD.SandBar.MenuButtonItem _menuButtonItemAssignToDiagram;
        private TD.SandBar.MenuButtonItem _menuButtonItemAddDiagram;
        private TD.SandBar.MenuButtonItem _menuButtonItemCut;
        private TD.SandBar.MenuButtonItem _menuButtonItemCopy;
        private TD.SandBar.MenuButtonItem _menuButtonItemPaste;
        private TD.SandBar.MenuButtonItem _menuButtonItemDelete;
        private TD.SandBar.MenuButtonItem _menuButtonItemEnabled;
        private ToolTip _tt;
        private IContainer components;

        private Controls.Controls.TreeTableView _treeTableViewDiagrams;
        private LinkLabel _linkAddDiagram;
        private LinkLabel _linkDeleteDiagram;
        private LinkLabel _linkResetAppearance;
        private SplitContainer _splitContainerOuter;
        private SplitContainer _splitContainerInner;
    }
}
