/*
 * Handles drag and drop inside the signal pane's tree table. OnNodeDragTTV starts a drag from a
 * signal or diagram row with a signal-id or diagram-id payload stamped with the current trace
 * GUID, and for signals it also adds the prefixed variable name as plain text. OnDragEnterTTV
 * chooses the allowed effect, and OnDragDropTTV carries out the drop through the owning
 * SignalPane's move and add requests. Each handler tries the signal payload first, then the
 * diagram payload, and only then treats the data as an expression to add as a trace variable.
 * Comparing a payload's trace GUID with m_gdTrace, set through SetTraceGuid, separates rearranging
 * within this trace from adding from elsewhere.
 */
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.TraceObject;
using System;
using System.Linq;
using System.Windows.Forms;

namespace PELTELOR.ElreVia.Trace.SignalPane
{
    internal class DragDropSupportHelper
    {
        #region Member
        /// <summary>
        /// Bit of DragEventArgs.KeyState that is set while Ctrl is held; it turns a move into a
        /// copy.
        /// </summary>
        private const int KeyStateCtrl = 8;
        /// <summary>
        /// Trace shown by this pane. It stays Guid.Empty until SetTraceGuid is called. It is
        /// compared with every payload's gdTrace and used to look up the application prefix and the
        /// application.
        /// </summary>
        private Guid m_gdTrace;
        /// <summary>
        /// Passed through to ConfH.IsTraceVariable when dropped expressions are validated.
        /// </summary>
        private bool m_bTraceManagerUsed;
        private readonly SignalPane _owningSignalPane;
        /// <summary>
        /// Custom data format names. The same strings must be used for packing in OnNodeDragTTV and
        /// for reading in the enter and drop handlers.
        /// </summary>
        private static readonly string DND_SIGNAL_NODE_ID_FORMAT = "AP_Trace_SignalNode_Id";
        private static readonly string DND_DIAGRAM_NODE_ID_FORMAT = "AP_Trace_DiagramNode_Id";

        #endregion

        #region Initialization
        internal DragDropSupportHelper(SignalPane owningSignalPane)
        {
            _owningSignalPane = owningSignalPane;
            m_gdTrace = Guid.Empty;
        }
        #endregion

        #region Support Internal
        internal void SetTraceGuid(Guid gdTrace, bool bTraceManagerUsed)
        {
            m_gdTrace = gdTrace;
            m_bTraceManagerUsed = bTraceManagerUsed;
        }
        #endregion

        #region Support Private
        /// <summary>
        /// Returns the sentinel index of the signal's parent, or -1 when the signal has no parent.
        /// For a signal inside a diagram, this is that diagram's index in the sentinel.
        /// </summary>
        private int GetParentNodeIndex(TreeTableView ttv, ISignalNode tsn)
        {
            int iParentNodeIndex = -1;
            if (null != tsn.Parent)
            {
                iParentNodeIndex = ttv.Model.Sentinel.GetIndex(tsn.Parent);
            }
            return iParentNodeIndex;
        }
        /// <summary>
        /// Finds the diagram under the drop point: the row itself if it is a diagram, otherwise the
        /// row's parent if that is a diagram. The event's screen coordinates are converted to
        /// client coordinates first. iParentNodeIndex receives the diagram's sentinel index, or -1
        /// when no diagram is found.
        /// </summary>
        private DiagramNode GetDiagramNode(TreeTableView ttv, DragEventArgs e, out int iParentNodeIndex)
        {
            iParentNodeIndex = -1;
            DiagramNode dgrNode = null;
            if (null != ttv)
            {
                System.Drawing.Point pnt = new System.Drawing.Point(e.X, e.Y);
                pnt = ttv.PointToClient(pnt);
                TreeTableViewNode node = ttv.GetNodeAt(pnt.X, pnt.Y);
                if (null != node)
                {
                    ITreeTableNode tableNode = ttv.GetModelNode(node);
                    dgrNode = tableNode as DiagramNode;
                    if (null == dgrNode)
                    {
                        dgrNode = tableNode.Parent as DiagramNode;
                    }
                }
            }
            if (null != dgrNode)
            {
                iParentNodeIndex = ttv.Model.Sentinel.GetIndex(dgrNode);
            }
            return dgrNode;
        }
        /// <summary>
        /// Decides the layout from the first top-level child only. A diagram means tree layout; a
        /// signal means tree layout only when its parent resolves to an index of 0 or more. An
        /// empty model counts as flat.
        /// </summary>
        private bool HasTreePresentation(TreeTableView ttv)
        {
            bool bTreePresentation = false;
            ITreeTableNode tableNode = null;
            if (ttv.Model.Sentinel.HasChildren && 0 < ttv.Model.Sentinel.ChildCount)
            {
                tableNode = ttv.Model.Sentinel.GetChild(0);
            }
            DiagramNode dgrNode = tableNode as DiagramNode;
            if (null == dgrNode)
            {
                ISignalNode signalNode = tableNode as ISignalNode;
                if (null != signalNode)
                {
                    bTreePresentation = 0 <= GetParentNodeIndex(ttv, signalNode);
                }
            }
            else
            {
                bTreePresentation = true;
            }
            return bTreePresentation;
        }
        #endregion

