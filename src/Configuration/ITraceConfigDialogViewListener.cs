namespace PELTELOR.ElreVia.Trace.Configuration
{
    using System.Windows.Forms;

    using PELTELOR.ElreVia.Trace.Configuration.Appearance;
    using PELTELOR.ElreVia.Trace.Configuration.Appearance.Axis;
    using PELTELOR.ElreVia.Trace.Configuration.Record;
    using PELTELOR.ElreVia.Trace.Configuration.TableModel;
    using PELTELOR.ElreVia.Trace.Configuration.Variable;
    using PELTELOR.ElreVia.TraceObject;

    /// <summary>
    /// This interface determines for what the view of this dialog is needed.
    /// </summary>
    internal interface ITraceConfigDialogViewListener
    {
        /// <summary>
        /// Initializes this view of the trace configuration dialog. Therefore the embedable named controls must be given.
        /// Furthermore an initial diagram selects the first diagram to be shown.
        /// </summary>
        /// <param name="recordSettingsControlViewListener">The record settings controller</param>
        /// <param name="appearanceSettingsControlController">The appearance controller</param>
        /// <param name="diagram">The initial selected diagram</param>
        void Initialize(IRecordSettingsControlViewListener recordSettingsControlViewListener, IVariableSettingsControlViewListener variableSettingsControlViewListener, IAppearanceSettingsControlViewListener appearanceSettingsControlController, IAxisSettingsControlViewListener timeAxisSettingsControlController, IAxisSettingsControlViewListener yAxisSettingsControlController, ITraceDiagram diagram);

        /// <summary>
        /// Saves the changes by switching to the official new package information.
        /// </summary>
        /// <returns>The new package information</returns>
        /// <remarks>
        /// if the package didn't change, <c>null</c> is returned.
        /// As at least this method creates an undo action, everything must be performed after this method call to have all in one undo step.
        /// </remarks>
        ITraceRecord6 SaveChanges();
        
        /// <summary>
        /// The function will be called when something was selected in the tree table view.
        /// </summary>
        /// <param name="eInWhichControl">in which control this change takes place.</param>
        /// <param name="selectedNodes">The node which has been selected.</param>
        /// <param name="iSelectedNodesCount">The node which has been selected.</param>
        void TraceNodesSelected(EditorPosition eInWhichControl, ITraceNode[] selectedNodes, int iSelectedNodesCount);

        /// <summary>
        /// A new variable shall be added to this dialog.
        /// </summary>
        /// <param name="copiedVariableNode">This value determines if the variable node has been copied</param>
        /// <param name="diagram">The diagram which shall show the new variable, if set to null, the variable shall be in the shown variables list</param>
        void AddVariable(VariableNode copiedVariableNode, ITraceDiagram diagram = null);

        /// <summary>
        /// The function will be called when a new variable shall be created.
        /// </summary>
        void AddNewVariable();

        /// <summary>
        /// Enables the popup menu  entries cut, copy, paste and delete if allowed.
        /// </summary>
        void EnablePopupMenuEntries(EditorPosition eControlHavingFocus);

        /// <summary>
        /// Performs a cut operation.
        /// </summary>
        void Cut();

        /// <summary>
        /// Perform a copy operation.
        /// </summary>
        /// <returns>If the copy operation is performed <c>true</c>, otherwise <c>false</c></returns>
        bool Copy();

        /// <summary>
        /// Performs a paste operation.
        /// </summary>
        void Paste();

        /// <summary>
        /// Deletes a node from the tree table.
        /// </summary>
        void Delete();

        /// <summary>
        /// This function will be called when a key is pressed within the tree table view.
        /// </summary>
        /// <param name="eForWhichControl">The view of the keyboard press (see <see cref="EditorPosition"/>)</param>
        /// <param name="keyCode">The pressed key code</param>
        /// <param name="bControlPressed">Was the control key pressed</param>
        void TreeTableViewKeyDown(EditorPosition eForWhichControl, Keys keyCode, bool bControlPressed);

        /// <summary>
        /// Retrieves the online help url
        /// </summary>
        /// <returns>The online help url</returns>
        string GetOnlineHelpUrl();

        /// <summary>
        /// Retrieves the modified packet.
        /// </summary>
        /// <returns>The modified  trace packet information</returns>
        ITraceRecord6 GetModifiedPackage();

        /// <summary>
        /// Selects the given text in the given line at the given offset.
        /// </summary>
        /// <param name="nListEntry">The line in which the selection shall be made.</param>
        /// <param name="inputPosition">The inputPosition of the line which the window must be scrolled so one does see the text</param>
        /// <param name="sOffset">From where the text shall be selected on.</param>
        /// <param name="nLength">How long the text will be (sOffset + sLength).</param>
        void Select(int nListEntry, InputPosition inputPosition, short sOffset, int nLength);

        /// <summary>
        /// Adds a diagram.
        /// </summary>
        /// <param name="copiedDiagramNode">The optional copied  diagram</param>
        /// <returns>If the diagram was created the value may be not <c>null</c>. A <c>null</c> value signals that the creation of the diagram was canceled by the user.</returns>
        ITraceDiagram AddDiagram(DiagramNode copiedDiagramNode);

        /// <summary>
        /// Performs the delete diagram operation.
        /// </summary>
        /// <param name="bMoveOrphanedVariablesTo1stDiagram">if <c>true</c> orphaned variables will be moved to the first diagram, if <c>false</c> these orphaned variables will be deleted.</param>
        void DeleteDiagram(bool bMoveOrphanedVariablesTo1stDiagram);

        /// <summary>
        /// Performs  the changes "Use as default" for the appearance dialog tab.
        /// </summary>
        void ResetAppearance();

        /// <summary>
        /// Creates a node within the configuration tree and fills it with the diagram given.
        /// </summary>
        /// <param name="diagram">The diagram  the new node will be filled with.</param>
        void AssignDiagram(ITraceDiagram diagram);

        /// <summary>
        /// Adds a variable that already exists to the configuration, instead of creating a new one
        /// as AddNewVariable does.
        /// </summary>
        void AddExistingVariable(ITraceVariable variable);

        /// <summary>
        /// Starts a drag and drop operation.
        /// </summary>
        /// <param name="eInWhichControl">The control in which the drag and drop operation takes place</param>
        /// <param name="eDragDropEffects">The possible effects of this operation</param>
        /// <returns>The data object to drag and drop</returns>
        TraceDragDropDataObject BeginDrag(EditorPosition eInWhichControl, out DragDropEffects eDragDropEffects);
        
        /// <summary>
        /// Returns the drop effects allowed for the dragged data over the given target node; the
        /// drop is refused when this returns None.
        /// </summary>
        DragDropEffects GetDragDropEffects(EditorPosition eInWhichControl, ITraceNode traceNodePotentialDropTarget, TraceDragDropDataObject dataObject);

        /// <summary>
        /// Finishes a drag and drop at the given target node, using the data object that BeginDrag
        /// returned.
        /// </summary>
        void EndDragDrop(EditorPosition eInWhichControl, ITraceNode traceNodeDropTarget, TraceDragDropDataObject dataObject);

        /// <summary>
        /// Enables or disables the dialog.
        /// </summary>
        /// <param name="bEnabled">if <c>true</c> everything shall be enabled, if <c>false</c> everything shall be disabled.</param>
        void SetEnabled(bool bEnabled);
    }
}
