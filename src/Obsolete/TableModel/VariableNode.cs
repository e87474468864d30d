/*
 * Leaf node for one trace signal under a record. It supplies the signal's colour and label to the
 * renderer and refuses children and edits.
 */
using System;
using System.Text;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.TraceObject;

namespace PELTELOR.ElreVia.Trace.Obsolete.TableModel
{
	public class VariableNode : ITraceNode
	{
		private readonly TraceSignal _ts;
		private readonly RecordSetModel _model;
		private ITreeTableNode _nodeParent;

		public VariableNode(TraceSignal tv, ITraceNode parentNode, RecordSetModel model)
		{
			Parent = parentNode;
			_ts = tv;
			_model = model;
		}

		public object GetValue(int nColumnIndex)
		{
			var builder = new StringBuilder();
			builder.Append(@"  ");
			builder.Append(PH.DisplayName(_ts));
			// The signal's integer graph colour is read as ARGB, and the swatch is shown. The
			// label is two spaces followed by the PH.DisplayName result.
			return new TraceTreeData(System.Drawing.Color.FromArgb(_ts.nGraphColor), builder.ToString(), true);
		}

		public void SetValue(int nColumnIndex, object value)
		{
			throw new ArgumentOutOfRangeException();
		}

		public bool HasChildren => false;

		public int ChildCount => 0;

		public ITreeTableNode GetChild(int nIndex)
		{
			throw new ArgumentOutOfRangeException();
		}

		/// <summary>
		/// Settable so RecordNode can attach and detach the node.
		/// </summary>
		public ITreeTableNode Parent
		{
			get => _nodeParent;
			set => _nodeParent = value;
		}

		public int GetIndex(ITreeTableNode node)
		{
			// The node has no children, so no node is ever found.
			return -1;
		}

		public bool IsEditable(int nColumnIndex)
		{
			return false;
		}

		public void SwapChildren(int nIndex1, int nIndex2)
		{
		}

		public TraceSignal Signal => _ts;

		public bool IsRecord()
		{
			return false;
		}
	}
}
