// Stand-in for the host IDE's SandBar menu library: not the real one. It holds only the members the Trace
// plug-in calls.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace TD.SandBar
{
	public abstract class ToolbarItemBase : Component
	{
	}

	public class ToolbarItemBaseCollection : Collection<ToolbarItemBase>
	{
		internal ToolbarItemBaseCollection()
		{
		}

		public void AddRange(ToolbarItemBase[] items)
		{
			foreach (ToolbarItemBase item in items)
			{
				Add(item);
			}
		}
	}

	public abstract class MenuItemBase : ToolbarItemBase
	{
		public delegate void BeforePopupEventHandler(object sender, MenuPopupEventArgs e);

		private readonly ToolbarItemBaseCollection _items = new ToolbarItemBaseCollection();

		/// <summary>The sub-items, shown as a sub-menu.</summary>
		public ToolbarItemBaseCollection Items
		{
			get { return _items; }
		}

		/// <summary>Menu entries of the visible MenuButtonItem sub-items; a BeginGroup item is preceded by a separator.</summary>
		internal ToolStripItem[] CreateMenuItems()
		{
			var menuItems = new List<ToolStripItem>();
			foreach (ToolbarItemBase item in _items)
			{
				var buttonItem = item as MenuButtonItem;
				if (buttonItem == null || !buttonItem.Visible)
				{
					continue;
				}
				if (buttonItem.BeginGroup && menuItems.Count > 0)
				{
					menuItems.Add(new ToolStripSeparator());
				}
				menuItems.Add(buttonItem.CreateMenuItem());
			}
			return menuItems.ToArray();
		}
	}

	public class MenuPopupEventArgs : EventArgs
	{
		internal MenuPopupEventArgs()
		{
		}
	}

	/// <summary>A menu entry; Activate is raised when the user chooses it.</summary>
	public class MenuButtonItem : MenuItemBase
	{
		public event EventHandler Activate;

		public string Text { get; set; }
		public Icon Icon { get; set; }
		public bool Enabled { get; set; } = true;
		public bool Visible { get; set; } = true;
		public bool Checked { get; set; }
		/// <summary>A separator precedes the entry.</summary>
		public bool BeginGroup { get; set; }
		/// <summary>Shown beside the entry.</summary>
		public Shortcut Shortcut { get; set; }
		public object Tag { get; set; }

		internal void OnActivate(EventArgs e)
		{
			Activate?.Invoke(this, e);
		}

		internal ToolStripMenuItem CreateMenuItem()
		{
			var menuItem = new ToolStripMenuItem(Text);
			menuItem.Enabled = Enabled;
			menuItem.Checked = Checked;
			if (Icon != null)
			{
				menuItem.Image = Icon.ToBitmap();
			}
			if (Shortcut != Shortcut.None)
			{
				menuItem.ShortcutKeyDisplayString = TypeDescriptor.GetConverter(typeof(Keys)).ConvertToString((Keys)Shortcut);
			}
			ToolStripItem[] subItems = CreateMenuItems();
			if (subItems.Length > 0)
			{
				menuItem.DropDownItems.AddRange(subItems);
			}
			else
			{
				menuItem.Click += (sender, e) => OnActivate(EventArgs.Empty);
			}
			return menuItem;
		}
	}

	/// <summary>A menu whose sub-items are shown as a context menu.</summary>
	public class MenuBarItem : MenuItemBase
	{
		private ContextMenuStrip _shownMenu;

		/// <summary>Raised before the menu is shown, so its entries can be updated.</summary>
		public event BeforePopupEventHandler BeforePopup;

		/// <summary>Shows the menu at the point given in client coordinates of control.</summary>
		public void Show(Control control, Point point)
		{
			_shownMenu?.Dispose();
			_shownMenu = new ContextMenuStrip();
			FillMenu(_shownMenu);
			if (_shownMenu.Items.Count > 0)
			{
				_shownMenu.Show(control, point);
			}
		}

		/// <summary>Raises BeforePopup and fills the strip with the current entries.</summary>
		internal void FillMenu(ContextMenuStrip menu)
		{
			BeforePopup?.Invoke(this, new MenuPopupEventArgs());
			menu.Items.Clear();
			menu.Items.AddRange(CreateMenuItems());
		}
	}

	/// <summary>Holds the menus; SetSandBarMenu makes a menu the context menu of a control.</summary>
	public class MenuBar : Control
	{
		public enum MdiButtonDisplayMode
		{
			None,
		}

		private readonly ToolbarItemBaseCollection _items = new ToolbarItemBaseCollection();

		public ToolbarItemBaseCollection Items
		{
			get { return _items; }
		}

		public Guid Guid { get; set; }
		public Form OwnerForm { get; set; }
		public MdiButtonDisplayMode MdiButtonDisplay { get; set; }
		public bool ShowMdiSystemMenu { get; set; }

		/// <summary>The menu opens when the user asks for the control's context menu; null removes it.</summary>
		public void SetSandBarMenu(Control control, MenuBarItem menu)
		{
			control.ContextMenuStrip?.Dispose();
			control.ContextMenuStrip = null;
			if (menu != null)
			{
				var strip = new ContextMenuStrip();
				strip.Opening += (sender, e) =>
				{
					menu.FillMenu(strip);
					e.Cancel = strip.Items.Count == 0;
				};
				control.ContextMenuStrip = strip;
			}
		}
	}
}
