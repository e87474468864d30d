using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.TraceObject;

namespace PELTELOR.ElreVia.Trace.Configuration.TableModel
{
    /// <summary>
    /// Base of the tree-table models of the trace configuration dialog whose nodes contain
    /// <see cref="VariableNode"/>s. The columns and root nodes are held by the underlying model; the
    /// view the model is shown in is known, so that derived models can select and expand nodes.
    /// </summary>
    public abstract class VariableNodeContainintTreeTableModel : AbstractTreeTableModel
    {
        /// <summary>
        /// The view showing this model; set by the editor whenever the model is assigned to it.
        /// </summary>
        protected TreeTableView _treeTableView;

        protected VariableNodeContainintTreeTableModel()
            : base()
        {
        }

        /// <summary>
        /// Sets the view this model is shown in.
        /// </summary>
        internal TreeTableView TreeTableView
        {
            set { this._treeTableView = value; }
        }

        /// <summary>
        /// Appends a node at root level; the underlying model raises the insert event.
        /// </summary>
        internal void AddRootNode(ITraceNode traceNode)
        {
            this.UnderlyingModel.AddRootNode(traceNode);
        }

        /// <summary>
        /// Raises a change event for every variable node of the tree that shows the given trace
        /// variable, so the views redraw those rows. Nothing is raised for null.
        /// </summary>
        internal void RaiseChanged(ITraceVariable traceVariable)
        {
            if (null != traceVariable)
            {
                this.RaiseChanged(this.Sentinel, traceVariable);
            }
        }

        // Helper method to search the children of parentNode recursively for variable nodes of the
        // given trace variable.
        private void RaiseChanged(ITreeTableNode parentNode, ITraceVariable traceVariable)
        {
            int nCount = parentNode.ChildCount;
            for (int i = 0; i < nCount; i++)
            {
                ITreeTableNode node = parentNode.GetChild(i);
                VariableNode variableNode = node as VariableNode;
                if (null != variableNode)
                {
                    if (variableNode.Variable == traceVariable)
                    {
                        this.RaiseChanged(new TreeTableModelEventArgs(parentNode, i, variableNode));
                    }
                }
                else if (null != node && node.HasChildren)
                {
                    this.RaiseChanged(node, traceVariable);
                }
            }
        }
    }
}
