using System;
using System.Collections.Generic;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.TraceObject;

namespace PELTELOR.ElreVia.Trace.Configuration.TableModel
{
    /// <summary>
    /// Root node for the trace record; its children are the VariableNodes of the record's
    /// variables. It is not editable in place.
    /// </summary>
    public sealed class RecordNode : ITraceNode, ITreeTableNode
    {
        private readonly List<VariableNode> _variableNodes = new List<VariableNode>();

        private readonly VariableNodeContainintTreeTableModel _model;

        private readonly ITraceRecord6 _traceRecord;

        internal RecordNode(VariableNodeContainintTreeTableModel model, ITraceRecord6 traceRecord)
        {
            this._model = model;
            this._traceRecord = traceRecord;
        }

        /// <summary>
        /// Appends the variable node without raising a model event and makes this node its parent.
        /// </summary>
        /// <returns>The index of the appended node</returns>
        internal int AddChild(VariableNode variableNode)
        {
            variableNode.Parent = this;
            this._variableNodes.Add(variableNode);
            return this._variableNodes.Count - 1;
        }

        /// <summary>
        /// Inserts the variable node at iIndex; a negative index or one beyond the last child
        /// appends it. Either way the model raises an insert event with the index actually used.
        /// </summary>
        /// <returns>The index actually used</returns>
        internal int InsertChild(VariableNode variableNode, int iIndex)
        {
            if (iIndex < 0 || iIndex >= this._variableNodes.Count)
            {
                iIndex = this.AddChild(variableNode);
            }
            else
            {
                variableNode.Parent = this;
                this._variableNodes.Insert(iIndex, variableNode);
            }
            this._model.RaiseInserted(new TreeTableModelEventArgs(this, iIndex, variableNode));
            return iIndex;
        }

        /// <summary>
        /// Removes the node if it is a child of this node; the removal event carries the index
        /// the node had before removal.
        /// </summary>
        internal void RemoveChild(ITraceNode traceNode)
        {
            int iIndex = this.GetIndex(traceNode);
            if (iIndex >= 0)
            {
                this._variableNodes.RemoveAt(iIndex);
                this._model.RaiseRemoved(new TreeTableModelEventArgs(this, iIndex, traceNode));
            }
        }

        #region ITreeTableNode Members

        public object GetValue(int nColumnIndex)
        {
            return new TraceTreeData(this._traceRecord.stRecordName);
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

        /// <summary>
        /// The record node is a root node, so it has no parent.
        /// </summary>
        public ITreeTableNode Parent
        {
            get { return null; }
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
            get { return EKindOfNode.Record; }
        }

        #endregion
    }
}
