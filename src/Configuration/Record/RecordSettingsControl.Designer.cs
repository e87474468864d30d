using System;
using System.Drawing;
using System.Windows.Forms;
using System.Windows.Forms.Layout;
using PELTELOR.ElreVia.Trace.Configuration.Common;

namespace PELTELOR.ElreVia.Trace.Configuration.Record
{
    public partial class RecordSettingsControl
    {
        #region Methods

        internal IRecordSettingsControlViewListener Controller
        {
            set { _recordSettingsControlViewListener = value; }
        }

        #endregion

        #region RecordSettingsControlLayoutEngine

        /// <summary>
        /// Lays out the trigger group box above the record group box, one row per setting, with a
        /// label column as wide as the widest label. Rows hidden through SetVisible are left out.
        /// </summary>
        private class RecordSettingsControlLayoutEngine : LayoutEngine
        {
            #region Attributes

            private readonly float _fScaleFactorX;
            private readonly float _fScaleFactorY;

            #endregion

            #region Constructors

            internal RecordSettingsControlLayoutEngine()
            {
                var sizeF = ScalingMeasuringForm.ScalingFactors;

                _fScaleFactorX = sizeF.Width;
                _fScaleFactorY = sizeF.Height;
            }

            #endregion

            #region LayoutEngine Members

            public override bool Layout(object container, LayoutEventArgs layoutEventArgs)
            {
                RecordSettingsControl control = (RecordSettingsControl)container;

                // init size to measure
                Size maxTextSize = Size.Empty;

                maxTextSize = GetMaxTextSize(control._labelTriggerVariable, maxTextSize);
                maxTextSize = GetMaxTextSize(control._labelTriggerEdge, maxTextSize);
                maxTextSize = GetMaxTextSize(control._labelPostTrigger, maxTextSize);
                maxTextSize = GetMaxTextSize(control._labelTriggerLevel, maxTextSize);
                maxTextSize = GetMaxTextSize(control._labelTask, maxTextSize);
                maxTextSize = GetMaxTextSize(control._labelRecordCondition, maxTextSize);
                maxTextSize = GetMaxTextSize(control._labelComment, maxTextSize);
                maxTextSize = GetMaxTextSize(control._labelResolution, maxTextSize);
                maxTextSize = GetMaxTextSize(control._labelBufferDuration, maxTextSize);

                // adapt pixel values according system settings
                int lTextWidth = maxTextSize.Width + 20;		// label text width
                int lTextHeight = maxTextSize.Height;			// label text height
                int lCheckBoxHeight = lTextHeight + ScaleVertically(4);

                int lLeft = ScaleHorizontally(14);				// left margin
                int lCtrlTop = ScaleVertically(21);				// first ctrl top position

                int lCtrlHeight = ScaleVertically(21);			// height of the group box controls
                int lButtonCtrlHeight = ScaleVertically(23);	// height of the push buttons

                int lVertDiff = ScaleVertically(5);				// vertical diff between two ctrl rows
                int lHorzDiff = ScaleHorizontally(8);			// horizontal diff between two ctrl columns
                int lGroupBoxDiff = ScaleVertically(8);			// vertical diff between the group boxes

                int lButtonWidth = ScaleHorizontally(24);		// input assistant button width
                int lAdvancedButtonWidth = Math.Max(ScaleHorizontally(100),
                    TextRenderer.MeasureText(control._btAdvancedSettings.Text, control._btAdvancedSettings.Font).Width + ScaleHorizontally(20));

                int lCtrlLeft = lLeft + lTextWidth + lHorzDiff;	// controls left position
                // the label column ends where an error icon left of a control begins
                int lLabelWidth = lTextWidth - lHorzDiff;
                int lCtrlRowDiff = lCtrlHeight + lVertDiff;		// controls row difference

                // init var for all control position calculation
                int lBoundsWidth = control.Bounds.Width;
                int lGroupBoxWidth = lBoundsWidth - ScaleHorizontally(2);
                int lCtrlWidth = Math.Max(ScaleHorizontally(40), lGroupBoxWidth - lCtrlLeft - lButtonWidth - 3 * lHorzDiff);
                int lButtonLeft = lCtrlLeft + lCtrlWidth + lHorzDiff;
                int lCheckBoxWidth = lGroupBoxWidth - lLeft - lHorzDiff;
                int lTop = lCtrlTop;

                // trigger enabled checkbox
                SetBounds(control._checkBoxTrigger, lLeft, lTop, lCheckBoxWidth, lCheckBoxHeight);

                // move to next row
                lTop += lCtrlRowDiff;

                // trigger signal combobox or label
                if (control.IsShown(EditorPosition.ParameterSelection))
                {
                    SetBounds(control._cbTriggerSignal, lLeft, lTop, lLabelWidth, lCtrlHeight);
                }
                else
                {
                    SetLabelBounds(control._labelTriggerVariable, lLeft, lTop, lLabelWidth, lCtrlHeight, lTextHeight);
                }

                // trigger variable panel and input assistant button
                SetBounds(control._panelTriggerVariable, lCtrlLeft, lTop, lCtrlWidth, lCtrlHeight);
                SetBounds(control._btLauchInputAssistantTriggerVariable, lButtonLeft, lTop, lButtonWidth, lCtrlHeight);

                // move to next row
                lTop += lCtrlRowDiff;

                // trigger edge
                SetLabelBounds(control._labelTriggerEdge, lLeft, lTop, lLabelWidth, lCtrlHeight, lTextHeight);
                SetBounds(control._cmbTriggerEdge, lCtrlLeft, lTop, lCtrlWidth, lCtrlHeight);

                // move to next row
                lTop += lCtrlRowDiff;

                // post trigger samples
                SetLabelBounds(control._labelPostTrigger, lLeft, lTop, lLabelWidth, lCtrlHeight, lTextHeight);
                SetBounds(control._textBoxPostTrigger, lCtrlLeft, lTop, lCtrlWidth, lCtrlHeight);

                // move to next row
                lTop += lCtrlRowDiff;

                // trigger level panel and, if shown, its input assistant button
                SetLabelBounds(control._labelTriggerLevel, lLeft, lTop, lLabelWidth, lCtrlHeight, lTextHeight);
                SetBounds(control._panelTriggerLevel, lCtrlLeft, lTop, lCtrlWidth, lCtrlHeight);
                SetBounds(control._btLauchInputAssistantTriggerLevel, lButtonLeft, lTop, lButtonWidth, lCtrlHeight);

                // move to next row
                lTop += lCtrlRowDiff;

                // TriggerGroupBox
                SetBounds(control._groupBoxTrigger, ScaleHorizontally(1), 0, lGroupBoxWidth, lTop + lVertDiff);

                // record settings, within the record group box
                lTop = lCtrlTop;

                // task
                SetLabelBounds(control._labelTask, lLeft, lTop, lLabelWidth, lCtrlHeight, lTextHeight);
                SetBounds(control._cmbTask, lCtrlLeft, lTop, lCtrlWidth, lCtrlHeight);

                // move to next row
                lTop += lCtrlRowDiff;

                // record condition panel and input assistant button
                SetLabelBounds(control._labelRecordCondition, lLeft, lTop, lLabelWidth, lCtrlHeight, lTextHeight);
                SetBounds(control._panelRecordCondition, lCtrlLeft, lTop, lCtrlWidth, lCtrlHeight);
                SetBounds(control._btLauchInputAssistantRecordCondition, lButtonLeft, lTop, lButtonWidth, lCtrlHeight);

                // move to next row
                lTop += lCtrlRowDiff;

                // comment
                SetLabelBounds(control._labelComment, lLeft, lTop, lLabelWidth, lCtrlHeight, lTextHeight);
                SetBounds(control._textBoxComment, lCtrlLeft, lTop, lCtrlWidth, lCtrlHeight);

                // move to next row
                lTop += lCtrlRowDiff;

                // resolution
                if (control.IsShown(EditorPosition.Resolution))
                {
                    SetLabelBounds(control._labelResolution, lLeft, lTop, lLabelWidth, lCtrlHeight, lTextHeight);
                    SetBounds(control._cmbResolution, lCtrlLeft, lTop, lCtrlWidth, lCtrlHeight);

                    // move to next row
                    lTop += lCtrlRowDiff;
                }

                // buffer duration
                SetLabelBounds(control._labelBufferDuration, lLeft, lTop, lLabelWidth, lCtrlHeight, lTextHeight);
                SetLabelBounds(control._labelBufferDurationValue, lCtrlLeft, lTop, lCtrlWidth, lCtrlHeight, lTextHeight);

                // move to next row
                lTop += lCtrlRowDiff;

                // autostart checkbox
                if (control.IsShown(EditorPosition.PersistentRecord))
                {
                    SetBounds(control._checkBoxAutostart, lLeft, lTop, lCheckBoxWidth, lCheckBoxHeight);

                    // move to next row
                    lTop += lCtrlRowDiff;
                }

                // generate visu code checkbox
                if (control.IsShown(EditorPosition.GenerateVisuCode))
                {
                    SetBounds(control._checkBoxGenerateVisuCode, lLeft, lTop, lCheckBoxWidth, lCheckBoxHeight);

                    // move to next row
                    lTop += lCtrlRowDiff;
                }

                // advanced settings button, right aligned with the input assistant buttons
                int lAdvancedLeft = Math.Max(lLeft, lButtonLeft + lButtonWidth - lAdvancedButtonWidth);
                SetBounds(control._btAdvancedSettings, lAdvancedLeft, lTop, lAdvancedButtonWidth, lButtonCtrlHeight);

                // move to next row
                lTop += lButtonCtrlHeight + lVertDiff;

                // RecordGroupBox
                SetBounds(control._groupBoxRecord, ScaleHorizontally(1), control._groupBoxTrigger.Bounds.Bottom + lGroupBoxDiff,
                    lGroupBoxWidth, lTop + lVertDiff);

                return false;
            }

