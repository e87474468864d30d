/*
 * Wraps a ColorPicker and forwards its SelectedColorChanged to this control's own event, with this
 * control as the sender. Handlers are kept in a WeakMulticastDelegate through CombineUnique and
 * Remove. Callers read the choice through SelectedColor and IsUnknownColorSelected and set it
 * through SetSelectedColor.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.Trace.Configuration.Common
{
	public partial class ColorSelectionControl : UserControl
	{
		private IWin32Window _owningWindow;
		private WeakMulticastDelegate _ehSelectedColorChanged = null;

		public ColorSelectionControl()
		{
			InitializeComponent();
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		public IWin32Window OwningWindow 
		{ 
			set 
			{ 
				_owningWindow = value;
			}
		}

		public bool IsUnknownColorSelected { get { return _colorPicker.IsUnknownColorSelected(); } }
		public Color SelectedColor { get { return _colorPicker.Color; } }

		/// <summary>
		/// When bSelectUnknownColor is true the color argument is ignored and the picker switches
		/// to its unknown-color state.
		/// </summary>
		public void SetSelectedColor(Color color, bool bSelectUnknownColor)
		{
			if (bSelectUnknownColor)
			{
				_colorPicker.SelectUnknownColor();
			}
			else
			{
				_colorPicker.Color = color;
			}
		}

		public event EventHandler SelectedColorChanged
		{
			add { _ehSelectedColorChanged = WeakMulticastDelegate.CombineUnique(_ehSelectedColorChanged, value); }
			remove { _ehSelectedColorChanged = WeakMulticastDelegate.Remove(_ehSelectedColorChanged, value); }
		}

		/// <summary>
		/// Raised only when at least one handler is registered.
		/// </summary>
		private void _colorPickerSelectedColorChanged(object sender, EventArgs e)
		{
			if (_ehSelectedColorChanged != null)
			{
				_ehSelectedColorChanged.Invoke(new object[] { this, System.EventArgs.Empty });
			}
		}
	}
}
