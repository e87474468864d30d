/*
 * Single shared label renderer (its constructor is private, so only Instance exists) that takes
 * each cell's font style from the row's SignalNode for that column, and falls back to the base
 * style for any other model node.
 */
using PELTELOR.ElreVia.Controls.Controls;
using System.Drawing;

namespace PELTELOR.ElreVia.Trace.SignalPane
{
    internal class CursorValueTreeTableViewRenderer : LabelTreeTableViewRenderer
    {
        internal static CursorValueTreeTableViewRenderer Instance { get; } = new CursorValueTreeTableViewRenderer();

        private CursorValueTreeTableViewRenderer()
            : base(true)
        {
        }

        protected override FontStyle GetFontStyle(TreeTableViewNode node, int nColumnIndex)
        {
            if (node.View.GetModelNode(node) is SignalNode signalNode)
            {
                return signalNode.GetFontStyle(nColumnIndex);
            }
            else
            {
                return base.GetFontStyle(node, nColumnIndex);
            }
        }
    }
}