        #region DragEnter Support Private
        /// <summary>
        /// Handles a signal payload. Returns true whenever such a payload is present, so the other
        /// handlers are skipped even when no effect was set here.
        /// </summary>
        private bool OnDragEnterTTVSignalNode(TreeTableView ttv, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(DND_SIGNAL_NODE_ID_FORMAT))
            {
                DragAndDropSignalId sid = (DragAndDropSignalId)e.Data.GetData(DND_SIGNAL_NODE_ID_FORMAT);
                if (HasTreePresentation(ttv))
                {
                    int iParentNodeIndex;
                    DiagramNode diagramNode = GetDiagramNode(ttv, e, out iParentNodeIndex);
                    bool bCanAddVariable = true;
                    if (null != diagramNode)
                    {
                        // bCanAddVariable becomes true when the target diagram already lists a
                        // variable whose identification equals the dragged signal's guid. Without
                        // a target diagram it stays true.
                        bCanAddVariable = diagramNode
                            .Diag
                            .Diagram
                            .Variables
                            .Select(tdv => tdv.RelatedVariableIdentification)
                            .Any(guid => guid == sid.ts.guid);
                    }

                    // In tree layout, only payloads from this trace set an effect here.
                    if (sid.gdTrace == m_gdTrace)
                    {
                        // bMove is true when the diagram under the cursor differs from the
                        // source's parent. Example: source parent 2 over diagram 4, or over a row
                        // that has no diagram (-1).
                        bool bMove = (sid.iParentNodeIndex != iParentNodeIndex);
                        DragDropEffects effCopyWhenCtrl = (((e.KeyState & KeyStateCtrl) == KeyStateCtrl) ? DragDropEffects.Copy : DragDropEffects.Move);
                        // Holding Ctrl over the source's own parent gives no effect.
                        if (DragDropEffects.Copy == effCopyWhenCtrl && !bMove)
                        {
                            effCopyWhenCtrl = DragDropEffects.None;
                        }
                        // A parent change while bCanAddVariable is true yields None; otherwise the
                        // Ctrl-based choice stands. Example: no Ctrl and the same parent gives
                        // Move; Ctrl over another diagram that lacks the variable gives Copy.
                        e.Effect = ((bMove & bCanAddVariable) ? DragDropEffects.None : effCopyWhenCtrl);
                    }
                }
                else
                {
                    // Flat layout: a signal from the same trace is rearranged by Move, and a
                    // signal from another trace is offered as Copy.
                    if (sid.gdTrace == m_gdTrace)
                    {
                        e.Effect = DragDropEffects.Move;
                    }
                    else
                    {
                        e.Effect = DragDropEffects.Copy;
                    }
                }
                return true;
            }
            return false;
        }
        /// <summary>
        /// A diagram payload from this trace may only be moved onto a different diagram row. A
        /// payload from another trace leaves the effect unchanged but still counts as handled.
        /// </summary>
        private bool OnDragEnterTTVDiagramNode(TreeTableView ttv, DragEventArgs e)
        {
            if ((e.Data.GetDataPresent(DND_DIAGRAM_NODE_ID_FORMAT)))
            {
                DragAndDropDiagramId sid = (DragAndDropDiagramId)e.Data.GetData(DND_DIAGRAM_NODE_ID_FORMAT);
                if (sid.gdTrace == m_gdTrace)
                {
                    DiagramNode targetDiagramNode = GetNodeAt(ttv, e) as DiagramNode;
                    if (null == targetDiagramNode)
                    {
                        e.Effect = DragDropEffects.None;
                    }
                    else
                    {
                        int iNodeIndex = ttv.Model.Sentinel.GetIndex(targetDiagramNode);
                        e.Effect = ((sid.Index != iNodeIndex) ? DragDropEffects.Move : DragDropEffects.None);
                    }
                }
                return true;
            }
            return false;
        }
        #endregion

