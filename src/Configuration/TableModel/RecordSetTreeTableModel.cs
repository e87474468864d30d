/*
 * Builds a one-column tree-table model whose root is a RecordNode wrapping a trace record, with
 * variable nodes as its children. It also provides lookups that select matching nodes in the
 * attached tree view. The constructor adds the column and then fills the root; the RecordNode
 * property reads that root back from sentinel child 0. SelectVariable and SelectError walk the
 * sentinel's children and each record's children. Both switch the view's multi-select off while
 * they set Selected, and a finally block restores the previous setting even when the walk returns
 * early.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Diagnostics;

using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.TraceObject;

namespace PELTELOR.ElreVia.Trace.Configuration.TableModel
{
    public sealed class RecordSetTreeTableModel : VariableNodeContainintTreeTableModel
    {
        internal RecordSetTreeTableModel(ITraceRecord6 traceRecord)
            : base()
        {
            // The column is added once per model; Refill only clears and re-adds root nodes, so it
            // never changes the column set.
            this.UnderlyingModel.AddColumn(Strings.TraceRecord_Title, HorizontalAlignment.Left, TraceTreeTableViewRenderer.Renderer, new TraceNodeTreeTableViewEditor(), true);

            Refill(traceRecord);
        }

        internal RecordNode RecordNode
        {
            get
            {
                RecordNode recordNode = null;
                // Returns null when no root has been added or when the first root is not a
                // RecordNode; only index 0 is examined.
                if (0 < this.UnderlyingModel.Sentinel.ChildCount)
                {
                    recordNode = this.UnderlyingModel.Sentinel.GetChild(0) as RecordNode;
                }
                return recordNode;
            }

        }

        private void Refill(ITraceRecord6 traceRecord)
        {
            // Clearing first keeps the model to a single root, which the RecordNode property
            // relies on when it reads child 0.
            this.Clear();

            RecordNode recordNode = new RecordNode(this, traceRecord);
            this.UnderlyingModel.AddRootNode(recordNode);
        }

        private void Clear()
        {
            this.UnderlyingModel.ClearRootNodes();
        }

        // Helper method to add a variable node to the end of a node container
        internal int AddVariableNode(RecordNode parentNode, VariableNode variableNode, int iIndex)
        {
            // The node is inserted at iIndex rather than appended, and the index that InsertChild
            // reports is returned unchanged.
            iIndex = parentNode.InsertChild(variableNode, iIndex);
            return iIndex;
        }

        internal void RemoveNode(ITraceNode traceNode)
        {
            // Only nodes whose parent is a RecordNode are removed; any other parent, or none,
            // makes this a no-op.
            RecordNode recordNode = traceNode.Parent as RecordNode;
            if (recordNode != null)
            {
                recordNode.RemoveChild(traceNode);
            }
        }

        internal ITraceNode SelectVariable(Guid gdVariable)
        {
            // Multi-select is saved and switched off so that setting Selected below acts as a
            // single selection; the finally block puts it back.
            bool bMultiSelect = this._treeTableView.MultiSelect;
            this._treeTableView.MultiSelect = false;
            try
            {
                // found record node
                for (int i = 0; i < this.Sentinel.ChildCount; i++)
                {
                    RecordNode recordNode = this.Sentinel.GetChild(i) as RecordNode;
                    if (null != recordNode)
                    {
                        // search the gdVariable in the variables list
                        for (int j = 0; j < recordNode.ChildCount; j++)
                        {
                            VariableNode variableNode = recordNode.GetChild(j) as VariableNode;
                            if (null != variableNode)
                            {
                                // Matching is by the variable's guid, and the first match in tree
                                // order wins.
                                if (variableNode.Variable.guid == gdVariable)
                                {
                                    // found it
                                    ElreVia.Controls.Controls.TreeTableViewNode viewNode = this._treeTableView.GetViewNode(variableNode);
                                    // The parent row is expanded before selecting so that the
                                    // variable's row is shown in the tree.
                                    viewNode.Parent.Expand();
                                    viewNode.Selected = true;
                                    return variableNode;
                                }
                            }
                        }
                    }
                }
            }
            finally
            {
                this._treeTableView.MultiSelect = bMultiSelect;
            }
            // Reached when no RecordNode child holds a variable with that guid, including when the
            // model is empty.
            return null; // == Variable not Found
        }

        //Helper method to select SingleError in the GUI-List.
        internal ITraceNode SelectError(int nListEntry)
        {
            // A negative position cannot match any row, so it returns before multi-select is
            // touched.
            if (nListEntry < 0)
            {
                return null; // == Error
            }
            bool bMultiSelect = this._treeTableView.MultiSelect;
            this._treeTableView.MultiSelect = false;
            try
            {
                // entryCount numbers rows in flat display order: each record node is one entry,
                // followed by its children. Example: with one record holding three variables, 0
                // selects the record, 1 to 3 select the variables, and 4 falls through to null.
                int entryCount = 0;
                for (int i = 0; i < this.Sentinel.ChildCount; i++)
                {
                    var recordNode = this.Sentinel.GetChild(i) as RecordNode;
                    if (nListEntry == entryCount)
                    {
                        this._treeTableView.GetViewNode(recordNode).Selected = true;

                        return recordNode;
                    }
                    entryCount++;
                    for (int j = 0; j < recordNode.ChildCount; j++)
                    {
                        var variableNode = recordNode.GetChild(j) as VariableNode;
                        if (nListEntry == entryCount)
                        {
                            ElreVia.Controls.Controls.TreeTableViewNode viewNode = this._treeTableView.GetViewNode(variableNode);
                            viewNode.Parent.Expand();
                            viewNode.Selected = true;
                            return variableNode;
                        }
                        entryCount++;
                    }
                }
            }
            finally
            {
                this._treeTableView.MultiSelect = bMultiSelect;
            }
            // Reached when nListEntry is past the last counted row.
            return null; // == Error
        }
    }
}
