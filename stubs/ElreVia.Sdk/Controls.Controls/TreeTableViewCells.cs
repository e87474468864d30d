// Stand-in for the host IDE's tree-table cell renderers and editors: not the real one. It holds only the members
// the Trace plug-in calls.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace PELTELOR.ElreVia.Controls.Controls
{
	/// <summary>Draws and measures the cells of one column.</summary>
	public interface ITreeTableViewRenderer
	{
		void DrawCell(TreeTableViewNode node, int nColumnIndex, Graphics g);
		Rectangle GetEditableArea(TreeTableViewNode node, int nColumnIndex, Graphics g);
		int GetPreferredWidth(TreeTableViewNode node, int nColumnIndex, Graphics g);
		string GetStringRepresentation(TreeTableViewNode node, int nColumnIndex);
	}

	/// <summary>Edits the cells of one column in place.</summary>
	public interface ITreeTableViewEditor
	{
		/// <summary>
		/// Creates the edit control for the cell; cImmediate is the typed character that started the
		/// edit, or '\0'. Setting bEditComplete ends the edit at once without showing the control.
		/// </summary>
		Control BeginEdit(TreeTableViewNode node, int nColumnIndex, char cImmediate, ref bool bEditComplete);
		/// <summary>The value to store in the cell, or null to store nothing.</summary>
		object AcceptEdit(TreeTableViewNode node, Control control);
		/// <summary>Whether one click on a selected cell starts editing.</summary>
		bool OneClickEdit(TreeTableViewNode node, int nColumnIndex);
	}

	/// <summary>Editor whose caret position can be read and restored.</summary>
	public interface ITreeTableViewEditor2 : ITreeTableViewEditor
	{
		void SetPositionOffset(long lPositionOffset, Control control);
		long GetPositionOffset(Control control);
	}

	/// <summary>Packs a selection start and length into one long value and back.</summary>
	public static class ControlPositionHelper
	{
		public static long CombinePosition(int iSelectionStart, int iSelectionLength)
		{
			return ((long)iSelectionStart << 32) | (uint)iSelectionLength;
		}

		public static void SplitPosition(long lPosition, out int iSelectionStart, out int iSelectionLength)
		{
			iSelectionStart = (int)(lPosition >> 32);
			iSelectionLength = (int)(lPosition & 0xFFFFFFFF);
		}
	}

	/// <summary>
	/// Draws the cell value as one line of text, in the view's font and the column's alignment.
	/// </summary>
	public class LabelTreeTableViewRenderer : ITreeTableViewRenderer
	{
		private static readonly LabelTreeTableViewRenderer s_normalString = new LabelTreeTableViewRenderer(false);
		private readonly bool _bTrimWithEllipsis;

		/// <param name="bTrimWithEllipsis">Text too long for the cell ends in "..." instead of being cut.</param>
		public LabelTreeTableViewRenderer(bool bTrimWithEllipsis)
		{
			_bTrimWithEllipsis = bTrimWithEllipsis;
		}

		/// <summary>Shared renderer for plain text cells.</summary>
		public static LabelTreeTableViewRenderer NormalString
		{
			get { return s_normalString; }
		}

		public virtual void DrawCell(TreeTableViewNode node, int nColumnIndex, Graphics g)
		{
			if (node == null)
			{
				throw new ArgumentNullException(nameof(node));
			}
			if (g == null)
			{
				throw new ArgumentNullException(nameof(g));
			}
			TreeTableView view = node.View;
			if (view == null)
			{
				throw new ArgumentException("The node is not associated with a view.");
			}

			Rectangle bounds = node.GetBounds(nColumnIndex, CellBoundsPortion.Text);
			using (Brush backBrush = GetBackColorBrush(node, nColumnIndex))
			{
				g.FillRectangle(backBrush, bounds);
			}
			string stText = ConvertToString(node.CellValues[nColumnIndex]);
			if (string.IsNullOrEmpty(stText))
			{
				return;
			}
			bounds.X += 2;
			bounds.Width -= 2;
			using (StringFormat format = GetStringFormat(view, nColumnIndex))
			using (Brush foreBrush = GetForeColorBrush(node, nColumnIndex))
			using (Font font = new Font(view.Font, GetFontStyle(node, nColumnIndex)))
			{
				g.DrawString(stText, font, foreBrush, bounds, format);
			}
		}

		public virtual Rectangle GetEditableArea(TreeTableViewNode node, int nColumnIndex, Graphics g)
		{
			if (node == null)
			{
				throw new ArgumentNullException(nameof(node));
			}
			return node.GetBounds(nColumnIndex, CellBoundsPortion.Text);
		}

		/// <summary>Text width plus the 2-pixel gaps on both sides.</summary>
		public virtual int GetPreferredWidth(TreeTableViewNode node, int nColumnIndex, Graphics g)
		{
			if (node == null)
			{
				throw new ArgumentNullException(nameof(node));
			}
			if (g == null)
			{
				throw new ArgumentNullException(nameof(g));
			}
			TreeTableView view = node.View;
			string stText = ConvertToString(node.CellValues[nColumnIndex]) ?? string.Empty;
			using (StringFormat format = GetStringFormat(view, nColumnIndex))
			using (Font font = new Font(view.Font, GetFontStyle(node, nColumnIndex)))
			{
				return (int)Math.Ceiling(g.MeasureString(stText, font, new PointF(0, 0), format).Width) + 4;
			}
		}

		public virtual string GetStringRepresentation(TreeTableViewNode node, int nColumnIndex)
		{
			if (node == null)
			{
				throw new ArgumentNullException(nameof(node));
			}
			return ConvertToString(node.CellValues[nColumnIndex]) ?? string.Empty;
		}

		protected virtual string ConvertToString(object value)
		{
			return value?.ToString();
		}

		protected virtual FontStyle GetFontStyle(TreeTableViewNode node, int nColumnIndex)
		{
			return node?.View?.Font.Style ?? FontStyle.Regular;
		}

		/// <summary>Returns a new brush, which the caller disposes.</summary>
		protected virtual Brush GetForeColorBrush(TreeTableViewNode node, int nColumnIndex)
		{
			TreeTableView view = node?.View;
			if (view == null)
			{
				return new SolidBrush(SystemColors.WindowText);
			}
			return new SolidBrush(view.IsHighlighted(node) ? SystemColors.HighlightText : view.ForeColor);
		}

		/// <summary>Returns a new brush, which the caller disposes.</summary>
		protected virtual Brush GetBackColorBrush(TreeTableViewNode node, int nColumnIndex)
		{
			TreeTableView view = node?.View;
			if (view == null)
			{
				return new SolidBrush(SystemColors.Window);
			}
			return new SolidBrush(view.IsHighlighted(node) ? SystemColors.Highlight : view.BackColor);
		}

		/// <summary>Single-line, vertically centred format in the alignment of the column.</summary>
		protected virtual StringFormat GetStringFormat(TreeTableView view, int nColumnIndex)
		{
			var format = new StringFormat(StringFormatFlags.NoWrap);
			format.LineAlignment = StringAlignment.Center;
			format.Trimming = _bTrimWithEllipsis ? StringTrimming.EllipsisCharacter : StringTrimming.Character;
			HorizontalAlignment alignment = view?.GetColumnAlignment(nColumnIndex) ?? HorizontalAlignment.Left;
			format.Alignment = alignment == HorizontalAlignment.Right
				? StringAlignment.Far
				: alignment == HorizontalAlignment.Center ? StringAlignment.Center : StringAlignment.Near;
			return format;
		}
	}

	/// <summary>Edits a cell as a single-line text box holding the cell's string representation.</summary>
	public class TextBoxTreeTableViewEditor : ITreeTableViewEditor
	{
		private static readonly TextBoxTreeTableViewEditor s_textBox = new TextBoxTreeTableViewEditor();

		private TextBoxTreeTableViewEditor()
		{
		}

		/// <summary>Shared editor instance.</summary>
		public static TextBoxTreeTableViewEditor TextBox
		{
			get { return s_textBox; }
		}

		public Control BeginEdit(TreeTableViewNode node, int nColumnIndex, char cImmediate, ref bool bEditComplete)
		{
			if (node == null)
			{
				throw new ArgumentNullException(nameof(node));
			}
			TreeTableView view = node.View;
			if (view == null)
			{
				throw new ArgumentException("The node is not associated with a view.");
			}
			var textBox = new EditTextBox();
			textBox.BorderStyle = BorderStyle.FixedSingle;
			textBox.Font = view.Font;
			textBox.Bounds = node.GetBounds(nColumnIndex, CellBoundsPortion.Text);
			if (cImmediate != '\0')
			{
				textBox.Text = cImmediate.ToString();
				textBox.SelectionStart = textBox.Text.Length;
			}
			else
			{
				textBox.Text = view.GetCellText(node, nColumnIndex);
				textBox.SelectAll();
			}
			return textBox;
		}

		public object AcceptEdit(TreeTableViewNode node, Control control)
		{
			return (control as System.Windows.Forms.TextBox)?.Text;
		}

		public bool OneClickEdit(TreeTableViewNode node, int nColumnIndex)
		{
			return false;
		}

		/// <summary>Keeps Enter and Escape for the view instead of the form's accept and cancel buttons.</summary>
		private sealed class EditTextBox : System.Windows.Forms.TextBox
		{
			protected override bool IsInputKey(Keys keyData)
			{
				Keys key = keyData & Keys.KeyCode;
				return key == Keys.Enter || key == Keys.Escape || base.IsInputKey(keyData);
			}
		}
	}
}
