// Stand-in for the host IDE's input assistant dialog: not the real one. It holds only the members the Trace
// plug-in calls.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace PELTELOR.ElreVia.InputAssistant
{
	/// <summary>
	/// Shows the items of the categories in a tree (one node per category) in a modal dialog; the
	/// argument formatters are not used.
	/// </summary>
	public class InputAssistantService : IInputAssistantService
	{
		public string Invoke(IInputAssistantCategory[] categories, IInputAssistantArgumentsFormatter formatter1,
			IInputAssistantArgumentsFormatter formatter2, IInputAssistantArgumentsFormatter formatter3,
			IInputAssistantArgumentsFormatter formatter4, IInputAssistantArgumentsFormatter formatter5,
			int nProjectHandle, Guid gdApplication, IWin32Window owner)
		{
			using (var dialog = new InputAssistantDialog(categories ?? new IInputAssistantCategory[0], nProjectHandle, gdApplication))
			{
				DialogResult result = owner != null ? dialog.ShowDialog(owner) : dialog.ShowDialog();
				return result == DialogResult.OK ? dialog.ChosenText : null;
			}
		}
	}

	/// <summary>The dialog of the input assistant: a tree of the items, OK and Cancel.</summary>
	internal class InputAssistantDialog : Form
	{
		private readonly TreeView _tree;
		private readonly Button _btOk;

		public InputAssistantDialog(IInputAssistantCategory[] categories, int nProjectHandle, Guid gdApplication)
		{
			Text = "Input Assistant";
			ClientSize = new Size(420, 440);
			MinimizeBox = false;
			MaximizeBox = false;
			ShowInTaskbar = false;
			StartPosition = FormStartPosition.CenterParent;

			_tree = new TreeView { Dock = DockStyle.Fill, HideSelection = false };
			_btOk = new Button { Text = "OK", DialogResult = DialogResult.OK, Enabled = false };
			var btCancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
			var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 38, FlowDirection = FlowDirection.RightToLeft, Padding = new Padding(4) };
			buttons.Controls.Add(btCancel);
			buttons.Controls.Add(_btOk);
			Controls.Add(_tree);
			Controls.Add(buttons);
			AcceptButton = _btOk;
			CancelButton = btCancel;

			foreach (IInputAssistantCategory category in categories)
			{
				var source = category as IItemSource;
				if (source == null)
				{
					continue;
				}
				TreeNode categoryNode = _tree.Nodes.Add((category as IInputAssistantCategory2)?.Name ?? string.Empty);
				AddItems(categoryNode.Nodes, source.CreateItems(nProjectHandle, gdApplication));
				categoryNode.Expand();
			}
			_tree.AfterSelect += (sender, e) => _btOk.Enabled = ChosenItem != null;
			_tree.NodeMouseDoubleClick += (sender, e) =>
			{
				if (ChosenItem != null && e.Node == _tree.SelectedNode)
				{
					DialogResult = DialogResult.OK;
				}
			};
		}

		/// <summary>The selected item if it can be chosen, else null.</summary>
		public InputAssistantItem ChosenItem
		{
			get
			{
				var item = _tree.SelectedNode?.Tag as InputAssistantItem;
				return item != null && item.Selectable ? item : null;
			}
		}

		/// <summary>The text the item chosen with OK gives back, or null.</summary>
		public string ChosenText { get; private set; }

		protected override void OnFormClosing(FormClosingEventArgs e)
		{
			// Taken while the tree still has its selection.
			ChosenText = DialogResult == DialogResult.OK ? ChosenItem?.InsertText ?? ChosenItem?.Name : null;
			base.OnFormClosing(e);
		}

		private static void AddItems(TreeNodeCollection nodes, IInputAssistantItem[] items)
		{
			foreach (IInputAssistantItem item in items)
			{
				TreeNode node = nodes.Add((item as IInputAssistantItem2)?.Name ?? item.ToString());
				node.Tag = item;
				if (!string.IsNullOrEmpty((item as IInputAssistantItem2)?.Comment))
				{
					node.ToolTipText = ((IInputAssistantItem2)item).Comment;
				}
				AddItems(node.Nodes, item.GetItems());
			}
		}
	}
}
