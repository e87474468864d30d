/*
 * Lets the user pick a font with a button that opens a FontDialog. The result is stored in
 * SelectedFont, and registered handlers are then notified through a WeakMulticastDelegate. Setting
 * SelectedFont from code raises no event; only a confirmed dialog does.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.Trace.Configuration.Common
{
	public partial class FontSelectionControl : UserControl
	{
		private IWin32Window _owningWindow;
		private WeakMulticastDelegate _ehSelectedFontChanged = null;
		private Font _font = null;

		public FontSelectionControl()
		{
			InitializeComponent();
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		public IWin32Window OwningWindow { set { _owningWindow = value; } }

		internal Font SelectedFont { get { return _font; } set { _font = value; } }

		internal event EventHandler SelectedFontChanged
		{
			add { _ehSelectedFontChanged = WeakMulticastDelegate.CombineUnique(_ehSelectedFontChanged, value); }
			remove { _ehSelectedFontChanged = WeakMulticastDelegate.Remove(_ehSelectedFontChanged, value); }
		}

		/// <summary>
		/// The dialog starts from a new Font copied from the current font's name, size and style,
		/// so the stored instance is never handed to the dialog.
		/// </summary>
		private void _btSelectFont_Click(object sender, EventArgs e)
		{
			FontDialog fontDialog = new FontDialog();
			fontDialog.ShowEffects = true;

			if (_font != null)
			{
				fontDialog.Font = new Font(_font.Name, _font.Size, _font.Style);
			}

			try
			{
				// The font is replaced only on OK. It is stored before handlers run, so they read
				// the new SelectedFont. An ArgumentException thrown during this step is reported
				// through the message service and leaves the font unchanged.
				if (DialogResult.OK == fontDialog.ShowDialog(_owningWindow))
				{
					_font = fontDialog.Font;

					if (_ehSelectedFontChanged != null)
					{
						_ehSelectedFontChanged.Invoke(new object[] { this, EventArgs.Empty });
					}
				}
			}
			catch (ArgumentException ex)
			{
				APEnvironment.MessageService.Error(ex.Message, "FontSelectionContro.ArgumentException");
			}
		}
	}
}
