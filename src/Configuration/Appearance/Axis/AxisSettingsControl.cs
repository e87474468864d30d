/*
 * Shows the settings of one axis as rows of labels and editors, and forwards the user's edits and
 * button clicks to a controller. Values and states come back in through the
 * IAxisSettingsControlModelListener methods. Every Show method raises _bFromController around its
 * write, and every change handler except the font one checks that flag and a non-null listener
 * first, so values pushed in are not reported back. SetVisible records hidden positions in
 * _hiddenPositions and redoes the layout. The nested layout engine reads that set through IsShown
 * and stacks the shown rows from top to bottom, scaling its distances by factors read once when
 * the engine is created.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using System.Windows.Forms.Layout;
using PELTELOR.ElreVia.Trace.Configuration.Common;
using PELTELOR.ElreVia.TraceObject;

namespace PELTELOR.ElreVia.Trace.Configuration.Appearance.Axis
{
    /// <summary>
    /// View of the settings of one axis (the time axis or a Y axis). It forwards the user's edits
    /// and button clicks to the controller and shows what the controller pushes back.
    /// </summary>
    internal sealed class AxisSettingsControl : UserControl, IAxisSettingsControlModelListener
    {
        #region Attributes

        /// <summary>
        /// Receives user edits and button clicks. It is null until Controller is set, and each
        /// handler checks for null, so input arriving before then is dropped.
        /// </summary>
        private IAxisSettingsControlViewListener _axisSettingsControlViewListener = null;

        // set while the controller updates the view, so that no change is reported back
        private bool _bFromController = false;

        /// <summary>
        /// Positions hidden through SetVisible. The layout engine leaves their rows out.
        /// </summary>
        private readonly HashSet<EditorPosition> _hiddenPositions = new HashSet<EditorPosition>();

        #endregion

        #region Constructors

        /// <summary>
        /// Both selection controls exist only after InitializeComponent has run, so their
        /// OwningWindow can only be set after that call.
        /// </summary>
        public AxisSettingsControl()
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();

            // The colour and font dialogs open over this control.
            _gridColorSelectionControl.OwningWindow = this;
            _fontSelectionControl.OwningWindow = this;
        }

        #endregion

        #region Methods

        /// <summary>
        /// This property is write-only. Values come back into the view through the
        /// IAxisSettingsControlModelListener methods, not through it. Assigning a new listener
        /// redirects later events, and assigning null silences them.
        /// </summary>
        internal IAxisSettingsControlViewListener Controller
        {
            set { _axisSettingsControlViewListener = value; }
        }

        #endregion

        #region Dispose

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // The designer components are released only on explicit disposal. The ErrorProvider
            // was created inside that container, so it is disposed together with it.
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }

            base.Dispose(disposing);
        }

        #endregion

        #region ComponentDesignerGenerated

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AxisSettingsControl));
            this._groupBoxAxis = new System.Windows.Forms.GroupBox();
            this._labelDisplayMode = new System.Windows.Forms.Label();
            this._rbModeAuto = new System.Windows.Forms.RadioButton();
            this._rbModeFixed = new System.Windows.Forms.RadioButton();
            this._rbModeFixedLength = new System.Windows.Forms.RadioButton();
            this._labelMinimum = new System.Windows.Forms.Label();
            this._textBoxMinimum = new System.Windows.Forms.TextBox();
            this._labelMaximum = new System.Windows.Forms.Label();
            this._textBoxMaximum = new System.Windows.Forms.TextBox();
            this._labelLength = new System.Windows.Forms.Label();
            this._textBoxLength = new System.Windows.Forms.TextBox();
            this._checkBoxGrid = new System.Windows.Forms.CheckBox();
            this._gridColorSelectionControl = new PELTELOR.ElreVia.Trace.Configuration.Common.ColorSelectionControl();
            this._checkBoxDescription = new System.Windows.Forms.CheckBox();
            this._textBoxDescription = new System.Windows.Forms.TextBox();
            this._labelDescriptionHint = new System.Windows.Forms.Label();
            this._labelFont = new System.Windows.Forms.Label();
            this._fontSelectionControl = new PELTELOR.ElreVia.Trace.Configuration.Common.FontSelectionControl();
            this._labelFontName = new System.Windows.Forms.Label();
            this._groupBoxTickMarks = new System.Windows.Forms.GroupBox();
            this._checkBoxFixedSpacing = new System.Windows.Forms.CheckBox();
            this._labelTickMarkDistance = new System.Windows.Forms.Label();
            this._textBoxTickMarkDistance = new System.Windows.Forms.TextBox();
            this._labelTickMarkSubdivisions = new System.Windows.Forms.Label();
            this._textBoxTickMarkSubdivisions = new PELTELOR.ElreVia.Trace.Configuration.Common.IntegerTextBox();
            this._buttonReset = new System.Windows.Forms.Button();
            this._btUseAsDefault = new System.Windows.Forms.Button();
            this._btPreview = new System.Windows.Forms.Button();
            this._errorProvider = new System.Windows.Forms.ErrorProvider(this.components);
            this._groupBoxAxis.SuspendLayout();
            this._groupBoxTickMarks.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this._errorProvider)).BeginInit();
            this.SuspendLayout();
            // 
            // _groupBoxAxis
            // 
            this._groupBoxAxis.Controls.Add(this._labelDisplayMode);
            this._groupBoxAxis.Controls.Add(this._rbModeAuto);
            this._groupBoxAxis.Controls.Add(this._rbModeFixed);
            this._groupBoxAxis.Controls.Add(this._rbModeFixedLength);
            this._groupBoxAxis.Controls.Add(this._labelMinimum);
            this._groupBoxAxis.Controls.Add(this._textBoxMinimum);
            this._groupBoxAxis.Controls.Add(this._labelMaximum);
            this._groupBoxAxis.Controls.Add(this._textBoxMaximum);
            this._groupBoxAxis.Controls.Add(this._labelLength);
            this._groupBoxAxis.Controls.Add(this._textBoxLength);
            this._groupBoxAxis.Controls.Add(this._checkBoxGrid);
            this._groupBoxAxis.Controls.Add(this._gridColorSelectionControl);
            this._groupBoxAxis.Controls.Add(this._checkBoxDescription);
            this._groupBoxAxis.Controls.Add(this._textBoxDescription);
            this._groupBoxAxis.Controls.Add(this._labelDescriptionHint);
            this._groupBoxAxis.Controls.Add(this._labelFont);
            this._groupBoxAxis.Controls.Add(this._fontSelectionControl);
            this._groupBoxAxis.Controls.Add(this._labelFontName);
            resources.ApplyResources(this._groupBoxAxis, "_groupBoxAxis");
            this._groupBoxAxis.Name = "_groupBoxAxis";
            this._groupBoxAxis.TabStop = false;
            // 
            // _labelDisplayMode
            // 
            resources.ApplyResources(this._labelDisplayMode, "_labelDisplayMode");
            this._labelDisplayMode.Name = "_labelDisplayMode";
            // 
            // _rbModeAuto
            // 
            resources.ApplyResources(this._rbModeAuto, "_rbModeAuto");
            this._rbModeAuto.Name = "_rbModeAuto";
            this._rbModeAuto.CheckedChanged += new System.EventHandler(this._rbMode_CheckedChanged);
            // 
            // _rbModeFixed
            // 
            resources.ApplyResources(this._rbModeFixed, "_rbModeFixed");
            this._rbModeFixed.Name = "_rbModeFixed";
            this._rbModeFixed.CheckedChanged += new System.EventHandler(this._rbMode_CheckedChanged);
            // 
            // _rbModeFixedLength
            // 
            resources.ApplyResources(this._rbModeFixedLength, "_rbModeFixedLength");
            this._rbModeFixedLength.Name = "_rbModeFixedLength";
            this._rbModeFixedLength.CheckedChanged += new System.EventHandler(this._rbMode_CheckedChanged);
            // 
            // _labelMinimum
            // 
            resources.ApplyResources(this._labelMinimum, "_labelMinimum");
            this._labelMinimum.Name = "_labelMinimum";
            // 
            // _textBoxMinimum
            // 
            resources.ApplyResources(this._textBoxMinimum, "_textBoxMinimum");
            this._textBoxMinimum.Name = "_textBoxMinimum";
            this._textBoxMinimum.TextChanged += new System.EventHandler(this._textBoxMinimum_TextChanged);
            // 
            // _labelMaximum
            // 
            resources.ApplyResources(this._labelMaximum, "_labelMaximum");
            this._labelMaximum.Name = "_labelMaximum";
            // 
            // _textBoxMaximum
            // 
            resources.ApplyResources(this._textBoxMaximum, "_textBoxMaximum");
            this._textBoxMaximum.Name = "_textBoxMaximum";
            this._textBoxMaximum.TextChanged += new System.EventHandler(this._textBoxMaximum_TextChanged);
            // 
            // _labelLength
            // 
            resources.ApplyResources(this._labelLength, "_labelLength");
            this._labelLength.Name = "_labelLength";
            // 
            // _textBoxLength
            // 
            resources.ApplyResources(this._textBoxLength, "_textBoxLength");
            this._textBoxLength.Name = "_textBoxLength";
            this._textBoxLength.TextChanged += new System.EventHandler(this._textBoxLength_TextChanged);
            // 
            // _checkBoxGrid
            // 
            resources.ApplyResources(this._checkBoxGrid, "_checkBoxGrid");
            this._checkBoxGrid.Name = "_checkBoxGrid";
            this._checkBoxGrid.CheckedChanged += new System.EventHandler(this._checkBoxGrid_CheckedChanged);
            // 
            // _gridColorSelectionControl
            // 
            resources.ApplyResources(this._gridColorSelectionControl, "_gridColorSelectionControl");
            this._gridColorSelectionControl.Name = "_gridColorSelectionControl";
            this._gridColorSelectionControl.SelectedColorChanged += new System.EventHandler(this._gridColorSelectionControl_SelectedColorChanged);
            // 
            // _checkBoxDescription
            // 
            resources.ApplyResources(this._checkBoxDescription, "_checkBoxDescription");
            this._checkBoxDescription.Name = "_checkBoxDescription";
            this._checkBoxDescription.CheckedChanged += new System.EventHandler(this._checkBoxDescription_CheckedChanged);
            // 
            // _textBoxDescription
            // 
            resources.ApplyResources(this._textBoxDescription, "_textBoxDescription");
            this._textBoxDescription.Name = "_textBoxDescription";
            this._textBoxDescription.TextChanged += new System.EventHandler(this._textBoxDescription_TextChanged);
            // 
            // _labelDescriptionHint
            // 
            resources.ApplyResources(this._labelDescriptionHint, "_labelDescriptionHint");
            this._labelDescriptionHint.Name = "_labelDescriptionHint";
            // 
            // _labelFont
            // 
            resources.ApplyResources(this._labelFont, "_labelFont");
            this._labelFont.Name = "_labelFont";
            // 
            // _fontSelectionControl
            // 
            resources.ApplyResources(this._fontSelectionControl, "_fontSelectionControl");
            this._fontSelectionControl.Name = "_fontSelectionControl";
            this._fontSelectionControl.SelectedFontChanged += new System.EventHandler(this._fontSelectionControl_SelectedFontChanged);
            // 
            // _labelFontName
            // 
            resources.ApplyResources(this._labelFontName, "_labelFontName");
            this._labelFontName.Name = "_labelFontName";
            // 
            // _groupBoxTickMarks
            // 
            this._groupBoxTickMarks.Controls.Add(this._checkBoxFixedSpacing);
            this._groupBoxTickMarks.Controls.Add(this._labelTickMarkDistance);
            this._groupBoxTickMarks.Controls.Add(this._textBoxTickMarkDistance);
            this._groupBoxTickMarks.Controls.Add(this._labelTickMarkSubdivisions);
            this._groupBoxTickMarks.Controls.Add(this._textBoxTickMarkSubdivisions);
            resources.ApplyResources(this._groupBoxTickMarks, "_groupBoxTickMarks");
            this._groupBoxTickMarks.Name = "_groupBoxTickMarks";
            this._groupBoxTickMarks.TabStop = false;
            // 
            // _checkBoxFixedSpacing
            // 
            resources.ApplyResources(this._checkBoxFixedSpacing, "_checkBoxFixedSpacing");
            this._checkBoxFixedSpacing.Name = "_checkBoxFixedSpacing";
            this._checkBoxFixedSpacing.CheckedChanged += new System.EventHandler(this._checkBoxFixedSpacing_CheckedChanged);
            // 
            // _labelTickMarkDistance
            // 
            resources.ApplyResources(this._labelTickMarkDistance, "_labelTickMarkDistance");
            this._labelTickMarkDistance.Name = "_labelTickMarkDistance";
            // 
            // _textBoxTickMarkDistance
            // 
            resources.ApplyResources(this._textBoxTickMarkDistance, "_textBoxTickMarkDistance");
            this._textBoxTickMarkDistance.Name = "_textBoxTickMarkDistance";
            this._textBoxTickMarkDistance.TextChanged += new System.EventHandler(this._textBoxTickMarkDistance_TextChanged);
            // 
            // _labelTickMarkSubdivisions
            // 
            resources.ApplyResources(this._labelTickMarkSubdivisions, "_labelTickMarkSubdivisions");
            this._labelTickMarkSubdivisions.Name = "_labelTickMarkSubdivisions";
            // 
            // _textBoxTickMarkSubdivisions
            // 
            resources.ApplyResources(this._textBoxTickMarkSubdivisions, "_textBoxTickMarkSubdivisions");
            this._textBoxTickMarkSubdivisions.Name = "_textBoxTickMarkSubdivisions";
            this._textBoxTickMarkSubdivisions.TextChanged += new System.EventHandler(this._textBoxTickMarkSubdivisions_TextChanged);
            // 
            // _buttonReset
            // 
            resources.ApplyResources(this._buttonReset, "_buttonReset");
            this._buttonReset.Name = "_buttonReset";
            this._buttonReset.Click += new System.EventHandler(this._buttonReset_Click);
            // 
            // _btUseAsDefault
            // 
            resources.ApplyResources(this._btUseAsDefault, "_btUseAsDefault");
            this._btUseAsDefault.Name = "_btUseAsDefault";
            this._btUseAsDefault.Click += new System.EventHandler(this._btUseAsDefault_Click);
            // 
            // _btPreview
            // 
            resources.ApplyResources(this._btPreview, "_btPreview");
            this._btPreview.Name = "_btPreview";
            this._btPreview.Click += new System.EventHandler(this._btPreview_Click);
            // 
            // _errorProvider
            // 
            this._errorProvider.ContainerControl = this;
            // 
            // this (AxisSettingsControl)
            // 
            this.Controls.Add(this._groupBoxAxis);
            this.Controls.Add(this._groupBoxTickMarks);
            this.Controls.Add(this._buttonReset);
            this.Controls.Add(this._btUseAsDefault);
            this.Controls.Add(this._btPreview);
            resources.ApplyResources(this, "$this");
            this.Name = "AxisSettingsControl";
            this._groupBoxAxis.ResumeLayout(false);
            this._groupBoxAxis.PerformLayout();
            this._groupBoxTickMarks.ResumeLayout(false);
            this._groupBoxTickMarks.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this._errorProvider)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion

        #region IAxisSettingsControlModelListener Members

        /// <summary>
        /// A hidden row is left out by the layout engine, so the rows below move up.
        /// </summary>
        public void SetVisible(EditorPosition editorPosition, bool bVisible)
        {
            // Maps a position to the controls of its row. Most positions cover a label plus an
            // editor, while TickMarks covers the whole group box.
            switch (editorPosition)
            {
                case EditorPosition.DisplayMode:
                    _labelDisplayMode.Visible = bVisible;
                    _rbModeAuto.Visible = bVisible;
                    _rbModeFixed.Visible = bVisible;
                    // The fixed-length radio button needs both its own position and DisplayMode to
                    // be shown. For example, after SetVisible(FixedLength, false), a later
                    // SetVisible(DisplayMode, true) still keeps it hidden.
                    _rbModeFixedLength.Visible = bVisible && IsShown(EditorPosition.FixedLength);
                    break;
                case EditorPosition.FixedLength:
                    // Mirrors the DisplayMode case. Showing FixedLength while DisplayMode is
                    // hidden leaves the button hidden, and it appears once DisplayMode is shown.
                    _rbModeFixedLength.Visible = bVisible && IsShown(EditorPosition.DisplayMode);
                    break;
                case EditorPosition.Minimum:
                    _labelMinimum.Visible = bVisible;
                    _textBoxMinimum.Visible = bVisible;
                    break;
                case EditorPosition.Maximum:
                    _labelMaximum.Visible = bVisible;
                    _textBoxMaximum.Visible = bVisible;
                    break;
                case EditorPosition.Length:
                    _labelLength.Visible = bVisible;
                    _textBoxLength.Visible = bVisible;
                    break;
                case EditorPosition.GridColor:
                    _gridColorSelectionControl.Visible = bVisible;
                    break;
                case EditorPosition.DescriptionAvailable:
                    _checkBoxDescription.Visible = bVisible;
                    break;
                case EditorPosition.DescriptionText:
                    _textBoxDescription.Visible = bVisible;
                    _labelDescriptionHint.Visible = bVisible;
                    break;
                case EditorPosition.TickMarks:
                    _groupBoxTickMarks.Visible = bVisible;
                    break;
                case EditorPosition.FixedSpacing:
                    _checkBoxFixedSpacing.Visible = bVisible;
                    break;
                case EditorPosition.TickMarkDistance:
                    _labelTickMarkDistance.Visible = bVisible;
                    _textBoxTickMarkDistance.Visible = bVisible;
                    break;
                case EditorPosition.TickMarkSubdivisions:
                    _labelTickMarkSubdivisions.Visible = bVisible;
                    _textBoxTickMarkSubdivisions.Visible = bVisible;
                    break;
                default:
                    // Positions without controls here return before the hidden set and the layout
                    // are touched, so they never count as hidden.
                    return;
            }

            // The set is updated after the Visible flags and before PerformLayout, because the
            // layout engine reads IsShown rather than Control.Visible. HashSet Add and Remove
            // ignore duplicates, so repeating a call with the same value leaves the set unchanged.
            if (bVisible)
            {
                _hiddenPositions.Remove(editorPosition);
            }
            else
            {
                _hiddenPositions.Add(editorPosition);
            }
            // Moves the rows below the changed one up or down at once.
            PerformLayout();
        }

        public void SetEnabled(EditorPosition editorPosition, bool bEnable)
        {
            // Unlike SetVisible, this only sets Enabled and needs no new layout. Positions not
            // listed do nothing.
            switch (editorPosition)
            {
                case EditorPosition.DisplayMode:
                    _labelDisplayMode.Enabled = bEnable;
                    _rbModeAuto.Enabled = bEnable;
                    _rbModeFixed.Enabled = bEnable;
                    // DisplayMode also sets the fixed-length button, overriding an earlier
                    // SetEnabled(FixedLength, ...). When both calls are used, the later one
                    // decides that button's state.
                    _rbModeFixedLength.Enabled = bEnable;
                    break;
                case EditorPosition.FixedLength:
                    _rbModeFixedLength.Enabled = bEnable;
                    break;
                case EditorPosition.Minimum:
                    _labelMinimum.Enabled = bEnable;
                    _textBoxMinimum.Enabled = bEnable;
                    break;
                case EditorPosition.Maximum:
                    _labelMaximum.Enabled = bEnable;
                    _textBoxMaximum.Enabled = bEnable;
                    break;
                case EditorPosition.Length:
                    _labelLength.Enabled = bEnable;
                    _textBoxLength.Enabled = bEnable;
                    break;
                case EditorPosition.GridColor:
                    _gridColorSelectionControl.Enabled = bEnable;
                    break;
                case EditorPosition.DescriptionAvailable:
                    _checkBoxDescription.Enabled = bEnable;
                    break;
                case EditorPosition.DescriptionText:
                    _textBoxDescription.Enabled = bEnable;
                    _labelDescriptionHint.Enabled = bEnable;
                    break;
                case EditorPosition.TickMarks:
                    // Disabling the group box disables everything in it; enabling it again gives
                    // the children back their own state.
                    _groupBoxTickMarks.Enabled = bEnable;
                    break;
                case EditorPosition.FixedSpacing:
                    _checkBoxFixedSpacing.Enabled = bEnable;
                    break;
                case EditorPosition.TickMarkDistance:
                    _labelTickMarkDistance.Enabled = bEnable;
                    _textBoxTickMarkDistance.Enabled = bEnable;
                    break;
                case EditorPosition.TickMarkSubdivisions:
                    _labelTickMarkSubdivisions.Enabled = bEnable;
                    _textBoxTickMarkSubdivisions.Enabled = bEnable;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Passing an empty message to ErrorProvider.SetError removes the icon.
        /// </summary>
        public void ShowError(EditorPosition editorPosition, string stErrorMsg)
        {
            // Only positions with a text box can carry an error icon. Other positions leave
            // control null, and nothing happens.
            Control control = null;
            switch (editorPosition)
            {
                case EditorPosition.Minimum:
                    control = _textBoxMinimum;
                    break;
                case EditorPosition.Maximum:
                    control = _textBoxMaximum;
                    break;
                case EditorPosition.Length:
                    control = _textBoxLength;
                    break;
                case EditorPosition.DescriptionText:
                    control = _textBoxDescription;
                    break;
                case EditorPosition.TickMarkDistance:
                    control = _textBoxTickMarkDistance;
                    break;
                case EditorPosition.TickMarkSubdivisions:
                    control = _textBoxTickMarkSubdivisions;
                    break;
                default:
                    break;
            }

            if (control != null)
            {
                // A null message is turned into an empty one, so null also clears the icon.
                _errorProvider.SetError(control, stErrorMsg ?? string.Empty);
                // Places the icon to the left of the text box.
                _errorProvider.SetIconAlignment(control, ErrorIconAlignment.MiddleLeft);
            }
        }

        public void ShowDisplayMode(EAxisScaleMode eAxisScaleMode)
        {
            _bFromController = true;
            try
            {
                // Checking one radio button unchecks the others; the flag keeps those events from
                // the controller.
                switch (eAxisScaleMode)
                {
                    // Each scale mode maps to one button. A value not listed here leaves the
                    // current selection unchanged.
                    case EAxisScaleMode.RecordRange:
                        _rbModeAuto.Checked = true;
                        break;
                    case EAxisScaleMode.Absolute:
                        _rbModeFixed.Checked = true;
                        break;
                    case EAxisScaleMode.Relative:
                        _rbModeFixedLength.Checked = true;
                        break;
                }
            }
            finally
            {
                // Reset in finally so that an exception thrown while the buttons change cannot
                // leave later user edits unreported.
                _bFromController = false;
            }
        }

        public void ShowMinimumValue(string stValue)
        {
            // Minimum, maximum and length arrive as text that is already formatted; the view
            // itself does no parsing.
            ShowText(_textBoxMinimum, stValue);
        }

        public void ShowMaximumValue(string stValue)
        {
            ShowText(_textBoxMaximum, stValue);
        }

        public void ShowRange(string stRange)
        {
            ShowText(_textBoxLength, stRange);
        }

        public void ShowGrid(bool bGrid)
        {
            _bFromController = true;
            try
            {
                // Setting Checked to a different value raises CheckedChanged synchronously. The
                // flag makes _checkBoxGrid_CheckedChanged skip the controller.
                _checkBoxGrid.Checked = bGrid;
            }
            finally
            {
                _bFromController = false;
            }
        }

        public void ShowGridColor(Color color)
        {
            _bFromController = true;
            try
            {
                // Whether this call raises SelectedColorChanged is decided inside
                // ColorSelectionControl. If it does, the flag keeps
                // _gridColorSelectionControl_SelectedColorChanged from reporting it.
                _gridColorSelectionControl.SetSelectedColor(color, false);
            }
            finally
            {
                _bFromController = false;
            }
        }

        /// <summary>
        /// ShowDescription has two overloads: this one sets the check box, and the string one sets
        /// the text box.
        /// </summary>
        public void ShowDescription(bool bDescriptionAvailable)
        {
            _bFromController = true;
            try
            {
                _checkBoxDescription.Checked = bDescriptionAvailable;
            }
            finally
            {
                _bFromController = false;
            }
        }

        public void ShowDescription(string stDescriptionText)
        {
            ShowText(_textBoxDescription, stDescriptionText);
        }

        public void ShowFixedSpacing(bool bFixedSpacing)
        {
            _bFromController = true;
            try
            {
                // Guarded like the grid check box, so _checkBoxFixedSpacing_CheckedChanged does
                // not echo the value back.
                _checkBoxFixedSpacing.Checked = bFixedSpacing;
            }
            finally
            {
                _bFromController = false;
            }
        }

        public void ShowTickMarkDistance(string stDistance)
        {
            ShowText(_textBoxTickMarkDistance, stDistance);
        }

        public void ShowTickMarkSubdivisions(int iCountSubdivisions)
        {
            // The integer is turned into text with the invariant culture, so the box's text does
            // not depend on regional settings. TickMarkSubdivisionsChanged later sends it back as
            // trimmed text, not as a number.
            ShowText(_textBoxTickMarkSubdivisions, iCountSubdivisions.ToString(CultureInfo.InvariantCulture));
        }

        public void ShowFont(Font font)
        {
            // Setting the font of the selection control raises no event, so no flag is needed.
            _fontSelectionControl.SelectedFont = font;
            // The name label is refreshed here as well, because the font control's event handler,
            // which also updates it, does not run for this assignment.
            _labelFontName.Text = GetFontText(font);
        }

        public void ShowAxisDescriptionHint(string stHint)
        {
            // Null becomes empty, which collapses the hint row to zero height.
            _labelDescriptionHint.Text = stHint ?? string.Empty;
            // The hint's text decides whether it takes a row and how tall that row is, so the
            // layout is redone after every change.
            PerformLayout();
        }

        #endregion

        #region Helpers

        /// <summary>
        /// Shared by every text-valued Show method. Null shows as an empty box, and the flag
        /// suppresses the TextChanged handler of whichever box is written.
        /// </summary>
        private void ShowText(TextBox textBox, string stText)
        {
            _bFromController = true;
            try
            {
                textBox.Text = stText ?? string.Empty;
            }
            finally
            {
                _bFromController = false;
            }
        }

        /// <summary>
        /// For example "Arial, 12 pt".
        /// </summary>
        private static string GetFontText(Font font)
        {
            if (font == null)
            {
                // A null font gives an empty name label rather than an exception.
                return string.Empty;
            }
            // SizeInPoints is a float formatted with the current culture. A 10.5-point font
            // therefore reads "10.5 pt" under an English culture and "10,5 pt" under a culture
            // that uses a decimal comma.
            return string.Format(CultureInfo.CurrentCulture, "{0}, {1} pt", font.Name, font.SizeInPoints);
        }

        /// <summary>
        /// Used by the layout engine, which must not rely on Control.Visible while the control
        /// itself is not shown yet.
        /// </summary>
        private bool IsShown(EditorPosition editorPosition)
        {
            // A position counts as shown unless SetVisible hid it, so positions never passed to
            // SetVisible are shown.
            return !_hiddenPositions.Contains(editorPosition);
        }

        #endregion

        #region Events / delegates

        private void _rbMode_CheckedChanged(object sender, EventArgs e)
        {
            // The cast relies on this handler being attached only to the three mode radio buttons,
            // as InitializeComponent does.
            RadioButton radioButton = (RadioButton)sender;
            // Only the button that became checked reports, so a change is reported once.
            if (_bFromController == false && radioButton.Checked)
            {
                if (_axisSettingsControlViewListener != null)
                {
                    // Starts at RecordRange so that _rbModeAuto, which matches neither comparison
                    // below, maps to it.
                    EAxisScaleMode eAxisScaleMode = EAxisScaleMode.RecordRange;
                    if (radioButton == _rbModeFixed)
                    {
                        eAxisScaleMode = EAxisScaleMode.Absolute;
                    }
                    else if (radioButton == _rbModeFixedLength)
                    {
                        eAxisScaleMode = EAxisScaleMode.Relative;
                    }
                    _axisSettingsControlViewListener.DisplayModeChanged(eAxisScaleMode);
                }
            }
        }

        private void _textBoxMinimum_TextChanged(object sender, EventArgs e)
        {
            if (_bFromController == false)
            {
                if (_axisSettingsControlViewListener != null)
                {
                    // Both bounds are passed, because the controller checks them as a pair.
                    _axisSettingsControlViewListener.MinimumValueChanged(_textBoxMinimum.Text.Trim(), _textBoxMaximum.Text.Trim());
                }
            }
        }

        private void _textBoxMaximum_TextChanged(object sender, EventArgs e)
        {
            if (_bFromController == false)
            {
                if (_axisSettingsControlViewListener != null)
                {
                    // The argument order is minimum then maximum here too, even though this
                    // handler belongs to the maximum box.
                    _axisSettingsControlViewListener.MaximumValueChanged(_textBoxMinimum.Text.Trim(), _textBoxMaximum.Text.Trim());
                }
            }
        }

        private void _textBoxLength_TextChanged(object sender, EventArgs e)
        {
            if (_bFromController == false)
            {
                if (_axisSettingsControlViewListener != null)
                {
                    // The text is trimmed, so leading or trailing spaces never reach the
                    // controller.
                    _axisSettingsControlViewListener.LengthChanged(_textBoxLength.Text.Trim());
                }
            }
        }

        private void _checkBoxGrid_CheckedChanged(object sender, EventArgs e)
        {
            if (_bFromController == false)
            {
                if (_axisSettingsControlViewListener != null)
                {
                    _axisSettingsControlViewListener.GridChanged(_checkBoxGrid.Checked);
                }
            }
        }

        private void _gridColorSelectionControl_SelectedColorChanged(object sender, EventArgs e)
        {
            if (_bFromController == false)
            {
                if (_axisSettingsControlViewListener != null)
                {
                    // Reports the colour the selection control holds after the change.
                    _axisSettingsControlViewListener.GridColorChanged(_gridColorSelectionControl.SelectedColor);
                }
            }
        }

        private void _checkBoxDescription_CheckedChanged(object sender, EventArgs e)
        {
            if (_bFromController == false)
            {
                if (_axisSettingsControlViewListener != null)
                {
                    // Shares its method name with the text handler below; the bool overload is
                    // chosen here.
                    _axisSettingsControlViewListener.DescriptionChanged(_checkBoxDescription.Checked);
                }
            }
        }

        private void _textBoxDescription_TextChanged(object sender, EventArgs e)
        {
            if (_bFromController == false)
            {
                if (_axisSettingsControlViewListener != null)
                {
                    // The description is free text and is passed on as typed.
                    _axisSettingsControlViewListener.DescriptionChanged(_textBoxDescription.Text);
                }
            }
        }

        private void _fontSelectionControl_SelectedFontChanged(object sender, EventArgs e)
        {
            // This handler does not consult _bFromController. It always refreshes the name label
            // and forwards the font whenever a listener is set.
            Font font = _fontSelectionControl.SelectedFont;
            _labelFontName.Text = GetFontText(font);
            if (_axisSettingsControlViewListener != null)
            {
                _axisSettingsControlViewListener.FontChanged(font);
            }
        }

        private void _checkBoxFixedSpacing_CheckedChanged(object sender, EventArgs e)
        {
            if (_bFromController == false)
            {
                if (_axisSettingsControlViewListener != null)
                {
                    _axisSettingsControlViewListener.FixedSpacingChanged(_checkBoxFixedSpacing.Checked);
                }
            }
        }

        private void _textBoxTickMarkDistance_TextChanged(object sender, EventArgs e)
        {
            if (_bFromController == false)
            {
                if (_axisSettingsControlViewListener != null)
                {
                    _axisSettingsControlViewListener.TickMarkDistanceChanged(_textBoxTickMarkDistance.Text.Trim());
                }
            }
        }

        private void _textBoxTickMarkSubdivisions_TextChanged(object sender, EventArgs e)
        {
            if (_bFromController == false)
            {
                if (_axisSettingsControlViewListener != null)
                {
                    // Passes the trimmed text, not a number.
                    _axisSettingsControlViewListener.TickMarkSubdivisionsChanged(_textBoxTickMarkSubdivisions.Text.Trim());
                }
            }
        }

        private void _buttonReset_Click(object sender, EventArgs e)
        {
            if (_axisSettingsControlViewListener != null)
            {
                // Button clicks are forwarded without the _bFromController check, because no Show
                // method clicks a button.
                _axisSettingsControlViewListener.Reset();
            }
        }

        private void _btUseAsDefault_Click(object sender, EventArgs e)
        {
            if (_axisSettingsControlViewListener != null)
            {
                // Forwarded only when a listener is set, like the other buttons.
                _axisSettingsControlViewListener.UseAsDefault();
            }
        }

        private void _btPreview_Click(object sender, EventArgs e)
        {
            if (_axisSettingsControlViewListener != null)
            {
                // A click with no listener is ignored.
                _axisSettingsControlViewListener.Preview();
            }
        }

        #endregion

        #region Layout

        public override LayoutEngine LayoutEngine
        {
            get
            {
                // Created on the first request and kept, so the scale factors are read once per
                // control instance.
                if (_layoutEngine == null)
                {
                    _layoutEngine = new AxisSettingsControlLayoutEngine();
                }

                return _layoutEngine;
            }
        }

        /// <summary>
        /// Lays out the axis group box above the tick mark group box, one row per setting, with a
        /// label column as wide as the widest label, and the buttons below. Rows hidden through
        /// SetVisible are left out.
        /// </summary>
        private sealed class AxisSettingsControlLayoutEngine : LayoutEngine
        {
            /// <summary>
            /// The width and height factors from ScalingMeasuringForm.ScalingFactors, taken at
            /// construction and applied to every fixed pixel distance in Layout.
            /// </summary>
            private readonly float _fScaleFactorX;
            private readonly float _fScaleFactorY;

            internal AxisSettingsControlLayoutEngine()
            {
                var sizeF = ScalingMeasuringForm.ScalingFactors;

                _fScaleFactorX = sizeF.Width;
                _fScaleFactorY = sizeF.Height;
            }

            public override bool Layout(object container, LayoutEventArgs layoutEventArgs)
            {
                // The cast holds because only the LayoutEngine property of AxisSettingsControl
                // creates this private engine.
                AxisSettingsControl control = (AxisSettingsControl)container;

                // init size to measure; the check boxes in the label column count with the room
                // for their box
                Size maxTextSize = Size.Empty;

                // The label column is sized by the widest text among all row labels, including
                // rows hidden through SetVisible. As a result, showing or hiding rows does not
                // change the column width.
                maxTextSize = GetMaxTextSize(control._labelDisplayMode, 0, maxTextSize);
                maxTextSize = GetMaxTextSize(control._labelMinimum, 0, maxTextSize);
                maxTextSize = GetMaxTextSize(control._labelMaximum, 0, maxTextSize);
                maxTextSize = GetMaxTextSize(control._labelLength, 0, maxTextSize);
                // Check boxes sit in the label column, so their width is counted with 20 scaled
                // pixels added for the box; at a scale of 1.5 that is 30.
                maxTextSize = GetMaxTextSize(control._checkBoxGrid, ScaleHorizontally(20), maxTextSize);
                maxTextSize = GetMaxTextSize(control._checkBoxDescription, ScaleHorizontally(20), maxTextSize);
                maxTextSize = GetMaxTextSize(control._labelFont, 0, maxTextSize);
                maxTextSize = GetMaxTextSize(control._labelTickMarkDistance, 0, maxTextSize);
                maxTextSize = GetMaxTextSize(control._labelTickMarkSubdivisions, 0, maxTextSize);

                // adapt pixel values according system settings
                int lTextWidth = maxTextSize.Width + 20;		// label text width
                int lTextHeight = maxTextSize.Height;			// label text height
                // The check box height is the text height plus 4 scaled pixels. With 15-pixel text
                // at scale 1 it is 19, which is centred in a 21-pixel row with a 1-pixel offset.
                int lCheckBoxHeight = lTextHeight + ScaleVertically(4);

                // Every fixed distance from here on goes through the scale factors and is
                // truncated; at factor 1.25, for example, 14 becomes 17 and 21 becomes 26. The 20
                // pixels added to the text width above are not scaled.
                int lLeft = ScaleHorizontally(14);				// left margin
                int lCtrlTop = ScaleVertically(21);				// first ctrl top position

                int lCtrlHeight = ScaleVertically(21);			// height of the group box controls
                int lButtonCtrlHeight = ScaleVertically(23);	// height of the push buttons
                int lButtonWidth = ScaleHorizontally(100);		// width of the push buttons
                int lFontButtonWidth = ScaleHorizontally(80);	// width of the font button

                int lVertDiff = ScaleVertically(5);				// vertical diff between two ctrl rows
                int lHorzDiff = ScaleHorizontally(8);			// horizontal diff between two ctrl columns
                int lGroupBoxDiff = ScaleVertically(8);			// vertical diff between the group boxes
                int lFrameWidth = ScaleHorizontally(3);			// frame width of group box ctrl

                // At scale 1 with a widest label of 80 pixels, lTextWidth is 100 and the editor
                // column starts at 14 + 100 + 8 = 122.
                int lCtrlLeft = lLeft + lTextWidth + lHorzDiff;	// controls left position
                int lCtrlRowDiff = lCtrlHeight + lVertDiff;		// controls row difference

                // init var for all control position calculation
                int lBoundsWidth = control.Bounds.Width;
                int lGroupBoxWidth = lBoundsWidth - ScaleHorizontally(2);
                // The group box is 2 scaled pixels narrower than the control, and editors fill it
                // minus two column gaps, never narrower than 40 scaled pixels. Continuing the
                // example, a 400-pixel-wide control gives 398 - 122 - 16 = 260.
                int lCtrlWidth = Math.Max(ScaleHorizontally(40), lGroupBoxWidth - lCtrlLeft - 2 * lHorzDiff);
                // lTop runs down inside the axis group box. Child coordinates are relative to the
                // group box that holds them, so the first row starts lCtrlTop below that box's top
                // edge.
                int lTop = lCtrlTop;

                // display mode: label and one radio button per row
                if (control.IsShown(EditorPosition.DisplayMode))
                {
                    // Display mode takes two or three rows. The label shares the first row with
                    // the auto button, and each further button takes a row of its own.
                    SetLabelBounds(control._labelDisplayMode, lLeft, lTop, lTextWidth, lCtrlHeight, lTextHeight);
                    SetBounds(control._rbModeAuto, lCtrlLeft, lTop, lCtrlWidth, lCtrlHeight);
                    lTop += lCtrlRowDiff;
                    SetBounds(control._rbModeFixed, lCtrlLeft, lTop, lCtrlWidth, lCtrlHeight);
                    lTop += lCtrlRowDiff;
                    // Hiding FixedLength drops the third row, so the minimum row moves up by one
                    // row step, which is 26 pixels at scale 1.
                    if (control.IsShown(EditorPosition.FixedLength))
                    {
                        SetBounds(control._rbModeFixedLength, lCtrlLeft, lTop, lCtrlWidth, lCtrlHeight);
                        lTop += lCtrlRowDiff;
                    }
                }

                // minimum
                if (control.IsShown(EditorPosition.Minimum))
                {
                    SetLabelBounds(control._labelMinimum, lLeft, lTop, lTextWidth, lCtrlHeight, lTextHeight);
                    SetBounds(control._textBoxMinimum, lCtrlLeft, lTop, lCtrlWidth, lCtrlHeight);
                    lTop += lCtrlRowDiff;
                }

                // maximum
                if (control.IsShown(EditorPosition.Maximum))
                {
                    SetLabelBounds(control._labelMaximum, lLeft, lTop, lTextWidth, lCtrlHeight, lTextHeight);
                    SetBounds(control._textBoxMaximum, lCtrlLeft, lTop, lCtrlWidth, lCtrlHeight);
                    lTop += lCtrlRowDiff;
                }

                // length
                if (control.IsShown(EditorPosition.Length))
                {
                    SetLabelBounds(control._labelLength, lLeft, lTop, lTextWidth, lCtrlHeight, lTextHeight);
                    SetBounds(control._textBoxLength, lCtrlLeft, lTop, lCtrlWidth, lCtrlHeight);
                    lTop += lCtrlRowDiff;
                }

                // grid check box and grid color
                SetBounds(control._checkBoxGrid, lLeft, lTop + Math.Max(0, (lCtrlHeight - lCheckBoxHeight) / 2), lTextWidth, lCheckBoxHeight);
                // Only the colour selector depends on visibility here. The grid check box and the
                // row step always apply, so this row never disappears. The selector is one frame
                // width wider and one pixel taller than the other editors.
                if (control.IsShown(EditorPosition.GridColor))
                {
                    SetBounds(control._gridColorSelectionControl, lCtrlLeft, lTop, lCtrlWidth + lFrameWidth, lCtrlHeight + 1);
                }
                lTop += lCtrlRowDiff;

                // description check box and text
                bool bDescriptionAvailable = control.IsShown(EditorPosition.DescriptionAvailable);
                bool bDescriptionText = control.IsShown(EditorPosition.DescriptionText);
                // The description row stays while either its check box or its text box is shown,
                // and is dropped only when both are hidden.
                if (bDescriptionAvailable || bDescriptionText)
                {
                    if (bDescriptionAvailable)
                    {
                        SetBounds(control._checkBoxDescription, lLeft, lTop + Math.Max(0, (lCtrlHeight - lCheckBoxHeight) / 2), lTextWidth, lCheckBoxHeight);
                    }
                    if (bDescriptionText)
                    {
                        SetBounds(control._textBoxDescription, lCtrlLeft, lTop, lCtrlWidth, lCtrlHeight);
                    }
                    lTop += lCtrlRowDiff;

                    // the hint below the description takes a row only when there is one
                    if (bDescriptionText && control._labelDescriptionHint.Text.Length > 0)
                    {
                        // The hint wraps within the editor column width and is measured with word
                        // breaks, so a hint that needs two lines gets about twice the height of a
                        // one-line hint, plus a row gap.
                        int lHintHeight = TextRenderer.MeasureText(control._labelDescriptionHint.Text, control._labelDescriptionHint.Font,
                            new Size(lCtrlWidth, int.MaxValue), TextFormatFlags.WordBreak).Height;
                        SetBounds(control._labelDescriptionHint, lCtrlLeft, lTop, lCtrlWidth, lHintHeight);
                        lTop += lHintHeight + lVertDiff;
                    }
                    else
                    {
                        // With no hint text, or with the description text hidden, the label still
                        // gets zero-height bounds so that it takes up no space.
                        SetBounds(control._labelDescriptionHint, lCtrlLeft, lTop, lCtrlWidth, 0);
                    }
                }

                // font button and the name of the font
                SetLabelBounds(control._labelFont, lLeft, lTop, lTextWidth, lCtrlHeight, lTextHeight);
                // The font button starts one pixel higher and uses the push-button height, and the
                // row step after it uses that taller height too.
                SetBounds(control._fontSelectionControl, lCtrlLeft, lTop - 1, lFontButtonWidth, lButtonCtrlHeight);
                // The font name fills the rest of the editor column after the button and a gap.
                // Its width is clamped at 0 when the column is narrower than the button.
                SetLabelBounds(control._labelFontName, lCtrlLeft + lFontButtonWidth + lHorzDiff, lTop,
                    Math.Max(0, lCtrlWidth - lFontButtonWidth - lHorzDiff), lCtrlHeight, lTextHeight);
                lTop += lButtonCtrlHeight + lVertDiff;

                // AxisGroupBox
                SetBounds(control._groupBoxAxis, ScaleHorizontally(1), 0, lGroupBoxWidth, lTop + lVertDiff);
                // The axis group box sits at the top with a height of the rows' total plus one
                // gap. The tick mark box and the buttons are placed from its bottom edge.
                int lBottom = control._groupBoxAxis.Bounds.Bottom;

                // tick marks, within their group box
                if (control.IsShown(EditorPosition.TickMarks))
                {
                    // Rows restart at lCtrlTop because the tick mark controls are positioned
                    // inside their own group box.
                    lTop = lCtrlTop;

                    if (control.IsShown(EditorPosition.FixedSpacing))
                    {
                        // The fixed-spacing check box spans from the left margin across almost the
                        // full box, with no label column.
                        SetBounds(control._checkBoxFixedSpacing, lLeft, lTop, lGroupBoxWidth - lLeft - lHorzDiff, lCheckBoxHeight);
                        lTop += lCtrlRowDiff;
                    }

                    if (control.IsShown(EditorPosition.TickMarkDistance))
                    {
                        SetLabelBounds(control._labelTickMarkDistance, lLeft, lTop, lTextWidth, lCtrlHeight, lTextHeight);
                        SetBounds(control._textBoxTickMarkDistance, lCtrlLeft, lTop, lCtrlWidth, lCtrlHeight);
                        lTop += lCtrlRowDiff;
                    }

                    if (control.IsShown(EditorPosition.TickMarkSubdivisions))
                    {
                        SetLabelBounds(control._labelTickMarkSubdivisions, lLeft, lTop, lTextWidth, lCtrlHeight, lTextHeight);
                        SetBounds(control._textBoxTickMarkSubdivisions, lCtrlLeft, lTop, lCtrlWidth, lCtrlHeight);
                        lTop += lCtrlRowDiff;
                    }

                    // TickMarksGroupBox
                    SetBounds(control._groupBoxTickMarks, ScaleHorizontally(1), lBottom + lGroupBoxDiff, lGroupBoxWidth, lTop + lVertDiff);
                    // When TickMarks is hidden this block is skipped. The tick mark group box then
                    // keeps its last bounds, and the buttons are placed from the axis group box.
                    lBottom = control._groupBoxTickMarks.Bounds.Bottom;
                }

                // buttons at the bottom, but never over the group boxes
                int lButtonTop = Math.Max(lBottom + lGroupBoxDiff, control.Bounds.Height - lButtonCtrlHeight - ScaleVertically(12));
                // At scale 1, with the boxes ending at 420, a control 500 high puts the buttons at
                // max(428, 465) = 465. A control 400 high puts them at 428, directly under the
                // boxes.
                int lButtonLeft = lLeft;
                SetBounds(control._buttonReset, lButtonLeft, lButtonTop, lButtonWidth, lButtonCtrlHeight);
                // The three buttons go left to right, each 100 scaled pixels wide with 6 scaled
                // pixels between them.
                lButtonLeft += lButtonWidth + ScaleHorizontally(6);
                SetBounds(control._btUseAsDefault, lButtonLeft, lButtonTop, lButtonWidth, lButtonCtrlHeight);
                lButtonLeft += lButtonWidth + ScaleHorizontally(6);
                SetBounds(control._btPreview, lButtonLeft, lButtonTop, lButtonWidth, lButtonCtrlHeight);

                // Returning false tells the framework that the parent of this control needs no
                // layout pass because of this one.
                return false;
            }

            private int ScaleHorizontally(int iWidth)
            {
                // The cast truncates toward zero, so 7 at factor 1.5 becomes 10, not 11.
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
                // For example, a 21-pixel row and 15-pixel text give an offset of 3. Text taller
                // than the row is not moved up; it starts at the row top.
                label.Bounds = new Rectangle(lX, lY + Math.Max(0, (lRowHeight - lTextHeight) / 2), lWidth, lTextHeight);
            }

            private static Size GetMaxTextSize(Control control, int lExtraWidth, Size currMaxSize)
            {
                // Measures the text in the control's own font on a single line. The result can
                // only grow the running maximum, never shrink it.
                Size newSize = TextRenderer.MeasureText(control.Text, control.Font);
                int maxWidth = Math.Max(currMaxSize.Width, newSize.Width + lExtraWidth);
                int maxHeight = Math.Max(currMaxSize.Height, newSize.Height);

                return new Size(maxWidth, maxHeight);
            }
        }

        /// <summary>
        /// Created lazily by the LayoutEngine property.
        /// </summary>
        private AxisSettingsControlLayoutEngine _layoutEngine;

        #endregion

        #region Attributes

        /// <summary>
        /// The child controls below are created and wired to their handlers in InitializeComponent,
        /// and the layout engine sets their bounds.
        /// </summary>
        private GroupBox _groupBoxAxis;
        private Label _labelDisplayMode;
        private RadioButton _rbModeAuto;
        private RadioButton _rbModeFixed;
        private RadioButton _rbModeFixedLength;
        private Label _labelMinimum;
        private TextBox _textBoxMinimum;
        private Label _labelMaximum;
        private TextBox _textBoxMaximum;
        private Label _labelLength;
        private TextBox _textBoxLength;
        private CheckBox _checkBoxGrid;
        private ColorSelectionControl _gridColorSelectionControl;
        private CheckBox _checkBoxDescription;
        private TextBox _textBoxDescription;
        private Label _labelDescriptionHint;
        private Label _labelFont;
        private FontSelectionControl _fontSelectionControl;
        private Label _labelFontName;
        private GroupBox _groupBoxTickMarks;
        private CheckBox _checkBoxFixedSpacing;
        private Label _labelTickMarkDistance;
        private TextBox _textBoxTickMarkDistance;
        private Label _labelTickMarkSubdivisions;
        private IntegerTextBox _textBoxTickMarkSubdivisions;
        private Button _buttonReset;
        private Button _btUseAsDefault;
        private Button _btPreview;
        private ErrorProvider _errorProvider;
        private IContainer components;

        #endregion
    }
}
