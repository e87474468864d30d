// Stand-in for the host IDE's main window: not the real one. It shows the plug-in's views as
// documents, its commands in a "Trace" menu, its status field, the message list and a Login/Logout
// menu for the simulated controller.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Messages;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Printing;
using PELTELOR.ElreVia.Core.Views;
using PELTELOR.ElreVia.TaskConfig;

namespace PELTELOR.ElreVia.Ide
{
	public class MainForm : Form, IFrame13, IEditorViewDecorationHandler
	{
		readonly Host m_host;
		readonly TabControl m_documents = new TabControl { Dock = DockStyle.Fill };
		readonly ListView m_messages = new ListView { Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true };
		readonly ToolStripStatusLabel m_status = new ToolStripStatusLabel { Spring = true, TextAlign = ContentAlignment.MiddleLeft };
		readonly Timer m_statusTimer = new Timer { Interval = 250 };
		readonly List<ICommand> m_commands;
		readonly List<ITextStatusField> m_statusFields;
		readonly Dictionary<IView, TabPage> m_pages = new Dictionary<IView, TabPage>();
		readonly Dictionary<object, Label> m_infoPanels = new Dictionary<object, Label>();
		IEditorView m_deviceTrace;

		public MainForm(Host host)
		{
			m_host = host;
			Text = "ElreVia (stand-in) - Sample";
			Size = new Size(1100, 750);

			m_commands = host.CreatePluginParts<ICommand>().OrderBy(c => c.Name).ToList();
			m_statusFields = host.CreatePluginParts<ITextStatusField>().ToList();

			var menu = new MenuStrip();
			var file = new ToolStripMenuItem("&File");
			file.DropDownItems.Add("Print preview...", null, (s, e) => PrintPreview());
			file.DropDownItems.Add("E&xit", null, (s, e) => Close());
			var trace = new ToolStripMenuItem("&Trace");
			foreach (ICommand command in m_commands)
			{
				var item = new ToolStripMenuItem(command.Name) { Tag = command, ToolTipText = command.ToolTipText };
				item.Click += (s, e) => RunCommand(command);
				trace.DropDownItems.Add(item);
			}
			trace.DropDownOpening += (s, e) => UpdateCommandItems(trace.DropDownItems);
			var online = new ToolStripMenuItem("&Online");
			online.DropDownItems.Add("&Login", null, (s, e) => host.OnlineDevice.Login());
			online.DropDownItems.Add("Log&out", null, (s, e) => host.OnlineDevice.Logout());
			online.DropDownOpening += (s, e) =>
			{
				online.DropDownItems[0].Enabled = !host.OnlineDevice.IsLoggedIn;
				online.DropDownItems[1].Enabled = host.OnlineDevice.IsLoggedIn;
			};
			var view = new ToolStripMenuItem("&View");
			view.DropDownItems.Add("&Task Configuration", null, (s, e) => OpenTaskConfiguration());
			view.DropDownItems.Add("&Device Trace", null, (s, e) => OpenDeviceTrace());
			menu.Items.AddRange(new ToolStripItem[] { file, trace, online, view });

			m_messages.Columns.Add("Severity", 90);
			m_messages.Columns.Add("Message", 700);
			m_messages.DoubleClick += OnMessageDoubleClick;
			var split = new SplitContainer { Dock = DockStyle.Fill, Orientation = Orientation.Horizontal };
			split.Panel1.Controls.Add(m_documents);
			split.Panel2.Controls.Add(m_messages);
			split.SplitterDistance = 520;
			var statusStrip = new StatusStrip();
			statusStrip.Items.Add(m_status);

			Controls.Add(split);
			Controls.Add(menu);
			Controls.Add(statusStrip);
			MainMenuStrip = menu;

			host.Engine.Frame = this;
			host.MessageStorage.Changed += OnMessagesChanged;
			host.MessageService.Shown += OnMessageShown;
			host.MessageService.AskUser = (stText, defaultResult) => Batch ? defaultResult :
				MessageBox.Show(this, stText, Text, MessageBoxButtons.YesNo, MessageBoxIcon.Question,
					defaultResult == PromptResult.Yes ? MessageBoxDefaultButton.Button1 : MessageBoxDefaultButton.Button2) == DialogResult.Yes
					? PromptResult.Yes : PromptResult.No;
			m_statusTimer.Tick += (s, e) => UpdateStatus();
			m_statusTimer.Start();
		}