        #region DragEnter Support Internal
        internal void OnDragEnterTTV(object sender, DragEventArgs e)
        {
            TreeTableView ttv = sender as TreeTableView;
            if (null == ttv)
            {
                return;
            }

            if (!OnDragEnterTTVSignalNode(ttv, e) && !OnDragEnterTTVDiagramNode(ttv, e))
            {
                // Fallback for plain expressions: the application prefix is removed before the
                // check, and only recognised trace variables are accepted, as Copy.
                string stExp = DropAppPrefix(ExpressionFromDragData(e));
                if (null != stExp && IsTraceVariable(stExp))
                {
                    e.Effect = DragDropEffects.Copy;
                }
                else
                {
                    e.Effect = DragDropEffects.None;
                }
            }
        }
        #endregion


        #region DragDrop Support Private
        /// <summary>
        /// Move in flat layout. The target index is the last view row when the drop lands below all
        /// rows. If the target sits in a diagram, it is the target's position in its grandparent;
        /// otherwise it is its position in its parent. A target with no parent cancels the move,
        /// and both parent indices are passed as -1.
        /// </summary>
        private void OnDragDropTTVMoveWithinTraceFlatPresentation(TreeTableView ttv, ITreeTableNode targetNode, DragAndDropSignalId sid)
        {
            int iSourceIndex = sid.idx;
            int iTargetIndex;
            if (null == targetNode)
            {
                iTargetIndex = ttv.Nodes.Count - 1;
            }
            else if (targetNode.Parent is DiagramNode)
            {
                iTargetIndex = targetNode.Parent.Parent.GetIndex(targetNode);
            }
            else if (null != targetNode.Parent)
            {
                iTargetIndex = targetNode.Parent.GetIndex(targetNode);
            }
            else
            {
                return;
            }
            _owningSignalPane.OnMoveSignalRequested(iSourceIndex, iTargetIndex, -1, -1, false);
        }

        /// <summary>
        /// Move in tree layout. A drop on a signal targets the slot after that signal; a drop on a
        /// diagram targets slot 0 of it. On any other target, both index and parent keep their
        /// source values.
        /// </summary>
        private void OnDragDropTTVMoveWithinTraceTreePresentation(TreeTableView ttv, ITreeTableNode targetNode, DragAndDropSignalId sid)
        {
            int iSourceIndex = sid.idx;
            int iTargetIndex = iSourceIndex;
            int iSourceParentNodeIndex = sid.iParentNodeIndex;
            int iTargetParentNodeIndex = iSourceParentNodeIndex;
            ISignalNode signalNode = targetNode as ISignalNode;
            if (null == signalNode)
            {
                DiagramNode diagramNode = targetNode as DiagramNode;
                if (null != diagramNode)
                {
                    iTargetParentNodeIndex = ttv.Model.Sentinel.GetIndex(diagramNode);
                    iTargetIndex = 0;
                }
            }
            else
            {
                iTargetParentNodeIndex = GetParentNodeIndex(ttv, signalNode);
                iTargetIndex = signalNode.Parent.GetIndex(signalNode) + 1;
            }

            // Within the same diagram, the positions are child indices instead of sid.idx, and the
            // target is the dropped-on signal's own slot. Example: child 1 dropped on child 3
            // requests 1 to 3. Dropped instead on child 0 of diagram 4 with source parent 2, it
            // requests sid.idx to 1 with parents 2 and 4.
            if (iTargetParentNodeIndex == iSourceParentNodeIndex
                && -1 != iSourceParentNodeIndex
                && (null != signalNode || targetNode is DiagramNode))
            {
                iSourceIndex = sid.iChildNodeIndex;
                iTargetIndex = (null != signalNode) ? signalNode.Parent.GetIndex(signalNode) : 0;
            }
            _owningSignalPane.OnMoveSignalRequested(iSourceIndex, iTargetIndex, iSourceParentNodeIndex, iTargetParentNodeIndex, false);
        }

