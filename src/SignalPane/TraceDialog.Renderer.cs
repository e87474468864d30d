/*
 * Paints and measures the cells of a tree-table signal pane. DrawCell dispatches on the model
 * node. Diagram nodes get a checkbox and text. Other nodes hold either a TraceSignal, drawn as a
 * checkbox, a colour swatch and a left-truncated name, or an FCursorsDrawInfo, drawn as the first
 * value, then the second value and a delta separated by " | ". The bounds of the last painted
 * variable and diagram cells are kept in fields, and ReservedWidthForCheckbox and IsWithinCheckbox
 * read them. Sizes and hit tests therefore follow whatever was painted last. GetPreferredWidth
 * measures the same cursor pieces that DrawCursorValues draws.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Windows.Forms;
using System.Windows.Forms.VisualStyles;

using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.LanguageModelUtilities;
using PELTELOR.ElreVia.TraceObject;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.Trace.SignalPane
{
    public class VariableTTVRenderer : LabelTreeTableViewRenderer
    {
        /// <summary>
        /// The delegate is invoked on every display-name lookup, so changing its answer takes
        /// effect at the next paint without rebuilding the renderer.
        /// </summary>
        public VariableTTVRenderer(Fun0<bool> getHideInstancePaths)
            : base(false)
        {
            m_getHideInstancePaths = getHideInstancePaths;
        }

        /// <summary>
        /// Draws the node's cell value.
        /// </summary>
        public override void DrawCell(TreeTableViewNode node, int nModelColumnIndex, Graphics g)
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

            // A node whose model is a DiagramNode is a diagram row; any other row must carry a
            // TraceSignal or an FCursorsDrawInfo in this column.
            DiagramNode diagramNode = view.GetModelNode(node) as DiagramNode;
            if (diagramNode != null)
            {
                DrawDiagramNode(node, nModelColumnIndex, g, diagramNode);
            }
            else
            {
                // A missing parent diagram, or one without a Diag, leaves the owning diagram
                // counted as visible.
                DiagramNode diagramNodeOfVarNode = view.GetModelNode(node).Parent as DiagramNode;

                bool bOwningDiagramVisible = true;
                if (diagramNodeOfVarNode?.Diag != null)
                {
                    bOwningDiagramVisible = diagramNodeOfVarNode.Diag.Visible;
                }
                TraceSignal traceSignal = node.CellValues[nModelColumnIndex] as TraceSignal;
                FCursorsDrawInfo cursorsDrawInfo = node.CellValues[nModelColumnIndex] as FCursorsDrawInfo;
                // The cell value must be one of the two types, and anything else throws
                // ArgumentException.
                if (traceSignal == null && cursorsDrawInfo == null)
                {
                    throw new ArgumentException("No node data");
                }

                Rectangle bounds = node.GetBounds(nModelColumnIndex, CellBoundsPortion.Text);
                if (traceSignal != null)
                {
                    DrawVariables(node, nModelColumnIndex, g, view, traceSignal, bounds, bOwningDiagramVisible, diagramNodeOfVarNode?.Diag?.Diagram);
                }
                else
                {
                    DrawCursorValues(node, nModelColumnIndex, g, view, cursorsDrawInfo, bounds);
                }
            }

        }

        /// <summary>
        /// Draws from left to right, advancing bounds.X and shrinking Width by each piece's
        /// measured width, truncated to int. A selected cursor's value is drawn bold.
        /// </summary>
        private void DrawCursorValues(TreeTableViewNode node, int nColumnIndex, Graphics g, TreeTableView view, FCursorsDrawInfo cursorsDrawInfo, Rectangle bounds)
        {
            StringFormat stringFormat = this.GetStringFormat(view, nColumnIndex);
            bounds.X += 2;
            bounds.Width -= 2;

            if (cursorsDrawInfo.FirstCursor != null)
            {
                string value = cursorsDrawInfo.FirstCursor.Value;
                using (Font font = new Font(view.Font, (cursorsDrawInfo.FirstCursor.Selected) ? FontStyle.Bold : FontStyle.Regular))
                {
                    SizeF size = g.MeasureString(value, font, bounds.Width, stringFormat);
                    using (Brush foreColorBrush = this.GetForeColorBrush(node, nColumnIndex))
                    {
                        g.DrawString(value, font, foreColorBrush, bounds, stringFormat);
                    }
                    bounds.X += (int)size.Width;
                    bounds.Width -= (int)size.Width;
                }
            }

            if (cursorsDrawInfo.SecondCursor != null)
            {
                String separator = " | ";
                // The separator is measured once and the width is reused for both separators drawn
                // below.
                int separatorWidth = 0;
                using (Font font = new Font(view.Font, GetFontStyle(node, nColumnIndex)))
                {
                    SizeF size = g.MeasureString(separator, font, bounds.Width, stringFormat);
                    separatorWidth = (int)(size.Width);
                }

                //print separator
                using (Font font = new Font(view.Font, GetFontStyle(node, nColumnIndex)))
                {
                    using (Brush foreColorBrush = this.GetForeColorBrush(node, nColumnIndex))
                    {
                        g.DrawString(separator, font, foreColorBrush, bounds, stringFormat);
                        bounds.X += separatorWidth;
                        bounds.Width -= separatorWidth;
                    }
                }

                //print second cursor value
                String text = cursorsDrawInfo.SecondCursor.Value;
                using (Font font = new Font(view.Font, (cursorsDrawInfo.SecondCursor.Selected) ? FontStyle.Bold : FontStyle.Regular))
                {
                    SizeF size = g.MeasureString(text, font, bounds.Width, stringFormat);
                    using (Brush foreColorBrush = this.GetForeColorBrush(node, nColumnIndex))
                    {
                        g.DrawString(text, font, foreColorBrush, bounds, stringFormat);
                    }
                    bounds.X += (int)size.Width;
                    bounds.Width -= (int)size.Width;
                }

                //print separator and diff
                using (Font font = new Font(view.Font, GetFontStyle(node, nColumnIndex)))
                {
                    using (Brush foreColorBrush = this.GetForeColorBrush(node, nColumnIndex))
                    {
                        g.DrawString(separator, font, foreColorBrush, bounds, stringFormat);
                        bounds.X += separatorWidth;
                        bounds.Width -= separatorWidth;
                        // The diff is prefixed with Δ and uses the node's font style, never the
                        // bold used for a selected cursor.
                        g.DrawString("Δ" + cursorsDrawInfo.DiffString, font, foreColorBrush, bounds, stringFormat);
                    }
                }
            }
        }

        /// <summary>
        /// Stores the bounds before any shift, so afterwards ReservedWidthForCheckbox equals this
        /// cell's height. The non-short-circuit &amp; evaluates both visibility checks, and the box
        /// is checked only when both are true.
        /// </summary>
        private void DrawVariables(TreeTableViewNode node, int nColumnIndex, Graphics g, TreeTableView view, TraceSignal ts, Rectangle bounds, bool bOwningDiagramVisible, ITraceDiagram diagram)
        {
            _lastRenderedBoundsVariable = bounds;
            int rectHeight = 16;
            int rectWidth = 6;
            CheckBoxState checkBoxState = (ts.IsVisible(diagram) & bOwningDiagramVisible) ? CheckBoxState.CheckedNormal : CheckBoxState.UncheckedNormal;
            DrawCheckbox(g, checkBoxState, bounds);
            // The helper returns the bounds unchanged, so the text offset comes from the next
            // statement.
            bounds = DrawRectangleWithGraphColorBackground(g, ts, bounds, bOwningDiagramVisible, diagram, rectHeight, rectWidth);

            // The text starts after the 16-pixel swatch slot, the checkbox reserve and 2 pixels.
            // With a 20-pixel-high cell at X 100, the reserve is 20, so the text starts at X 138
            // and the width shrinks by 36.
            bounds = new Rectangle(bounds.X + rectHeight + ReservedWidthForCheckbox + 2, bounds.Y, bounds.Width - rectHeight - ReservedWidthForCheckbox, bounds.Height);

            string stText = "  " + GetDisplayName(ts);

            StringFormat format = GetStringFormat(view, nColumnIndex);
            // Trimming is turned off because TruncateTextFromLeft already shortens the name from
            // the left, which keeps the end of the name visible.
            format.Trimming = StringTrimming.None;
            using (Font font = new Font(view.Font, GetFontStyle(node, nColumnIndex)))
            {
                stText = TruncateTextFromLeft(g, stText, bounds, format, font);
            }

            // Only the text area is filled, so the checkbox and swatch drawn before are not
            // painted over.
            using (Brush backColorBrush = GetBackColorBrush(node, nColumnIndex))
            {
                g.FillRectangle(backColorBrush, bounds);
            }

            using (Brush foreColorBrush = GetForeColorBrush(node, nColumnIndex))
            {
                using (Font font = new Font(view.Font, GetFontStyle(node, nColumnIndex)))
                {
                    g.DrawString(stText, font, foreColorBrush, bounds, format);
                }
            }
        }

        /// <summary>
        /// Called with nWidth 16 and nHeight 6. The swatch starts 4 pixels past the checkbox
        /// reserve, is at most 16 wide, is clipped to the remaining width and is centred
        /// vertically. It is filled white when the signal or its diagram is hidden. If no width
        /// remains, nothing is drawn.
        /// </summary>
        private Rectangle DrawRectangleWithGraphColorBackground(Graphics g, TraceSignal ts, Rectangle bounds, bool bOwningDiagramVisible, ITraceDiagram diagram, int nWidth, int nHeight)
        {
            int left = 4 + ReservedWidthForCheckbox;
            int restWidth = bounds.Width - left;
            if (restWidth <= 0)
            {
                return bounds;
            }

            // color Rect.
            using (Brush kleksiBrush = new SolidBrush(Color.FromArgb(ts.nGraphColor)))
            {
                // For a cell at top 50 with height 20, the swatch top is 50 + 10 - 3 = 57.
                Rectangle colorRect = new Rectangle(bounds.Left + left, bounds.Top + bounds.Height / 2 - nHeight / 2, Math.Min(nWidth, restWidth), nHeight);

                Brush br = (ts.IsVisible(diagram) & bOwningDiagramVisible) ? kleksiBrush : Brushes.White;
                g.FillRectangle(br, colorRect);
                g.DrawRectangle(Pens.Gray, colorRect);
            }
            return bounds;
        }

        /// <summary>
        /// If the text is too wide, this removes 1, 2, and so on leading characters behind a "  …"
        /// prefix until the result fits or cutPos reaches Length-1. Each try calls MeasureString
        /// again, so long names that overflow cost one measurement per removed character.
        /// </summary>
        private string TruncateTextFromLeft(Graphics g, string stText, Rectangle bounds, StringFormat format, Font font)
        {
            if (bounds.Width < GetStringWidth(g, stText, font, format))
            {
                int cutPos = 1;
                string outText = TruncateTextFromLeft(stText, cutPos);
                while ((bounds.Width < GetStringWidth(g, outText, font, format)) && (cutPos < stText.Length - 1))
                {
                    cutPos++;
                    outText = TruncateTextFromLeft(stText, cutPos);
                }
                return outText;
            }
            return stText;
        }

        private string TruncateTextFromLeft(string stText, int iPosToTruncate)
        {
            // Since names arrive with two leading spaces, cut position 1 drops one of them and
            // position 2 drops both.
            return "  …" + stText.Substring(iPosToTruncate);
        }

        private int GetStringWidth(Graphics g, string stText, Font font, StringFormat format)
        {
            // Measured with a fixed layout width of 1000 and rounded to whole pixels.
            return Convert.ToInt32(Math.Round(g.MeasureString(stText, font, 1000, format).Width));
        }

        /// <summary>
        /// The vertical centring offset is also used as the horizontal inset, and a glyph taller
        /// than the cell gets offset 0. The clip is narrowed to the cell so the glyph cannot spill,
        /// then the previous clip is restored.
        /// </summary>
        private void DrawCheckbox(Graphics g, CheckBoxState state, Rectangle bounds)
        {
            Size checkboxGlyphSize = CheckBoxRenderer.GetGlyphSize(g, state);
            int nYoffset = (checkboxGlyphSize.Height <= bounds.Height) ? (bounds.Height - checkboxGlyphSize.Height) / 2 : 0;
            Point nodesdrawPoint = new Point(bounds.Left + nYoffset, bounds.Top + nYoffset);

            Region oldClip = g.Clip;
            g.IntersectClip(bounds);
            CheckBoxRenderer.DrawCheckBox(g, nodesdrawPoint, state);
            g.SetClip(oldClip, System.Drawing.Drawing2D.CombineMode.Replace);
        }

        private void DrawDiagramNode(TreeTableViewNode node, int nModelColumnIndex, Graphics g, DiagramNode diagramNode)
        {
            TreeTableView view = node.View;

            // A null text means the value is neither a signal nor a string, and then nothing is
            // drawn, not even the checkbox.
            string text = ConvertToString(node.CellValues[nModelColumnIndex]);
            if (text == null)
            {
                return;
            }

            StringFormat stringFormat = GetStringFormat(view, nModelColumnIndex);
            Rectangle bounds = node.GetBounds(nModelColumnIndex, CellBoundsPortion.Text);
            bounds.X += 2;
            bounds.Width -= 2;
            // Stored after the 2-pixel margin but before the checkbox shift, so IsWithinCheckbox
            // measures from the checkbox's left edge.
            _lastRenderedBoundsDiagram = bounds;

            DrawCheckbox(g, diagramNode.CheckBoxState, bounds);
            bounds.X += ReservedWidthForCheckbox;
            bounds.Width -= ReservedWidthForCheckbox;

            using (Brush backColorBrush = GetBackColorBrush(node, nModelColumnIndex))
            {
                g.FillRectangle(backColorBrush, bounds);
            }

            using (Brush foreColorBrush = GetForeColorBrush(node, nModelColumnIndex))
            {
                using (Font font = new Font(view.Font, GetFontStyle(node, nModelColumnIndex)))
                {
                    // TextRenderer needs a colour rather than a brush, so only a solid brush takes
                    // the ellipsis path; other brushes fall back to Graphics.DrawString.
                    var foreSolidBrush = foreColorBrush as SolidBrush;
                    if (foreSolidBrush != null)
                    {
                        var textFormatFlags = TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix | TextFormatFlags.SingleLine | TextFormatFlags.VerticalCenter;
                        TextRenderer.DrawText(g, text, font, bounds, foreSolidBrush.Color,
                            Color.Transparent, textFormatFlags);
                    }
                    else
                    {
                        g.DrawString(text, font, foreColorBrush, bounds, stringFormat);
                    }
                }
            }
        }

        private bool IsDiagramHidden(DiagramNode diagramNode)
        {
            return !diagramNode.IsDiagramVisible();
        }

        private bool IsDiagramEmpty(DiagramNode diagramNode)
        {
            return diagramNode.IsDiagramEmpty();
        }

        /// <summary>
        /// Gives italic when the node's own diagram is hidden or empty, or when its parent diagram
        /// is hidden; otherwise it uses the base style.
        /// </summary>
        protected override FontStyle GetFontStyle(TreeTableViewNode node, int nColumnIndex)
        {
            TreeTableView view = node?.View;
            DiagramNode diagramNode = view?.GetModelNode(node) as DiagramNode;
            // diagramNode and diag can be null here; IsDiagramHidden and IsDiagramEmpty then count
            // the diagram as visible and not empty.
            if (IsDiagramHidden(diagramNode) || IsDiagramEmpty(diagramNode))
            {
                return FontStyle.Italic;
            }
            // For a variable row this is the diagram that owns it, so variables of a hidden
            // diagram are shown in italic.
            var diag = view?.GetModelNode(node).Parent as DiagramNode;
            if (IsDiagramHidden(diag))
            {
                return FontStyle.Italic;
            }
            return base.GetFontStyle(node, nColumnIndex);
        }

        /// <summary>
        /// Cursor cells are measured piece by piece. Other cells add 15 pixels for the graph swatch
        /// and the current checkbox reserve to the base width.
        /// </summary>
        public override int GetPreferredWidth(TreeTableViewNode node, int nColumnIndex, Graphics g)
        {
            FCursorsDrawInfo cursorsDrawInfo = node.CellValues[nColumnIndex] as FCursorsDrawInfo;
            if (cursorsDrawInfo != null)
            {
                return MeasureCursorValueStringWidth(node, nColumnIndex, g, node.View, cursorsDrawInfo);
            }

            return base.GetPreferredWidth(node, nColumnIndex, g) + 15 + ReservedWidthForCheckbox; /* height of show graph rect. */
        }

        /// <summary>
        /// Measures with unlimited layout width. It sums the first value, two separator widths, the
        /// second value and the string " | Δ" plus the diff, with each width truncated to int.
        /// Cells with only a first cursor count just that value.
        /// </summary>
        private int MeasureCursorValueStringWidth(TreeTableViewNode node, int nColumnIndex, Graphics g, TreeTableView view, FCursorsDrawInfo cursorsDrawInfo)
        {
            int stringWidth = 0;
            StringFormat stringFormat = this.GetStringFormat(view, nColumnIndex);
            if (cursorsDrawInfo.FirstCursor != null)
            {
                string value = cursorsDrawInfo.FirstCursor.Value;
                using (Font font = new Font(view.Font, (cursorsDrawInfo.FirstCursor.Selected) ? FontStyle.Bold : FontStyle.Regular))
                {
                    SizeF size = g.MeasureString(value, font, int.MaxValue, stringFormat);
                    stringWidth += (int)size.Width;
                }
            }
            if (cursorsDrawInfo.SecondCursor != null)
            {
                using (Font font = new Font(view.Font, GetFontStyle(node, nColumnIndex)))
                {
                    SizeF size = g.MeasureString(" | ", font, int.MaxValue, stringFormat);
                    stringWidth += 2 * (int)size.Width;

                }
                String text = cursorsDrawInfo.SecondCursor.Value;
                using (Font font = new Font(view.Font, (cursorsDrawInfo.SecondCursor.Selected) ? FontStyle.Bold : FontStyle.Regular))
                {
                    SizeF size = g.MeasureString(text, font, int.MaxValue, stringFormat);
                    stringWidth += (int)size.Width;
                }

                using (Font font = new Font(view.Font, GetFontStyle(node, nColumnIndex)))
                {
                    using (Brush foreColorBrush = this.GetForeColorBrush(node, nColumnIndex))
                    {
                        SizeF size = g.MeasureString(" | Δ" + cursorsDrawInfo.DiffString, font, int.MaxValue, stringFormat);
                        stringWidth += (int)size.Width;
                    }
                }

            }
            return stringWidth;
        }

        /// <summary>
        /// Signals map to their display name and strings pass through; any other value gives null,
        /// which GetStringRepresentation turns into an empty string.
        /// </summary>
        protected override string ConvertToString(object value)
        {
            TraceSignal traceSignal = value as TraceSignal;
            if (traceSignal != null)
            {
                return GetDisplayName(traceSignal);
            }

            string text = value as string;
            if (text != null)
            {
                return text;
            }

            return null;
        }

        /// <summary>
        /// The editable area skips the same 2-pixel margin and checkbox reserve that
        /// DrawDiagramNode uses for its text.
        /// </summary>
        public override Rectangle GetEditableArea(TreeTableViewNode node, int nModelColumnIndex, Graphics g)
        {
            if (node == null)
            {
                throw new ArgumentNullException(nameof(node));
            }

            // Get the full bounds for the cell.
            Rectangle nodeBounds = node.GetBounds(nModelColumnIndex, CellBoundsPortion.Text);

            nodeBounds.X += 2 + ReservedWidthForCheckbox;
            nodeBounds.Width -= 2 + ReservedWidthForCheckbox;
            return nodeBounds;
        }

        public override string GetStringRepresentation(TreeTableViewNode node, int nModelColumnIndex)
        {
            return ConvertToString(node.CellValues[nModelColumnIndex]) ?? "";
        }

        private string GetDisplayName(TraceSignal ts)
        {
            bool hideInstancePaths = m_getHideInstancePaths.Invoke();
            return PH.DisplayName(ts, hideInstancePaths);
        }

        /// <summary>
        /// Written on every paint and read by ReservedWidthForCheckbox and IsWithinCheckbox, so
        /// they always describe the most recently drawn cell of each kind.
        /// </summary>
        Rectangle _lastRenderedBoundsVariable;
        Rectangle _lastRenderedBoundsDiagram;

        /// <summary>
        /// Before any variable cell is painted, the height is 0 and the fixed 19 applies. After
        /// that, the reserve is the last variable cell's height, so a 22-pixel row reserves 22.
        /// </summary>
        private int ReservedWidthForCheckbox
        {
            get
            {
                if (_lastRenderedBoundsVariable.Height == 0)
                {
                    // we assume a DPI of 96
                    return 16 + 3; // largest size of the checkbox
                }
                return _lastRenderedBoundsVariable.Height;
            }
        }

        /// <summary>
        /// Uses a fixed 18-pixel zone, exclusive at both ends, starting at the X of the last drawn
        /// bounds of that kind. Y is not checked, and the signal test wins when both flags are set.
        /// </summary>
        internal bool IsWithinCheckbox(MouseEventArgs e, bool bIsSignalNode, bool bIsDiagramNode)
        {
            if (bIsSignalNode)
            {
                return _lastRenderedBoundsVariable.X < e.X && e.X < _lastRenderedBoundsVariable.X + 18;
            }

            if (bIsDiagramNode)
            {
                return _lastRenderedBoundsDiagram.X < e.X && e.X < _lastRenderedBoundsDiagram.X + 18;
            }
            return false;
        }

        /// <summary>
        /// Supplies the hide-instance-paths setting that is passed to PH.DisplayName.
        /// </summary>
        readonly Fun0<bool> m_getHideInstancePaths;
    }
}
