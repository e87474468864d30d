/*
 * Hosts a single-line IEC text editor, obtained from the environment, inside a user control.
 * Beside it sits a button that opens the input assistant, and behind it a TextBox that serves as
 * its frame. The designer creates a placeholder TextBox. InitializeIntellisense creates the real
 * editor, copies the placeholder's bounds, text and colors, and swaps the editor into the
 * placeholder's parent; it must run before the bounds, selection and text members are useful. A
 * custom layout engine and SetIECTextEditorBounds both place the frame, editor and button. When
 * disabled, the editor is hidden and the frame shows its last text instead.
 */
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.IECTextEditor;
using PELTELOR.ElreVia.InputAssistant;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Windows.Forms.Layout;
using System.Drawing;

namespace PELTELOR.ElreVia.Trace.SignalPane
{
    public class SingleLineIECTextEditorControl : UserControl
    {
        #region Variables

        /// <summary>
        /// Unscaled button width in pixels; ButtonWidth scales it for the current display.
        /// </summary>
        internal const int BUTTON_WIDTH = 23;

        internal const int BUTTON_SPACE = 6;

        #endregion

        #region Constructor

        public SingleLineIECTextEditorControl()
        {
            // Horizontal and vertical factors are kept separately, so widths and heights scale
            // independently.
            SizeF scalingFactors = ScalingMeasuringForm.ScalingFactors;
            _fScaleFactorX = scalingFactors.Width;
            _fScaleFactorY = scalingFactors.Height;

            InitializeComponent();
            this.EnabledChanged += new EventHandler(SingleLineIECTextEditorControl_EnabledChanged);
        }

        #endregion
        
        #region Scaling

        private readonly float _fScaleFactorX;
        private readonly float _fScaleFactorY;

        private int ScaleHorizontally(int iWidth)
        {
            // The product is truncated, e.g. 23 at a factor of 1.5 gives 34.
            return (int)(((float)iWidth) * _fScaleFactorX);
        }

        private int ScaleVertically(int iHeight)
        {
            return (int)(((float)iHeight) * _fScaleFactorY);
        }

        private int ButtonWidth
        {
            get
            {
                return ScaleHorizontally(BUTTON_WIDTH);
            }
        }

        private int ButtonSpace
        {
            get
            {
                return ScaleHorizontally(BUTTON_SPACE);
            }
        }

        #endregion

        #region Enabled/Disabled

        /// <summary>
        /// Switches between the live editor and a read-only look. When enabled, the editor is shown
        /// over a white frame. When disabled, the editor is hidden and its text and font are copied
        /// into the frame so the content stays readable.
        /// </summary>
        private void SingleLineIECTextEditorControl_EnabledChanged(object sender, EventArgs e)
        {
            string stLastText = string.Empty;
            System.Drawing.Font lastFont = null;
            if (this.Enabled)
            {
                if (_iecTextEditor != null)
                {
                    _iecTextEditor.Control.Visible = true;
                }

                if (_tbBorder != null)
                {
                    _tbBorder.BackColor = System.Drawing.Color.White;
                }
            }
            else
            {
                // Disabled/View only
                if (_iecTextEditor != null)
                {
                    _iecTextEditor.Control.Visible = false;
                    // Text and font are taken only when an editor exists; otherwise the frame gets
                    // an empty string and keeps its font.
                    stLastText = _iecTextEditor.Text;
                    lastFont = _iecTextEditor.Font;
                }

                if (_tbBorder != null)
                {
                    _tbBorder.BackColor = System.Drawing.Color.FromArgb(212, 208, 200); // matches 'control'-color
                    _tbBorder.Text = stLastText;
                    if (lastFont != null)
                    {
                        _tbBorder.Font = lastFont;
                    }
                }
            }
        }
        #endregion

        #region Intellisense

        private ISingleLineIECTextEditor _iecTextEditor;
        private int _iProjectHandle;
        private Guid _applObjectGuid;