        /// <summary>
        /// Copy in tree layout, using the same target rules as the move. The copy is requested only
        /// when the target parent differs from the source parent, so a copy into the same parent
        /// does nothing.
        /// </summary>
        private void OnDragDropTTVCopyWithinTraceTreePresentation(TreeTableView ttv, ITreeTableNode targetNode, DragAndDropSignalId sid)
        {
            int iSourceIndex = sid.idx;
            int iTargetIndex = iSourceIndex;
            int iSourceParentNodeIndex = sid.iParentNodeIndex;
            int iTargetParentNodeIndex = iSourceParentNodeIndex;
            ISignalNode signalNode = targetNode as ISignalNode;
            if (null == signalNode)
            {
                DiagramNode diagramNode = targetNode as DiagramNode;
                if (null != diagramNode)
                {
                    iTargetParentNodeIndex = ttv.Model.Sentinel.GetIndex(diagramNode);
                    iTargetIndex = 0;
                }
            }
            else
            {
                // As in the move, the copy goes to the slot after the signal dropped on.
                iTargetIndex = signalNode.Parent.GetIndex(signalNode) + 1;
                iTargetParentNodeIndex = GetParentNodeIndex(ttv, signalNode);
            }
            if (iTargetParentNodeIndex != iSourceParentNodeIndex)
            {
                _owningSignalPane.OnMoveSignalRequested(iSourceIndex, iTargetIndex, iSourceParentNodeIndex, iTargetParentNodeIndex, true);
            }
        }

        /// <summary>
        /// Drops a signal payload. For this trace, the source's parent index picks the layout: 0 or
        /// more means tree, where the effect set during enter selects copy or move; below 0 means a
        /// flat move. From another trace, only signals with no parent are added, at the row under
        /// the cursor or at the top-level child count.
        /// </summary>
        private bool OnDragDropTTVSignalNode(TreeTableView ttv, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(DND_SIGNAL_NODE_ID_FORMAT))
            {
                DragAndDropSignalId sid = (DragAndDropSignalId)e.Data.GetData(DND_SIGNAL_NODE_ID_FORMAT);
                if (sid.gdTrace == m_gdTrace)
                {
                    ITreeTableNode targetNode = GetNodeAt(ttv, e);
                    if (0 <= sid.iParentNodeIndex)
                    {
                        if (DragDropEffects.Copy == e.Effect)
                        {
                            OnDragDropTTVCopyWithinTraceTreePresentation(ttv, targetNode, sid);
                        }
                        else if (DragDropEffects.Move == e.Effect)
                        {
                            OnDragDropTTVMoveWithinTraceTreePresentation(ttv, targetNode, sid);
                        }
                    }
                    else
                    {
                        OnDragDropTTVMoveWithinTraceFlatPresentation(ttv, targetNode, sid);
                    }
                }
                else if (0 > sid.iParentNodeIndex)
                {
                    int iTargetIndex = GetNodeIndexAt(ttv, e.X, e.Y, false);
                    _owningSignalPane.OnAddSignalNodeRequested(sid.ts, iTargetIndex, null);
                }
                return true;
            }

