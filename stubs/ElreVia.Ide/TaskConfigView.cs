// Stand-in for the host IDE's task configuration editor: not the real one. It shows a tab for each
// task configuration extension of the plug-ins that is visible for the task configuration.
using System;
using System.Linq;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Views;
using PELTELOR.ElreVia.TaskConfig;

namespace PELTELOR.ElreVia.Ide
{
	public class TaskConfigView : UserControl, ITaskConfigEditor, IEditorView
	{
		readonly Host m_host;
		readonly TabControl m_tabs = new TabControl { Dock = DockStyle.Fill };

		public TaskConfigView(Host host)
		{
			m_host = host;
			Controls.Add(m_tabs);
			m_tabs.TabPages.Add(new TabPage("Tasks") { Controls = { new Label { Dock = DockStyle.Fill, Text = TaskList() } } });
			host.OnlineDevice.LoginStateChanged += OnLoginStateChanged;
			FillExtensions();
		}

		void OnLoginStateChanged(object sender, EventArgs e)
		{
			BeginInvoke(new Action(FillExtensions));
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
				m_host.OnlineDevice.LoginStateChanged -= OnLoginStateChanged;
			base.Dispose(disposing);
		}

		public Control Control => this;

		public void Select(long lPosition, int nLength)
		{
		}

		string TaskList()
		{
			var tco = (ITaskConfigObject)m_host.ObjectManager.GetObjectToRead(m_host.ProjectHandle, m_host.TaskConfigGuid).Object;
			return string.Join(Environment.NewLine, tco.Tasks.OfType<TaskObject>().Select(t => t.Name + "  " + t.Interval));
		}

		/// <summary>
		/// The extensions are asked again on login and logout, since they may show only online; the
		/// tabs of before are disposed.
		/// </summary>
		void FillExtensions()
		{
			while (m_tabs.TabPages.Count > 1)
			{
				TabPage old = m_tabs.TabPages[1];
				m_tabs.TabPages.RemoveAt(1);
				old.Dispose();
			}
			var tco = (ITaskConfigObject)m_host.ObjectManager.GetObjectToRead(m_host.ProjectHandle, m_host.TaskConfigGuid).Object;
			foreach (ITaskConfigEditorExtensionFactory factory in m_host.CreatePluginParts<ITaskConfigEditorExtensionFactory>())
			{
				ITaskConfigEditorExtension extension = factory.Create(this);
				if (!extension.IsVisible(m_host.ProjectHandle, m_host.TaskConfigGuid, tco, m_host.OnlineDevice.IsLoggedIn)
					|| !extension.Initialize(m_host.ProjectHandle, m_host.TaskConfigGuid))
				{
					continue;
				}
				var page = new TabPage(extension.Caption);
				extension.Control.Dock = DockStyle.Fill;
				page.Controls.Add(extension.Control);
				m_tabs.TabPages.Add(page);
			}
		}
	}
}
