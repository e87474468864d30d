// Stand-in for the host IDE's colour and icon pickers: not the real one. It holds only the members the Trace
// plug-in calls.
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace PELTELOR.ElreVia.Controls.Controls
{
	/// <summary>
	/// Drop-down list of colours. Besides a colour, the "unknown" entry can be selected (shown as
	/// "?"), e.g. when several objects with different colours are edited at once.
	/// </summary>
	public class ColorPicker : ComboBox
	{
		private static readonly object s_unknownEntry = new object();
		private static readonly object s_customEntry = new object();
		private readonly bool _bAllowCustomColors;
		private Color _color = Color.Black;
		private bool _bUnknownSelected;
		private bool _bShowingSelection;

		/// <param name="bOfferUnknownColor">The list contains the "unknown" entry.</param>
		/// <param name="bShowSystemColors">The list contains the system colours too.</param>
		/// <param name="bAllowCustomColors">The list ends in "..." which opens a colour dialog.</param>
		public ColorPicker(bool bOfferUnknownColor, bool bShowSystemColors, bool bAllowCustomColors)
		{
			_bAllowCustomColors = bAllowCustomColors;
			DropDownStyle = ComboBoxStyle.DropDownList;
			DrawMode = DrawMode.OwnerDrawFixed;
			if (bOfferUnknownColor)
			{
				Items.Add(s_unknownEntry);
			}
			foreach (KnownColor knownColor in Enum.GetValues(typeof(KnownColor)))
			{
				Color color = Color.FromKnownColor(knownColor);
				if (color.A == 255 && (bShowSystemColors || !color.IsSystemColor))
				{
					Items.Add(color);
				}
			}
			if (bAllowCustomColors)
			{
				Items.Add(s_customEntry);
			}
			ShowSelection();
		}

		/// <summary>Raised whenever the colour or the "unknown" state changes, also when set by code.</summary>
		public event EventHandler SelectedColorChanged;

		public Color Color
		{
			get { return _color; }
			set { SetColor(value, false); }
		}

		/// <summary>Name of the selected colour if it is a named one, else null; setting a name selects
		/// that colour, null changes nothing.</summary>
		public string SelectedNamedColor
		{
			get { return !_bUnknownSelected && _color.IsNamedColor ? _color.Name : null; }
			set
			{
				if (value != null)
				{
					SetColor(Color.FromName(value), false);
				}
			}
		}

		public bool IsUnknownColorSelected()
		{
			return _bUnknownSelected;
		}

		/// <summary>Selects the "unknown" entry; Color keeps the last colour.</summary>
		public void SelectUnknownColor()
		{
			SetColor(_color, true);
		}

		protected override void OnSelectedIndexChanged(EventArgs e)
		{
			base.OnSelectedIndexChanged(e);
			if (_bShowingSelection || SelectedIndex < 0)
			{
				return;
			}
			object item = SelectedItem;
			if (item == s_unknownEntry)
			{
				SetColor(_color, true);
			}
			else if (item == s_customEntry)
			{
				using (var dialog = new ColorDialog { Color = _color, FullOpen = true })
				{
					if (dialog.ShowDialog(this) == DialogResult.OK)
					{
						SetColor(dialog.Color, false);
					}
					else
					{
						ShowSelection();
					}
				}
			}
			else if (item is Color color)
			{
				SetColor(color, false);
			}
		}

		protected override void OnDrawItem(DrawItemEventArgs e)
		{
			e.DrawBackground();
			if (e.Index >= 0 && e.Index < Items.Count)
			{
				object item = Items[e.Index];
				var swatch = new Rectangle(e.Bounds.Left + 2, e.Bounds.Top + 2, 20, Math.Max(1, e.Bounds.Height - 5));
				string stText;
				if (item is Color color)
				{
					using (Brush brush = new SolidBrush(color))
					{
						e.Graphics.FillRectangle(brush, swatch);
					}
					stText = color.IsNamedColor ? color.Name : string.Format("#{0:X2}{1:X2}{2:X2}", color.R, color.G, color.B);
				}
				else if (item == s_unknownEntry)
				{
					using (Brush brush = new HatchBrush(HatchStyle.DiagonalCross, Color.Gray, Color.White))
					{
						e.Graphics.FillRectangle(brush, swatch);
					}
					stText = "?";
				}
				else
				{
					stText = "...";
				}
				if (item != s_customEntry)
				{
					e.Graphics.DrawRectangle(Pens.Gray, swatch);
				}
				var textBounds = Rectangle.FromLTRB(swatch.Right + 4, e.Bounds.Top, e.Bounds.Right, e.Bounds.Bottom);
				TextRenderer.DrawText(e.Graphics, stText, e.Font, textBounds, e.ForeColor,
					TextFormatFlags.VerticalCenter | TextFormatFlags.SingleLine | TextFormatFlags.EndEllipsis);
			}
			e.DrawFocusRectangle();
		}

		private void SetColor(Color color, bool bUnknown)
		{
			bool bChanged = bUnknown != _bUnknownSelected || color.ToArgb() != _color.ToArgb();
			_color = color;
			_bUnknownSelected = bUnknown;
			ShowSelection();
			if (bChanged)
			{
				SelectedColorChanged?.Invoke(this, EventArgs.Empty);
			}
		}

		/// <summary>Selects the list entry of the current state, adding an entry for an unlisted colour.</summary>
		private void ShowSelection()
		{
			int nIndex = _bUnknownSelected ? Items.IndexOf(s_unknownEntry) : -1;
			if (!_bUnknownSelected)
			{
				for (int i = 0; i < Items.Count && nIndex < 0; i++)
				{
					if (Items[i] is Color listed && listed.ToArgb() == _color.ToArgb())
					{
						nIndex = i;
					}
				}
				if (nIndex < 0)
				{
					nIndex = _bAllowCustomColors ? Items.Count - 1 : Items.Count;
					Items.Insert(nIndex, _color);
				}
			}
			_bShowingSelection = true;
			try
			{
				SelectedIndex = nIndex;
			}
			finally
			{
				_bShowingSelection = false;
			}
		}
	}

	/// <summary>Entry of an IconComboBox: text, icon and the value it stands for.</summary>
	public class IconComboBoxItem
	{
		public IconComboBoxItem(string stText, Icon icon, object value)
		{
			Text = stText;
			Icon = icon;
			Value = value;
		}

		internal string Text { get; }
		internal Icon Icon { get; }
		internal object Value { get; }

		public override string ToString()
		{
			return Text ?? string.Empty;
		}
	}

	/// <summary>Combo box that draws the icon of IconComboBoxItem entries before their text.</summary>
	public class IconComboBox : ComboBox
	{
		public IconComboBox()
		{
			DrawMode = DrawMode.OwnerDrawFixed;
		}

		protected override void OnDrawItem(DrawItemEventArgs e)
		{
			e.DrawBackground();
			if (e.Index >= 0 && e.Index < Items.Count)
			{
				object item = Items[e.Index];
				int nLeft = e.Bounds.Left + 2;
				Icon icon = (item as IconComboBoxItem)?.Icon;
				if (icon != null)
				{
					int nSize = Math.Min(16, e.Bounds.Height - 2);
					e.Graphics.DrawIcon(icon, new Rectangle(nLeft, e.Bounds.Top + (e.Bounds.Height - nSize) / 2, nSize, nSize));
					nLeft += nSize + 4;
				}
				var textBounds = Rectangle.FromLTRB(nLeft, e.Bounds.Top, e.Bounds.Right, e.Bounds.Bottom);
				TextRenderer.DrawText(e.Graphics, GetItemText(item), e.Font, textBounds, e.ForeColor,
					TextFormatFlags.VerticalCenter | TextFormatFlags.SingleLine | TextFormatFlags.EndEllipsis);
			}
			e.DrawFocusRectangle();
		}
	}
}