            #endregion

            #region Private Methods

            private int ScaleHorizontally(int iWidth)
            {
                return (int)(iWidth * _fScaleFactorX);
            }

            private int ScaleVertically(int iHeight)
            {
                return (int)(iHeight * _fScaleFactorY);
            }

            private static void SetBounds(Control control, int lX, int lY, int lWidth, int lHeight)
            {
                control.Bounds = new Rectangle(lX, lY, lWidth, lHeight);
            }

            /// <summary>
            /// A label is as high as its text and is centred vertically in its row, so its text lines
            /// up with the text of the control beside it.
            /// </summary>
            private static void SetLabelBounds(Control label, int lX, int lY, int lWidth, int lRowHeight, int lTextHeight)
            {
                label.Bounds = new Rectangle(lX, lY + Math.Max(0, (lRowHeight - lTextHeight) / 2), lWidth, lTextHeight);
            }

            private Size GetMaxTextSize(Control control, Size currMaxSize)
            {
                Size newSize = TextRenderer.MeasureText(control.Text, control.Font);
                int maxWidth = Math.Max(currMaxSize.Width, newSize.Width);
                int maxHeight = Math.Max(currMaxSize.Height, newSize.Height);

                return new Size(maxWidth, maxHeight);
            }

            #endregion
        }

        #endregion
    }
}
