/*
 * Draws tree table cells whose values are TraceTreeData: an optional colour swatch followed by
 * text in the view font. A single shared instance is exposed through Renderer, which
 * RecordSetModel registers for its name column.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using PELTELOR.ElreVia.Controls.Controls;

namespace PELTELOR.ElreVia.Trace.Obsolete.TableModel
{
	public class TraceTreeTableViewRenderer : LabelTreeTableViewRenderer
	{
		private static readonly ITreeTableViewRenderer s_renderer = new TraceTreeTableViewRenderer();

		public TraceTreeTableViewRenderer() : base(false)
		{
		}

		public static ITreeTableViewRenderer Renderer => s_renderer;

		public override void DrawCell(TreeTableViewNode node, int nColumnIndex, Graphics g)
		{
			if (node == null)
			{
				throw new ArgumentNullException(nameof(node));
			}
			if (g == null)
			{
				throw new ArgumentNullException(nameof(g));
			}

			var view = node.View;
			if (view == null) {
				throw new ArgumentException(@"The node is not associated with a view.");
			}

			// A cell value that is not TraceTreeData throws, as does a node without a view.
			var data = node.CellValues[nColumnIndex] as TraceTreeData;
			if (data == null)
			{
				throw new ArgumentException(@"No node data");
			}
			var bounds = node.GetBounds(nColumnIndex, CellBoundsPortion.Content);

			if (data.ShowColor)
			{
				var cxColorWidth = 16;
				var cyColorHeight = 6;
				var recordColorColorBorderPen = Pens.Gray;
				using (Brush colorBrush = new SolidBrush(data.GetColor()))
				{
					// The 16 by 6 swatch sits 4 pixels from the left and is vertically centred:
					// for a cell at top 10 with height 20, it spans y 17 to 23.
					Rectangle recordColorRect = new(bounds.Left + 4, bounds.Top + bounds.Height / 2 - cyColorHeight / 2, cxColorWidth, cyColorHeight);
					g.FillRectangle(colorBrush, recordColorRect);
					g.DrawRectangle(recordColorColorBorderPen, recordColorRect);
				}
				// Shifts the text area right by the swatch width while its width stays unchanged.
				bounds.Offset(cxColorWidth, 0);
			}

			String textWithoutColor = data.Text;
			if (textWithoutColor != null)
			{
				var format = GetStringFormat(view, nColumnIndex);

				// A 2 pixel indent, with the width reduced to match, keeps the text and its
				// background fill off the left edge.
				bounds.X += 2;
				bounds.Width -= 2;

				using (Brush dumpBrush = GetBackColorBrush(node, nColumnIndex))
				{
					g.FillRectangle(dumpBrush, bounds);
				}
				using (Brush foreBrush = GetForeColorBrush(node, nColumnIndex))
				{
					using (Font font = new Font(view.Font, GetFontStyle(node, nColumnIndex)))
					{
						g.DrawString(textWithoutColor, font, foreBrush, bounds, format);
					}
				}
				
			}
		}
		public override int GetPreferredWidth(TreeTableViewNode node, int nColumnIndex, Graphics g)
		{
			// Adds a fixed 15 pixels to the width the base class computes.
			return base.GetPreferredWidth(node, nColumnIndex, g) + 15;
		}

		protected override string ConvertToString(object value)
		{
			// Null converts to null; any other value that is not TraceTreeData throws.
			if (value == null)
				return default;

			if (!(value is TraceTreeData info))
			{
				throw new ArgumentException("No node data");
			}
			return info.Text;
		}
		public override Rectangle GetEditableArea(TreeTableViewNode node, int nColumnIndex, Graphics g)
		{
			if (node == null)
			{
				throw new ArgumentNullException(nameof(node));
			}
			return node.GetBounds(nColumnIndex, CellBoundsPortion.Content);
		}

		public override string GetStringRepresentation(TreeTableViewNode node, int nColumnIndex)
		{
			string result = string.Empty;

			// Returns an empty string for cells without TraceTreeData, whereas DrawCell throws for
			// them.
			var treeTableData = node.CellValues[nColumnIndex] as TraceTreeData;
			if (treeTableData != null)
			{
				result = treeTableData.Text;
			}

			return result;
		}
	}
}
