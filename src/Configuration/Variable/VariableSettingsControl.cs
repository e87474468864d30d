/*
 * A WinForms user control that shows and edits the settings of one trace variable: its expression
 * in an IEC text editor, a signal choice, graph color, line and point type, and a lower and an
 * upper warning area, each with a limit and a color. Data flows in two directions. A controller
 * pushes values in through the IVariableSettingsControlModelListener methods, and user edits flow
 * out through event handlers to the view listener set with the Controller property. Each Show
 * method raises _bFromController around its update, so the change events it triggers are not
 * reported back to the controller. The expression editor is created later, by
 * InitializeVariableSelection, so calls that use it depend on that having run. Positions of all
 * child controls come from the nested VariableSettingsControlLayoutEngine rather than from
 * designer coordinates.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Windows.Forms.Layout;
using PELTELOR.ElreVia.IECTextEditor;
using PELTELOR.ElreVia.InputAssistant;
using PELTELOR.ElreVia.Trace.Configuration.Common;
using PELTELOR.ElreVia.TraceObject;
using PELTELOR.ElreVia.Controls.Controls;
using Utils = PELTELOR.ElreVia.Trace.Configuration.Common.Utils;

namespace PELTELOR.ElreVia.Trace.Configuration.Variable
{
    public partial class VariableSettingsControl : UserControl, IVariableSettingsControlModelListener
    {
        #region Attributes

        /// <summary>
        /// Receives every user change. It stays null until the Controller property is set, so the
        /// change handlers check it before reporting.
        /// </summary>
        private IVariableSettingsControlViewListener _variableSettingsControlViewListener = null;

        // set while the controller updates the view, so that no change is reported back
        private bool _bFromController = false;

        #endregion

        #region Properties

        internal const string HelpURL = "elrevia.chm::/_cds_dlg_trace_configuration.htm";
        
        #endregion

        #region Constructors

        /// <summary>
        /// InitializeComponent fills _cbSignal with two resource strings, and the empty string
        /// added here becomes a third entry at index 2. Since ShowSignal and
        /// _cbSignal_SelectedIndexChanged treat the item index as the ESignal value cast to byte,
        /// the item order must follow the enum numbering.
        /// </summary>
        public VariableSettingsControl()
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();

            // add one empty element
            _cbSignal.Items.Add(string.Empty);
        }

        #endregion

        #region Dispose

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Managed children are disposed only on an explicit Dispose, not from a finalizer.
            if (disposing)
            {
                if (components != null)
                {
                    // The container holds the ErrorProvider and ToolTip, which InitializeComponent
                    // created with this.components, so both are released here.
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(VariableSettingsControl));
            this._panelTraceVariable = new System.Windows.Forms.Panel();
            this._cmbLineType = new PELTELOR.ElreVia.Controls.Controls.IconComboBox();
            this._labelGraphType = new System.Windows.Forms.Label();
            this._labelGraphColor = new System.Windows.Forms.Label();
            this._btLauchInputAssistant = new System.Windows.Forms.Button();
            this._groupBoxVariableSettings = new System.Windows.Forms.GroupBox();
            this._VariableLabel = new System.Windows.Forms.Label();
            this._MaxWarningColorSelectionControl = new PELTELOR.ElreVia.Trace.Configuration.Common.ColorSelectionControl();
            this._MinWarningColorSelectionControl = new PELTELOR.ElreVia.Trace.Configuration.Common.ColorSelectionControl();
            this._GraphColorSelectionControl = new PELTELOR.ElreVia.Trace.Configuration.Common.ColorSelectionControl();
            this._cmbPointType = new PELTELOR.ElreVia.Controls.Controls.IconComboBox();
            this._labelPointType = new System.Windows.Forms.Label();
            this._cbSignal = new System.Windows.Forms.ComboBox();
            this._labelMaxWarningColor = new System.Windows.Forms.Label();
            this._textBoxCriticalUpperLimit = new System.Windows.Forms.TextBox();
            this._checkBoxActivateMaxWarningArea = new System.Windows.Forms.CheckBox();
            this._labelCriticalUpperLimit = new System.Windows.Forms.Label();
            this._labelMinWarningColor = new System.Windows.Forms.Label();
            this._textBoxCriticalLowerLimit = new System.Windows.Forms.TextBox();
            this._checkBoxActivateMinWarningArea = new System.Windows.Forms.CheckBox();
            this._labelCriticalLowerLimit = new System.Windows.Forms.Label();
            this._errorProvider = new System.Windows.Forms.ErrorProvider(this.components);
            this.m_tt = new System.Windows.Forms.ToolTip(this.components);
            this._groupBoxVariableSettings.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this._errorProvider)).BeginInit();
            this.SuspendLayout();
            // 
            // _panelTraceVariable
            // 
            resources.ApplyResources(this._panelTraceVariable, "_panelTraceVariable");
            this._panelTraceVariable.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this._panelTraceVariable.Name = "_panelTraceVariable";
            // 
            // _cmbLineType
            // 
            this._cmbLineType.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
            this._cmbLineType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            resources.ApplyResources(this._cmbLineType, "_cmbLineType");
            this._cmbLineType.Name = "_cmbLineType";
            this.m_tt.SetToolTip(this._cmbLineType, resources.GetString("_cmbLineType.ToolTip"));
            this._cmbLineType.SelectedIndexChanged += new System.EventHandler(this._cbLineType_SelectedIndexChanged);
            // 
            // _labelGraphType
            // 
            resources.ApplyResources(this._labelGraphType, "_labelGraphType");
            this._labelGraphType.Name = "_labelGraphType";
            // 
            // _labelGraphColor
            // 
            resources.ApplyResources(this._labelGraphColor, "_labelGraphColor");
            this._labelGraphColor.Name = "_labelGraphColor";
            // 
            // _btLauchInputAssistant
            // 
            resources.ApplyResources(this._btLauchInputAssistant, "_btLauchInputAssistant");
            this._btLauchInputAssistant.Name = "_btLauchInputAssistant";
            this._btLauchInputAssistant.Click += new System.EventHandler(this._btLauchInputAssistant_Click);
            // 
            // _groupBoxVariableSettings
            // 
            this._groupBoxVariableSettings.Controls.Add(this._VariableLabel);
            this._groupBoxVariableSettings.Controls.Add(this._MaxWarningColorSelectionControl);
            this._groupBoxVariableSettings.Controls.Add(this._MinWarningColorSelectionControl);
            this._groupBoxVariableSettings.Controls.Add(this._GraphColorSelectionControl);
            this._groupBoxVariableSettings.Controls.Add(this._cmbPointType);
            this._groupBoxVariableSettings.Controls.Add(this._labelPointType);
            this._groupBoxVariableSettings.Controls.Add(this._panelTraceVariable);
            this._groupBoxVariableSettings.Controls.Add(this._cbSignal);
            this._groupBoxVariableSettings.Controls.Add(this._cmbLineType);
            this._groupBoxVariableSettings.Controls.Add(this._labelGraphType);
            this._groupBoxVariableSettings.Controls.Add(this._labelMaxWarningColor);
            this._groupBoxVariableSettings.Controls.Add(this._labelGraphColor);
            this._groupBoxVariableSettings.Controls.Add(this._textBoxCriticalUpperLimit);
            this._groupBoxVariableSettings.Controls.Add(this._btLauchInputAssistant);
            this._groupBoxVariableSettings.Controls.Add(this._checkBoxActivateMaxWarningArea);
            this._groupBoxVariableSettings.Controls.Add(this._labelCriticalUpperLimit);
            this._groupBoxVariableSettings.Controls.Add(this._labelMinWarningColor);
            this._groupBoxVariableSettings.Controls.Add(this._textBoxCriticalLowerLimit);
            this._groupBoxVariableSettings.Controls.Add(this._checkBoxActivateMinWarningArea);
            this._groupBoxVariableSettings.Controls.Add(this._labelCriticalLowerLimit);
            resources.ApplyResources(this._groupBoxVariableSettings, "_groupBoxVariableSettings");
            this._groupBoxVariableSettings.Name = "_groupBoxVariableSettings";
            this._groupBoxVariableSettings.TabStop = false;
            // 
            // _VariableLabel
            // 
            resources.ApplyResources(this._VariableLabel, "_VariableLabel");
            this._VariableLabel.Name = "_VariableLabel";
            // 
            // _MaxWarningColorSelectionControl
            // 
            resources.ApplyResources(this._MaxWarningColorSelectionControl, "_MaxWarningColorSelectionControl");
            this._MaxWarningColorSelectionControl.Name = "_MaxWarningColorSelectionControl";
            this._MaxWarningColorSelectionControl.SelectedColorChanged += new System.EventHandler(this._colorPickerMaxWarningColor_SelectedColorChanged);
            // 
            // _MinWarningColorSelectionControl
            // 
            resources.ApplyResources(this._MinWarningColorSelectionControl, "_MinWarningColorSelectionControl");
            this._MinWarningColorSelectionControl.Name = "_MinWarningColorSelectionControl";
            this._MinWarningColorSelectionControl.SelectedColorChanged += new System.EventHandler(this._colorPickerMinWarningColor_SelectedColorChanged);
            // 
            // _GraphColorSelectionControl
            // 
            resources.ApplyResources(this._GraphColorSelectionControl, "_GraphColorSelectionControl");
            this._GraphColorSelectionControl.Name = "_GraphColorSelectionControl";
            this._GraphColorSelectionControl.SelectedColorChanged += new System.EventHandler(this.GraphColorPicker_SelectedColorChanged);
            // 
            // _cmbPointType
            // 
            this._cmbPointType.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
            this._cmbPointType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this._cmbPointType.Items.AddRange(new object[] {
            resources.GetString("_cmbPointType.Items"),
            resources.GetString("_cmbPointType.Items1"),
            resources.GetString("_cmbPointType.Items2")});
            resources.ApplyResources(this._cmbPointType, "_cmbPointType");
            this._cmbPointType.Name = "_cmbPointType";
            this.m_tt.SetToolTip(this._cmbPointType, resources.GetString("_cmbPointType.ToolTip"));
            this._cmbPointType.SelectedIndexChanged += new System.EventHandler(this._cbPointType_SelectedIndexChanged);
            // 
            // _labelPointType
            // 
            resources.ApplyResources(this._labelPointType, "_labelPointType");
            this._labelPointType.Name = "_labelPointType";
            // 
            // _cbSignal
            // 
            this._cbSignal.BackColor = System.Drawing.SystemColors.Control;
            this._cbSignal.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            resources.ApplyResources(this._cbSignal, "_cbSignal");
            this._cbSignal.FormattingEnabled = true;
            this._cbSignal.Items.AddRange(new object[] {
            resources.GetString("_cbSignal.Items"),
            resources.GetString("_cbSignal.Items1")});
            this._cbSignal.Name = "_cbSignal";
            this._cbSignal.SelectedIndexChanged += new System.EventHandler(this._cbSignal_SelectedIndexChanged);
            // 
            // _labelMaxWarningColor
            // 
            resources.ApplyResources(this._labelMaxWarningColor, "_labelMaxWarningColor");
            this._labelMaxWarningColor.Name = "_labelMaxWarningColor";
            // 
            // _textBoxCriticalUpperLimit
            // 
            resources.ApplyResources(this._textBoxCriticalUpperLimit, "_textBoxCriticalUpperLimit");
            this._textBoxCriticalUpperLimit.Name = "_textBoxCriticalUpperLimit";
            this._textBoxCriticalUpperLimit.TextChanged += new System.EventHandler(this._textBoxCriticalUpperLimit_TextChanged);
            // 
            // _checkBoxActivateMaxWarningArea
            // 
            resources.ApplyResources(this._checkBoxActivateMaxWarningArea, "_checkBoxActivateMaxWarningArea");
            this._checkBoxActivateMaxWarningArea.Name = "_checkBoxActivateMaxWarningArea";
            this._checkBoxActivateMaxWarningArea.CheckedChanged += new System.EventHandler(this._checkBoxActivateMaxWarningArea_CheckedChanged);
            // 
            // _labelCriticalUpperLimit
            // 
            resources.ApplyResources(this._labelCriticalUpperLimit, "_labelCriticalUpperLimit");
            this._labelCriticalUpperLimit.Name = "_labelCriticalUpperLimit";
            // 
            // _labelMinWarningColor
            // 
            resources.ApplyResources(this._labelMinWarningColor, "_labelMinWarningColor");
            this._labelMinWarningColor.Name = "_labelMinWarningColor";
            // 
            // _textBoxCriticalLowerLimit
            // 
            resources.ApplyResources(this._textBoxCriticalLowerLimit, "_textBoxCriticalLowerLimit");
            this._textBoxCriticalLowerLimit.Name = "_textBoxCriticalLowerLimit";
            this._textBoxCriticalLowerLimit.TextChanged += new System.EventHandler(this._textBoxCriticalLowerLimit_TextChanged);
            // 
            // _checkBoxActivateMinWarningArea
            // 
            resources.ApplyResources(this._checkBoxActivateMinWarningArea, "_checkBoxActivateMinWarningArea");
            this._checkBoxActivateMinWarningArea.Name = "_checkBoxActivateMinWarningArea";
            this._checkBoxActivateMinWarningArea.CheckedChanged += new System.EventHandler(this._checkBoxActivateMinWarningArea_CheckedChanged);
            // 
            // _labelCriticalLowerLimit
            // 
            resources.ApplyResources(this._labelCriticalLowerLimit, "_labelCriticalLowerLimit");
            this._labelCriticalLowerLimit.Name = "_labelCriticalLowerLimit";
            // 
            // _errorProvider
            // 
            this._errorProvider.ContainerControl = this;
            // 
            // this (VariableSettingsControl)
            // 
            this.Controls.Add(this._groupBoxVariableSettings);
            resources.ApplyResources(this, "$this");
            this.Name = "VariableSettingsControl";
            this._groupBoxVariableSettings.ResumeLayout(false);
            this._groupBoxVariableSettings.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this._errorProvider)).EndInit();
            this.ResumeLayout(false);

		}

		#endregion

        #region IVariableSettingsControlModelListener Members
        
        /// <summary>
        /// Maps an editor position to the controls that belong to it. Positions without a case,
        /// such as ParameterSelection, change nothing.
        /// </summary>
        public void SetEnabled(EditorPosition editorPosition, bool bEnable)
        {
            switch (editorPosition)
            {
                case EditorPosition.Variable:
                    _panelTraceVariable.Enabled = bEnable;
                    // The editor exists only after InitializeVariableSelection, so before that the
                    // panel, signal combo and label are switched alone.
                    if (_editorTraceVariable != null && _editorTraceVariable.Control != null)
                    {
                        _editorTraceVariable.Control.Enabled = bEnable;
                        // Along with disabling the editor, it is made read-only. ShowVariable
                        // keeps that flag when it writes text.
                        _editorTraceVariable.ReadOnly = !bEnable;
                    }
                    _cbSignal.Enabled = bEnable;
                    _VariableLabel.Enabled = bEnable;
                    break;
                case EditorPosition.LauchInputAssistantVariable:
                    _btLauchInputAssistant.Enabled = bEnable;
                    break;
                case EditorPosition.MinWarningArea:
                    _labelCriticalLowerLimit.Enabled = bEnable;
                    _textBoxCriticalLowerLimit.Enabled = bEnable;
                    break;
                case EditorPosition.MinColor:
                    _labelMinWarningColor.Enabled = bEnable;
                    _MinWarningColorSelectionControl.Enabled = bEnable;
                    break;
                case EditorPosition.MaxWarningArea:
                    _labelCriticalUpperLimit.Enabled = bEnable;
                    _textBoxCriticalUpperLimit.Enabled = bEnable;
                    break;
                case EditorPosition.MaxColor:
                    _labelMaxWarningColor.Enabled = bEnable;
                    _MaxWarningColorSelectionControl.Enabled = bEnable;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Only ParameterSelection has an effect. The signal combo and the plain label are shown in
        /// turn, never together, and the layout engine places whichever one is visible in the first
        /// row.
        /// </summary>
        public void SetVisible(EditorPosition editorPosition, bool bVisible)
        {
            if (editorPosition == EditorPosition.ParameterSelection)
            {
                _cbSignal.Visible = bVisible;
                _VariableLabel.Visible = !bVisible;
            }
        }

        public void SetFocus(EditorPosition editorPosition)
        {
            if (editorPosition == EditorPosition.Variable && _editorTraceVariable != null && _editorTraceVariable.Control != null)
            {
                // Focus moves input to the editor, and Select also activates it within its
                // container.
                _editorTraceVariable.Control.Focus();
                _editorTraceVariable.Control.Select();
            }
        }

        /// <summary>
        /// Attaches the message to the control for that position. With ErrorProvider an empty
        /// message clears the icon. The color positions have no error display.
        /// </summary>
        public void ShowError(EditorPosition editorPosition, EKindOfError eKindOfError, string stErrorMsg)
        {
            switch (editorPosition)
            {
                case EditorPosition.Variable:
                    _errorProvider.SetError(_panelTraceVariable, stErrorMsg);
                    _errorProvider.SetIconAlignment(_panelTraceVariable, ErrorIconAlignment.MiddleLeft);
                    break;
                case EditorPosition.MinWarningArea:
                    _errorProvider.SetError(_textBoxCriticalLowerLimit, stErrorMsg);
                    _errorProvider.SetIconAlignment(_textBoxCriticalLowerLimit, ErrorIconAlignment.MiddleLeft);
                    break;
                case EditorPosition.MaxWarningArea:
                    _errorProvider.SetError(_textBoxCriticalUpperLimit, stErrorMsg);
                    _errorProvider.SetIconAlignment(_textBoxCriticalUpperLimit, ErrorIconAlignment.MiddleLeft);
                    break;
                case EditorPosition.MinColor:
                case EditorPosition.MaxColor:
                default:
                    break;
            }
        }
        
        public void Select(InputPosition inputPosition, short sOffset, int nLength)
        {
            // Acts only on a start position with a positive length and a non-negative offset. For
            // example, offset 3 and length 5 selects five characters beginning at index 3. This
            // dereferences the editor, so InitializeVariableSelection must have run first.
            if (nLength > 0 && sOffset >= 0 && inputPosition == InputPosition.Start)
            {
                _editorTraceVariable.Select(sOffset, nLength);
            }
        }

        public void InitializeVariableSelection(IInputAssistantCategory[] inputAssistantCategories, IntelliSenseItemsCallback callback)
        {
            // The editor is created only once. Later calls keep the first editor and ignore the
            // new categories and callback.
            if (_editorTraceVariable == null)
            {
                _editorTraceVariable = Utils.CreateIECEditor(_panelTraceVariable,
                                                             new EventHandler(TraceVariable_TextChanged),
                                                             true,
                                                             inputAssistantCategories,
                                                             callback);
                // Key presses in the editor go to OnKeyDown, where F2 opens the input assistant.
                _editorTraceVariable.KeyDown += new KeyEventHandler(OnKeyDown);
            }
        }

        public void ShowVariable(string stVariable)
        {
            // Suppresses TraceVariable_TextChanged, so this text is not reported as a user edit.
            // The finally block clears the flag even if the update throws.
            _bFromController = true;
            try
            {
                // A read-only editor would refuse the new text, so ReadOnly is lifted briefly and
                // then restored to its previous value.
                bool bReadOnly = _editorTraceVariable.ReadOnly;
                _editorTraceVariable.ReadOnly = false;
                _editorTraceVariable.Text = stVariable;
                _editorTraceVariable.ReadOnly = bReadOnly;
            }
            finally
            {
                _bFromController = false;
            }
        }

        public void ShowSignal(ESignal eSignal, bool bNotUnique)
        {
            _bFromController = true;
            try
            {
                // When the selected variables disagree, the index of ESignal.Unknown is selected
                // instead of a real signal.
                _cbSignal.SelectedIndex = (byte)(bNotUnique ? ESignal.Unknown : eSignal);
            }
            finally
            {
                _bFromController = false;
            }
        }

        public void ShowGraphColor(Color color, bool bNotUnique)
        {
            _bFromController = true;
            try
            {
                _GraphColorSelectionControl.SetSelectedColor(color, bNotUnique);
            }
            finally
            {
                _bFromController = false;
            }
        }

        public void ShowLineTypes(ICollection<ELineType> lineTypes)
        {
            _bFromController = true;
            try
            {
                // The list is rebuilt from scratch on every call. Clearing it can raise
                // SelectedIndexChanged, which the flag keeps from reaching the controller.
                _cmbLineType.Items.Clear();

                // Add values to graph types combobox
                foreach (ELineType lineType in lineTypes)
                {
                    string stLocalizedName = Utils.GetLocalizedName(lineType);
                    Icon icon = Utils.GetIcon(lineType);
                    // Line types without an icon are left out. ShowLineType selects by enum value
                    // used as an index, so that index matches the intended entry only when the
                    // items follow enum order with none skipped.
                    if (icon != null)
                    {
                        IconComboBoxItem iconItem = new IconComboBoxItem(stLocalizedName, icon, lineType);
                        _cmbLineType.Items.Add(iconItem);
                    }
                }
            }
            finally
            {
                _bFromController = false;
            }
        }

        public void ShowLineType(ELineType eLineType, bool bNotUnique)
        {
            _bFromController = true;
            try
            {
                // When the values are not unique, the index of ELineType.Unknown is shown.
                _cmbLineType.SelectedIndex = (byte)(bNotUnique ? ELineType.Unknown : eLineType);
            }
            finally
            {
                _bFromController = false;
            }
        }

        public void ShowPointTypes(ICollection<EPointType> pointTypes)
        {
            _bFromController = true;
            try
            {
                // Rebuilt like the line types. The three resource items from InitializeComponent
                // are discarded here.
                _cmbPointType.Items.Clear();

                // Add values to point types combobox
                foreach (EPointType pointType in pointTypes)
                {
                    string stLocalizedName = Utils.GetLocalizedName(pointType);
                    Icon icon = Utils.GetIcon(pointType);
                    // Point types without an icon are skipped, which has the same index
                    // consequence as for line types.
                    if (icon != null)
                    {
                        IconComboBoxItem iconItem = new IconComboBoxItem(stLocalizedName, icon, pointType);
                        _cmbPointType.Items.Add(iconItem);
                    }
                }
            }
            finally
            {
                _bFromController = false;
            }
        }

        public void ShowPointType(EPointType ePointType, bool bNotUnique)
        {
            _bFromController = true;
            try
            {
                // When the values are not unique, the index of EPointType.Unknown is selected.
                _cmbPointType.SelectedIndex = (byte)(bNotUnique ? EPointType.Unknown : ePointType);
            }
            finally
            {
                _bFromController = false;
            }
        }

        public void ShowActivateMinWarningOption(bool bActiveWarning, bool bNotUnique)
        {
            _bFromController = true;
            try
            {
                // Maps to three states: not unique gives Indeterminate, otherwise true gives
                // Checked and false gives Unchecked.
                CheckState checkState = bNotUnique ? CheckState.Indeterminate :
                                                    bActiveWarning ?
                                                    CheckState.Checked :
                                                    CheckState.Unchecked;
                _checkBoxActivateMinWarningArea.CheckState = checkState;
            }
            finally
            {
                _bFromController = false;
            }
        }

        public void ShowLowerLimit(string stLimit, bool bNotUnique)
        {
            _bFromController = true;
            try
            {
                // Mixed values show an empty box rather than one variable's limit.
                _textBoxCriticalLowerLimit.Text = bNotUnique ? string.Empty : stLimit;
            }
            finally
            {
                _bFromController = false;
            }
        }

        public void ShowMinWarningColor(Color color, bool bNotUnique)
        {
            _bFromController = true;
            try
            {
                // The color control receives the not-unique flag and displays that state itself.
                _MinWarningColorSelectionControl.SetSelectedColor(color, bNotUnique);
            }
            finally
            {
                _bFromController = false;
            }
        }

        public void ShowActivateMaxWarningOption(bool bActiveWarning, bool bNotUnique)
        {
            _bFromController = true;
            try
            {
                // Uses the same three-state mapping as the lower warning checkbox.
                CheckState checkState = bNotUnique ? CheckState.Indeterminate :
                                                    bActiveWarning ?
                                                    CheckState.Checked :
                                                    CheckState.Unchecked;
                _checkBoxActivateMaxWarningArea.CheckState = checkState;
            }
            finally
            {
                _bFromController = false;
            }
        }

        public void ShowUpperLimit(string stLimit, bool bNotUnique)
        {
            _bFromController = true;
            try
            {
                // As with the lower limit, mixed values leave the box empty.
                _textBoxCriticalUpperLimit.Text = bNotUnique ? string.Empty : stLimit;
            }
            finally
            {
                _bFromController = false;
            }
        }

        public void ShowMaxWarningColor(Color color, bool bNotUnique)
        {
            _bFromController = true;
            try
            {
                // The controller's flag passes straight through to the color control.
                _MaxWarningColorSelectionControl.SetSelectedColor(color, bNotUnique);
            }
            finally
            {
                _bFromController = false;
            }
        }

        #endregion

        #region Events / delegates

        private void TraceVariable_TextChanged(object sender, EventArgs e)
        {
            if (_bFromController == false)
            {
                if (_variableSettingsControlViewListener != null)
                {
                    // The expression is reported with surrounding whitespace removed, so "  x "
                    // arrives as "x".
                    _variableSettingsControlViewListener.VariableChanged(_editorTraceVariable.Text.Trim());
                }
            }
        }

        private void _checkBoxActivateMinWarningArea_CheckedChanged(object sender, EventArgs e)
        {
            if (_bFromController == false)
            {
                if (_variableSettingsControlViewListener != null)
                {
                    // CheckBox.Checked is true for both Checked and Indeterminate, so only
                    // Unchecked reports false.
                    _variableSettingsControlViewListener.ActivateMinWarningOptionChanged(_checkBoxActivateMinWarningArea.Checked);
                }
            }
        }

        private void _checkBoxActivateMaxWarningArea_CheckedChanged(object sender, EventArgs e)
        {
            if (_bFromController == false)
            {
                if (_variableSettingsControlViewListener != null)
                {
                    // Same reporting rule as the lower warning checkbox.
                    _variableSettingsControlViewListener.ActivateMaxWarningOptionChanged(_checkBoxActivateMaxWarningArea.Checked);
                }
            }
        }

        private void GraphColorPicker_SelectedColorChanged(object sender, EventArgs e)
        {
            if (_bFromController == false)
            {
                if (_variableSettingsControlViewListener != null)
                {
                    Color color = _GraphColorSelectionControl.SelectedColor;
                    // Reports whether the color control is showing its unknown color, in addition
                    // to the color value.
                    bool bNotUnique = _GraphColorSelectionControl.IsUnknownColorSelected;

                    _variableSettingsControlViewListener.GraphColorChanged(color, bNotUnique);
                }
            }
        }
        
        private void _cbLineType_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (_bFromController == false)
            {
                if (_variableSettingsControlViewListener != null)
                {
                    // The selected index is turned back into the enum value, which mirrors the
                    // cast in ShowLineType.
                    _variableSettingsControlViewListener.LineTypeChanged((ELineType)(byte)_cmbLineType.SelectedIndex);
                }
            }
        }

        private void _cbPointType_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (_bFromController == false)
            {
                if (_variableSettingsControlViewListener != null)
                {
                    // Same index-to-enum conversion as in ShowPointType.
                    _variableSettingsControlViewListener.PointTypeChanged((EPointType)(byte)_cmbPointType.SelectedIndex);
                }
            }
        }

        private void _colorPickerMinWarningColor_SelectedColorChanged(object sender, EventArgs e)
        {
            if (_bFromController == false)
            {
                if (_variableSettingsControlViewListener != null)
                {
                    Color color = _MinWarningColorSelectionControl.SelectedColor;
                    // Sends the unknown-color state together with the color.
                    bool bNotUnique = _MinWarningColorSelectionControl.IsUnknownColorSelected;

                    _variableSettingsControlViewListener.MinWarningColorChanged(color, bNotUnique);
                }
            }
        }
        
        private void _colorPickerMaxWarningColor_SelectedColorChanged(object sender, EventArgs e)
        {
            if (_bFromController == false)
            {
                if (_variableSettingsControlViewListener != null)
                {
                    Color color = _MaxWarningColorSelectionControl.SelectedColor;
                    // Reports the same way as the lower warning color.
                    bool bNotUnique = _MaxWarningColorSelectionControl.IsUnknownColorSelected;

                    _variableSettingsControlViewListener.MaxWarningColorChanged(color, bNotUnique);
                }
            }
        }

        private void _textBoxCriticalLowerLimit_TextChanged(object sender, EventArgs e)
        {
            if (_bFromController == false)
            {
                if (_variableSettingsControlViewListener != null)
                {
                    // The limit text is trimmed but not parsed here. Checking it is left to the
                    // listener, which can answer through ShowError.
                    _variableSettingsControlViewListener.LowerLimitChanged(_textBoxCriticalLowerLimit.Text.Trim());
                }
            }
        }

        private void _textBoxCriticalUpperLimit_TextChanged(object sender, EventArgs e)
        {
            if (_bFromController == false)
            {
                if (_variableSettingsControlViewListener != null)
                {
                    // Trimmed the same way as the lower limit, and not parsed here.
                    _variableSettingsControlViewListener.UpperLimitChanged(_textBoxCriticalUpperLimit.Text.Trim());
                }
            }
        }

        private void _cbSignal_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (_bFromController == false)
            {
                if(_variableSettingsControlViewListener != null)
                {
                    // The index maps to ESignal by position, which relies on the item order set up
                    // in the constructor.
                    ESignal signal = (ESignal)(byte) _cbSignal.SelectedIndex;
                    _variableSettingsControlViewListener.SignalChanged(signal);
                }
            }
        }

        private void _btLauchInputAssistant_Click(object sender, EventArgs e)
        {
            // Passes this control and the variable position so the listener knows where to insert
            // the assistant's result.
            _variableSettingsControlViewListener.LauchInputAssistant(this, EditorPosition.LauchInputAssistantVariable);
        }

        void OnKeyDown(object sender, KeyEventArgs e)
        {
            // F2 key, fire event to lauch input assistant
            if (Keys.F2 == e.KeyCode && sender == _editorTraceVariable)
            {
                _variableSettingsControlViewListener.LauchInputAssistant(this, EditorPosition.LauchInputAssistantVariable);
            }

            // Every key event, F2 included, is also handed to Utils.TrySelectAll.
            Utils.TrySelectAll(sender, e);
        }

        #endregion

        #region Layout

        /// <summary>
        /// WinForms asks this property for the engine that lays out the children. The engine is
        /// built on first request and reused afterwards, so the scale factors it reads in its
        /// constructor stay fixed for this instance.
        /// </summary>
        public override LayoutEngine LayoutEngine
        {
            get
            {
                if (_layoutEngine == null)
                {
                    _layoutEngine = new VariableSettingsControlLayoutEngine();
                }

                return _layoutEngine;
            }
        }

        #endregion

        #region Attributes

        /// <summary>
        /// Shows the line and point type tooltips set in InitializeComponent.
        /// </summary>
        private ToolTip m_tt;

        private IconComboBox _cmbPointType;
        private Label _labelPointType;
        private Common.ColorSelectionControl _MaxWarningColorSelectionControl;
        private Common.ColorSelectionControl _MinWarningColorSelectionControl;
        private Common.ColorSelectionControl _GraphColorSelectionControl;
        private Panel _panelTraceVariable;
        private IconComboBox _cmbLineType;
        private Button _btLauchInputAssistant;
        private GroupBox _groupBoxVariableSettings;
        private Label _labelGraphColor;
        private Label _labelGraphType;
        private CheckBox _checkBoxActivateMinWarningArea;
        private Label _labelMinWarningColor;
        private TextBox _textBoxCriticalLowerLimit;
        private Label _labelCriticalLowerLimit;
        private Label _labelMaxWarningColor;
        private TextBox _textBoxCriticalUpperLimit;
        private Label _labelCriticalUpperLimit;
        private CheckBox _checkBoxActivateMaxWarningArea;
        private ErrorProvider _errorProvider;
        /// <summary>
        /// Null until InitializeVariableSelection creates it inside _panelTraceVariable. The layout
        /// engine then gives it the panel's bounds.
        /// </summary>
        private ISingleLineIECTextEditor3 _editorTraceVariable;
        private ComboBox _cbSignal;
        private Label _VariableLabel;
        /// <summary>
        /// Owns the ErrorProvider and the ToolTip and is disposed in Dispose.
        /// </summary>
        private IContainer components;

        /// <summary>
        /// The cached engine returned by the LayoutEngine property.
        /// </summary>
        private VariableSettingsControlLayoutEngine _layoutEngine;

        #endregion
    }
}
