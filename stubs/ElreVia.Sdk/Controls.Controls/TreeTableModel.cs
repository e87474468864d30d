// Stand-in for the host IDE's tree-table model classes: not the real one. It holds only the members the Trace
// plug-in calls.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Windows.Forms;

namespace PELTELOR.ElreVia.Controls.Controls
{
	/// <summary>
	/// One node of a tree-table model: a row with one value per column and ordered children.
	/// </summary>
	public interface ITreeTableNode
	{
		object GetValue(int nColumnIndex);
		void SetValue(int nColumnIndex, object value);
		bool IsEditable(int nColumnIndex);
		bool HasChildren { get; }
		int ChildCount { get; }
		ITreeTableNode GetChild(int nIndex);
		ITreeTableNode Parent { get; }
		/// <summary>Index of the child node, or -1.</summary>
		int GetIndex(ITreeTableNode node);
		void SwapChildren(int nIndex1, int nIndex2);
	}

	/// <summary>
	/// Names the node at nIndex below parentNode that was inserted, removed or changed.
	/// </summary>
	public class TreeTableModelEventArgs : EventArgs
	{
		public TreeTableModelEventArgs(ITreeTableNode parentNode, int nIndex, ITreeTableNode node)
		{
			ParentNode = parentNode;
			Index = nIndex;
			Node = node;
		}

		internal ITreeTableNode ParentNode { get; }
		internal int Index { get; }
		internal ITreeTableNode Node { get; }
	}

	/// <summary>
	/// A column of a tree-table model; the views showing the model use its renderer, editor and width.
	/// </summary>
	public class TreeTableViewColumn
	{
		private int _nWidth = 100;

		internal TreeTableViewColumn(string stText, HorizontalAlignment alignment, ITreeTableViewRenderer renderer,
			ITreeTableViewEditor editor, bool bEditable)
		{
			Text = stText;
			Alignment = alignment;
			Renderer = renderer;
			Editor = editor;
			Editable = bEditable;
		}

		internal event EventHandler WidthChanged;

		internal string Text { get; }
		internal HorizontalAlignment Alignment { get; }
		internal ITreeTableViewRenderer Renderer { get; }
		internal ITreeTableViewEditor Editor { get; }
		internal bool Editable { get; }

		/// <summary>Width in pixels; a change is reported through the view's ColumnWidthChanged.</summary>
		public int Width
		{
			get { return _nWidth; }
			set
			{
				int nWidth = Math.Max(0, value);
				if (nWidth != _nWidth)
				{
					_nWidth = nWidth;
					WidthChanged?.Invoke(this, EventArgs.Empty);
				}
			}
		}
	}

	/// <summary>
	/// Base of all tree-table models. The columns and root nodes are held by the underlying
	/// DefaultTreeTableModel (a DefaultTreeTableModel is its own underlying model); its events are
	/// passed on as events of this model.
	/// </summary>
	public abstract class AbstractTreeTableModel
	{
		private readonly DefaultTreeTableModel _underlyingModel;

		protected AbstractTreeTableModel()
		{
			_underlyingModel = this as DefaultTreeTableModel ?? new DefaultTreeTableModel();
			if (!ReferenceEquals(_underlyingModel, this))
			{
				_underlyingModel.NodesChanged += (sender, e) => NodesChanged?.Invoke(this, e);
				_underlyingModel.TreeChanged += (sender, e) => TreeChanged?.Invoke(this, e);
				_underlyingModel.ColumnsChanged += (sender, e) => ColumnsChanged?.Invoke(this, e);
				_underlyingModel.ColumnWidthChanged += (sender, e) => ColumnWidthChanged?.Invoke(this, e);
			}
		}

		/// <summary>Values of existing nodes changed.</summary>
		internal event EventHandler<TreeTableModelEventArgs> NodesChanged;
		/// <summary>Nodes were inserted or removed, or the structure changed.</summary>
		internal event EventHandler<TreeTableModelEventArgs> TreeChanged;
		internal event EventHandler ColumnsChanged;
		internal event EventHandler ColumnWidthChanged;

		public DefaultTreeTableModel UnderlyingModel
		{
			get { return _underlyingModel; }
		}

		/// <summary>Invisible node whose children are the root nodes.</summary>
		public ITreeTableNode Sentinel
		{
			get { return _underlyingModel.SentinelNode; }
		}

		internal IList<TreeTableViewColumn> Columns
		{
			get { return _underlyingModel.ColumnList; }
		}

		public void RaiseChanged(TreeTableModelEventArgs e)
		{
			NodesChanged?.Invoke(this, e);
		}

