using System;
using System.Collections.Generic;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.TraceObject;
using PELTELOR.ElreVia.Controls.Controls;

namespace PELTELOR.ElreVia.Trace.Configuration.TableModel
{
    /// <summary>
    /// Root node for one diagram of the presentation; its children are the Y axis node and the
    /// ShownVariablesNode, in this order. The diagram name can be edited in place when the
    /// diagram allows renaming. Archived for copy/paste, where only the diagram is stored.
    /// </summary>
    [TypeGuid("{09CA72A1-94D7-4B44-98AC-5A9B2F9D7C90}")]
    [StorageVersion("3.5.11.0")]
    public sealed class DiagramNode : GenericObject2, IArchivable, ITraceNode, ITreeTableNode
    {
        private const int COLIDX_NAME = 0;

        /// <summary>
        /// Only the diagram is stored; the model and the child nodes are runtime links, which are
        /// built again when a pasted diagram is added to a model.
        /// </summary>
        [DefaultSerialization("Diagram")]
        [StorageVersion("3.5.11.0")]
        private ITraceDiagram _traceDiagram;

        private TracePresentationTreeTableModel _model;

        private ITraceNode _yAxisNode;

        private ITraceNode _shownVariablesNode;

        /// <summary>
        /// Parameterless constructor used when the node is created for deserialization.
        /// </summary>
        public DiagramNode() { }

        internal DiagramNode(ITraceDiagram traceDiagram, TracePresentationTreeTableModel model)
        {
            this._traceDiagram = traceDiagram;
            this._model = model;
        }

        /// <summary>
        /// The diagram shown; it is replaced when the record's diagram configuration is rebuilt.
        /// </summary>
        internal ITraceDiagram Diagram
        {
            get { return this._traceDiagram; }
            set { this._traceDiagram = value; }
        }

        /// <summary>
        /// The Y axis node, child 0 of this node.
        /// </summary>
        internal ITraceNode YAxisNode
        {
            get { return this._yAxisNode; }
            set { this._yAxisNode = value; }
        }

        /// <summary>
        /// The node listing the shown variables, child 1 of this node.
        /// </summary>
        internal ITraceNode ShownVariablesNode
        {
            get { return this._shownVariablesNode; }
            set { this._shownVariablesNode = value; }
        }

        /// <summary>
        /// Creates a node with a deep copy of the diagram that has an identification of its own.
        /// References to variables that are not in the given record are left out of the copy. The
        /// copy has no child nodes until it is added to a model.
        /// </summary>
        internal ITraceNode Duplicate(ITraceRecord6 traceRecord)
        {
            ITraceDiagram newTraceDiagram = (ITraceDiagram)this._traceDiagram.Clone();
            ITraceDiagram3 newTraceDiagram3 = newTraceDiagram as ITraceDiagram3;
            if (null != newTraceDiagram3)
            {
                newTraceDiagram3.EnsureUniqueDiagramIdentification();
            }

            List<ITraceDiagramVariable> lstToRemove = new List<ITraceDiagramVariable>();
            foreach (ITraceDiagramVariable diagramVariable in newTraceDiagram.Variables)
            {
                if (null == diagramVariable.GetVariable(traceRecord))
                {
                    lstToRemove.Add(diagramVariable);
                }
            }
            foreach (ITraceDiagramVariable diagramVariable in lstToRemove)
            {
                newTraceDiagram.Variables.Remove(diagramVariable);
            }

            DiagramNode newDiagramNode = new DiagramNode(newTraceDiagram, this._model);
            return newDiagramNode;
        }

        // Helper method to check whether another diagram node of the model has the given name.
        private bool IsNameUsedByOtherDiagram(string stName)
        {
            if (null != this._model)
            {
                ITreeTableNode sentinel = this._model.Sentinel;
                for (int i = 0; i < sentinel.ChildCount; i++)
                {
                    DiagramNode diagramNode = sentinel.GetChild(i) as DiagramNode;
                    if (null != diagramNode && diagramNode != this
                        && string.Equals(diagramNode.Diagram.Name, stName, StringComparison.Ordinal))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        #region ITreeTableNode Members

        public object GetValue(int nColumnIndex)
        {
            return new TraceTreeData(this._traceDiagram.Name);
        }

        /// <summary>
        /// Renames the diagram. An empty name or the name of another diagram is rejected with an
        /// error message and the diagram keeps its name.
        /// </summary>
        public void SetValue(int nColumnIndex, object value)
        {
            if (!this.IsEditable(nColumnIndex) || null == value)
            {
                throw new ArgumentOutOfRangeException();
            }

            string stName = value.ToString().Trim();
            if (0 == stName.Length || this.IsNameUsedByOtherDiagram(stName))
            {
                APEnvironment.MessageService.Error(Strings.InvalidDiagramName, "InvalidDiagramName");
            }
            else
            {
                this._traceDiagram.Name = stName;
                if (null != this._model)
                {
                    this._model.RaiseChanged(this);
                }
            }
        }

        public bool HasChildren
        {
            get { return this.ChildCount > 0; }
        }

        public int ChildCount
        {
            get
            {
                int nCount = 0;
                if (null != this._yAxisNode)
                {
                    nCount++;
                }
                if (null != this._shownVariablesNode)
                {
                    nCount++;
                }
                return nCount;
            }
        }

        public ITreeTableNode GetChild(int nIndex)
        {
            if (0 == nIndex && null != this._yAxisNode)
            {
                return this._yAxisNode;
            }
            if (nIndex == this.ChildCount - 1 && null != this._shownVariablesNode)
            {
                return this._shownVariablesNode;
            }
            throw new ArgumentOutOfRangeException();
        }

        /// <summary>
        /// The diagram node is a root node, so it has no parent.
        /// </summary>
        public ITreeTableNode Parent
        {
            get { return null; }
        }

        public int GetIndex(ITreeTableNode node)
        {
            if (null != node)
            {
                if (ReferenceEquals(node, this._yAxisNode))
                {
                    return 0;
                }
                if (ReferenceEquals(node, this._shownVariablesNode))
                {
                    return this.ChildCount - 1;
                }
            }
            return -1;
        }

        public bool IsEditable(int nColumnIndex)
        {
            return COLIDX_NAME == nColumnIndex && this._traceDiagram.CanRename;
        }

        public void SwapChildren(int nIndex1, int nIndex2)
        {
            //!! Do nothing, the Y axis node always comes before the shown variables node
            return;
        }

        #endregion

        #region ITraceNode Members

        public EKindOfNode WhichNode
        {
            get { return EKindOfNode.Diagram; }
        }

        #endregion
    }
}
