// Stand-in for the host IDE's tree-table view control: not the real one. It holds only the members the Trace
// plug-in calls.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace PELTELOR.ElreVia.Controls.Controls
{
	/// <summary>Part of a cell that GetBounds returns.</summary>
	public enum CellBoundsPortion
	{
		/// <summary>The whole cell.</summary>
		Cell,
		/// <summary>The cell without its 1-pixel margin, right of the tree indentation and expander.</summary>
		Interior,
		/// <summary>The area a cell's content is drawn in; the same as Interior.</summary>
		Content,
		/// <summary>The area the text is drawn in; the same as Content.</summary>
		Text,
	}

	public delegate void TreeTableViewDragEventHandler(object sender, TreeTableViewDragEventArgs e);

	public class TreeTableViewEventArgs : EventArgs
	{
		internal TreeTableViewEventArgs(TreeTableViewNode node)
		{
			Node = node;
		}

		public TreeTableViewNode Node { get; }
	}

	public class TreeTableViewDragEventArgs : EventArgs
	{
		internal TreeTableViewDragEventArgs(TreeTableViewNode node)
		{
			Node = node;
		}

		/// <summary>The node the user started to drag.</summary>
		public TreeTableViewNode Node { get; }
	}

	public class TreeTableViewNodeCollection : ReadOnlyCollection<TreeTableViewNode>
	{
		internal TreeTableViewNodeCollection(IList<TreeTableViewNode> nodes)
			: base(nodes)
		{
		}
	}

	/// <summary>Snapshot of the selected nodes in the order they were selected.</summary>
	public class SelectedTreeTableViewNodeCollection : TreeTableViewNodeCollection
	{
		internal SelectedTreeTableViewNodeCollection(IList<TreeTableViewNode> nodes)
			: base(nodes)
		{
		}
	}

	/// <summary>
	/// The row a TreeTableView shows for one model node. It stays the same object as long as the
	/// model node is in the model.
	/// </summary>
	public class TreeTableViewNode
	{
		internal readonly List<TreeTableViewNode> ChildList = new List<TreeTableViewNode>();

		internal TreeTableViewNode(TreeTableView view, ITreeTableNode modelNode)
		{
			View = view;
			ModelNode = modelNode;
		}

		internal ITreeTableNode ModelNode { get; }
		internal bool IsSelected { get; set; }
		internal bool IsExpanded { get; set; }
		internal int RowIndex { get; set; } = -1;

		internal int Level
		{
			get { return Parent == null ? 0 : Parent.Level + 1; }
		}

		/// <summary>The view showing the node; null once the model node left the model.</summary>
		public TreeTableView View { get; internal set; }

		/// <summary>Parent row, or null for a root node.</summary>
		public TreeTableViewNode Parent { get; internal set; }

		/// <summary>Index among the parent's children, or -1.</summary>
		public int Index
		{
			get
			{
				List<TreeTableViewNode> siblings = Siblings;
				return siblings == null ? -1 : siblings.IndexOf(this);
			}
		}

		public TreeTableViewNode NextNode
		{
			get { return GetSibling(1); }
		}

		public TreeTableViewNode PrevNode
		{
			get { return GetSibling(-1); }
		}

		public bool Expanded
		{
			get { return IsExpanded; }
		}

		public bool Selected
		{
			get { return IsSelected; }
			set { View?.SetSelected(this, value); }
		}

		/// <summary>The model node's value for each column of the view.</summary>
		public object[] CellValues
		{
			get
			{
				int nCount = View?.ModelColumns.Count ?? 0;
				var values = new object[nCount];
				for (int i = 0; i < nCount; i++)
				{
					values[i] = ModelNode.GetValue(i);
				}
				return values;
			}
		}

		/// <summary>Bounds in the client coordinates of the area the rows are drawn in, where renderers
		/// draw and edit controls are placed; empty when the row is not shown.</summary>
		public Rectangle GetBounds(int nColumnIndex, CellBoundsPortion portion)
		{
			return View?.GetCellBounds(this, nColumnIndex, portion) ?? Rectangle.Empty;
		}

		/// <summary>Does nothing for a node without children.</summary>
		public void Expand()
		{
			View?.SetExpanded(this, true);
		}

		/// <summary>Expands the parents and scrolls the row into view.</summary>
		public void EnsureVisible()
		{
			View?.EnsureNodeVisible(this, -1);
		}

		/// <summary>As EnsureVisible, and also scrolls the column into view.</summary>
		public void EnsureVisible(int nColumnIndex)
		{
			View?.EnsureNodeVisible(this, nColumnIndex);
		}

		private List<TreeTableViewNode> Siblings
		{
			get
			{
				TreeTableView view = View;
				if (view == null)
				{
					return null;
				}
				view.EnsureSynced();
				return View == null ? null : Parent?.ChildList ?? view.RootList;
			}
		}

		private TreeTableViewNode GetSibling(int nOffset)
		{
			List<TreeTableViewNode> siblings = Siblings;
			int nIndex = siblings?.IndexOf(this) ?? -1;
			if (nIndex < 0 || nIndex + nOffset < 0 || nIndex + nOffset >= siblings.Count)
			{
				return null;
			}
			return siblings[nIndex + nOffset];
		}
	}

	/// <summary>
	/// Shows the nodes of a tree-table model as rows, one cell per model column drawn by the
	/// column's renderer. Rows can be expanded, selected, dragged and edited with the column's
	/// editor (F2, double-click with OpenEditOnDblClk, or typing with ImmediateEdit). The rows are
	/// drawn by the first child control, which scrolls.
	/// </summary>
	public class TreeTableView : Control
	{
		private readonly List<TreeTableViewNode> _roots = new List<TreeTableViewNode>();
		private readonly List<TreeTableViewNode> _rows = new List<TreeTableViewNode>();
		private readonly List<TreeTableViewNode> _selected = new List<TreeTableViewNode>();
		private readonly RowsControl _body;
		private readonly HeaderControl _header;
		private Dictionary<ITreeTableNode, TreeTableViewNode> _map = NewMap();
		private AbstractTreeTableModel _model;
		private BorderStyle _borderStyle = BorderStyle.Fixed3D;
		private ColumnHeaderStyle _headerStyle = ColumnHeaderStyle.Nonclickable;
		private bool _bGridLines;
		private bool _bHideSelection = true;
		private bool _bScrollable = true;
		private bool _bShowLines = true;
		private bool _bShowPlusMinus = true;
		private bool _bShowRootLines = true;
		private bool _bKeepColumnWidthsAdjusted;
		private int _nIndent = 19;
		private int _nUpdateCount;
		private bool _bSelectionChangedInUpdate;
		private bool _bNeedsSync;
		private bool _bRowsDirty;
		private TreeTableViewNode _focusedNode;
		private TreeTableViewNode _dragNode;
		private Point _dragStart;
		private Control _editControl;
		private TreeTableViewNode _editNode;
		private int _nEditColumn;
		private ITreeTableViewEditor _editor;

		public TreeTableView()
		{
			SetStyle(ControlStyles.Selectable | ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint
				| ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw, true);
			TabStop = true;
			BackColor = SystemColors.Window;
			_body = new RowsControl(this) { Dock = DockStyle.Fill };
			_header = new HeaderControl(this) { Dock = DockStyle.Top };
			// The rows control must stay Controls[0].
			Controls.Add(_body);
			Controls.Add(_header);
			BorderStyle = BorderStyle.Fixed3D;
			UpdateHeader();
		}

		public event EventHandler SelectionChanged;
		public event TreeTableViewDragEventHandler NodeDrag;
		public event EventHandler<TreeTableViewEventArgs> AfterExpand;
		public event EventHandler<TreeTableViewEventArgs> AfterCollapse;
		public event EventHandler ColumnWidthChanged;

		public AbstractTreeTableModel Model
		{
			get { return _model; }
			set
			{
				if (ReferenceEquals(value, _model))
				{
					// Setting the same model again shows nodes added to it without events.
					_bNeedsSync = true;
					RefreshLayout();
					return;
				}
				EndEdit(false);
				if (_model != null)
				{
					_model.NodesChanged -= OnModelNodesChanged;
					_model.TreeChanged -= OnModelTreeChanged;
					_model.ColumnsChanged -= OnModelColumnsChanged;
					_model.ColumnWidthChanged -= OnModelColumnWidthChanged;
				}
				_model = value;
				if (_model != null)
				{
					_model.NodesChanged += OnModelNodesChanged;
					_model.TreeChanged += OnModelTreeChanged;
					_model.ColumnsChanged += OnModelColumnsChanged;
					_model.ColumnWidthChanged += OnModelColumnWidthChanged;
				}
				_bNeedsSync = true;
				RefreshLayout();
			}
		}

		/// <summary>The model's columns; empty without a model.</summary>
		public ReadOnlyCollection<TreeTableViewColumn> Columns
		{
			get { return new ReadOnlyCollection<TreeTableViewColumn>(ModelColumns); }
		}

		/// <summary>The root rows.</summary>
		public TreeTableViewNodeCollection Nodes
		{
			get { return new TreeTableViewNodeCollection(RootList); }
		}

		public SelectedTreeTableViewNodeCollection SelectedNodes
		{
			get
			{
				EnsureSynced();
				return new SelectedTreeTableViewNodeCollection(_selected.ToArray());
			}
		}

		/// <summary>The first row shown at the top; setting it scrolls that row to the top.</summary>
		public TreeTableViewNode TopNode
		{
			get
			{
				List<TreeTableViewNode> rows = Rows;
				int nRow = -_body.AutoScrollPosition.Y / RowHeight;
				return nRow >= 0 && nRow < rows.Count ? rows[nRow] : null;
			}
			set
			{
				int nRow = value != null && value.View == this ? RowIndexOf(value) : -1;
				if (nRow >= 0)
				{
					UpdateScrollSize();
					ScrollTo(-_body.AutoScrollPosition.X, nRow * RowHeight);
				}
			}
		}

		public bool AllowColumnReorder { get; set; }
		public bool AutoRestoreSelection { get; set; }
		public bool DoNotShrinkColumnsAutomatically { get; set; }
		public bool ForceFocusOnClick { get; set; }
		/// <summary>Typing a character on the focused row starts editing its first column.</summary>
		public bool ImmediateEdit { get; set; }
		public bool NoSearchStrings { get; set; }
		public bool OnlyWhenFocused { get; set; }
		public bool OpenEditOnDblClk { get; set; }
		public bool ReadOnly { get; set; }
		public bool ToggleOnDblClk { get; set; }
		public bool MultiSelect { get; set; }

		public BorderStyle BorderStyle
		{
			get { return _borderStyle; }
			set
			{
				_borderStyle = value;
				PerformLayout();
				Invalidate();
			}
		}

		public ColumnHeaderStyle HeaderStyle
		{
			get { return _headerStyle; }
			set
			{
				_headerStyle = value;
				UpdateHeader();
			}
		}

		public bool GridLines
		{
			get { return _bGridLines; }
			set { _bGridLines = value; RefreshLayout(); }
		}

		public bool HideSelection
		{
			get { return _bHideSelection; }
			set { _bHideSelection = value; RefreshLayout(); }
		}

		/// <summary>Horizontal offset in pixels per tree level.</summary>
		public int Indent
		{
			get { return _nIndent; }
			set { _nIndent = Math.Max(0, value); RefreshLayout(); }
		}

		/// <summary>The last column is widened to fill the view.</summary>
		public bool KeepColumnWidthsAdjusted
		{
			get { return _bKeepColumnWidthsAdjusted; }
			set { _bKeepColumnWidthsAdjusted = value; RefreshLayout(); }
		}

		public bool Scrollable
		{
			get { return _bScrollable; }
			set { _bScrollable = value; RefreshLayout(); }
		}

		public bool ShowLines
		{
			get { return _bShowLines; }
			set { _bShowLines = value; RefreshLayout(); }
		}

		public bool ShowPlusMinus
		{
			get { return _bShowPlusMinus; }
			set { _bShowPlusMinus = value; RefreshLayout(); }
		}

		public bool ShowRootLines
		{
			get { return _bShowRootLines; }
			set { _bShowRootLines = value; RefreshLayout(); }
		}

		public override bool AllowDrop
		{
			get { return base.AllowDrop; }
			set
			{
				base.AllowDrop = value;
				_body.AllowDrop = value;
			}
		}

		/// <summary>Defers drawing, layout and SelectionChanged until the matching EndUpdate.</summary>
		public void BeginUpdate()
		{
			_nUpdateCount++;
		}

		/// <summary>
		/// Selection changes made between BeginUpdate and EndUpdate are reported once, here.
		/// </summary>
		public void EndUpdate()
		{
			if (_nUpdateCount > 0 && --_nUpdateCount == 0)
			{
				RefreshLayout();
				if (_bSelectionChangedInUpdate)
				{
					_bSelectionChangedInUpdate = false;
					SelectionChanged?.Invoke(this, EventArgs.Empty);
				}
			}
		}

		private void RaiseSelectionChanged()
		{
			if (_nUpdateCount > 0)
			{
				_bSelectionChangedInUpdate = true;
				return;
			}
			SelectionChanged?.Invoke(this, EventArgs.Empty);
		}

		public void ExpandAll()
		{
			var nodes = new List<TreeTableViewNode>();
			CollectNodes(RootList, nodes);
			BeginUpdate();
			try
			{
				foreach (TreeTableViewNode node in nodes)
				{
					SetExpanded(node, true);
				}
			}
			finally
			{
				EndUpdate();
			}
		}

		public void DeselectAll()
		{
			EnsureSynced();
			if (_selected.Count == 0)
			{
				return;
			}
			foreach (TreeTableViewNode node in _selected)
			{
				node.IsSelected = false;
			}
			_selected.Clear();
			OnSelectionDone();
		}

		/// <summary>The row at the point given in client coordinates of the view, or null.</summary>
		public TreeTableViewNode GetNodeAt(int x, int y)
		{
			int xBody = x - _body.Left;
			int yBody = y - _body.Top;
			if (xBody < 0 || yBody < 0 || xBody >= _body.Width || yBody >= _body.Height)
			{
				return null;
			}
			return GetRowAt(yBody);
		}

		public ITreeTableNode GetModelNode(TreeTableViewNode viewNode)
		{
			return viewNode?.ModelNode;
		}

		/// <summary>The row of the model node, or null if the node is not in the model.</summary>
		public TreeTableViewNode GetViewNode(ITreeTableNode modelNode)
		{
			if (modelNode == null)
			{
				return null;
			}
			EnsureSynced();
			TreeTableViewNode viewNode;
			if (!_map.TryGetValue(modelNode, out viewNode) && _model != null)
			{
				// The model may have changed without raising an event.
				_bNeedsSync = true;
				EnsureSynced();
				RefreshLayout();
				_map.TryGetValue(modelNode, out viewNode);
			}
			return viewNode;
		}

		internal IList<TreeTableViewColumn> ModelColumns
		{
			get { return _model?.Columns ?? (IList<TreeTableViewColumn>)new TreeTableViewColumn[0]; }
		}

		internal List<TreeTableViewNode> RootList
		{
			get
			{
				EnsureSynced();
				return _roots;
			}
		}

		internal int RowHeight
		{
			get { return Math.Max(Font.Height + 6, 18); }
		}

		internal bool IsHighlighted(TreeTableViewNode node)
		{
			return node.IsSelected && (ContainsFocus || !_bHideSelection);
		}

		internal HorizontalAlignment GetColumnAlignment(int nColumnIndex)
		{
			IList<TreeTableViewColumn> columns = ModelColumns;
			return nColumnIndex >= 0 && nColumnIndex < columns.Count ? columns[nColumnIndex].Alignment : HorizontalAlignment.Left;
		}

		/// <summary>The column renderer's string for the cell, or the value's ToString.</summary>
		internal string GetCellText(TreeTableViewNode node, int nColumnIndex)
		{
			IList<TreeTableViewColumn> columns = ModelColumns;
			ITreeTableViewRenderer renderer = nColumnIndex >= 0 && nColumnIndex < columns.Count ? columns[nColumnIndex].Renderer : null;
			if (renderer != null)
			{
				return renderer.GetStringRepresentation(node, nColumnIndex);
			}
			object value = node.ModelNode.GetValue(nColumnIndex);
			return value?.ToString() ?? string.Empty;
		}

		internal void EnsureSynced()
		{
			if (_bNeedsSync)
			{
				Sync();
			}
		}

		internal void SetSelected(TreeTableViewNode node, bool bSelect)
		{
			EnsureSynced();
			if (node.View != this)
			{
				return;
			}
			if (bSelect)
			{
				_focusedNode = node;
				if (!MultiSelect)
				{
					SelectOnly(node);
					return;
				}
			}
			if (node.IsSelected == bSelect)
			{
				return;
			}
			node.IsSelected = bSelect;
			if (bSelect)
			{
				_selected.Add(node);
			}
			else
			{
				_selected.Remove(node);
			}
			OnSelectionDone();
		}

		internal void SetExpanded(TreeTableViewNode node, bool bExpand)
		{
			EnsureSynced();
			if (node.View != this || node.IsExpanded == bExpand || (bExpand && node.ChildList.Count == 0))
			{
				return;
			}
			node.IsExpanded = bExpand;
			_bRowsDirty = true;
			RefreshLayout();
			var e = new TreeTableViewEventArgs(node);
			if (bExpand)
			{
				AfterExpand?.Invoke(this, e);
			}
			else
			{
				AfterCollapse?.Invoke(this, e);
			}
		}

		internal void EnsureNodeVisible(TreeTableViewNode node, int nColumnIndex)
		{
			EnsureSynced();
			if (node.View != this)
			{
				return;
			}
			for (TreeTableViewNode parent = node.Parent; parent != null; parent = parent.Parent)
			{
				SetExpanded(parent, true);
			}
			int nRow = RowIndexOf(node);
			if (nRow < 0)
			{
				return;
			}
			UpdateScrollSize();
			int x = -_body.AutoScrollPosition.X;
			int y = -_body.AutoScrollPosition.Y;
			int nRowHeight = RowHeight;
			y = Math.Min(nRow * nRowHeight, Math.Max(y, (nRow + 1) * nRowHeight - _body.ClientSize.Height));
			IList<TreeTableViewColumn> columns = ModelColumns;
			if (nColumnIndex >= 0 && nColumnIndex < columns.Count)
			{
				int nLeft = 0;
				for (int i = 0; i < nColumnIndex; i++)
				{
					nLeft += columns[i].Width;
				}
				x = Math.Min(nLeft, Math.Max(x, nLeft + columns[nColumnIndex].Width - _body.ClientSize.Width));
			}
			ScrollTo(x, y);
		}

		internal Rectangle GetCellBounds(TreeTableViewNode node, int nColumnIndex, CellBoundsPortion portion)
		{
			IList<TreeTableViewColumn> columns = ModelColumns;
			int nRow = node.View == this ? RowIndexOf(node) : -1;
			if (nRow < 0 || nColumnIndex < 0 || nColumnIndex >= columns.Count)
			{
				return Rectangle.Empty;
			}
			int x = _body.AutoScrollPosition.X;
			for (int i = 0; i < nColumnIndex; i++)
			{
				x += columns[i].Width;
			}
			var bounds = new Rectangle(x, _body.AutoScrollPosition.Y + nRow * RowHeight, GetColumnWidth(columns, nColumnIndex), RowHeight);
			if (portion == CellBoundsPortion.Cell)
			{
				return bounds;
			}
			bounds.Inflate(-1, -1);
			if (nColumnIndex == 0)
			{
				int nIndent = GetContentIndent(node);
				bounds.X += nIndent;
				bounds.Width = Math.Max(0, bounds.Width - nIndent);
			}
			return bounds;
		}

		/// <summary>The client area inside the border, where the header and rows are placed.</summary>
		public override Rectangle DisplayRectangle
		{
			get
			{
				Rectangle bounds = ClientRectangle;
				int nBorder = _borderStyle == BorderStyle.None ? 0 : _borderStyle == BorderStyle.FixedSingle ? 1 : 2;
				bounds.Inflate(-nBorder, -nBorder);
				return bounds;
			}
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			if (_borderStyle == BorderStyle.FixedSingle)
			{
				ControlPaint.DrawBorder(e.Graphics, ClientRectangle, SystemColors.ControlDark, ButtonBorderStyle.Solid);
			}
			else if (_borderStyle == BorderStyle.Fixed3D)
			{
				ControlPaint.DrawBorder3D(e.Graphics, ClientRectangle, Border3DStyle.Sunken);
			}
		}

		protected override void OnFontChanged(EventArgs e)
		{
			base.OnFontChanged(e);
			UpdateHeader();
			RefreshLayout();
		}

		protected override void OnGotFocus(EventArgs e)
		{
			base.OnGotFocus(e);
			_body.Invalidate();
		}

		protected override void OnLostFocus(EventArgs e)
		{
			base.OnLostFocus(e);
			_body.Invalidate();
		}

		protected override bool IsInputKey(Keys keyData)
		{
			switch (keyData & Keys.KeyCode)
			{
				case Keys.Up:
				case Keys.Down:
				case Keys.Left:
				case Keys.Right:
				case Keys.Home:
				case Keys.End:
					return true;
				default:
					return base.IsInputKey(keyData);
			}
		}

		protected override void OnKeyDown(KeyEventArgs e)
		{
			base.OnKeyDown(e);
			if (e.Handled || _editControl != null)
			{
				return;
			}
			List<TreeTableViewNode> rows = Rows;
			TreeTableViewNode focused = _focusedNode != null && _focusedNode.View == this ? _focusedNode : null;
			int nRow = focused != null ? RowIndexOf(focused) : -1;
			switch (e.KeyCode)
			{
				case Keys.Up:
					FocusRow(nRow < 0 ? 0 : nRow - 1);
					break;
				case Keys.Down:
					FocusRow(nRow + 1);
					break;
				case Keys.Home:
					FocusRow(0);
					break;
				case Keys.End:
					FocusRow(rows.Count - 1);
					break;
				case Keys.Left:
					if (focused != null && focused.IsExpanded)
					{
						SetExpanded(focused, false);
					}
					else if (focused?.Parent != null)
					{
						FocusRow(RowIndexOf(focused.Parent));
					}
					break;
				case Keys.Right:
					if (focused != null)
					{
						SetExpanded(focused, true);
					}
					break;
				case Keys.F2:
					if (focused != null)
					{
						BeginEdit(focused, 0, '\0');
					}
					break;
				default:
					return;
			}
			e.Handled = true;
		}

		protected override void OnKeyPress(KeyPressEventArgs e)
		{
			base.OnKeyPress(e);
			if (!e.Handled && ImmediateEdit && _editControl == null && !char.IsControl(e.KeyChar)
				&& _focusedNode != null && _focusedNode.View == this)
			{
				BeginEdit(_focusedNode, 0, e.KeyChar);
				e.Handled = true;
			}
		}

		protected override void OnMouseWheel(MouseEventArgs e)
		{
			base.OnMouseWheel(e);
			if (_bScrollable)
			{
				int nLines = e.Delta / 120 * Math.Max(1, SystemInformation.MouseWheelScrollLines);
				ScrollTo(-_body.AutoScrollPosition.X, Math.Max(0, -_body.AutoScrollPosition.Y - nLines * RowHeight));
			}
		}

		private static Dictionary<ITreeTableNode, TreeTableViewNode> NewMap()
		{
			return new Dictionary<ITreeTableNode, TreeTableViewNode>(TreeTableNodeIdentityComparer.Instance);
		}

		private static void CollectNodes(List<TreeTableViewNode> nodes, List<TreeTableViewNode> result)
		{
			foreach (TreeTableViewNode node in nodes)
			{
				result.Add(node);
				CollectNodes(node.ChildList, result);
			}
		}

		/// <summary>The rows shown: the root nodes and the children of expanded nodes, in order.</summary>
		private List<TreeTableViewNode> Rows
		{
			get
			{
				EnsureSynced();
				if (_bRowsDirty)
				{
					_bRowsDirty = false;
					foreach (TreeTableViewNode node in _rows)
					{
						node.RowIndex = -1;
					}
					_rows.Clear();
					AddRows(_roots);
				}
				return _rows;
			}
		}

		private void AddRows(List<TreeTableViewNode> nodes)
		{
			foreach (TreeTableViewNode node in nodes)
			{
				node.RowIndex = _rows.Count;
				_rows.Add(node);
				if (node.IsExpanded)
				{
					AddRows(node.ChildList);
				}
			}
		}

		private int RowIndexOf(TreeTableViewNode node)
		{
			List<TreeTableViewNode> rows = Rows;
			int nRow = node.RowIndex;
			return nRow >= 0 && nRow < rows.Count && rows[nRow] == node ? nRow : -1;
		}

		private TreeTableViewNode GetRowAt(int yBody)
		{
			List<TreeTableViewNode> rows = Rows;
			int y = yBody - _body.AutoScrollPosition.Y;
			int nRow = y / RowHeight;
			return y >= 0 && nRow < rows.Count ? rows[nRow] : null;
		}

		/// <summary>
		/// Rebuilds the rows from the model, keeping the row object, expansion and selection of
		/// every model node still present.
		/// </summary>
		private void Sync()
		{
			_bNeedsSync = false;
			_bRowsDirty = true;
			Dictionary<ITreeTableNode, TreeTableViewNode> oldMap = _map;
			_map = NewMap();
			if (_model != null)
			{
				Build(_model.Sentinel, null, _roots, oldMap);
			}
			else
			{
				_roots.Clear();
			}

			bool bSelectionChanged = false;
			foreach (TreeTableViewNode node in oldMap.Values)
			{
				TreeTableViewNode current;
				if (!_map.TryGetValue(node.ModelNode, out current) || current != node)
				{
					bSelectionChanged |= _selected.Remove(node);
					node.IsSelected = false;
					node.View = null;
					node.Parent = null;
				}
			}
			if (_focusedNode != null && _focusedNode.View != this)
			{
				_focusedNode = null;
			}
			if (_dragNode != null && _dragNode.View != this)
			{
				_dragNode = null;
			}
			if (_editNode != null && _editNode.View != this)
			{
				EndEdit(false);
			}
			if (bSelectionChanged)
			{
				RaiseSelectionChanged();
			}
		}

		private void Build(ITreeTableNode modelParent, TreeTableViewNode viewParent, List<TreeTableViewNode> target,
			Dictionary<ITreeTableNode, TreeTableViewNode> oldMap)
		{
			target.Clear();
			int nCount = modelParent.ChildCount;
			for (int i = 0; i < nCount; i++)
			{
				ITreeTableNode modelNode = modelParent.GetChild(i);
				if (modelNode == null || _map.ContainsKey(modelNode))
				{
					continue;
				}
				TreeTableViewNode viewNode;
				if (!oldMap.TryGetValue(modelNode, out viewNode))
				{
					viewNode = new TreeTableViewNode(this, modelNode);
				}
				viewNode.View = this;
				viewNode.Parent = viewParent;
				_map.Add(modelNode, viewNode);
				target.Add(viewNode);
				Build(modelNode, viewNode, viewNode.ChildList, oldMap);
				if (viewNode.ChildList.Count == 0)
				{
					viewNode.IsExpanded = false;
				}
			}
		}

		private void RefreshLayout()
		{
			if (_nUpdateCount > 0)
			{
				return;
			}
			EnsureSynced();
			UpdateScrollSize();
			_header.Invalidate();
			_body.Invalidate();
		}

		private void UpdateScrollSize()
		{
			if (_bScrollable)
			{
				int nWidth = 0;
				foreach (TreeTableViewColumn column in ModelColumns)
				{
					nWidth += column.Width;
				}
				_body.AutoScrollMinSize = new Size(nWidth, Rows.Count * RowHeight);
			}
			else
			{
				_body.AutoScrollMinSize = Size.Empty;
				_body.AutoScroll = false;
			}
		}

		private void ScrollTo(int x, int y)
		{
			_body.AutoScrollPosition = new Point(Math.Max(0, x), Math.Max(0, y));
			_header.Invalidate();
			_body.Invalidate();
		}

		private void UpdateHeader()
		{
			_header.Height = RowHeight + 2;
			_header.Visible = _headerStyle != ColumnHeaderStyle.None;
		}

		private int GetColumnWidth(IList<TreeTableViewColumn> columns, int nIndex)
		{
			int nWidth = columns[nIndex].Width;
			if (_bKeepColumnWidthsAdjusted && nIndex == columns.Count - 1)
			{
				int nLeft = 0;
				for (int i = 0; i < nIndex; i++)
				{
					nLeft += columns[i].Width;
				}
				nWidth = Math.Max(nWidth, _body.ClientSize.Width - nLeft);
			}
			return nWidth;
		}

		private bool HasExpanderSlot
		{
			get { return _bShowPlusMinus || _bShowRootLines; }
		}

		private int GetContentIndent(TreeTableViewNode node)
		{
			return (node.Level + (HasExpanderSlot ? 1 : 0)) * _nIndent;
		}

		private bool IsOnExpander(TreeTableViewNode node, int xBody)
		{
			if (!_bShowPlusMinus || node.ChildList.Count == 0)
			{
				return false;
			}
			int nLeft = _body.AutoScrollPosition.X + node.Level * _nIndent;
			return xBody >= nLeft && xBody < nLeft + _nIndent;
		}

		private int GetColumnAt(int xBody)
		{
			IList<TreeTableViewColumn> columns = ModelColumns;
			int nRight = _body.AutoScrollPosition.X;
			for (int i = 0; i < columns.Count; i++)
			{
				nRight += GetColumnWidth(columns, i);
				if (xBody < nRight)
				{
					return i;
				}
			}
			return columns.Count - 1;
		}

		private void SelectOnly(TreeTableViewNode node)
		{
			bool bChanged = false;
			foreach (TreeTableViewNode other in _selected)
			{
				if (other != node)
				{
					other.IsSelected = false;
					bChanged = true;
				}
			}
			_selected.RemoveAll(other => other != node);
			if (!node.IsSelected)
			{
				node.IsSelected = true;
				_selected.Add(node);
				bChanged = true;
			}
			_focusedNode = node;
			if (bChanged)
			{
				OnSelectionDone();
			}
		}

		private void OnSelectionDone()
		{
			if (_nUpdateCount == 0)
			{
				_body.Invalidate();
			}
			RaiseSelectionChanged();
		}

		private void FocusRow(int nRow)
		{
			List<TreeTableViewNode> rows = Rows;
			if (rows.Count > 0)
			{
				TreeTableViewNode node = rows[Math.Max(0, Math.Min(rows.Count - 1, nRow))];
				SelectOnly(node);
				EnsureNodeVisible(node, -1);
			}
		}

		private void BeginEdit(TreeTableViewNode node, int nColumnIndex, char cImmediate)
		{
			EndEdit(true);
			IList<TreeTableViewColumn> columns = ModelColumns;
			if (ReadOnly || node.View != this || nColumnIndex < 0 || nColumnIndex >= columns.Count)
			{
				return;
			}
			TreeTableViewColumn column = columns[nColumnIndex];
			if (column.Editor == null || !column.Editable || !node.ModelNode.IsEditable(nColumnIndex))
			{
				return;
			}
			EnsureNodeVisible(node, nColumnIndex);
			bool bEditComplete = false;
			Control control = column.Editor.BeginEdit(node, nColumnIndex, cImmediate, ref bEditComplete);
			if (control == null)
			{
				return;
			}
			_editControl = control;
			_editNode = node;
			_nEditColumn = nColumnIndex;
			_editor = column.Editor;
			if (bEditComplete)
			{
				EndEdit(true);
				return;
			}
			control.KeyDown += OnEditControlKeyDown;
			control.Leave += OnEditControlLeave;
			_body.Controls.Add(control);
			control.Focus();
		}

		/// <summary>Removes the edit control; with bAccept the editor's value is stored in the node
		/// unless it is null or the unchanged text.</summary>
		private void EndEdit(bool bAccept)
		{
			Control control = _editControl;
			if (control == null)
			{
				return;
			}
			TreeTableViewNode node = _editNode;
			int nColumnIndex = _nEditColumn;
			ITreeTableViewEditor editor = _editor;
			_editControl = null;
			_editNode = null;
			_editor = null;
			control.KeyDown -= OnEditControlKeyDown;
			control.Leave -= OnEditControlLeave;

			object value = bAccept && node.View == this ? editor.AcceptEdit(node, control) : null;
			if (value is string stValue && stValue == GetCellText(node, nColumnIndex))
			{
				value = null;
			}
			bool bHadFocus = control.ContainsFocus;
			_body.Controls.Remove(control);
			control.Dispose();
			if (bHadFocus)
			{
				Focus();
			}
			if (value != null)
			{
				node.ModelNode.SetValue(nColumnIndex, value);
			}
			RefreshLayout();
		}

		private void OnEditControlKeyDown(object sender, KeyEventArgs e)
		{
			if (e.KeyCode == Keys.Enter || e.KeyCode == Keys.Escape)
			{
				e.Handled = true;
				e.SuppressKeyPress = true;
				EndEdit(e.KeyCode == Keys.Enter);
			}
		}

		private void OnEditControlLeave(object sender, EventArgs e)
		{
			Control control = (Control)sender;
			if (IsHandleCreated)
			{
				// Removing the control while focus moves away from it is deferred.
				BeginInvoke((Action)(() =>
				{
					if (_editControl == control)
					{
						EndEdit(true);
					}
				}));
			}
			else
			{
				EndEdit(true);
			}
		}

		private void OnModelNodesChanged(object sender, TreeTableModelEventArgs e)
		{
			if (_nUpdateCount == 0)
			{
				_body.Invalidate();
			}
		}

		private void OnModelTreeChanged(object sender, TreeTableModelEventArgs e)
		{
			_bNeedsSync = true;
			RefreshLayout();
		}

		private void OnModelColumnsChanged(object sender, EventArgs e)
		{
			EndEdit(false);
			RefreshLayout();
		}

		private void OnModelColumnWidthChanged(object sender, EventArgs e)
		{
			RefreshLayout();
			ColumnWidthChanged?.Invoke(this, EventArgs.Empty);
		}

		private MouseEventArgs ToViewCoordinates(MouseEventArgs e)
		{
			return new MouseEventArgs(e.Button, e.Clicks, e.X + _body.Left, e.Y + _body.Top, e.Delta);
		}

		private void OnRowsMouseDown(MouseEventArgs e)
		{
			EndEdit(true);
			if (!ContainsFocus)
			{
				Focus();
			}
			TreeTableViewNode node = GetRowAt(e.Y);
			_dragNode = null;
			if (node != null)
			{
				if (e.Button == MouseButtons.Left && IsOnExpander(node, e.X))
				{
					SetExpanded(node, !node.IsExpanded);
				}
				else
				{
					if (e.Button == MouseButtons.Left || !node.IsSelected)
					{
						if (MultiSelect && (ModifierKeys & Keys.Control) == Keys.Control)
						{
							SetSelected(node, !node.IsSelected);
						}
						else
						{
							SelectOnly(node);
						}
					}
					if (e.Button == MouseButtons.Left)
					{
						_dragNode = node;
						_dragStart = e.Location;
					}
				}
			}
			OnMouseDown(ToViewCoordinates(e));
		}

		private void OnRowsMouseMove(MouseEventArgs e)
		{
			if (_dragNode != null && e.Button == MouseButtons.Left)
			{
				Size dragSize = SystemInformation.DragSize;
				if (Math.Abs(e.X - _dragStart.X) > dragSize.Width / 2 || Math.Abs(e.Y - _dragStart.Y) > dragSize.Height / 2)
				{
					TreeTableViewNode node = _dragNode;
					_dragNode = null;
					NodeDrag?.Invoke(this, new TreeTableViewDragEventArgs(node));
				}
			}
			OnMouseMove(ToViewCoordinates(e));
		}

		private void OnRowsMouseUp(MouseEventArgs e)
		{
			_dragNode = null;
			OnMouseUp(ToViewCoordinates(e));
		}

		private void OnRowsMouseDoubleClick(MouseEventArgs e)
		{
			TreeTableViewNode node = GetRowAt(e.Y);
			if (node != null && e.Button == MouseButtons.Left && !IsOnExpander(node, e.X))
			{
				if (ToggleOnDblClk)
				{
					SetExpanded(node, !node.IsExpanded);
				}
				if (OpenEditOnDblClk)
				{
					BeginEdit(node, GetColumnAt(e.X), '\0');
				}
			}
			OnMouseDoubleClick(ToViewCoordinates(e));
		}

		private void PaintRows(Graphics g, Rectangle clip)
		{
			if (_nUpdateCount > 0 || _model == null)
			{
				return;
			}
			List<TreeTableViewNode> rows = Rows;
			IList<TreeTableViewColumn> columns = ModelColumns;
			int nRowHeight = RowHeight;
			int nTop = _body.AutoScrollPosition.Y;
			int nFirst = Math.Max(0, (clip.Top - nTop) / nRowHeight);
			int nLast = Math.Min(rows.Count - 1, (clip.Bottom - nTop) / nRowHeight);
			for (int nRow = nFirst; nRow <= nLast; nRow++)
			{
				TreeTableViewNode node = rows[nRow];
				if (IsHighlighted(node))
				{
					g.FillRectangle(SystemBrushes.Highlight, 0, nTop + nRow * nRowHeight, _body.ClientSize.Width, nRowHeight);
				}
				for (int nColumn = 0; nColumn < columns.Count; nColumn++)
				{
					Rectangle cell = GetCellBounds(node, nColumn, CellBoundsPortion.Cell);
					if (cell.Right < clip.Left || cell.Left > clip.Right)
					{
						continue;
					}
					GraphicsState state = g.Save();
					g.SetClip(cell, CombineMode.Intersect);
					if (nColumn == 0)
					{
						DrawTreeGlyphs(g, node, cell);
					}
					ITreeTableViewRenderer renderer = columns[nColumn].Renderer;
					if (renderer != null)
					{
						renderer.DrawCell(node, nColumn, g);
					}
					else
					{
						TextRenderer.DrawText(g, GetCellText(node, nColumn), Font, GetCellBounds(node, nColumn, CellBoundsPortion.Text),
							IsHighlighted(node) ? SystemColors.HighlightText : ForeColor,
							TextFormatFlags.VerticalCenter | TextFormatFlags.SingleLine | TextFormatFlags.EndEllipsis);
					}
					g.Restore(state);
					if (_bGridLines)
					{
						g.DrawLine(SystemPens.ControlLight, cell.Right - 1, cell.Top, cell.Right - 1, cell.Bottom - 1);
						g.DrawLine(SystemPens.ControlLight, cell.Left, cell.Bottom - 1, cell.Right - 1, cell.Bottom - 1);
					}
				}
			}
		}

		private void DrawTreeGlyphs(Graphics g, TreeTableViewNode node, Rectangle cell)
		{
			if (!HasExpanderSlot || _nIndent == 0)
			{
				return;
			}
			int xMid = cell.X + node.Level * _nIndent + _nIndent / 2;
			int yMid = cell.Y + cell.Height / 2;
			if (_bShowLines)
			{
				using (var pen = new Pen(SystemColors.GrayText) { DashStyle = DashStyle.Dot })
				{
					g.DrawLine(pen, xMid, yMid, xMid + _nIndent / 2, yMid);
					g.DrawLine(pen, xMid, cell.Top, xMid, node.NextNode != null ? cell.Bottom : yMid);
				}
			}
			if (_bShowPlusMinus && node.ChildList.Count > 0)
			{
				var box = new Rectangle(xMid - 4, yMid - 4, 8, 8);
				g.FillRectangle(SystemBrushes.Window, box);
				g.DrawRectangle(SystemPens.GrayText, box);
				g.DrawLine(SystemPens.WindowText, box.Left + 2, yMid, box.Right - 2, yMid);
				if (!node.IsExpanded)
				{
					g.DrawLine(SystemPens.WindowText, xMid, box.Top + 2, xMid, box.Bottom - 2);
				}
			}
		}

		private void PaintHeader(Graphics g, Size size)
		{
			g.FillRectangle(SystemBrushes.Control, 0, 0, size.Width, size.Height);
			IList<TreeTableViewColumn> columns = ModelColumns;
			int x = _body.AutoScrollPosition.X;
			for (int i = 0; i < columns.Count; i++)
			{
				int nWidth = GetColumnWidth(columns, i);
				var bounds = new Rectangle(x, 0, nWidth, size.Height);
				g.DrawLine(SystemPens.ControlDark, bounds.Right - 1, 2, bounds.Right - 1, bounds.Bottom - 3);
				TextFormatFlags flags = TextFormatFlags.VerticalCenter | TextFormatFlags.SingleLine | TextFormatFlags.EndEllipsis
					| (columns[i].Alignment == HorizontalAlignment.Right ? TextFormatFlags.Right
						: columns[i].Alignment == HorizontalAlignment.Center ? TextFormatFlags.HorizontalCenter : TextFormatFlags.Left);
				bounds.Inflate(-3, 0);
				TextRenderer.DrawText(g, columns[i].Text, Font, bounds, SystemColors.ControlText, flags);
				x += nWidth;
			}
			g.DrawLine(SystemPens.ControlDark, 0, size.Height - 1, size.Width, size.Height - 1);
		}

		/// <summary>Index of the column whose right edge is within 3 pixels of x, or -1.</summary>
		private int GetColumnEdgeAt(int x)
		{
			IList<TreeTableViewColumn> columns = ModelColumns;
			int nRight = _body.AutoScrollPosition.X;
			for (int i = 0; i < columns.Count; i++)
			{
				nRight += columns[i].Width;
				if (Math.Abs(x - nRight) <= 3)
				{
					return i;
				}
			}
			return -1;
		}

		/// <summary>Draws the rows and passes its input on to the view; it scrolls the rows.</summary>
		private sealed class RowsControl : ScrollableControl
		{
			private readonly TreeTableView _view;

			internal RowsControl(TreeTableView view)
			{
				_view = view;
				SetStyle(ControlStyles.Selectable, false);
				SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer
					| ControlStyles.ResizeRedraw, true);
			}

			protected override void OnPaint(PaintEventArgs e)
			{
				base.OnPaint(e);
				_view.PaintRows(e.Graphics, e.ClipRectangle);
			}

			protected override void OnScroll(ScrollEventArgs se)
			{
				base.OnScroll(se);
				Invalidate();
				_view._header.Invalidate();
			}

			protected override void OnResize(EventArgs e)
			{
				base.OnResize(e);
				_view._header.Invalidate();
			}

			protected override void OnMouseDown(MouseEventArgs e)
			{
				base.OnMouseDown(e);
				_view.OnRowsMouseDown(e);
			}

			protected override void OnMouseMove(MouseEventArgs e)
			{
				base.OnMouseMove(e);
				_view.OnRowsMouseMove(e);
			}

			protected override void OnMouseUp(MouseEventArgs e)
			{
				base.OnMouseUp(e);
				_view.OnRowsMouseUp(e);
			}

			protected override void OnMouseClick(MouseEventArgs e)
			{
				base.OnMouseClick(e);
				_view.OnMouseClick(_view.ToViewCoordinates(e));
			}

			protected override void OnClick(EventArgs e)
			{
				base.OnClick(e);
				_view.OnClick(e);
			}

			protected override void OnMouseDoubleClick(MouseEventArgs e)
			{
				base.OnMouseDoubleClick(e);
				_view.OnRowsMouseDoubleClick(e);
			}

			protected override void OnDoubleClick(EventArgs e)
			{
				base.OnDoubleClick(e);
				_view.OnDoubleClick(e);
			}

			protected override void OnDragEnter(DragEventArgs e)
			{
				base.OnDragEnter(e);
				_view.OnDragEnter(e);
			}

			protected override void OnDragOver(DragEventArgs e)
			{
				base.OnDragOver(e);
				_view.OnDragOver(e);
			}

			protected override void OnDragDrop(DragEventArgs e)
			{
				base.OnDragDrop(e);
				_view.OnDragDrop(e);
			}

			protected override void OnDragLeave(EventArgs e)
			{
				base.OnDragLeave(e);
				_view.OnDragLeave(e);
			}
		}

		/// <summary>Shows the column titles; dragging a column edge changes the column width.</summary>
		private sealed class HeaderControl : Control
		{
			private readonly TreeTableView _view;
			private int _nResizeColumn = -1;
			private int _nResizeStartX;
			private int _nResizeStartWidth;

			internal HeaderControl(TreeTableView view)
			{
				_view = view;
				SetStyle(ControlStyles.Selectable, false);
				SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer
					| ControlStyles.ResizeRedraw, true);
			}

			protected override void OnPaint(PaintEventArgs e)
			{
				base.OnPaint(e);
				_view.PaintHeader(e.Graphics, ClientSize);
			}

			protected override void OnMouseDown(MouseEventArgs e)
			{
				base.OnMouseDown(e);
				_nResizeColumn = e.Button == MouseButtons.Left ? _view.GetColumnEdgeAt(e.X) : -1;
				if (_nResizeColumn >= 0)
				{
					_nResizeStartX = e.X;
					_nResizeStartWidth = _view.ModelColumns[_nResizeColumn].Width;
				}
			}

			protected override void OnMouseMove(MouseEventArgs e)
			{
				base.OnMouseMove(e);
				IList<TreeTableViewColumn> columns = _view.ModelColumns;
				if (_nResizeColumn >= 0 && _nResizeColumn < columns.Count)
				{
					columns[_nResizeColumn].Width = Math.Max(8, _nResizeStartWidth + e.X - _nResizeStartX);
				}
				Cursor = _nResizeColumn >= 0 || _view.GetColumnEdgeAt(e.X) >= 0 ? Cursors.VSplit : Cursors.Default;
			}

			protected override void OnMouseUp(MouseEventArgs e)
			{
				base.OnMouseUp(e);
				_nResizeColumn = -1;
			}
		}
	}
}
