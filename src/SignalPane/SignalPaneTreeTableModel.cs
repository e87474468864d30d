/*
 * Model behind the signal pane tree table. It keeps two prebuilt sets of root nodes: diagram nodes
 * with their signals, and a flat list of signal nodes. SetPresentationStyle chooses which set is
 * shown under the sentinel. Cursor columns are added and removed after the fixed name column, and
 * the selection helpers translate between diagram indices and view nodes, taking their path from
 * the per-trace hide-diagrams option read from the injected options. Callers fill the lists with
 * the AddRootNode methods, then call SetPresentationStyle to make them visible.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows.Forms;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Options;

using PELTELOR.ElreVia.Trace;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.TraceObject;
using PELTELOR.ElreVia.LanguageModelUtilities;

namespace PELTELOR.ElreVia.Trace.SignalPane {
	internal class SignalPaneTreeTableModel : DefaultTreeTableModel {
		/// <summary>
		/// Diagram roots for the hierarchical view; also searched to turn a diagram node into its
		/// list position.
		/// </summary>
		private readonly List<ITreeTableNode> _lstRootNodesHierarchical = new List<ITreeTableNode>();
		/// <summary>
		/// Signal roots for the flat view used when diagrams are hidden.
		/// </summary>
		private readonly List<ITreeTableNode> _lstRootNodesFlat = new List<ITreeTableNode>();
		private readonly TreeTableView _ttv;
		/// <summary>
		/// Trace key used when asking the options whether diagrams are hidden; set by the factory.
		/// </summary>
		private Guid _gdTrace;
		private readonly IUserProjectOptions _options;

		private SignalPaneTreeTableModel(TreeTableView ttv, IUserProjectOptions options) {
			_ttv = ttv;
			_options = options;
		}

		/// <summary>
		/// Builds a model whose only column is the signal name column and assigns it to the view;
		/// cursor columns are added later by Add1stCursorColumn and
		/// Add2ndCursorColumnAndDeltaColumn.
		/// </summary>
		internal static SignalPaneTreeTableModel CreateOneColumnTableModelAndAssignToTreeTableView(TreeTableView ttv,
			ITreeTableViewRenderer renderer, ITreeTableViewEditor editor, Guid gdTrace, IUserProjectOptions options) {
			SignalPaneTreeTableModel model = new SignalPaneTreeTableModel(ttv, options);
			model.AddColumn(Strings.SignalPaneColName, HorizontalAlignment.Left, renderer, editor, true);
			ttv.Model = model;
			model._gdTrace = gdTrace;
			return model;
		}

		internal void AddRootNodeFlatList(SignalNode signalNode) {
			_lstRootNodesFlat.Add(signalNode);
		}

		internal void AddRootNodeHierarchical(DiagramNode diagramNode) {
			_lstRootNodesHierarchical.Add(diagramNode);
		}

		internal void SetPresentationStyle(bool bShowDiagrams) {
			// Calls the base method, not the override below, so both stored root lists survive and
			// can be re-added; the override would empty them first and leave the pane blank.
			base.ClearRootNodes();

			if (bShowDiagrams) {
				AddRootNodes(_lstRootNodesHierarchical);
				return;
			}

			AddRootNodes(_lstRootNodesFlat);
		}

		/// <summary>
		/// One column means the name column only, two add the first cursor, and the second cursor
		/// plus the delta bring the count to four.
		/// </summary>
		internal bool IsDisplayNoCursor {
			get { return 1 == ColumnCount; }
		}

		internal bool IsDisplayOneCursor {
			get { return 2 == ColumnCount; }
		}

		internal void Add1stCursorColumn() {
			AddColumn(Strings.SignalPaneColCursor1, HorizontalAlignment.Right,
				CursorValueTreeTableViewRenderer.Instance,
				TextBoxTreeTableViewEditor.TextBox, false);
		}

		internal void Add2ndCursorColumnAndDeltaColumn() {
			AddColumn(Strings.SignalPaneColCursor2, HorizontalAlignment.Right,
				CursorValueTreeTableViewRenderer.Instance,
				TextBoxTreeTableViewEditor.TextBox, false);

			AddColumn(Strings.SignalPaneColDelta + "     ", HorizontalAlignment.Right,
				LabelTreeTableViewRenderer.NormalString,
				TextBoxTreeTableViewEditor.TextBox, false);
		}

		internal void RemoveCursorColumns() {
			// Removes from the end, so column 0, the name column, is always kept.
			while (1 < ColumnCount) {
				RemoveColumn(ColumnCount - 1);
			}
		}

		internal void DiagramSelected(int iWhichDiagram, bool bHideDiagrams) {
			if (bHideDiagrams) {
				DiagramSelectedDiagramsHidden(iWhichDiagram);
				return;
			}

			DiagramSelectedDiagramsVisible(iWhichDiagram);
		}

		/// <summary>
		/// With diagrams hidden the roots are signals, and diagrams are counted in the order their
		/// first signal appears. Every signal met while that count equals iWhichDiagram + 1 gets
		/// selected. Example: roots A1, A2, B1, B2 with parents A, A, B, B and iWhichDiagram 1
		/// select B1 and B2.
		/// </summary>
		private void DiagramSelectedDiagramsHidden(int iWhichDiagram) {
			_ttv.DeselectAll();
			int iN = Sentinel.ChildCount;
			HashSet<DiagramNode> visitedDiagnode = new HashSet<DiagramNode>();

			for (int i = 0; i < iN; i++) {
				if (Sentinel.GetChild(i) is SignalNode signalNode) {
					DiagramNode diagNode = signalNode.Parent as DiagramNode;

					if (diagNode != null) {
						visitedDiagnode.Add(diagNode);

						if (visitedDiagnode.Count == 1 + iWhichDiagram) {
							TreeTableViewNode vn = _ttv.GetViewNode(signalNode);
							if (vn != null) {
								vn.Selected = true;
								vn.EnsureVisible();
							}
						}
					}
				}
			}
		}

		private void DiagramSelectedDiagramsVisible(int iWhichDiagram) {
			int iN = Sentinel.ChildCount;

			// An out-of-range index leaves the selection unchanged.
			if (0 <= iWhichDiagram && iWhichDiagram < iN) {
				if (Sentinel.GetChild(iWhichDiagram) is DiagramNode diagNode) {
					TreeTableViewNode vn = _ttv.GetViewNode(diagNode);
					if (vn != null) {
						_ttv.DeselectAll();
						vn.Selected = true;
						vn.EnsureVisible();
					}
				}
			}
		}

		/// <summary>
		/// Returns the diagram when diagrams are hidden or when the first root is a diagram node;
		/// with no roots, or with a signal first, it returns null.
		/// </summary>
		internal ITraceDiagram GetDiagram(ITraceDiagram diagram) {
			if (_options.GetHideDiagrams(_gdTrace))
				return diagram;
			else {
				// do we have hidden diagrams? return null then
				bool bHiddenDiag = false;
				int iNumDiagrams = Sentinel.ChildCount;
				if (0 < iNumDiagrams)
					bHiddenDiag = Sentinel.GetChild(0) is DiagramNode;
				if (bHiddenDiag)
					return diagram;
				else
					return null;
			}
		}

		internal void ToggleDiagramAndChildrenVisibilityState(DiagramNode diagramNode) {
			diagramNode.ToggleDiagramAndChildrenVisibilityState();
		}

		/// <summary>
		/// Puts in iSelectedNode the root index of the selected diagram, or of a selected signal's
		/// parent. With diagrams hidden it hands over to HandleSignalSelected, which receives null
		/// when a diagram node was passed and then returns true with -1. An invisible diagram gives
		/// true with -1; no diagram at all gives false.
		/// </summary>
		internal bool HandleDiagramSelected(ITreeTableNode modelNode, out int iSelectedNode) {
			iSelectedNode = -1;

			DiagramNode diagramNode = modelNode as DiagramNode;
			SignalNode signalNode = null;

			if (diagramNode == null) {
				signalNode = modelNode as SignalNode;
				diagramNode = signalNode?.Parent as DiagramNode;
			}

			if (_options.GetHideDiagrams(_gdTrace))
				return HandleSignalSelected(signalNode, out iSelectedNode);

			if (diagramNode == null) {
				return false;
			}

			if (diagramNode.Diag.Visible) {
				iSelectedNode = Sentinel.GetIndex(diagramNode);
				return 0 <= iSelectedNode;
			}

			iSelectedNode = -1;
			return true;
		}

		/// <summary>
		/// Finds the position of the signal's parent among distinct diagrams, counted in first-seen
		/// order across the roots. Example: roots A1, B1, B2 with parents A, B, B and signal B2
		/// give 1. Returns true with -1 for null.
		/// </summary>
		internal bool HandleSignalSelected(SignalNode signalNode, out int iSelectedNode) {
			iSelectedNode = -1;
			if (signalNode == null) {
				return true;
			}

			int iN = Sentinel.ChildCount;
			HashSet<DiagramNode> visitedDiagnode = new HashSet<DiagramNode>();
			for (int i = 0; i < iN; i++) {
				if (Sentinel.GetChild(i) is SignalNode sn) {
					DiagramNode diagNode = sn.Parent as DiagramNode;

					if (diagNode != null) {
						visitedDiagnode.Add(diagNode);

						if (sn == signalNode) {
							iSelectedNode = visitedDiagnode.Count - 1;
							break;
						}
					}
				}
			}

			return 0 <= iSelectedNode;
		}

		/// <summary>
		/// Yields one value per diagram or signal root; roots of other types yield nothing, so the
		/// sequence can be shorter than ChildCount.
		/// </summary>
		internal IEnumerable<bool> GetVisibilityOfNodes() {
			int iCountRootNodes = Sentinel.ChildCount;
			for (int i = 0; i < iCountRootNodes; i++) {

				ITreeTableNode node = Sentinel.GetChild(i);

				DiagramNode dn = node as DiagramNode;
				if (dn != null) {
					yield return dn.Diag.Visible;
				} else {
					SignalNode sn = node as SignalNode;
					if (sn != null) {
						yield return sn.IsSignalVisible();
					}
				}
			}
		}

		/// <summary>
		/// Collects root signals and the direct signal children of diagram roots; deeper levels are
		/// not visited.
		/// </summary>
		private IEnumerable<SignalNode> GetAllSignalNodes() {
			int iN = Sentinel.ChildCount;
			for (int i = 0; i != iN; i++) {
				ITreeTableNode node = Sentinel.GetChild(i);

				SignalNode sn = node as SignalNode;
				DiagramNode dnd = node as DiagramNode;
				if (sn != null) {
					yield return sn;
				}
				else if (dnd != null) {
					int iCc = dnd.ChildCount;
					for (int j = 0; j != iCc; j++) {
						sn = dnd.GetChild(j) as SignalNode;
						if (sn != null)
							yield return sn;
					}
				}
			}
		}

		/// <summary>
		/// Raises a change event for each signal with its parent and index, so the view redraws
		/// values without rebuilding nodes.
		/// </summary>
		internal void InvalidateValues() {
			IEnumerable<SignalNode> enumerator = GetAllSignalNodes();
			if (enumerator != null) {
				foreach (SignalNode sn in enumerator) {
					RaiseChanged(new TreeTableModelEventArgs(sn.Parent, sn.Parent.GetIndex(sn), sn));
				}
			}
		}

		private void AddRootNodes(IEnumerable<ITreeTableNode> rootNodes) {
			foreach (ITreeTableNode rootNode in rootNodes) {
				AddRootNode(rootNode);
			}
		}

		/// <summary>
		/// Also empties both stored lists, so a later SetPresentationStyle shows nothing until
		/// nodes are added again.
		/// </summary>
		public override void ClearRootNodes() {
			base.ClearRootNodes();
			_lstRootNodesFlat.Clear();
			_lstRootNodesHierarchical.Clear();
		}

		internal void SelectNthRootNode(int iWhichSignalNodeToSelect) {
			if (0 <= iWhichSignalNodeToSelect && iWhichSignalNodeToSelect < Sentinel.ChildCount) {
				// Only a single selection is cleared; when several nodes are selected they stay
				// selected beside the new one.
				if (1 == _ttv.SelectedNodes.Count) {
					_ttv.SelectedNodes[0].Selected = false;
				}

				ITreeTableNode node = Sentinel.GetChild(iWhichSignalNodeToSelect);
				
				TreeTableViewNode vn = _ttv.GetViewNode(node);
				if (vn != null) {
					vn.Selected = true;
					vn.EnsureVisible();
				}
			}
		}

		internal void SelectAllSignalNodes(TreeTableView ttv) {
			int iN = Sentinel.ChildCount;
			// The try/finally around BeginUpdate and EndUpdate makes sure painting resumes even if
			// a selection step throws.
			ttv.BeginUpdate();
			try {
				for (int i = 0; i < iN; i++) {
					ITreeTableNode node = Sentinel.GetChild(i);
					SignalNode sn = node as SignalNode;
					if (sn != null) {
						SelectSignalNode(ttv, sn);
					}
					else {
						DiagramNode dn = node as DiagramNode;
						if (dn != null) {
							SelectAllSignalNodes(ttv, dn);
						}
					}
				}
			}
			finally {
				ttv.EndUpdate();
			}
		}

		private void SelectAllSignalNodes(TreeTableView ttv, DiagramNode diagramNode) {
			foreach (SignalNode sn in diagramNode.Children) {
				SelectSignalNode(ttv, sn);
			}
		}

		private void SelectSignalNode(TreeTableView ttv, SignalNode signalNode) {
			TreeTableViewNode vn = ttv.GetViewNode(signalNode);
			if (vn == null) {
				return;
			}
			vn.Selected = true;
		}

		internal void SelectNthChildNodeOfMthRootNode(int iWhichChildNodeToSelect, int iWhichRootNodeToConsider) {
			// A negative child index (a diagram chosen after a delete) keeps the diagram selected.
			if (0 <= iWhichRootNodeToConsider && iWhichRootNodeToConsider < Sentinel.ChildCount && 0 <= iWhichChildNodeToSelect) {
				// The single selection is cleared before the child index is checked, so a child
				// index past the end leaves nothing selected.
				if (1 == _ttv.SelectedNodes.Count) {
					_ttv.SelectedNodes[0].Selected = false;
				}

				ITreeTableNode node = Sentinel.GetChild(iWhichRootNodeToConsider);
				if (iWhichChildNodeToSelect < node.ChildCount) {
					ITreeTableNode selectedNode = node.GetChild(iWhichChildNodeToSelect);
					if (selectedNode == null) {
						return;
					}
					TreeTableViewNode vn = _ttv.GetViewNode(selectedNode);
					if (vn != null) {
						vn.Selected = true;
						vn.EnsureVisible();
					}
				}
			}
		}

		/// <summary>
		/// Gives the root position for inserting a diagram: right after the selected diagram,
		/// otherwise at the end. Example: a selected diagram at list index 2 returns 3.
		/// </summary>
		internal int GetIndexOfSelectedDiagramNode(ITreeTableNode selectedModelNode) {
			// if we are in hide-diagram-mode, we leave this method with the parent set to the selected
			// diagram node
			if (_options.GetHideDiagrams(_gdTrace) && selectedModelNode is SignalNode) {
				selectedModelNode = selectedModelNode.Parent;
			}
			DiagramNode diagramNode = selectedModelNode as DiagramNode;

			if (diagramNode == null) {
				return Sentinel.ChildCount; // i.e. add to end
			}
			int iIndex = _lstRootNodesHierarchical.IndexOf(diagramNode);
			if (iIndex < 0) {
				return Sentinel.ChildCount;
			}
			return 1 + iIndex;
		}

		/// <summary>
		/// Fills the indices used to reselect after a change. With diagrams hidden only the flat
		/// signal index is set; a signal inside a diagram gets both its index in the diagram and
		/// the diagram's list index; a root signal gets its sentinel index; a diagram gets only its
		/// list index. Null leaves both at -1.
		/// </summary>
		internal void GetIndicesOfSelectedNode(ITreeTableNode selectedModelNode, bool bLastSignalRemoved, bool bDiagramsHidden,
			out int iIndexDiagramNode, out int iIndexSignalNode) {
			
			// preset invalid input
			iIndexDiagramNode = -1;
			iIndexSignalNode = -1;

			if (selectedModelNode == null) {
				return;
			}

			if (bDiagramsHidden) {
				iIndexSignalNode = _lstRootNodesFlat.IndexOf(selectedModelNode);
				return;
			}

			DiagramNode diagram = selectedModelNode.Parent as DiagramNode;
			if (diagram != null) {
				iIndexSignalNode = diagram.GetIndex(selectedModelNode);
				iIndexDiagramNode = _lstRootNodesHierarchical.IndexOf(diagram);

				// Example: a selected signal at index 2 gives 1, or stays 2 when
				// bLastSignalRemoved is set.
				if (!bLastSignalRemoved) {
					--iIndexSignalNode;
				}
			}
			else {
				if (selectedModelNode is SignalNode) {
					iIndexSignalNode = Sentinel.GetIndex(selectedModelNode);
				}
				else {
					DiagramNode dn = selectedModelNode as DiagramNode;
					if (dn != null) {
						iIndexDiagramNode = _lstRootNodesHierarchical.IndexOf(dn);
					}
				}
			}
		}
	}
}
