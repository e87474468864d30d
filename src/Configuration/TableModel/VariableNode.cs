/*
 * Represents one trace variable as a leaf row in the configuration tree tables. It reports no
 * children, refuses edits, and shows a TraceTreeData built from the variable's color, display name
 * and enabled state. Only the variable reference is marked for serialization, and it is duplicated
 * by reference. The parent and owning model are set by the constructor or by callers, and
 * Duplicate returns a detached copy backed by a newly created trace variable.
 */
using System;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.TraceObject;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.Trace.Configuration.Common;
using System.Windows.Forms;
using System.Drawing;

namespace PELTELOR.ElreVia.Trace.Configuration.TableModel
{
    [TypeGuid("{9AB9A0B4-C60C-42EE-B20A-85DEF1A50685}")]
    [StorageVersion("3.5.11.0")]
    public sealed class VariableNode : GenericObject2, IArchivable, ITraceNode, ITreeTableNode
    {
        [DefaultSerialization("Variable")]
        [StorageVersion("3.5.11.0")]
        [DefaultDuplication(DuplicationMethod.Reference)]
        private ITraceVariable _traceVariable;

        private ElreVia.Controls.Controls.AbstractTreeTableModel _model;

        private ITreeTableNode _nodeParent;

        public VariableNode() { }

        internal VariableNode(ITraceVariable traceVariable, ITraceNode parentNode, ElreVia.Controls.Controls.AbstractTreeTableModel model)
        {
            this._traceVariable = traceVariable;
            // The parent is stored as given; the constructor does not add the node to the parent's
            // child list, which is why callers follow it with AddChild.
            this.Parent = parentNode;
            this._model = model;
        }

        internal ElreVia.Controls.Controls.AbstractTreeTableModel OwningModel
        {
            set { this._model = value; }
        }

        internal ITraceVariable Variable
        {
            get { return this._traceVariable; }
        }

        public object GetValue(int nColumnIndex)
        {
            string varName = this._traceVariable.stVariableName;
            // Parameter-location names are replaced by their visible form for display; other names
            // are shown as stored.
            if (APEnvironment.ParamHelper.IsParamLoc(varName))
            {
                varName = APEnvironment.ParamHelper.VisibleName(varName, false);
            }
            // The stored color integer is converted with Color.FromArgb, so its alpha byte is
            // carried over as well.
            TraceTreeData traceTreeData = new TraceTreeData(Color.FromArgb(this._traceVariable.nGraphColor), varName, true, Utils.IsEnabled(this._traceVariable));
            return traceTreeData;
        }

        #region ITreeTableNode Members
        public void SetValue(int nColumnIndex, object value)
        {
            // Leaf rows accept no edits: IsEditable returns false, and any attempt to set a value
            // throws.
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
            set { this._nodeParent = value; }
        }

        public int GetIndex(ITreeTableNode node)
        {
            // Always -1, since a leaf has no children to index.
            return -1;
        }

        public bool IsEditable(int nColumnIndex)
        {
            return false;
        }

        #endregion

        public void SwapChildren(int nIndex1, int nIndex2)
        {
            //!! Do nothing
            return;
        }

        #region ITraceNode Members

        public EKindOfNode WhichNode
        {
            get { return EKindOfNode.Variable; }
        }

        #endregion

        internal ElreVia.Trace.Configuration.TableModel.ITraceNode Duplicate(bool bUniqueBuffer)
        {
            // The copy is backed by a newly created trace variable with the settings copied over.
            // With bUniqueBuffer it also gets a fresh guid, so guid-based lookups such as
            // SelectVariable then find the source, not the copy.
            ITraceVariable newTraceVariable = APEnvironment.CreateTraceVariable();
            ElreVia.Trace.Configuration.Variable.VariableSettingsControlController.CopyTo(this._traceVariable, newTraceVariable);
            if (bUniqueBuffer)
            {
                newTraceVariable.guid = Guid.NewGuid();
            }
            // The copy has no parent and keeps the same owning model; the caller has to insert it
            // into a list.
            VariableNode newVariableNode = new VariableNode(newTraceVariable, null, this._model);
            return newVariableNode;
        }
    }
}