		public void RaiseInserted(TreeTableModelEventArgs e)
		{
			TreeChanged?.Invoke(this, e);
		}

		public void RaiseRemoved(TreeTableModelEventArgs e)
		{
			TreeChanged?.Invoke(this, e);
		}

		public void RaiseStructureChanged(TreeTableModelEventArgs e)
		{
			TreeChanged?.Invoke(this, e);
		}

		internal void OnColumnsChanged()
		{
			ColumnsChanged?.Invoke(this, EventArgs.Empty);
		}

		internal void OnColumnWidthChanged()
		{
			ColumnWidthChanged?.Invoke(this, EventArgs.Empty);
		}
	}

	/// <summary>
	/// Tree-table model holding a list of columns and the root nodes below its sentinel.
	/// </summary>
	public class DefaultTreeTableModel : AbstractTreeTableModel
	{
		private readonly SentinelTreeTableNode _sentinel = new SentinelTreeTableNode();
		private readonly List<TreeTableViewColumn> _columns = new List<TreeTableViewColumn>();

		internal ITreeTableNode SentinelNode
		{
			get { return _sentinel; }
		}

		internal List<TreeTableViewColumn> ColumnList
		{
			get { return _columns; }
		}

		public int ColumnCount
		{
			get { return _columns.Count; }
		}

		/// <param name="bEditable">Whether the column's cells may be edited at all; each node still
		/// decides per cell through IsEditable.</param>
		public void AddColumn(string stText, HorizontalAlignment alignment, ITreeTableViewRenderer renderer,
			ITreeTableViewEditor editor, bool bEditable)
		{
			var column = new TreeTableViewColumn(stText, alignment, renderer, editor, bEditable);
			column.WidthChanged += OnColumnWidthChanged;
			_columns.Add(column);
			OnColumnsChanged();
		}

		public void RemoveColumn(int nIndex)
		{
			_columns[nIndex].WidthChanged -= OnColumnWidthChanged;
			_columns.RemoveAt(nIndex);
			OnColumnsChanged();
		}

		public void AddRootNode(ITreeTableNode node)
		{
			if (node == null)
			{
				throw new ArgumentNullException(nameof(node));
			}
			_sentinel.Children.Add(node);
			RaiseInserted(new TreeTableModelEventArgs(_sentinel, _sentinel.Children.Count - 1, node));
		}

		/// <summary>A node that is not a root node is ignored.</summary>
		public void RemoveRootNode(ITreeTableNode node)
		{
			int nIndex = _sentinel.GetIndex(node);
			if (nIndex >= 0)
			{
				_sentinel.Children.RemoveAt(nIndex);
				RaiseRemoved(new TreeTableModelEventArgs(_sentinel, nIndex, node));
			}
		}

		public virtual void ClearRootNodes()
		{
			if (_sentinel.Children.Count > 0)
			{
				_sentinel.Children.Clear();
				RaiseStructureChanged(new TreeTableModelEventArgs(_sentinel, -1, null));
			}
		}

		private void OnColumnWidthChanged(object sender, EventArgs e)
		{
			OnColumnWidthChanged();
		}

		private sealed class SentinelTreeTableNode : ITreeTableNode
		{
			internal readonly List<ITreeTableNode> Children = new List<ITreeTableNode>();

			public object GetValue(int nColumnIndex) => null;
			public void SetValue(int nColumnIndex, object value) => throw new NotSupportedException();
			public bool IsEditable(int nColumnIndex) => false;
			public bool HasChildren => Children.Count > 0;
			public int ChildCount => Children.Count;
			public ITreeTableNode GetChild(int nIndex) => Children[nIndex];
			public ITreeTableNode Parent => null;

			public int GetIndex(ITreeTableNode node)
			{
				for (int i = 0; i < Children.Count; i++)
				{
					if (ReferenceEquals(Children[i], node))
					{
						return i;
					}
				}
				return -1;
			}

			public void SwapChildren(int nIndex1, int nIndex2)
			{
				ITreeTableNode node = Children[nIndex1];
				Children[nIndex1] = Children[nIndex2];
				Children[nIndex2] = node;
			}
		}
	}

	/// <summary>Compares model nodes by identity, whatever Equals they define.</summary>
	internal sealed class TreeTableNodeIdentityComparer : IEqualityComparer<ITreeTableNode>
	{
		internal static readonly TreeTableNodeIdentityComparer Instance = new TreeTableNodeIdentityComparer();

		public bool Equals(ITreeTableNode x, ITreeTableNode y) => ReferenceEquals(x, y);
		public int GetHashCode(ITreeTableNode obj) => RuntimeHelpers.GetHashCode(obj);
	}
}
