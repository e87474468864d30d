/*
 * Builds a single-column tree table model whose root rows are RecordNodes, each holding one
 * VariableNode per signal of its TraceRec. Refill rebuilds all rows from a sequence of records.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.TraceObject;

namespace PELTELOR.ElreVia.Trace.Obsolete.TableModel
{
	public class RecordSetModel : AbstractTreeTableModel
	{
		private TreeTableView _treeTableView;

		public RecordSetModel(TreeTableView treeTableView)
		{
			_treeTableView = treeTableView;
			// column 1 "Name"
			UnderlyingModel.AddColumn("Name", HorizontalAlignment.Left, TraceTreeTableViewRenderer.Renderer,
				TextBoxTreeTableViewEditor.TextBox, false);
		}

		internal void SetTreeTableView(TreeTableView treeTableView)
		{
			_treeTableView = treeTableView;
		}

		public void Refill(IEnumerable<TraceRec> trl)
		{
			// The view may be absent; when present, updates are suspended, and the finally block
			// resumes them even if enumerating the records throws.
			_treeTableView?.BeginUpdate();

			try
			{
				Clear();
				foreach (TraceRec tr in trl)
				{
					RecordNode rn = new(this, tr);
					RefillRecordNode(rn);
					UnderlyingModel.AddRootNode(rn);
				}
				_treeTableView?.ExpandAll();
			}
			finally
			{
				_treeTableView?.EndUpdate();
			}
		}

		public void Clear()
		{
			UnderlyingModel.ClearRootNodes();
		}

		public void RefillRecordNode(RecordNode recordNode)
		{
			// Clearing first lets an existing node be rebuilt without duplicate children.
			recordNode.Clear();
			foreach (TraceSignal ts in recordNode.Record.Signals)
			{
				VariableNode vn = new(ts, recordNode, this);
				recordNode.AddChild(vn);
			}
		}

		internal IEnumerable<RecordNode> GetAllRootNodes()
		{
			// The count is read once, and RecordNode children of the sentinel are yielded lazily;
			// other children are skipped.
			int iCountRootNode = Sentinel.ChildCount;
			for (int i = 0; i < iCountRootNode; i++)
				if (Sentinel.GetChild(i) is RecordNode rn)
					yield return rn;
		}
	}
}
