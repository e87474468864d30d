using System;
using System.Collections.Generic;
using PELTELOR.ElreVia.Controls.Controls;

namespace PELTELOR.ElreVia.Trace.Configuration.TableModel
{
    /// <summary>
    /// Second child of a DiagramNode; its children are the VariableNodes of the variables the
    /// diagram shows. It is not editable in place.
    /// </summary>
    public sealed class ShownVariablesNode : ITraceNode, ITreeTableNode
    {
        private readonly List<VariableNode> _variableNodes = new List<VariableNode>();

        private readonly VariableNodeContainintTreeTableModel _model;

        private readonly DiagramNode _diagramNode;

        internal ShownVariablesNode(VariableNodeContainintTreeTableModel model, DiagramNode diagramNode)
        {
            this._model = model;
            this._diagramNode = diagramNode;
        }

        /// <summary>
        /// Appends the variable node without raising a model event and makes this node its parent;
        /// the caller refreshes the view.
        /// </summary>
        internal void AddChild(VariableNode variableNode)
        {
            variableNode.Parent = this;
            this._variableNodes.Add(variableNode);
        }

        /// <summary>
        /// Removes the node if it is a child of this node; the removal event carries the index
        /// the node had before removal.
        /// </summary>
        internal void RemoveChild(VariableNode variableNode)
        {
            int iIndex = this.GetIndex(variableNode);
            if (iIndex >= 0)
            {
                this._variableNodes.RemoveAt(iIndex);
                this._model.RaiseRemoved(new TreeTableModelEventArgs(this, iIndex, variableNode));
            }
        }

        /// <summary>
        /// Determines whether the given node is a child of this node.
        /// </summary>
        internal bool HasChild(VariableNode variableNode)
        {
            return 0 <= this.GetIndex(variableNode);
        }

        #region ITreeTableNode Members

        public object GetValue(int nColumnIndex)
        {
            return new TraceTreeData(Strings.ShownVariables);
        }

        public void SetValue(int nColumnIndex, object value)
        {
            // The node is read-only, so any attempt to set a value throws.
            throw new ArgumentOutOfRangeException();
        }

        public bool HasChildren
        {
            get { return this._variableNodes.Count > 0; }
        }

        public int ChildCount
        {
            get { return this._variableNodes.Count; }
        }

        public ITreeTableNode GetChild(int nIndex)
        {
            return this._variableNodes[nIndex];
        }

        public ITreeTableNode Parent
        {
            get { return this._diagramNode; }
        }

        public int GetIndex(ITreeTableNode node)
        {
            for (int i = 0; i < this._variableNodes.Count; i++)
            {
                if (ReferenceEquals(this._variableNodes[i], node))
                {
                    return i;
                }
            }
            return -1;
        }

        public bool IsEditable(int nColumnIndex)
        {
            return false;
        }

        /// <summary>
        /// Swaps the nodes without raising a model event.
        /// </summary>
        public void SwapChildren(int nIndex1, int nIndex2)
        {
            VariableNode variableNode = this._variableNodes[nIndex1];
            this._variableNodes[nIndex1] = this._variableNodes[nIndex2];
            this._variableNodes[nIndex2] = variableNode;
        }

        #endregion

        #region ITraceNode Members

        public EKindOfNode WhichNode
        {
            get { return EKindOfNode.ShownVariables; }
        }

        #endregion
    }
}
