/*
 * Base class for tree-table nodes whose signal column can be edited in place. Editing is refused
 * while the owning editor reports online, and otherwise this class allows only column 0. A new
 * value is passed as text to the derived SetValue. The node that call returns is then reported to
 * the owning model as changed, with its index under the model's sentinel. The owning editor is
 * also exposed internally, so drag code can reach its record before a drag starts.
 */
using PELTELOR.ElreVia.Controls.Controls;
using System;

namespace PELTELOR.ElreVia.Trace.SignalPane
{
    public abstract class AbstractEditableNode
    {
        #region Column Indices
        /// <summary>
        /// Column layout of the pane's table. IsEditable in this class accepts only COL_SIGNAL.
        /// </summary>
        protected const int COL_SIGNAL = 0;
        protected const int COL_CURSOR1 = 1;
        protected const int COL_CURSOR2 = 2;
        protected const int COL_DELTA = 3;
        #endregion

        #region To be implemented by Derived Classes
        /// <summary>
        /// Applies the edited text and returns the node whose change must be announced.
        /// SetValue(int, object) raises the model event for that returned node.
        /// </summary>
        protected abstract ITreeTableNode SetValue(string stValue);
        #endregion

        private readonly DefaultTreeTableModel _owningModel;
        private readonly TraceEditor _owningEditor;

        #region Initialization
        protected AbstractEditableNode(DefaultTreeTableModel owningModel, TraceEditor owningEditor)
        {
            _owningModel = owningModel;
            _owningEditor = owningEditor;
        }
        #endregion

        #region ITreeTableModel
        public virtual bool IsEditable(int nColumnIndex)
        {
            // While the editor is online, no column is editable, whatever the index.
            if (null != _owningEditor && _owningEditor.IsOnline())
            {
                return false;
            }
            return (COL_SIGNAL == nColumnIndex);
        }
        public void SetValue(int nColumnIndex, object value)
        {
            if ((0 == nColumnIndex) && (null != value))
            {
                ITreeTableNode ttn = SetValue(value.ToString());
                _owningModel.RaiseChanged(new TreeTableModelEventArgs(_owningModel.Sentinel, _owningModel.Sentinel.GetIndex(ttn), ttn));
                return;
            }
            // Any column other than 0, or a null value, ends here with InvalidOperationException.
            throw new InvalidOperationException();
        }
        #endregion

        internal TraceEditor OwningEditor => _owningEditor;

        public void SwapChildren(int nIndex1, int nIndex2)
        {
        }
    }
}