            return false;
        }
        /// <summary>
        /// Moves a diagram to the sentinel index of the row it is dropped on, skipping a drop onto
        /// itself. Payloads from other traces are consumed without action.
        /// </summary>
        private bool OnDragDropTTVDiagramNode(TreeTableView ttv, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(DND_DIAGRAM_NODE_ID_FORMAT))
            {
                DragAndDropDiagramId sid = (DragAndDropDiagramId)e.Data.GetData(DND_DIAGRAM_NODE_ID_FORMAT);
                if (sid.gdTrace == m_gdTrace)
                {
                    ITreeTableNode targetNode = GetNodeAt(ttv, e);
                    int iTargetIndex = ttv.Model.Sentinel.GetIndex(targetNode);
                    if (sid.Index != iTargetIndex)
                    {
                        _owningSignalPane.OnMoveDiagramRequested(sid.Index, iTargetIndex);
                    }
                }
                return true;
            }
            return false;
        }
        #endregion

        #region DragDrop Support Internal
        internal void OnDragDropTTV(object sender, DragEventArgs e)
        {
            TreeTableView ttv = sender as TreeTableView;
            if (null == ttv)
            {
                return;
            }

            if (!OnDragDropTTVSignalNode(ttv, e) &&
                !OnDragDropTTVDiagramNode(ttv, e))
            {
                // Expression drop. On a diagram, the new signal goes first in it. On a signal, it
                // goes after that signal in that signal's parent diagram, or with no diagram when
                // the signal is top-level; elsewhere it goes at the row index. Example: a drop on
                // the third signal of a diagram inserts at index 3.
                ITreeTableNode targetNode = GetNodeAt(ttv, e);
                ITraceDiagram dgrNew = null;
                int iTargetIndex = GetNodeIndexAt(ttv, e.X, e.Y, false);
                if (targetNode is DiagramNode dgrNode)
                {
                    dgrNew = dgrNode.TraceDiagram;
                    iTargetIndex = 0;
                }
                else if (targetNode is SignalNode node)
                {
                    dgrNew = (node.Parent as DiagramNode)?.TraceDiagram;
                    iTargetIndex = node.Parent.GetIndex(node) + 1;
                }

                string stExp = DropAppPrefix(ExpressionFromDragData(e));
                if (null != stExp && IsTraceVariable(stExp))
                {
                    _owningSignalPane.OnAddSignalRequested(stExp, iTargetIndex, dgrNew);
                }
            }
        }
        #endregion


        #region MouseDown Support Internal
        /// <summary>
        /// Starts a drag from a signal or diagram row; any other row starts nothing. The owning
        /// editor's diagram configuration is assured before the payload is built.
        /// </summary>
        internal void OnNodeDragTTV(object sender, TreeTableViewDragEventArgs e)
        {
            TreeTableView ttv = sender as TreeTableView;
            if (null == ttv)
            {
                return;
            }

            DataObject data = null;
            ITreeTableNode tn = ttv.GetModelNode(e.Node);

            if (tn is AbstractEditableNode aen)
            {
                aen.OwningEditor?.Record?.Record?.AssureDiagramConfiguration();
            }

            if (tn is SignalNode tsn)
            {
                int iParentNodeIndex = GetParentNodeIndex(ttv, tsn);
                int iChildNodeIndex = -1;
                // Only signals that have a parent get a child index; flat signals carry -1.
                if (-1 != iParentNodeIndex)
                {
                    iChildNodeIndex = tsn.Parent.GetIndex(tsn);
                }
                data = new DataObject(DND_SIGNAL_NODE_ID_FORMAT, new DragAndDropSignalId(m_gdTrace, tsn.Signal, tsn.SignalIndex, iParentNodeIndex, iChildNodeIndex));
                // The prefixed variable name is also set as plain string data for targets that
                // read only text. DropAppPrefix strips the prefix again when such text is dropped
                // here.
                data.SetData(AddAppPrefix(tsn.Signal.VariableName));
            }
            else if (tn is DiagramNode dgrNode)
            {
                int iNodeIndex = ttv.Model.Sentinel.GetIndex(dgrNode);
                data = new DataObject(DND_DIAGRAM_NODE_ID_FORMAT, new DragAndDropDiagramId(m_gdTrace, dgrNode.Diag, iNodeIndex));
            }

            if (null != data)
            {
                // Both copy and move are offered; the enter handler narrows the choice for each
                // target.
                ttv.DoDragDrop(data, DragDropEffects.Copy | DragDropEffects.Move);
            }
        }

        #endregion

        #region Private Aux
        /// <summary>
        /// Strips the trace's application prefix, compared case-insensitively under the invariant
        /// culture. Example: with prefix "P.", the text "p.Var" becomes "Var". A null expression is
        /// returned as null.
        /// </summary>
        private string DropAppPrefix(string stExp)
        {
            string stP = GetAppPrefix();
            if ((null != stExp) && stExp.StartsWith(stP, true, System.Globalization.CultureInfo.InvariantCulture))
            {
                return stExp.Substring(stP.Length);
            }
            return stExp;
        }
        string AddAppPrefix(string st)
        {
            return GetAppPrefix() + st;
        }
        string GetAppPrefix()
        {
            return APEnvironmentFacade.Instance.GetAppPrefix(m_gdTrace);
        }
        /// <summary>
        /// Reads a dropped expression from editor expression data first, then from editor selection
        /// data (ConfH fills exp through its out parameter), and finally from any plain string. A
        /// failed selection conversion falls through to the string check.
        /// </summary>
        private static string ExpressionFromDragData(DragEventArgs e)
        {
            string exp = null;
            if (e.Data.GetDataPresent("AP_EditorExpressionData"))
            {
                exp = e.Data.GetData("AP_EditorExpressionData") as string;
            }
            else
            {
                if (e.Data.GetDataPresent("AP_EditorSelectionData") &&
                    ConfH.GetQualifiedExpressionFromSelectionData(e.Data, out exp))
                {
                }
                else
                {
                    if (e.Data.GetData(typeof(string)) is string stExp)
                    {
                        exp = stExp;
                    }
                }
            }
            return exp;
        }

        private bool IsTraceVariable(string stExpression)
        {
            return ConfH.IsTraceVariable(APEnvironmentFacade.Instance.GetAppOf(m_gdTrace), stExpression, m_bTraceManagerUsed, out IType itype, out string stErr);
        }

        /// <summary>
        /// Returns the index of the view row under the screen point. When no row is there, it
        /// returns the sentinel's child count, or one less when bMove is true. Example: 5 top-level
        /// children, drop below the last row, bMove false gives 5.
        /// </summary>
        private int GetNodeIndexAt(TreeTableView ttv, int X, int Y, bool bMove)
        {
            TreeTableViewNode node = GetNodeAt(ttv, X, Y);
            if (null != node)
            {
                return node.Index;
            }
            return ttv.Model.Sentinel.ChildCount - (bMove ? 1 : 0);
        }

        /// <summary>
        /// Drag events report screen coordinates, so the point is converted to client coordinates
        /// before hit-testing.
        /// </summary>
        private TreeTableViewNode GetNodeAt(TreeTableView ttv, int X, int Y)
        {
            System.Drawing.Point pnt = System.Drawing.Point.Empty;
            pnt.X = X;
            pnt.Y = Y;
            pnt = ttv.PointToClient(pnt);
            return ttv.GetNodeAt(pnt.X, pnt.Y);
        }

        /// <summary>
        /// Returns the model node under the drop point, or null when the view is null or no row is
        /// hit.
        /// </summary>
        private ITreeTableNode GetNodeAt(TreeTableView ttv, DragEventArgs e)
        {
            ITreeTableNode node = null;
            if (null != ttv)
            {
                TreeTableViewNode ttvnode = GetNodeAt(ttv, e.X, e.Y);
                if (null != ttvnode)
                {
                    node = ttv.GetModelNode(ttvnode);
                }
            }
            return node;
        }
        #endregion
    }
}
