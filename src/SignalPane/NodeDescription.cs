/*
 * Remembers which row sits at the top of a tree table view and later scrolls the view back to an
 * equivalent row. IdentifyTopNode records either a signal index or a diagram name. SetTopNode
 * flattens the model depth-first from its sentinel, takes the first node matching that record, and
 * makes that node's view node the top node.
 */
using PELTELOR.ElreVia.Controls.Controls;

namespace PELTELOR.ElreVia.Trace.SignalPane
{
    class NodeDescription
    {
        private readonly int _iSignalIndex;
        private readonly string _stDiagramName;

        /// <summary>
        /// A signal description has no diagram name, and a diagram description uses -1 as the
        /// index, so IsNodeMatching can tell the two kinds apart.
        /// </summary>
        private NodeDescription(int iSignalIndex)
        {
            _iSignalIndex = iSignalIndex;
            _stDiagramName = null;
        }

        private NodeDescription(string stDiagramName)
        {
            _stDiagramName = stDiagramName;
            _iSignalIndex = -1;
        }

        internal static NodeDescription IdentifyTopNode(TreeTableView ttv)
        {
            TreeTableViewNode topNode = ttv.TopNode;
            ITreeTableNode modelNode = ttv.GetModelNode(topNode);

            if (modelNode is SignalNode signalNode)
            {
                return new NodeDescription(signalNode.SignalIndex);
            }
            else if (modelNode is DiagramNode diagramNode)
            {
                return new NodeDescription(diagramNode.Diag.Diagram.Name);
            }

            // Any other top node yields a description with index -1 and no name. It matches no
            // node, so SetTopNode leaves the view unchanged.
            return new NodeDescription(-1);
        }

        /// <summary>
        /// Pre-order walk: each child is listed before its descendants, so a diagram precedes its
        /// signals.
        /// </summary>
        void GetAllNodes(System.Collections.Generic.List<ITreeTableNode> lstChildNodes, ITreeTableNode rootNode)
        {
            int iCount = rootNode.ChildCount;
            for (int i = 0; i < iCount; i++)
            {
                ITreeTableNode child = rootNode.GetChild(i);
                lstChildNodes.Add(child);
                GetAllNodes(lstChildNodes, child);
            }
        }

        internal void SetTopNode(TreeTableView ttv, DefaultTreeTableModel model)
        {
            var allNodes = new System.Collections.Generic.List<ITreeTableNode>();
            GetAllNodes(allNodes, model.Sentinel);

            // If several diagrams share a name, the first one in pre-order wins.
            var modelNode = allNodes.Find((node) => { return IsNodeMatching(node); });
            if (modelNode == null)
            {
                return;
            }

            TreeTableViewNode viewNode = ttv.GetViewNode(modelNode);
            ttv.TopNode = viewNode;
            return;
        }

        private bool IsNodeMatching(ITreeTableNode node)
        {
            // A non-negative index takes precedence; the diagram name is compared only when the
            // index is negative.
            if (0 <= _iSignalIndex)
            {
                if (node is SignalNode signalNode)
                {
                    return _iSignalIndex == signalNode.SignalIndex;
                }
            }
            else if (_stDiagramName != null)
            {
                if (node is DiagramNode diagramNode)
                {
                    return _stDiagramName == diagramNode.Diag.Diagram.Name;
                }
            }

            return false;
        }
    }
}