        /// <summary>
        /// Sets up only once: later calls find the editor already created and change nothing,
        /// including the stored project handle and guid.
        /// </summary>
        internal void InitializeIntellisense(int iProjectHandle, Guid applObjectGuid, IInputAssistantCategory[] inputAssistantCategories, IInputAssistantCategory[] intelliSenseCategories)
        {
            if (_iecTextEditor == null)
            {
                _iecTextEditor = APEnvironment.CreateSingleLineIECTextEditor();
                _iecTextEditor.InputAssistantCategories = inputAssistantCategories;

                ConfH.IntelliSenseCB intelliSenseCallback = new ConfH.IntelliSenseCB(iProjectHandle, applObjectGuid, intelliSenseCategories);
                _iecTextEditor.SetIntelliSenseItemsCallback(intelliSenseCallback.Callback);

                // Tab handling is switched off only when the editor also implements
                // ISingleLineIECTextEditor6; other editors keep their default.
                ISingleLineIECTextEditor6 iecTextEditor6 = _iecTextEditor as ISingleLineIECTextEditor6;
                if (iecTextEditor6 != null)
                {
                    iecTextEditor6.AcceptsTab = false;
                }

                // The editor is inset inside the placeholder by 2 scaled pixels per side, e.g. a
                // 100 by 20 placeholder at (0,0) gives (2,2,96,16) at scale 1.
                int iEditorPadding = ScaleHorizontally(2);
                int iEditorPaddingSum = ScaleHorizontally(4);

                int iEditorVerticalPadding = ScaleVertically(2);
                int iEditorVerticalPaddingSum = ScaleVertically(4);

                Rectangle bounds = new Rectangle(_tbIecTextEditorPlaceholder.Bounds.X + iEditorPadding, _tbIecTextEditorPlaceholder.Bounds.Y + iEditorVerticalPadding, _tbIecTextEditorPlaceholder.Bounds.Width - iEditorPaddingSum, _tbIecTextEditorPlaceholder.Bounds.Height - iEditorVerticalPaddingSum);
                _iecTextEditor.Bounds = bounds;

                _iecTextEditor.Text = _tbIecTextEditorPlaceholder.Text;
                _iecTextEditor.Font = _tbIecTextEditorPlaceholder.Font;
                _iecTextEditor.ForeColor = _tbIecTextEditorPlaceholder.ForeColor;
                _iecTextEditor.BackColor = _tbIecTextEditorPlaceholder.BackColor;

                if (_btLaunchInputAssistant != null)
                {
                    _btLaunchInputAssistant.FlatStyle = FlatStyle.Standard;
                    _btLaunchInputAssistant.Text = "...";
                    _btLaunchInputAssistant.Click += new EventHandler(OnButtonClick);
                    // The button is hidden when no IntelliSense categories are given, which is the
                    // case for diagram rows edited through the tree table editor.
                    _btLaunchInputAssistant.Visible = intelliSenseCategories.Any();
                }

                _iecTextEditor.Control.TabIndex = 0;
                _btLaunchInputAssistant.TabIndex = 1;

                // The real editor takes the placeholder's place in the same parent, and the
                // placeholder is removed. The frame then takes the placeholder's full bounds,
                // around the inset editor.
                _tbIecTextEditorPlaceholder.Parent.Controls.Add(_iecTextEditor.Control);
                _tbIecTextEditorPlaceholder.Parent.Controls.Remove(_tbIecTextEditorPlaceholder);
                _iecTextEditor.Control.BringToFront();

                _tbBorder.Bounds = _tbIecTextEditorPlaceholder.Bounds;

                // Kept for OnButtonClick, which passes them to the input assistant.
                _iProjectHandle = iProjectHandle;
                _applObjectGuid = applObjectGuid;
            }
        }

        /// <summary>
        /// Needs InitializeIntellisense to have run, since the editor is used directly. The frame
        /// gets the given bounds and the editor the same bounds inset by 2 scaled pixels. The
        /// button sits to the right at bounds.Width plus the scaled spacing, one pixel shorter than
        /// the frame. Example at scale 1: bounds (2,2,120,18) put the button at x 126 with width 23
        /// and height 17.
        /// </summary>
        internal void SetIECTextEditorBounds(Rectangle bounds)
        {
            _tbBorder.Bounds = bounds;

            int iEditorPadding = ScaleHorizontally(2);
            int iEditorPaddingSum = ScaleHorizontally(4);

            int iEditorVerticalPadding = ScaleVertically(2);
            int iEditorVerticalPaddingSum = ScaleVertically(4);

            Rectangle newBounds = new Rectangle(bounds.X + iEditorPadding, bounds.Y + iEditorVerticalPadding, bounds.Width - iEditorPaddingSum, bounds.Height - iEditorVerticalPaddingSum);
            _iecTextEditor.Bounds = newBounds;

            _iecTextEditor.Control.BringToFront();

            Rectangle buttonBounds = _btLaunchInputAssistant.Bounds;
            buttonBounds.Y = bounds.Y;
            buttonBounds.Height = bounds.Height - 1;
            buttonBounds.Width = ButtonWidth;
            buttonBounds.X = bounds.Width + ButtonSpace;
            _btLaunchInputAssistant.Bounds = buttonBounds;
        }

