/*
 * Represents one trace record as a root row of the tree table, owning an ordered list of variable
 * child nodes. RecordSetModel creates it and fills it through RefillRecordNode and AddChild.
 * InsertChild and RemoveChild report each change back to that model as an inserted or removed
 * event carrying the affected index.
 */
using System;
using System.Collections;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.TraceObject;


namespace PELTELOR.ElreVia.Trace.Obsolete.TableModel
{
	public class RecordNode : ITraceNode
	{
		private const int COLIDX_NAME = 0;
		private readonly ArrayList _alVariableNodes = new ArrayList(); // list of VariableNodes

		private readonly RecordSetModel _model;
		private readonly TraceRec _tr;

		public RecordNode(RecordSetModel model, TraceRec tr)
		{
			_model = model;
			_tr = tr;
		}

		public int AddChild(VariableNode nodeVariable)
		{
			nodeVariable.Parent = this;
			return _alVariableNodes.Add(nodeVariable);
		}

		/// <summary>
		/// A negative index appends at the end, and the returned value is the actual position, so
		/// the event gets a real index: -1 on a list of three children yields 3.
		/// </summary>
		public int InsertChild(VariableNode nodeVariable, int iIndex)
		{
			if (iIndex < 0)
				iIndex = AddChild(nodeVariable);
			else
				_alVariableNodes.Insert(iIndex, nodeVariable);
			_model.RaiseInserted(new TreeTableModelEventArgs(this, iIndex, nodeVariable));
			return iIndex;
		}

		public void RemoveChild(ITraceNode traceNode)
		{
			// The index is read before removal so the removed event reports the position the node
			// held; a node that is not a child raises nothing.
			int iIndex = _alVariableNodes.IndexOf(traceNode);
			if (iIndex >= 0)
			{
				_alVariableNodes.Remove(traceNode);
				_model.RaiseRemoved(new TreeTableModelEventArgs(this, iIndex, traceNode));
			}
		}

		/// <summary>
		/// Every column shows the record name in black with no colour swatch.
		/// </summary>
		public object GetValue(int nColumnIndex)
		{
			return new TraceTreeData(System.Drawing.Color.Black, _tr.RecordName, false);
		}

		public void SetValue(int nColumnIndex, object value)
		{
			throw new ArgumentOutOfRangeException();
		}

		public ITreeTableNode Parent => null;

		public bool HasChildren => _alVariableNodes.Count > 0;

		public int ChildCount => _alVariableNodes.Count;

		public ITreeTableNode GetChild(int nIndex)
		{
			return _alVariableNodes[nIndex] as ITreeTableNode;
		}

		/// <summary>
		/// Compares by reference and returns -1 when the node is not a child.
		/// </summary>
		public int GetIndex(ITreeTableNode node)
		{
			for (int i = 0; i < _alVariableNodes.Count; i++)
				if (node == (_alVariableNodes[i] as ITreeTableNode))
					return i;
			return -1;
		}

		public bool IsEditable(int nColumnIndex)
		{
			return true;
		}

		public void SwapChildren(int nIndex1, int nIndex2)
		{
			object o = _alVariableNodes[nIndex1];
			_alVariableNodes[nIndex1] = _alVariableNodes[nIndex2];
			_alVariableNodes[nIndex2] = o;
		}

		public TraceRec Record => _tr;

		/// <summary>
		/// Parent links are cleared first so detached variable nodes no longer point at this
		/// record.
		/// </summary>
		public void Clear()
		{
			foreach (VariableNode node in _alVariableNodes)
			{
				node.Parent = null;
			}

			_alVariableNodes.Clear();
		}

		public bool IsRecord()
		{
			return true;
		}
	}
}
