using System;
using System.Windows.Forms;
using PELTELOR.ElreVia.Controls.Controls;

namespace PELTELOR.ElreVia.Trace.Configuration.TableModel
{
    /// <summary>
    /// In-place editor for the columns of the trace configuration trees: edits the text of a
    /// trace node's cell in a single-line text box. Only cells the node reports as editable are
    /// edited; the view stores the accepted text through the node's SetValue, which validates it.
    /// </summary>
    internal sealed class TraceNodeTreeTableViewEditor : ITreeTableViewEditor
    {
        #region ITreeTableViewEditor Members

        public Control BeginEdit(TreeTableViewNode node, int nColumnIndex, char cImmediate, ref bool bEditComplete)
        {
            if (node == null)
            {
                throw new ArgumentNullException("node");
            }

            TreeTableView treeTableView = node.View;

            if (treeTableView == null)
            {
                throw new ArgumentException("The node is not associated with a view.");
            }

            // Nodes that are no trace nodes or whose cell is read-only end the edit at once.
            ITraceNode traceNode = treeTableView.GetModelNode(node) as ITraceNode;
            if (null == traceNode || !traceNode.IsEditable(nColumnIndex))
            {
                bEditComplete = true;
                return null;
            }

            EditTextBox textBox = new EditTextBox();
            textBox.BorderStyle = BorderStyle.FixedSingle;
            textBox.Font = treeTableView.Font;
            // The same area the trace renderer reports as editable.
            textBox.Bounds = node.GetBounds(nColumnIndex, CellBoundsPortion.Interior);

            // A typed character replaces the text; otherwise the current text is selected.
            if (cImmediate != '\0')
            {
                textBox.Text = cImmediate.ToString();
                textBox.SelectionStart = textBox.Text.Length;
            }
            else
            {
                TraceTreeData treeData = traceNode.GetValue(nColumnIndex) as TraceTreeData;
                textBox.Text = (null != treeData) ? treeData.Text : String.Empty;
                textBox.SelectAll();
            }

            return textBox;
        }

        public object AcceptEdit(TreeTableViewNode node, Control control)
        {
            TextBox textBox = control as TextBox;
            return (null != textBox) ? textBox.Text : null;
        }

        public bool OneClickEdit(TreeTableViewNode node, int nColumnIndex)
        {
            return false;
        }

        #endregion

        /// <summary>
        /// Keeps Enter and Escape for the view, which accepts or cancels the edit, instead of the
        /// dialog's accept and cancel buttons.
        /// </summary>
        private sealed class EditTextBox : TextBox
        {
            protected override bool IsInputKey(Keys keyData)
            {
                Keys key = keyData & Keys.KeyCode;
                return key == Keys.Enter || key == Keys.Escape || base.IsInputKey(keyData);
            }
        }
    }
}