		/// <summary>
		/// A batch run is unattended: messages the plug-in shows go to the error output instead of
		/// a message box.
		/// </summary>
		public bool Batch { get; set; }

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				m_statusTimer.Dispose();
				m_host.MessageStorage.Changed -= OnMessagesChanged;
				m_host.MessageService.Shown -= OnMessageShown;
			}
			base.Dispose(disposing);
		}

		void OnMessagesChanged(object sender, MessageCategoryEventArgs e) => FillMessages();

		void OnMessageShown(object sender, Core.MessageShownEventArgs e)
		{
			if (Batch)
				Console.Error.WriteLine(e.Message.Severity + ": " + e.Message.Text);
			else if (e.Message.Choice == null)
				MessageBox.Show(this, e.Message.Text, Text);
		}

		#region documents

		/// <summary>Shows a view as a document and brings it to front.</summary>
		public void ShowView(IView view, string stCaption)
		{
			if (!m_pages.TryGetValue(view, out TabPage page))
			{
				page = new TabPage(stCaption);
				view.Control.Dock = DockStyle.Fill;
				page.Controls.Add(view.Control);
				m_pages.Add(view, page);
				m_documents.TabPages.Add(page);
			}
			m_documents.SelectedTab = page;
		}

		public void OpenTrace()
		{
			IEditorView view = m_host.OpenTrace();
			ShowView(view, "Trace");
		}

		void OpenDeviceTrace()
		{
			if (m_deviceTrace == null || m_deviceTrace.Control.IsDisposed)
				m_deviceTrace = m_host.OpenDeviceTrace();
			ShowView(m_deviceTrace, "Device Trace");
		}

		void OpenTaskConfiguration()
		{
			IView view = m_pages.Keys.OfType<TaskConfigView>().FirstOrDefault() ?? new TaskConfigView(m_host);
			ShowView(view, "Task Configuration");
		}

		#endregion

		#region commands

		void UpdateCommandItems(ToolStripItemCollection items)
		{
			foreach (ToolStripMenuItem item in items.OfType<ToolStripMenuItem>())
			{
				var command = (ICommand)item.Tag;
				item.Visible = command is IStandardCommand std && std.IsVisible(false);
				item.Enabled = command is IStandardCommand std2 && std2.Enabled;
				item.Checked = command is IToggleCommand toggle && toggle.Checked;
			}
		}

		void RunCommand(ICommand command)
		{
			try
			{
				string[] arguments = command.CreateBatchArguments();
				if (arguments != null)
					command.ExecuteBatch(arguments);
			}
			catch (Exception e)
			{
				MessageBox.Show(this, e.Message, command.Name);
			}
		}

		/// <summary>
		/// Runs the command whose batch words are the first words of the line, with the rest as
		/// arguments, e.g. "trace save out.trace".
		/// </summary>
		public void RunBatch(string[] line)
		{
			ICommand command = m_commands.FirstOrDefault(c => c.BatchCommand.Length > 0 && c.BatchCommand.Length <= line.Length
				&& c.BatchCommand.SequenceEqual(line.Take(c.BatchCommand.Length), StringComparer.OrdinalIgnoreCase));
			if (command == null)
				throw new ArgumentException("Unknown batch command: " + string.Join(" ", line));
			command.ExecuteBatch(line.Skip(command.BatchCommand.Length).ToArray());
		}

		#endregion

		#region status and messages

		void UpdateStatus()
		{
			m_status.Text = string.Join("   ", m_statusFields.Where(f => f.Visible).Select(f => f.Text).Where(st => !string.IsNullOrEmpty(st)));
		}

		void FillMessages()
		{
			m_messages.Items.Clear();
			foreach (IMessageCategory category in m_host.MessageStorage.Categories)
			{
				foreach (IMessage message in m_host.MessageStorage.GetMessages(category))
				{
					var item = new ListViewItem(new[] { message.Severity.ToString(), message.Text }) { Tag = message };
					m_messages.Items.Add(item);
				}
			}
		}

		void OnMessageDoubleClick(object sender, EventArgs e)
		{
			if (!(m_messages.SelectedItems.Count == 1 && m_messages.SelectedItems[0].Tag is IMessage message))
				return;
			foreach (var entry in m_pages)
			{
				if (entry.Key is IEditor editor && editor.ObjectGuid == message.ObjectGuid && entry.Key is IEditorView editorView)
				{
					m_documents.SelectedTab = entry.Value;
					editorView.Select(message.Position, message.Length);
					return;
				}
			}
		}

		#endregion

		#region printing

		/// <summary>Size of a preview page (A4 at 100 dpi) and its margin.</summary>
		static readonly Size s_pageSize = new Size(827, 1169);
		const int PAGE_MARGIN = 60;
		const int MAX_PREVIEW_PAGES = 20;

		/// <summary>
		/// Shows the pages of the editor in front as its print painter paints them. The pages are
		/// painted into images, so the preview needs no installed printer.
		/// </summary>
		void PrintPreview()
		{
			if (!(EditorViewInFront is IPrintableEx printable))
				return;
			List<Bitmap> pages = PaintPages(printable);
			// the pages side by side, each scaled to the height of the preview
			var panel = new FlowLayoutPanel { Dock = DockStyle.Fill, AutoScroll = true, BackColor = Color.Gray };
			var szShown = new Size(s_pageSize.Width * 2 / 3, s_pageSize.Height * 2 / 3);
			foreach (Bitmap page in pages)
				panel.Controls.Add(new PictureBox { Image = page, SizeMode = PictureBoxSizeMode.Zoom, Size = szShown, Margin = new Padding(10) });
			using (var dlg = new Form { Text = "Print preview", Width = 1220, Height = 860, StartPosition = FormStartPosition.CenterScreen, KeyPreview = true })
			{
				dlg.Controls.Add(panel);
				dlg.KeyDown += (s, e) =>
				{
					if (e.KeyCode == Keys.Escape)
						dlg.Close();
				};
				dlg.ShowDialog(this);
			}
			foreach (Bitmap page in pages)
				page.Dispose();
		}

		/// <summary>The pages the printable paints, one image each, until it reports the last one.</summary>
		public static List<Bitmap> PaintPages(IPrintableEx printable)
		{
			var pages = new List<Bitmap>();
			IPrintPainterEx painter = printable.CreatePrintPainterEx();
			try
			{
				var rcPage = new Rectangle(PAGE_MARGIN, PAGE_MARGIN, s_pageSize.Width - 2 * PAGE_MARGIN, s_pageSize.Height - 2 * PAGE_MARGIN);
				bool bMorePages = true;
				while (bMorePages && pages.Count < MAX_PREVIEW_PAGES)
				{
					var page = new Bitmap(s_pageSize.Width, s_pageSize.Height);
					using (Graphics g = Graphics.FromImage(page))
					{
						g.Clear(Color.White);
						bMorePages = painter.PrintPage(new PrintContext(g, rcPage, PrintType.File), out int nConsumed);
					}
					pages.Add(page);
				}
			}
			finally
			{
				(painter as IDisposable)?.Dispose();
			}
			return pages;
		}

		#endregion

		#region IFrame13

		public IView ActiveView => EditorViewInFront;

		public IEditorView EditorViewInFront
		{
			get
			{
				TabPage page = m_documents.SelectedTab;
				return m_pages.FirstOrDefault(p => p.Value == page).Key as IEditorView;
			}
		}

		public IView[] GetViews() => m_pages.Keys.ToArray();

		public void DisplayContextMenu(Guid menuGuid, object context, ContextMenuFilterCallback filter, Control control, Point point)
		{
			// Like a popup menu of the system, the call returns after the menu closed and the chosen
			// command ran, so the caller's state (e.g. the click position) is still valid while it runs.
			ICommand chosen = null;
			using (var menu = new ContextMenu())
			{
				foreach (ICommand command in m_commands)
				{
					if (!(command is IStandardCommand std) || !std.IsVisible(true))
						continue;
					if (filter != null && !filter(TypeGuidAttribute.FromType(command.GetType()).Guid))
						continue;
					var item = new MenuItem(command.Name) { Enabled = std.Enabled, Checked = command is IToggleCommand t && t.Checked };
					item.Click += (s, e) => chosen = command;
					menu.MenuItems.Add(item);
				}
				if (menu.MenuItems.Count > 0)
					menu.Show(control, point);
			}
			if (chosen != null)
				RunCommand(chosen);
		}

		public Icon GetIconForObject(IMetaObjectStub metaObjectStub, bool bLarge) => Icon;

		public IEditorViewDecorationHandler EditorViewDecorationHandler => this;

		#endregion

		#region IEditorViewDecorationHandler

		public bool ExistsInfoPanel(IEditorView view, object key) => m_infoPanels.ContainsKey(key);

		public void RemoveInfoPanel(IEditorView view, object key)
		{
			if (m_infoPanels.TryGetValue(key, out Label label))
			{
				label.Parent?.Controls.Remove(label);
				label.Dispose();
				m_infoPanels.Remove(key);
			}
		}

		public void AddInfoPanel(IEditorView view, string stText, Severity severity, EventHandler clickHandler, object key)
		{
			RemoveInfoPanel(view, key);
			if (!m_pages.TryGetValue(view, out TabPage page))
				return;
			var label = new Label { Text = stText, Dock = DockStyle.Top, AutoSize = false, Height = 22, BackColor = Color.LightYellow, TextAlign = ContentAlignment.MiddleLeft };
			if (clickHandler != null)
				label.Click += clickHandler;
			page.Controls.Add(label);
			m_infoPanels.Add(key, label);
		}

		#endregion
	}
}