        internal Button LaunchInputAssistantButton
        {
            get
            {
                return _btLaunchInputAssistant;
            }
        }

        /// <summary>
        /// Opens the input assistant with the editor's categories, passing the clicked button
        /// along. A returned string replaces the whole text, the caret moves to its end, and focus
        /// returns to the editor. Nothing happens unless the stored project handle is non-negative
        /// and a primary project is open.
        /// </summary>
        private void OnButtonClick(object sender, EventArgs e)
        {
            if (0 <= _iProjectHandle && APEnvironment.Engine.Projects.PrimaryProject != null)
            {
                int iProjectHandle = _iProjectHandle;
                if (iProjectHandle < 0)
                {
                    iProjectHandle = APEnvironment.Engine.Projects.PrimaryProject.Handle;
                }

                IInputAssistantService inputAssistantService = APEnvironment.CreateInputAssistantService();
                if (inputAssistantService != null)
                {
                    string result = inputAssistantService.Invoke(_iecTextEditor.InputAssistantCategories, null, null, null, null, null, iProjectHandle, _applObjectGuid, (Control)sender);
                    if (result != null)
                    {
                        this.Text = result;
                        _iecTextEditor.Select(this.Text.Length, 0);
                    }

                    _iecTextEditor.Control.Focus();
                }
            }
        }
        #endregion

        #region Forms Designer
        private System.ComponentModel.IContainer components;
        private ToolTip _toolTip;
        private TextBox _tbIecTextEditorPlaceholder;
        private Button _btLaunchInputAssistant;
        private TextBox _tbBorder;

        /// <summary>
        /// Places the children from the control's size alone. The button is a square as tall as the
        /// control at the right edge, and the frame fills the width to its left minus 4 pixels. The
        /// editor sits inside the frame at x 2, y 4. Example: a 200 by 24 control gives a 172-wide
        /// frame, a 24 by 24 button at x 176, and a 168 by 18 editor. These sizes are not scaled.
        /// </summary>
        private class SingleLineIECTextEditorControlLayoutEngine : LayoutEngine
        {
            public override bool Layout(object container, LayoutEventArgs layoutEventArgs)
            {
                var control = (SingleLineIECTextEditorControl)container;

                var iControlWidth = control.Bounds.Width;
                var iControlHeight = control.Bounds.Height;

                var iBtLaunchInputAssistantWidthHeight = iControlHeight;
                var bounds = control._tbBorder.Bounds;
                const int iTblPaddingWidth = 4;
                var iTblBorderWidthHeight = iControlWidth - iBtLaunchInputAssistantWidthHeight - iTblPaddingWidth;
                bounds.Width = iTblBorderWidthHeight;
                bounds.X = 0;
                bounds.Y = 0;
                bounds.Height = iBtLaunchInputAssistantWidthHeight;
                control._tbBorder.SetBounds(bounds.X, bounds.Y, bounds.Width, bounds.Height);

                bounds = control._btLaunchInputAssistant.Bounds;
                bounds.Width = iBtLaunchInputAssistantWidthHeight;
                bounds.X = iTblBorderWidthHeight + iTblPaddingWidth;
                bounds.Y = 0;
                bounds.Height = iBtLaunchInputAssistantWidthHeight;
                control._btLaunchInputAssistant.SetBounds(bounds.X, bounds.Y, bounds.Width, bounds.Height);

                const int iTblEditorPaddingWidth = 6;
                // Before InitializeIntellisense the placeholder's bounds are computed but never
                // applied. Only an existing editor is moved, and the frame then takes on the
                // editor's back color.
                if (control._iecTextEditor == null)
                {
                    bounds = control._tbIecTextEditorPlaceholder.Bounds;
                }
                else
                {
                    bounds = control._iecTextEditor.Bounds;
                }

                bounds.X = (iTblEditorPaddingWidth / 3);
                bounds.Y = 4;
                bounds.Width = iTblBorderWidthHeight - (iTblEditorPaddingWidth / 3 * 2);
                bounds.Height = iControlHeight - 6;

                if (control._iecTextEditor != null)
                {
                    control._iecTextEditor.Bounds = bounds;
                    control._tbBorder.BackColor = control._iecTextEditor.BackColor;
                }

                return false; // ignore bounds of child controls
            }
        }

