using System.Windows.Forms;

namespace PELTELOR.ElreVia.Trace
{
    /// <summary>
    /// Editing in the signal pane: cut, copy, paste and delete of signals and diagrams, and the
    /// variable name as Y axis label, from the pane's context menu or by the usual keys (Ctrl+X,
    /// Ctrl+C, Ctrl+V, Del); Ctrl+A (select all) and F2 (rename) the pane handles itself.
    /// </summary>
    public partial class TraceEditor
    {
        const string MENU_ITEM_Y_AXIS_LABEL = "MenuItemUseVariableNameAsYAxisLabel";

        void InitSignalPaneEditing()
        {
            m_pane.ViewControl.KeyDown += OnSignalPaneKeyDown;
            m_pane.ViewControl.MouseUp += OnSignalPaneMouseUp;
        }

        internal bool CanCutSignal => !IsOnline() && m_pane.CanCut;

        internal bool CanCopySignal => m_pane.CanCopy;

        internal bool CanPasteSignal => !IsOnline() && m_pane.CanPaste;

        internal bool CanDeleteSignal => !IsOnline() && m_pane.CanDelete;

        internal bool CanUseVariableNameAsYAxisLabel => !IsOnline() && m_pane.AtLeastOneVariableSelected;

        /// <summary>The selected signal, or the selected diagram with its signals, to the clipboard.</summary>
        internal void CopySignal()
        {
            if (CanCopySignal)
                m_pane.Copy();
        }

        internal void CutSignal()
        {
            if (!CanCutSignal)
                return;
            m_pane.Copy();
            DeleteSignal();
        }

        /// <summary>Inserts the signal or diagram of the clipboard after the selected node.</summary>
        internal void PasteSignal()
        {
            if (CanPasteSignal)
                m_pane.Paste();
        }

        /// <summary>Removes the selected signal from its diagram (and from the trace if no other diagram shows it).</summary>
        internal void DeleteSignal()
        {
            if (CanDeleteSignal)
                m_signalPaneHandler.OnSignalPaneDeleteVariableRequested();
        }

        /// <summary>The name of each selected variable becomes the Y axis description of its diagram.</summary>
        internal void UseVariableNameAsYAxisLabel()
        {
            if (!CanUseVariableNameAsYAxisLabel)
                return;
            m_pane.UseVariableNameAsYAxisLabel();
            RefillSignalPaneAndModifyObject();
        }

        void OnSignalPaneKeyDown(object sender, KeyEventArgs e)
        {
            switch (e.KeyData)
            {
                case Keys.Control | Keys.X:
                    CutSignal();
                    break;
                case Keys.Control | Keys.C:
                    CopySignal();
                    break;
                case Keys.Control | Keys.V:
                    PasteSignal();
                    break;
                case Keys.Delete:
                    DeleteSignal();
                    break;
                default:
                    return;
            }
            e.Handled = true;
        }

        void OnSignalPaneMouseUp(object sender, MouseEventArgs e)
        {
            if (e.Button != MouseButtons.Right)
                return;
            var menu = new ContextMenuStrip();
            AddMenuItem(menu, Strings.MenuItemCut, CanCutSignal, CutSignal);
            AddMenuItem(menu, Strings.MenuItemCopy, CanCopySignal, CopySignal);
            AddMenuItem(menu, Strings.MenuItemPaste, CanPasteSignal, PasteSignal);
            AddMenuItem(menu, Strings.MenuItemDelete, CanDeleteSignal, DeleteSignal);
            menu.Items.Add(new ToolStripSeparator());
            AddMenuItem(menu, Strings.ResourceManager.GetString(MENU_ITEM_Y_AXIS_LABEL), CanUseVariableNameAsYAxisLabel, UseVariableNameAsYAxisLabel);
            menu.Closed += (s, args) => BeginInvoke((MethodInvoker)menu.Dispose);
            menu.Show(m_pane.ViewControl, e.Location);
        }

        static void AddMenuItem(ContextMenuStrip menu, string stText, bool bEnabled, MethodInvoker action)
        {
            var item = new ToolStripMenuItem(stText) { Enabled = bEnabled };
            item.Click += (sender, e) => action();
            menu.Items.Add(item);
        }
    }
}
