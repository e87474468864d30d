/*
 * TraceTreeData holds the content of one tree-table cell: text, plus an optional color swatch with
 * visible and enabled flags. The renderer reads this object from each cell to draw the swatch,
 * background and text, greys out disabled entries, and supplies the text for string conversion;
 * one shared instance is exposed through Renderer.
 */
using System;

using System.Drawing;
using System.Windows.Forms;

using PELTELOR.ElreVia.Controls.Controls;

namespace PELTELOR.ElreVia.Trace.Configuration
{
    public class TraceTreeData
    {
        private readonly bool _bColor;
        private readonly Color _color = Color.Black;
        private readonly string _stText = String.Empty;

        private bool _bVisible = true;
        private readonly bool _bEnabled = true;

        /// <summary>
        /// The only constructor that turns the color swatch on.
        /// </summary>
        public TraceTreeData(Color color, string stText, bool bVisible, bool bEnabled)
        {
            _bColor = true;
            _color = color;
            _stText = stText;
            _bVisible = bVisible;
            _bEnabled = bEnabled;
        }

        /// <summary>
        /// Text-only cell with no swatch; it stays visible and enabled, with the default black
        /// color.
        /// </summary>
        public TraceTreeData(string stText)
        {
            _stText = stText;
        }

        public bool ShowColor
        {
            get
            {
                return _bColor;
            }
        }

        public Color GetColor()
        {
            return _color;
        }

        public string Text
        {
            get
            {
                return _stText;
            }
        }        

        /// <summary>
        /// The only mutable state; while false the swatch is drawn white instead of in its color.
        /// </summary>
        public bool Visible
        {

            get
            {
                return _bVisible;
            }

            set
            {
                _bVisible = value;
            }
        }

        internal bool Enabled
        {
            get
            {
                return _bEnabled;
            }
        }
    }

    internal sealed class TraceTreeTableViewRenderer : LabelTreeTableViewRenderer
    {
        public TraceTreeTableViewRenderer()
            : base(false)
        {
            // nothing to do
        }

        /// <summary>
        /// The editable area is the whole interior of the cell.
        /// </summary>
        public override System.Drawing.Rectangle GetEditableArea(TreeTableViewNode node, int nColumnIndex, Graphics g)
        {
            if (node == null)
            {
                throw new ArgumentNullException("node");
            }

            return node.GetBounds(nColumnIndex, CellBoundsPortion.Interior);
        }

        /// <summary>
        /// Throws for a null node or graphics, a node without a view, or a cell whose value is not
        /// TraceTreeData.
        /// </summary>
        public override void DrawCell(TreeTableViewNode node, int nColumnIndex, Graphics g)
        {
            if (node == null)
            {
                throw new ArgumentNullException("node");
            }

            if (g == null)
            {
                throw new ArgumentNullException("g");
            }

            TreeTableView treeTableView = node.View;

            if (treeTableView == null)
            {
                throw new ArgumentException("The node is not associated with a view.");
            }

            TraceTreeData treeData = node.CellValues[nColumnIndex] as TraceTreeData;

            if (treeData == null)
            {
                throw new ArgumentException("No node data");
            }

            Rectangle bounds = node.GetBounds(nColumnIndex, CellBoundsPortion.Interior);

            //
            // Draw the variable color
            //
            if (treeData.ShowColor)
            {
                // A swatch is 16 by 6 pixels, 4 pixels in from the left and centred vertically,
                // e.g. in a cell with top 0 and height 20 it starts at y = 0 + 10 - 3 = 7.
                const int width = 16;
                const int height = 6;

                // A disabled entry is filled white instead of its color; the gray border is drawn
                // in every case.
                using (Brush colorBrush = new SolidBrush(treeData.Enabled? treeData.GetColor() : Color.White))
                {
                    using (Pen penBorder = new Pen(Color.Gray))
                    {
                        Rectangle bou = new Rectangle(bounds.Left + 4, bounds.Top + bounds.Height / 2 - height / 2, width, height);
                        if (treeData.Visible)
                            g.FillRectangle(colorBrush, bou);
                        else
                            g.FillRectangle(s_brushInvisible, bou);
                        g.DrawRectangle(penBorder, bou);
                    }
                }
                // Shifts the text area right past the swatch.
                bounds.Offset(width, 0);
            }

            string stText = treeData.Text;

            if (stText != null)
            {
                StringFormat sf = GetStringFormat(treeTableView, nColumnIndex);
                bounds.X += 10;
                bounds.Width -= 2;

                // The background is filled after the swatch, over the shifted text area only, so
                // it does not cover the swatch.
                using (Brush backBrush = GetBackColorBrush(node, nColumnIndex))
                {
                    g.FillRectangle(backBrush, bounds);
                }

                using (Brush foreBrush = GetForeColorBrush(node, nColumnIndex))
                {
                    using (Font font = new Font(treeTableView.Font, GetFontStyle(node, nColumnIndex)))
                    {
                        g.DrawString(stText, font, foreBrush, bounds, sf);
                    }
                }
            }
        }

        /// <summary>
        /// Gets the Brush to use to draw the foreground of cell at nColumnIndex in node node.
        /// </summary>
        protected override System.Drawing.Brush GetForeColorBrush(TreeTableViewNode node, int nColumnIndex)
        {
            // Disabled entries are drawn in light gray; the brush returned is disposed by
            // DrawCell.
            if((node.CellValues[nColumnIndex] as TraceTreeData).Enabled)
            {
                return base.GetForeColorBrush(node, nColumnIndex);
            }
            else
            {
                return new SolidBrush(Color.LightGray);            
            }
        }

        public override int GetPreferredWidth(TreeTableViewNode node, int nColumnIndex, Graphics g)
        {
            // Adds 15 pixels to the base width.
            return base.GetPreferredWidth(node, nColumnIndex, g) + 15;
        }

        /// <summary>
        /// A null value converts to null; any other value that is not TraceTreeData throws.
        /// </summary>
        protected override string ConvertToString(object value)
        {
            if (value != null)
            {
                TraceTreeData treeData = value as TraceTreeData;
                if (treeData == null)
                {
                    throw new ArgumentException("No node data");
                }
                return treeData.Text;
            }
            else
            {
                return null;
            }
        }

        public static ITreeTableViewRenderer Renderer
        {
            get
            {
                return s_renderer;
            }
        }

        /// <summary>
        /// Unlike ConvertToString, a cell that is not TraceTreeData gives an empty string instead
        /// of throwing.
        /// </summary>
        public override string  GetStringRepresentation(TreeTableViewNode node, int nColumnIndex)
        {
            string stValue = String.Empty;

            TraceTreeData treeData = node.CellValues[nColumnIndex] as TraceTreeData;
            if (treeData != null)
            {
                stValue = treeData.Text;
            }
                
            return (stValue);
        }


        private static readonly ITreeTableViewRenderer s_renderer = new TraceTreeTableViewRenderer();

        private static readonly Brush s_brushInvisible = new SolidBrush(Color.White);


    }
}
