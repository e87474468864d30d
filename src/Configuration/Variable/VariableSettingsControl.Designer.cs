using System;
using System.Drawing;
using System.Windows.Forms;
using System.Windows.Forms.Layout;
using PELTELOR.ElreVia.IECTextEditor;
using PELTELOR.ElreVia.InputAssistant;
using PELTELOR.ElreVia.Trace.Configuration.Common;
using PELTELOR.ElreVia.TraceObject;
using PELTELOR.ElreVia.Controls.Controls;

namespace PELTELOR.ElreVia.Trace.Configuration.Variable
{
	public partial class VariableSettingsControl
	{
        #region Methods

        internal IVariableSettingsControlViewListener Controller
        {
            set { _variableSettingsControlViewListener = value; }
        }

        #endregion

        #region MyVariableSettingsControlLayoutEngine

        private class VariableSettingsControlLayoutEngine : LayoutEngine
        {
            #region Attributes

            private readonly float _fScaleFactorX;
            private readonly float _fScaleFactorY;
            
            #endregion
            
            #region Constructors

            internal VariableSettingsControlLayoutEngine()
            {
                var sizeF = ScalingMeasuringForm.ScalingFactors;

                _fScaleFactorX = sizeF.Width;
                _fScaleFactorY = sizeF.Height;
            }

            #endregion

            #region LayoutEngine Members

