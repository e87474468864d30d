using System;
using System.Diagnostics;
using PELTELOR.ElreVia.Controls.Controls;

namespace PELTELOR.ElreVia.Trace.Configuration.TableModel
{
    /// <summary>
    /// Leaf node for an axis of the presentation: the record's time axis at root level, or the
    /// Y axis of a diagram as the first child of its DiagramNode. It is not editable in place;
    /// the axis settings are edited in the settings panel.
    /// </summary>
    public sealed class AxisNode : ITraceNode, ITreeTableNode
    {
        private readonly EKindOfNode _eKindOfNode;

        private readonly ITreeTableNode _nodeParent;

        /// <summary>
        /// eKindOfNode must be TimeAxis or YAxis; the parent is null for the time axis and the
        /// diagram node for a Y axis. An axis node raises no model events of its own, so the model
        /// is not kept.
        /// </summary>
        internal AxisNode(VariableNodeContainintTreeTableModel model, EKindOfNode eKindOfNode, ITreeTableNode parentNode)
        {
            Debug.Assert(
                EKindOfNode.TimeAxis == eKindOfNode || EKindOfNode.YAxis == eKindOfNode,
                "AxisNode: only TimeAxis or YAxis allowed");
            this._eKindOfNode = eKindOfNode;
            this._nodeParent = parentNode;
        }

        #region ITreeTableNode Members

        public object GetValue(int nColumnIndex)
        {
            string stText = (EKindOfNode.TimeAxis == this._eKindOfNode) ? Strings.TimeAxis : Strings.YAxis;
            return new TraceTreeData(stText);
        }

        public void SetValue(int nColumnIndex, object value)
        {
            // The node is read-only, so any attempt to set a value throws.
            throw new ArgumentOutOfRangeException();
        }

        public bool HasChildren
        {
            get { return false; }
        }

        public int ChildCount
        {
            get { return 0; }
        }

        public ITreeTableNode GetChild(int nIndex)
        {
            throw new ArgumentOutOfRangeException();
        }

        public ITreeTableNode Parent
        {
            get { return this._nodeParent; }
        }

        public int GetIndex(ITreeTableNode node)
        {
            return -1;
        }

        public bool IsEditable(int nColumnIndex)
        {
            return false;
        }

        public void SwapChildren(int nIndex1, int nIndex2)
        {
            //!! Do nothing, an axis node has no children
            return;
        }

        #endregion

        #region ITraceNode Members

        public EKindOfNode WhichNode
        {
            get { return this._eKindOfNode; }
        }

        #endregion
    }
}