        private SingleLineIECTextEditorControlLayoutEngine _layoutEngine;

        /// <summary>
        /// Created on first access and reused, so WinForms lays out this control with the custom
        /// engine instead of the default one.
        /// </summary>
        public override LayoutEngine LayoutEngine
        {
            get
            {
                if (_layoutEngine == null)
                {
                    _layoutEngine = new SingleLineIECTextEditorControlLayoutEngine();
                }

                return _layoutEngine;
            }
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SingleLineIECTextEditorControl));
            this._toolTip = new System.Windows.Forms.ToolTip(this.components);
            this._tbIecTextEditorPlaceholder = new System.Windows.Forms.TextBox();
            this._btLaunchInputAssistant = new System.Windows.Forms.Button();
            this._tbBorder = new System.Windows.Forms.TextBox();
            this.SuspendLayout();
            // 
            // _tbIecTextEditorPlaceholder
            // 
            resources.ApplyResources(this._tbIecTextEditorPlaceholder, "_tbIecTextEditorPlaceholder");
            this._tbIecTextEditorPlaceholder.Name = "_tbIecTextEditorPlaceholder";
            // 
            // _btLaunchInputAssistant
            // 
            resources.ApplyResources(this._btLaunchInputAssistant, "_btLaunchInputAssistant");
            this._btLaunchInputAssistant.Name = "_btLaunchInputAssistant";
            this._btLaunchInputAssistant.UseVisualStyleBackColor = true;
            // 
            // _tbBorder
            // 
            resources.ApplyResources(this._tbBorder, "_tbBorder");
            this._tbBorder.Name = "_tbBorder";
            // 
            // SingleLineIECTextEditorControl
            // 
            this.Controls.Add(this._tbIecTextEditorPlaceholder);
            this.Controls.Add(this._btLaunchInputAssistant);
            this.Controls.Add(this._tbBorder);
            resources.ApplyResources(this, "$this");
            this.Name = "SingleLineIECTextEditorControl";
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion
        #endregion

        #region Properties and Methos proxied from _iecTextEditor

        /// <summary>
        /// Reads and writes go to the editor. Before InitializeIntellisense the getter returns an
        /// empty string and the setter does nothing. Null is stored as an empty string, and any
        /// exception thrown while setting is swallowed.
        /// </summary>
        public override string Text
        {
            get
            {
                string stResult = string.Empty;
                if (_iecTextEditor != null)
                {
                    stResult = _iecTextEditor.Text;
                }
                return stResult;
            }
            set
            {
                try
                {
                    if (_iecTextEditor != null)
                    {
                        if (value == null)
                        {
                            _iecTextEditor.Text = string.Empty;
                        }
                        else
                        {
                            _iecTextEditor.Text = value;
                        }
                    }
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Forwards straight to the editor, so InitializeIntellisense must have run first.
        /// </summary>
        public void SelectAll()
        {
            _iecTextEditor.SelectAll();
        }

        /// <summary>
        /// A range that ends before the end of the text is selected as asked; one that reaches or
        /// passes the end selects everything instead. Example: with 5 characters, Select(1,2)
        /// selects two characters, while Select(5,0) selects all. Exceptions are swallowed.
        /// </summary>
        internal void Select(int nStart, int nLength)
        {
            try
            {
                int nTextLength = _iecTextEditor.Text.Length;
                if (nStart + nLength < nTextLength)
                {
                    _iecTextEditor.Select(nStart, nLength);
                }
                else
                {
                    _iecTextEditor.SelectAll();
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Puts the caret after the last character with an empty selection. It calls the editor
        /// directly, because Select(length, 0) would select all instead.
        /// </summary>
        internal void SetCursorToEnd()
        {
            int nTextLength = _iecTextEditor.Text.Length;
            _iecTextEditor.Select(nTextLength, 0);
        }

        /// <summary>
        /// Zero before the editor exists.
        /// </summary>
        internal int SelectionStart
        {
            get
            {
                return _iecTextEditor != null ? _iecTextEditor.SelectionStart : 0;
            }
        }

        internal int SelectionLength
        {
            get
            {
                return _iecTextEditor != null ? _iecTextEditor.SelectionLength : 0;
            }
        }
        #endregion
    }
}