            public override bool Layout(object container, LayoutEventArgs layoutEventArgs)
            {
                VariableSettingsControl control = (VariableSettingsControl)container;

                // init size to measure
                Size maxTextSize = Size.Empty;
                
                maxTextSize = GetMaxTextSize(control._checkBoxActivateMaxWarningArea, maxTextSize);
                maxTextSize = GetMaxTextSize(control._checkBoxActivateMinWarningArea, maxTextSize);
                maxTextSize = GetMaxTextSize(control._labelCriticalLowerLimit, maxTextSize);
                maxTextSize = GetMaxTextSize(control._labelCriticalUpperLimit, maxTextSize);

                // adapt pixel values according system settings
                int lTextWidth = maxTextSize.Width + 20;		// label text width
                int lTextHeight = maxTextSize.Height;	    	// label text height
                int lCheckBoxHeight = lTextHeight + ScaleVertically(4);
                
                int lLeft = ScaleHorizontally(14);			    // left margin
                int lCtrlTop = ScaleVertically(21);             // first ctrl top position
                
                int lGroupBoxCtrlHeight = ScaleVertically(21);	// height of the group box controls
                int lPanelCtrlHeight = ScaleVertically(21);	    // height of the panel controls
                int lButtonCtrlHeight = ScaleVertically(21);	// height of the button controls
                
                int lVertDiff = ScaleVertically(5);				// vertical diff between two ctrl rows
                int lHorzDiff = ScaleHorizontally(8);			// horizontal diff between two ctrl columns
                int lFrameWidth = ScaleHorizontally(3);			// frame width of group box ctrl

                int lButtonWidth = ScaleHorizontally(24);       // button width

                int lCtrlLeft = lLeft + lTextWidth + lHorzDiff;			// controls left position
                int lCtrlRowDiff = Math.Max(lPanelCtrlHeight, lGroupBoxCtrlHeight) + lVertDiff;	// controls row difference

                int lCmbBoxTopOffset = ScaleVertically(10); // combobox top offset

                // init var for all control position calculation
                int lBoundsWidth = control.Bounds.Width;
                int lTop = lCtrlTop;
                Rectangle bounds;

                // VariableGroupBox
                bounds = control._groupBoxVariableSettings.Bounds;
                bounds.X = ScaleHorizontally(1);
                bounds.Y = 0;
                bounds.Width = lBoundsWidth;
                bounds.Height = control.Bounds.Height;
                control._groupBoxVariableSettings.Bounds = bounds;

                // variable signal combobox or label
                Control signalCt = control._cbSignal.Visible ? (Control)control._cbSignal : control._VariableLabel;

                bounds = signalCt.Bounds;
                bounds.X = lLeft;
                bounds.Y = lTop;
                bounds.Width = lTextWidth;
                bounds.Height = lGroupBoxCtrlHeight;
                signalCt.Bounds = bounds;

                // variable settings panel
                bounds = control._panelTraceVariable.Bounds;
                bounds.X = lCtrlLeft;
                bounds.Y = lTop;
                int lBoundsCtrlWidth = lBoundsWidth - lCtrlLeft - lButtonWidth - 3*lHorzDiff;
                bounds.Width = lBoundsCtrlWidth;
                bounds.Height = lPanelCtrlHeight;
                if (control._editorTraceVariable != null)
                {
                    control._editorTraceVariable.Bounds = bounds;
                }
                control._panelTraceVariable.Bounds = bounds;

                int lCtrlWidth = lBoundsCtrlWidth;

                // move to next row
                lTop += lCtrlRowDiff;

                // label graph color
                bounds = control._labelGraphColor.Bounds;
                bounds.X = lLeft;
                bounds.Y = lTop + Math.Max(0, lGroupBoxCtrlHeight - lTextHeight);
                bounds.Width = lTextWidth;
                bounds.Height = lTextHeight;
                control._labelGraphColor.Bounds = bounds;

                // color combobox
                bounds = control._GraphColorSelectionControl.Bounds;
                bounds.X = lCtrlLeft;
                bounds.Y = lTop;
                bounds.Width = lCtrlWidth + lFrameWidth;
                bounds.Height = lGroupBoxCtrlHeight + 1;
                control._GraphColorSelectionControl.Bounds = bounds;

                // move to next row
                lTop += lCtrlRowDiff;

                // label graph type
                bounds = control._labelGraphType.Bounds;
                bounds.X = lLeft;
                bounds.Y = lTop + Math.Max(0, lGroupBoxCtrlHeight - lTextHeight);
                bounds.Width = lTextWidth;
                bounds.Height = lTextHeight;
                control._labelGraphType.Bounds = bounds;

                // graph line types combobox
                bounds = control._cmbLineType.Bounds;
                bounds.X = lCtrlLeft;
                bounds.Y = lTop;
                bounds.Width = lCtrlWidth;
                bounds.Height = lGroupBoxCtrlHeight;
                control._cmbLineType.Bounds = bounds;

                // move to next row
                lTop += lCtrlRowDiff;

                // label point type
                bounds = control._labelPointType.Bounds;
                bounds.X = lLeft;
                bounds.Y = lTop + Math.Max(0, lGroupBoxCtrlHeight - lTextHeight);
                bounds.Width = lTextWidth;
                bounds.Height = lTextHeight;
                control._labelPointType.Bounds = bounds;

                // point types combobox
                bounds = control._cmbPointType.Bounds;
                bounds.X = lCtrlLeft;
                bounds.Y = lTop;
                bounds.Width = lCtrlWidth;
                bounds.Height = lGroupBoxCtrlHeight;
                control._cmbPointType.Bounds = bounds;

                // move to next row
                lTop += lCtrlRowDiff + lCmbBoxTopOffset;

                // checkbox activate min warning
                bounds = control._checkBoxActivateMinWarningArea.Bounds;
                bounds.X = lLeft;
                bounds.Y = lTop;
                bounds.Width = lTextWidth + lTextHeight + lHorzDiff;
                bounds.Height = lCheckBoxHeight;
                control._checkBoxActivateMinWarningArea.Bounds = bounds;

                // move to next row
                lTop += lCtrlRowDiff;

                // label lower limit
                bounds = control._labelCriticalLowerLimit.Bounds;
                bounds.X = lLeft;
                bounds.Y = lTop + Math.Max(0, lPanelCtrlHeight - lTextHeight);
                bounds.Width = lTextWidth;
                bounds.Height = lTextHeight;
                control._labelCriticalLowerLimit.Bounds = bounds;

                // textbox lower limit
                bounds = control._textBoxCriticalLowerLimit.Bounds;
                bounds.X = lCtrlLeft;
                bounds.Y = lTop;
                bounds.Width = lCtrlWidth;
                bounds.Height = lPanelCtrlHeight;
                control._textBoxCriticalLowerLimit.Bounds = bounds;

                // move to next row
                lTop += lCtrlRowDiff;

                // label color lower area
                bounds = control._labelMinWarningColor.Bounds;
                bounds.X = lLeft;
                bounds.Y = lTop + Math.Max(0, lGroupBoxCtrlHeight - lTextHeight);
                bounds.Width = lTextWidth;
                bounds.Height = lTextHeight;
                control._labelMinWarningColor.Bounds = bounds;

                // combobox color lower area
                bounds = control._MinWarningColorSelectionControl.Bounds;
                bounds.X = lCtrlLeft;
                bounds.Y = lTop;
                bounds.Width = lCtrlWidth + lFrameWidth;
                bounds.Height = lGroupBoxCtrlHeight + 1;
                control._MinWarningColorSelectionControl.Bounds = bounds;

                // move to next row
                lTop += lCtrlRowDiff + lCmbBoxTopOffset;              

                // checkbox activate upper warning area
                bounds = control._checkBoxActivateMaxWarningArea.Bounds;
                bounds.X = lLeft;
                bounds.Y = lTop;
                bounds.Width = lTextWidth + lTextHeight + lHorzDiff;
                bounds.Height = lCheckBoxHeight;
                control._checkBoxActivateMaxWarningArea.Bounds = bounds;

                // move to next row
                lTop += lCtrlRowDiff;

                // label upper limit
                bounds = control._labelCriticalUpperLimit.Bounds;
                bounds.X = lLeft;
                bounds.Y = lTop + Math.Max(0, lPanelCtrlHeight - lTextHeight);
                bounds.Width = lTextWidth;
                bounds.Height = lTextHeight;
                control._labelCriticalUpperLimit.Bounds = bounds;

                // textbox upper limit
                bounds = control._textBoxCriticalUpperLimit.Bounds;
                bounds.X = lCtrlLeft;
                bounds.Y = lTop;
                bounds.Width = lCtrlWidth;
                bounds.Height = lPanelCtrlHeight;
                control._textBoxCriticalUpperLimit.Bounds = bounds;

                // move to next row
                lTop += lCtrlRowDiff;

                // label color upper area
                bounds = control._labelMaxWarningColor.Bounds;
                bounds.X = lLeft;
                bounds.Y = lTop + Math.Max(0, lGroupBoxCtrlHeight - lTextHeight);
                bounds.Width = lTextWidth;
                bounds.Height = lTextHeight;
                control._labelMaxWarningColor.Bounds = bounds;
                
                // combobox color upper area
                bounds = control._MaxWarningColorSelectionControl.Bounds;
                bounds.X = lCtrlLeft;
                bounds.Y = lTop;
                bounds.Width = lCtrlWidth + lFrameWidth;
                bounds.Height = lGroupBoxCtrlHeight + 1;
                control._MaxWarningColorSelectionControl.Bounds = bounds;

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
