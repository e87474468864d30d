/*
 * Adapts SingleLineIECTextEditorControl to cell editing in the tree table. BeginEdit turns the
 * cell value into text and creates a control over the cell. It initializes the control with this
 * editor's project handle, application guid and category arrays, then sets its text and selection.
 * AcceptEdit reads the text back. SetPositionOffset and GetPositionOffset save and restore the
 * selection as one packed long through ControlPositionHelper.
 */
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.InputAssistant;
using System;
using System.Windows.Forms;
using System.Drawing;

namespace PELTELOR.ElreVia.Trace.SignalPane
{
    /// <summary>
    /// ITreeTableViewEditor for using SingleLineIECTextEditorControl
    /// </summary>
    internal class SingleLineIECTextEditorControlTreeTableViewEditor : ITreeTableViewEditor2
    {
        private readonly int _iProjectHandle;
        private readonly Guid _applObjectGuid;
        private readonly IInputAssistantCategory[] _inputAssistantCategories;
        private readonly IInputAssistantCategory[] _intelliSenseCategories;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="iProjectHandle">Project handle.</param>
        /// <param name="applObjectGuid">Application Guid.</param>
        /// <param name="inputAssistantCategories">InputAssistant categories.</param>
        /// <param name="intelliSenseCategories">Intellisense categories.</param>
        internal SingleLineIECTextEditorControlTreeTableViewEditor(int iProjectHandle, Guid applObjectGuid, IInputAssistantCategory[] inputAssistantCategories, IInputAssistantCategory[] intelliSenseCategories)
        {
            _iProjectHandle = iProjectHandle;
            _applObjectGuid = applObjectGuid;
            _inputAssistantCategories = inputAssistantCategories;
            _intelliSenseCategories = intelliSenseCategories;
        }

        #region ITreeViewViewEditor2 Member

        /// <summary>
        /// Fixed back color for the input assistant button, independent of the view's colors.
        /// </summary>
        private static readonly Color BUTTON_BACK_COLOR = Color.FromArgb(212, 208, 200); // matches 'control'-color

        public Control BeginEdit(TreeTableViewNode node, int nColumnIndex, char cImmediate, ref bool bEditComplete)
        {
            if (node == null) throw new ArgumentNullException("node");
            TreeTableView view = node.View;
            if (view == null) throw new ArgumentException("The node is not associated with a view.");

            // Get text to edit
            object cellValue = node.CellValues[nColumnIndex];
            // A string cell value is edited as is. For a TraceSignal, the text comes from
            // PH.DisplayName when PH.IsParamLoc accepts its variable name, and from VariableName
            // otherwise. Any other value leaves the text null.
            string stEditText = cellValue as string;
            if (stEditText == null)
            {
                var signal = cellValue as TraceSignal;
                if (signal != null) // e.g. CellValues-Implementation returned TraceSignal instead of Text;
                {
                    if (PH.IsParamLoc(signal.VariableName))
                        stEditText = PH.DisplayName(signal);
                    else
                        stEditText = signal.VariableName;
                }
            }
            bool bIsDiag = (view.GetModelNode(node) is DiagramNode); // retrieve choice of category

            // Get bounds - cell or name with expander buttons, i.e. cell itself
            Rectangle rc = node.GetBounds(nColumnIndex, CellBoundsPortion.Cell);
            // The cell rectangle grows 4 pixels upward while its bottom stays in place.
            rc.Y -= 4;
            rc.Height += 4;
            // Create edit control
            IInputAssistantCategory[] inputAssistantCategories = _inputAssistantCategories;
            IInputAssistantCategory[] intelliSenseCategories = _intelliSenseCategories;
            // Diagram rows get empty category arrays, so their editor offers no IntelliSense items
            // and hides the input assistant button.
            if (bIsDiag)
            {
                inputAssistantCategories = new IInputAssistantCategory[0];
                intelliSenseCategories = new IInputAssistantCategory[0];
            }

            var control = new SingleLineIECTextEditorControl();
            control.InitializeIntellisense(_iProjectHandle, _applObjectGuid, inputAssistantCategories, intelliSenseCategories);

            control.Bounds = rc;
            control.BackColor = view.BackColor;
            control.LaunchInputAssistantButton.BackColor = BUTTON_BACK_COLOR;
            // Existing text starts fully selected, so typing replaces it. With no text, a typed
            // character that started the edit becomes the text and the caret goes to its end.
            bool bPreSelectText = true;
            if (string.IsNullOrEmpty(stEditText))
            {
                if (cImmediate != (char)0)
                    stEditText = new string(new char[1] { cImmediate });
                bPreSelectText = false;
            }
            control.Text = stEditText;

            // Room for the button is reserved unscaled, e.g. a cell of 150 by 20 after the
            // adjustment gives editor bounds of (2,2,120,18).
            const int BUTTON_WIDTH_INCL_SPACE = 30;

            var scaledRc = new Rectangle(2, 2, rc.Width - BUTTON_WIDTH_INCL_SPACE, rc.Height - 2);
            control.SetIECTextEditorBounds(scaledRc);

            if (bPreSelectText)
                control.SelectAll();
            else
                control.SetCursorToEnd();

            return control;
        }

        public object AcceptEdit(TreeTableViewNode node, Control control)
        {
            SingleLineIECTextEditorControl singleLineIECTextEditorControl = control as SingleLineIECTextEditorControl;
            string stResult = singleLineIECTextEditorControl?.Text;
            // Null when the control is not a SingleLineIECTextEditorControl.
            return stResult;
        }

        public bool OneClickEdit(TreeTableViewNode node, int nColumnIndex)
        {
            return false;
        }


        #region ITreeViewViewEditor2 Member

        /// <summary>
        /// Unpacks the long into start and length. A range reaching the end of the text selects all
        /// of it, as the control's Select does.
        /// </summary>
        public void SetPositionOffset(long lPositionOffset, Control control)
        {
            int iSelectionStart;
            int iSelectionLength;
            ControlPositionHelper.SplitPosition(lPositionOffset, out iSelectionStart, out iSelectionLength);

            SingleLineIECTextEditorControl textControl = (SingleLineIECTextEditorControl)control;
            textControl.Select(iSelectionStart, iSelectionLength);
        }

        public long GetPositionOffset(Control control)
        {
            // The direct cast throws InvalidCastException for any other control type.
            SingleLineIECTextEditorControl textControl = (SingleLineIECTextEditorControl)control;

            int iSelectionStart = textControl.SelectionStart;
            int iSelectionLength = textControl.SelectionLength;
            long lPositionOffset = ControlPositionHelper.CombinePosition(iSelectionStart, iSelectionLength);
            return lPositionOffset;
        }
        #endregion
        #endregion
    }
}
