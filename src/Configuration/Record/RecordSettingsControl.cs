/*
 * A WinForms view for the record settings of a trace: the trigger, the task, the record condition,
 * the comment, the resolution and several options. User edits raise handlers that pass the new
 * value to the listener set through Controller. The listener pushes values back through the Show,
 * SetEnabled, SetVisible and ShowError methods. Each of those write methods sets _bFromController
 * around its writes, so the change events it causes are not echoed back. Combobox indexes are
 * turned into values through _tasks and _triggerEdges, which ShowTasks and ShowTriggerEdges fill
 * and which must be filled before ShowTask or ShowTriggerEdge can select anything. The three IEC
 * editors exist only after their Initialize...Selection call, and rows hidden through SetVisible
 * are left out by RecordSettingsControlLayoutEngine.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Windows.Forms.Layout;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.IECTextEditor;
using PELTELOR.ElreVia.InputAssistant;
using PELTELOR.ElreVia.Trace.Configuration.Common;
using PELTELOR.ElreVia.Trace.Configuration.Common.Task;
using PELTELOR.ElreVia.Controls.Controls;
using Utils = PELTELOR.ElreVia.Trace.Configuration.Common.Utils;

namespace PELTELOR.ElreVia.Trace.Configuration.Record
{
    /// <summary>
    /// View of the record settings: task, trigger, record condition, resolution and the other
    /// options of the trace record. User edits go to the controller, and the controller pushes
    /// values, errors and enable/visible states back through IRecordSettingsControlModelListener.
    /// </summary>
    public partial class RecordSettingsControl : UserControl, IRecordSettingsControlModelListener
    {
        #region Attributes

        /// <summary>
        /// Stays null until the Controller setter runs. Every handler checks it for null, so edits
        /// made before then are dropped rather than queued.
        /// </summary>
        private IRecordSettingsControlViewListener _recordSettingsControlViewListener = null;

        // set while the controller updates the view, so that no change is reported back
        private bool _bFromController = false;

        /// <summary>
        /// The tasks in the order of the task combobox items.
        /// </summary>
        private readonly List<ITaskWrapper> _tasks = new List<ITaskWrapper>();

        /// <summary>
        /// The trigger edges in the order of the trigger edge combobox items.
        /// </summary>
        private readonly List<TriggerEdge> _triggerEdges = new List<TriggerEdge>();

        /// <summary>
        /// Positions hidden through SetVisible. The layout engine leaves their rows out.
        /// </summary>
        private readonly HashSet<EditorPosition> _hiddenPositions = new HashSet<EditorPosition>();

        #endregion

        #region Constructors

        /// <summary>
        /// The signal items (Variable, Parameter) and the resolution items (ms, µs) come from the
        /// resources in enum order, because the handlers treat the combobox index as the enum
        /// value.
        /// </summary>
        public RecordSettingsControl()
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();
        }

        #endregion

        #region Dispose

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Only the designer container is disposed here. The error provider and the tooltip
            // belong to it; the editors are children of their panels.
            if (disposing)
            {
                if (components != null)
                {
                    // Disposing the container also disposes the error provider and the tooltip,
                    // because InitializeComponent created both with this.components.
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(RecordSettingsControl));
            this._groupBoxTrigger = new System.Windows.Forms.GroupBox();
            this._checkBoxTrigger = new System.Windows.Forms.CheckBox();
            this._cbTriggerSignal = new System.Windows.Forms.ComboBox();
            this._labelTriggerVariable = new System.Windows.Forms.Label();
            this._panelTriggerVariable = new System.Windows.Forms.Panel();
            this._btLauchInputAssistantTriggerVariable = new System.Windows.Forms.Button();
            this._labelTriggerEdge = new System.Windows.Forms.Label();
            this._cmbTriggerEdge = new PELTELOR.ElreVia.Controls.Controls.IconComboBox();
            this._labelPostTrigger = new System.Windows.Forms.Label();
            this._textBoxPostTrigger = new PELTELOR.ElreVia.Trace.Configuration.Common.IntegerTextBox();
            this._labelTriggerLevel = new System.Windows.Forms.Label();
            this._panelTriggerLevel = new System.Windows.Forms.Panel();
            this._btLauchInputAssistantTriggerLevel = new System.Windows.Forms.Button();
            this._groupBoxRecord = new System.Windows.Forms.GroupBox();
            this._labelTask = new System.Windows.Forms.Label();
            this._cmbTask = new System.Windows.Forms.ComboBox();
            this._labelRecordCondition = new System.Windows.Forms.Label();
            this._panelRecordCondition = new System.Windows.Forms.Panel();
            this._btLauchInputAssistantRecordCondition = new System.Windows.Forms.Button();
            this._labelComment = new System.Windows.Forms.Label();
            this._textBoxComment = new System.Windows.Forms.TextBox();
            this._labelResolution = new System.Windows.Forms.Label();
            this._cmbResolution = new System.Windows.Forms.ComboBox();
            this._checkBoxAutostart = new System.Windows.Forms.CheckBox();
            this._checkBoxGenerateVisuCode = new System.Windows.Forms.CheckBox();
            this._labelBufferDuration = new System.Windows.Forms.Label();
            this._labelBufferDurationValue = new System.Windows.Forms.Label();
            this._btAdvancedSettings = new System.Windows.Forms.Button();
            this._errorProvider = new System.Windows.Forms.ErrorProvider(this.components);
            this.m_tt = new System.Windows.Forms.ToolTip(this.components);
            this._groupBoxTrigger.SuspendLayout();
            this._groupBoxRecord.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this._errorProvider)).BeginInit();
            this.SuspendLayout();
            // 
            // _groupBoxTrigger
            // 
            this._groupBoxTrigger.Controls.Add(this._checkBoxTrigger);
            this._groupBoxTrigger.Controls.Add(this._cbTriggerSignal);
            this._groupBoxTrigger.Controls.Add(this._labelTriggerVariable);
            this._groupBoxTrigger.Controls.Add(this._panelTriggerVariable);
            this._groupBoxTrigger.Controls.Add(this._btLauchInputAssistantTriggerVariable);
            this._groupBoxTrigger.Controls.Add(this._labelTriggerEdge);
            this._groupBoxTrigger.Controls.Add(this._cmbTriggerEdge);
            this._groupBoxTrigger.Controls.Add(this._labelPostTrigger);
            this._groupBoxTrigger.Controls.Add(this._textBoxPostTrigger);
            this._groupBoxTrigger.Controls.Add(this._labelTriggerLevel);
            this._groupBoxTrigger.Controls.Add(this._panelTriggerLevel);
            this._groupBoxTrigger.Controls.Add(this._btLauchInputAssistantTriggerLevel);
            resources.ApplyResources(this._groupBoxTrigger, "_groupBoxTrigger");
            this._groupBoxTrigger.Name = "_groupBoxTrigger";
            this._groupBoxTrigger.TabStop = false;
            // 
            // _checkBoxTrigger
            // 
            resources.ApplyResources(this._checkBoxTrigger, "_checkBoxTrigger");
            this._checkBoxTrigger.Name = "_checkBoxTrigger";
            this._checkBoxTrigger.CheckedChanged += new System.EventHandler(this._checkBoxTrigger_CheckedChanged);
            // 
            // _cbTriggerSignal
            // 
            this._cbTriggerSignal.BackColor = System.Drawing.SystemColors.Control;
            this._cbTriggerSignal.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            resources.ApplyResources(this._cbTriggerSignal, "_cbTriggerSignal");
            this._cbTriggerSignal.FormattingEnabled = true;
            this._cbTriggerSignal.Items.AddRange(new object[] {
            resources.GetString("_cbTriggerSignal.Items"),
            resources.GetString("_cbTriggerSignal.Items1")});
            this._cbTriggerSignal.Name = "_cbTriggerSignal";
            this._cbTriggerSignal.SelectedIndexChanged += new System.EventHandler(this._cbTriggerSignal_SelectedIndexChanged);
            // 
            // _labelTriggerVariable
            // 
            resources.ApplyResources(this._labelTriggerVariable, "_labelTriggerVariable");
            this._labelTriggerVariable.Name = "_labelTriggerVariable";
            // 
            // _panelTriggerVariable
            // 
            resources.ApplyResources(this._panelTriggerVariable, "_panelTriggerVariable");
            this._panelTriggerVariable.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this._panelTriggerVariable.Name = "_panelTriggerVariable";
            // 
            // _btLauchInputAssistantTriggerVariable
            // 
            resources.ApplyResources(this._btLauchInputAssistantTriggerVariable, "_btLauchInputAssistantTriggerVariable");
            this._btLauchInputAssistantTriggerVariable.Name = "_btLauchInputAssistantTriggerVariable";
            this._btLauchInputAssistantTriggerVariable.Click += new System.EventHandler(this._btLauchInputAssistantTriggerVariable_Click);
            // 
            // _labelTriggerEdge
            // 
            resources.ApplyResources(this._labelTriggerEdge, "_labelTriggerEdge");
            this._labelTriggerEdge.Name = "_labelTriggerEdge";
            // 
            // _cmbTriggerEdge
            // 
            this._cmbTriggerEdge.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
            this._cmbTriggerEdge.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            resources.ApplyResources(this._cmbTriggerEdge, "_cmbTriggerEdge");
            this._cmbTriggerEdge.Name = "_cmbTriggerEdge";
            this.m_tt.SetToolTip(this._cmbTriggerEdge, resources.GetString("_cmbTriggerEdge.ToolTip"));
            this._cmbTriggerEdge.SelectedIndexChanged += new System.EventHandler(this._cmbTriggerEdge_SelectedIndexChanged);
            // 
            // _labelPostTrigger
            // 
            resources.ApplyResources(this._labelPostTrigger, "_labelPostTrigger");
            this._labelPostTrigger.Name = "_labelPostTrigger";
            // 
            // _textBoxPostTrigger
            // 
            resources.ApplyResources(this._textBoxPostTrigger, "_textBoxPostTrigger");
            this._textBoxPostTrigger.Name = "_textBoxPostTrigger";
            this.m_tt.SetToolTip(this._textBoxPostTrigger, resources.GetString("_textBoxPostTrigger.ToolTip"));
            this._textBoxPostTrigger.TextChanged += new System.EventHandler(this._textBoxPostTrigger_TextChanged);
            // 
            // _labelTriggerLevel
            // 
            resources.ApplyResources(this._labelTriggerLevel, "_labelTriggerLevel");
            this._labelTriggerLevel.Name = "_labelTriggerLevel";
            // 
            // _panelTriggerLevel
            // 
            resources.ApplyResources(this._panelTriggerLevel, "_panelTriggerLevel");
            this._panelTriggerLevel.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this._panelTriggerLevel.Name = "_panelTriggerLevel";
            // 
            // _btLauchInputAssistantTriggerLevel
            // 
            resources.ApplyResources(this._btLauchInputAssistantTriggerLevel, "_btLauchInputAssistantTriggerLevel");
            this._btLauchInputAssistantTriggerLevel.Name = "_btLauchInputAssistantTriggerLevel";
            this._btLauchInputAssistantTriggerLevel.Click += new System.EventHandler(this._btLauchInputAssistantTriggerLevel_Click);
            // 
            // _groupBoxRecord
            // 
            this._groupBoxRecord.Controls.Add(this._labelTask);
            this._groupBoxRecord.Controls.Add(this._cmbTask);
            this._groupBoxRecord.Controls.Add(this._labelRecordCondition);
            this._groupBoxRecord.Controls.Add(this._panelRecordCondition);
            this._groupBoxRecord.Controls.Add(this._btLauchInputAssistantRecordCondition);
            this._groupBoxRecord.Controls.Add(this._labelComment);
            this._groupBoxRecord.Controls.Add(this._textBoxComment);
            this._groupBoxRecord.Controls.Add(this._labelResolution);
            this._groupBoxRecord.Controls.Add(this._cmbResolution);
            this._groupBoxRecord.Controls.Add(this._checkBoxAutostart);
            this._groupBoxRecord.Controls.Add(this._checkBoxGenerateVisuCode);
            this._groupBoxRecord.Controls.Add(this._labelBufferDuration);
            this._groupBoxRecord.Controls.Add(this._labelBufferDurationValue);
            this._groupBoxRecord.Controls.Add(this._btAdvancedSettings);
            resources.ApplyResources(this._groupBoxRecord, "_groupBoxRecord");
            this._groupBoxRecord.Name = "_groupBoxRecord";
            this._groupBoxRecord.TabStop = false;
            // 
            // _labelTask
            // 
            resources.ApplyResources(this._labelTask, "_labelTask");
            this._labelTask.Name = "_labelTask";
            // 
            // _cmbTask
            // 
            this._cmbTask.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            resources.ApplyResources(this._cmbTask, "_cmbTask");
            this._cmbTask.FormattingEnabled = true;
            this._cmbTask.Name = "_cmbTask";
            this._cmbTask.SelectedIndexChanged += new System.EventHandler(this._cmbTask_SelectedIndexChanged);
            // 
            // _labelRecordCondition
            // 
            resources.ApplyResources(this._labelRecordCondition, "_labelRecordCondition");
            this._labelRecordCondition.Name = "_labelRecordCondition";
            // 
            // _panelRecordCondition
            // 
            resources.ApplyResources(this._panelRecordCondition, "_panelRecordCondition");
            this._panelRecordCondition.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this._panelRecordCondition.Name = "_panelRecordCondition";
            // 
            // _btLauchInputAssistantRecordCondition
            // 
            resources.ApplyResources(this._btLauchInputAssistantRecordCondition, "_btLauchInputAssistantRecordCondition");
            this._btLauchInputAssistantRecordCondition.Name = "_btLauchInputAssistantRecordCondition";
            this._btLauchInputAssistantRecordCondition.Click += new System.EventHandler(this._btLauchInputAssistantRecordCondition_Click);
            // 
            // _labelComment
            // 
            resources.ApplyResources(this._labelComment, "_labelComment");
            this._labelComment.Name = "_labelComment";
            // 
            // _textBoxComment
            // 
            resources.ApplyResources(this._textBoxComment, "_textBoxComment");
            this._textBoxComment.Name = "_textBoxComment";
            this._textBoxComment.TextChanged += new System.EventHandler(this._textBoxComment_TextChanged);
            // 
            // _labelResolution
            // 
            resources.ApplyResources(this._labelResolution, "_labelResolution");
            this._labelResolution.Name = "_labelResolution";
            // 
            // _cmbResolution
            // 
            this._cmbResolution.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            resources.ApplyResources(this._cmbResolution, "_cmbResolution");
            this._cmbResolution.FormattingEnabled = true;
            this._cmbResolution.Items.AddRange(new object[] {
            resources.GetString("_cmbResolution.Items"),
            resources.GetString("_cmbResolution.Items1")});
            this._cmbResolution.Name = "_cmbResolution";
            this._cmbResolution.SelectedIndexChanged += new System.EventHandler(this._cmbResolution_SelectedIndexChanged);
            // 
            // _checkBoxAutostart
            // 
            resources.ApplyResources(this._checkBoxAutostart, "_checkBoxAutostart");
            this._checkBoxAutostart.Name = "_checkBoxAutostart";
            this._checkBoxAutostart.CheckedChanged += new System.EventHandler(this._checkBoxAutostart_CheckedChanged);
            // 
            // _checkBoxGenerateVisuCode
            // 
            resources.ApplyResources(this._checkBoxGenerateVisuCode, "_checkBoxGenerateVisuCode");
            this._checkBoxGenerateVisuCode.Name = "_checkBoxGenerateVisuCode";
            this._checkBoxGenerateVisuCode.CheckedChanged += new System.EventHandler(this._checkBoxGenerateVisuCode_CheckedChanged);
            // 
            // _labelBufferDuration
            // 
            resources.ApplyResources(this._labelBufferDuration, "_labelBufferDuration");
            this._labelBufferDuration.Name = "_labelBufferDuration";
            // 
            // _labelBufferDurationValue
            // 
            resources.ApplyResources(this._labelBufferDurationValue, "_labelBufferDurationValue");
            this._labelBufferDurationValue.Name = "_labelBufferDurationValue";
            // 
            // _btAdvancedSettings
            // 
            resources.ApplyResources(this._btAdvancedSettings, "_btAdvancedSettings");
            this._btAdvancedSettings.Name = "_btAdvancedSettings";
            this._btAdvancedSettings.Click += new System.EventHandler(this._btAdvancedSettings_Click);
            // 
            // _errorProvider
            // 
            this._errorProvider.ContainerControl = this;
            // 
            // this (RecordSettingsControl)
            // 
            this.Controls.Add(this._groupBoxTrigger);
            this.Controls.Add(this._groupBoxRecord);
            resources.ApplyResources(this, "$this");
            this.Name = "RecordSettingsControl";
            this._groupBoxTrigger.ResumeLayout(false);
            this._groupBoxTrigger.PerformLayout();
            this._groupBoxRecord.ResumeLayout(false);
            this._groupBoxRecord.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this._errorProvider)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion

        #region IRecordSettingsControlModelListener Members

        /// <summary>
        /// Each row enables its label together with its input, so a greyed label always matches its
        /// control. Some positions share controls, so the later call wins. For example,
        /// SetEnabled(TriggerLevelVariable, false) followed by SetEnabled(TriggerLevel, true)
        /// leaves the trigger level button enabled.
        /// </summary>
        public void SetEnabled(EditorPosition editorPosition, bool bEnable)
        {
            switch (editorPosition)
            {
                case EditorPosition.Task:
                    _labelTask.Enabled = bEnable;
                    _cmbTask.Enabled = bEnable;
                    break;
                case EditorPosition.Trigger:
                    _checkBoxTrigger.Enabled = bEnable;
                    break;
                case EditorPosition.ParameterSelection:
                    _cbTriggerSignal.Enabled = bEnable;
                    break;
                // Like ParameterSelection, this sets _cbTriggerSignal, so the later of the two
                // calls decides whether the signal combobox is enabled.
                case EditorPosition.TriggerVariable:
                    _cbTriggerSignal.Enabled = bEnable;
                    _labelTriggerVariable.Enabled = bEnable;
                    EnableEditor(_panelTriggerVariable, _editorTriggerVariable, bEnable);
                    _btLauchInputAssistantTriggerVariable.Enabled = bEnable;
                    break;
                case EditorPosition.TriggerEdge:
                    _labelTriggerEdge.Enabled = bEnable;
                    _cmbTriggerEdge.Enabled = bEnable;
                    break;
                case EditorPosition.PostTrigger:
                    _labelPostTrigger.Enabled = bEnable;
                    _textBoxPostTrigger.Enabled = bEnable;
                    break;
                case EditorPosition.TriggerLevel:
                    _labelTriggerLevel.Enabled = bEnable;
                    EnableEditor(_panelTriggerLevel, _editorTriggerLevel, bEnable);
                    _btLauchInputAssistantTriggerLevel.Enabled = bEnable;
                    break;
                // Only the input assistant button is affected here. The trigger level editor and
                // its label keep the state set through EditorPosition.TriggerLevel.
                case EditorPosition.TriggerLevelVariable:
                    _btLauchInputAssistantTriggerLevel.Enabled = bEnable;
                    break;
                case EditorPosition.Comment:
                    _labelComment.Enabled = bEnable;
                    _textBoxComment.Enabled = bEnable;
                    break;
                case EditorPosition.RecordCondition:
                    _labelRecordCondition.Enabled = bEnable;
                    EnableEditor(_panelRecordCondition, _editorRecordCondition, bEnable);
                    _btLauchInputAssistantRecordCondition.Enabled = bEnable;
                    break;
                case EditorPosition.PersistentRecord:
                    _checkBoxAutostart.Enabled = bEnable;
                    break;
                case EditorPosition.Resolution:
                    _labelResolution.Enabled = bEnable;
                    _cmbResolution.Enabled = bEnable;
                    break;
                case EditorPosition.GenerateVisuCode:
                    _checkBoxGenerateVisuCode.Enabled = bEnable;
                    break;
                // Any other position changes nothing.
                default:
                    break;
            }
        }

        /// <summary>
        /// A hidden row is left out by the layout engine, so the rows below move up.
        /// </summary>
        public void SetVisible(EditorPosition editorPosition, bool bVisible)
        {
            // Only these five positions can be hidden. Every other position returns at the default
            // branch, before _hiddenPositions or the layout are touched.
            switch (editorPosition)
            {
                case EditorPosition.ParameterSelection:
                    // The combobox and the label are shown mutually exclusively. The layout engine
                    // places whichever one is shown in the signal slot.
                    _cbTriggerSignal.Visible = bVisible;
                    // The trigger signal slot holds either the combobox or the plain label, never
                    // both. Hiding the combobox shows the label.
                    _labelTriggerVariable.Visible = !bVisible;
                    break;
                case EditorPosition.TriggerLevelVariable:
                    _btLauchInputAssistantTriggerLevel.Visible = bVisible;
                    break;
                case EditorPosition.PersistentRecord:
                    _checkBoxAutostart.Visible = bVisible;
                    break;
                case EditorPosition.Resolution:
                    _labelResolution.Visible = bVisible;
                    _cmbResolution.Visible = bVisible;
                    break;
                case EditorPosition.GenerateVisuCode:
                    _checkBoxGenerateVisuCode.Visible = bVisible;
                    break;
                default:
                    return;
            }

            // Setting Control.Visible alone would keep the row's space. The layout engine reads
            // _hiddenPositions through IsShown, so it is the set that removes the row. Add and
            // Remove ignore duplicates, so repeated calls with the same value are harmless.
            if (bVisible)
            {
                _hiddenPositions.Remove(editorPosition);
            }
            else
            {
                _hiddenPositions.Add(editorPosition);
            }
            // The row positions are recomputed at once, so the rows below a hidden row move up
            // without waiting for a resize.
            PerformLayout();
        }

        /// <summary>
        /// Passing an empty message to ErrorProvider.SetError removes the icon.
        /// </summary>
        public void ShowError(EditorPosition editorPosition, string stErrorMsg)
        {
            Control control = null;
            // Only these nine positions carry an error icon. ParameterSelection,
            // TriggerLevelVariable, PersistentRecord, GenerateVisuCode and any other position
            // leave control null, so the call does nothing.
            switch (editorPosition)
            {
                case EditorPosition.Task:
                    control = _cmbTask;
                    break;
                case EditorPosition.Trigger:
                    control = _checkBoxTrigger;
                    break;
                case EditorPosition.TriggerVariable:
                    // For the three editor rows the icon is attached to the panel that holds the
                    // editor, because the editor may not exist yet.
                    control = _panelTriggerVariable;
                    break;
                case EditorPosition.TriggerEdge:
                    control = _cmbTriggerEdge;
                    break;
                case EditorPosition.PostTrigger:
                    control = _textBoxPostTrigger;
                    break;
                case EditorPosition.TriggerLevel:
                    control = _panelTriggerLevel;
                    break;
                case EditorPosition.Comment:
                    control = _textBoxComment;
                    break;
                case EditorPosition.RecordCondition:
                    control = _panelRecordCondition;
                    break;
                case EditorPosition.Resolution:
                    control = _cmbResolution;
                    break;
                default:
                    break;
            }

            if (control != null)
            {
                // A null message is turned into an empty string, so passing null clears the icon
                // just as an empty message does.
                _errorProvider.SetError(control, stErrorMsg ?? string.Empty);
                // MiddleLeft puts the icon into the gap between the label and the control. The
                // layout engine keeps that gap by making labels lHorzDiff narrower than the text
                // column and starting controls lHorzDiff after it. At a scale factor of 1 that
                // gives 8 + 8 = 16 pixels.
                _errorProvider.SetIconAlignment(control, ErrorIconAlignment.MiddleLeft);
            }
        }

        /// <summary>
        /// Moves the focus to the input named by inputPosition and, for an IEC editor, selects a
        /// text range in it. For the task combobox the offset and length are ignored. Any position
        /// other than the four handled here does nothing.
        /// </summary>
        public void Select(InputPosition inputPosition, short sOffset, int nLength)
        {
            if (InputPosition.Task == inputPosition)
            {
                _cmbTask.Focus();
                return;
            }

            ISingleLineIECTextEditor3 editor = null;
            switch (inputPosition)
            {
                case InputPosition.Trigger:
                    editor = _editorTriggerVariable;
                    break;
                case InputPosition.TriggerLevel:
                    editor = _editorTriggerLevel;
                    break;
                case InputPosition.Condition:
                    editor = _editorRecordCondition;
                    break;
            }

            // The editor gets the focus; a non-negative offset and a positive length are selected
            // in it.
            if (editor != null && editor.Control != null)
            {
                editor.Control.Focus();
                // For example, offset 3 with length 0 only focuses the editor, and offset -1 with
                // length 5 also selects nothing.
                if (nLength > 0 && sOffset >= 0)
                    editor.Select(sOffset, nLength);
            }
        }

        /// <summary>
        /// Only the first call creates the editor. Later calls return at once, so their categories
        /// and callback are not used. The created editor reports its text through
        /// TriggerVariable_TextChanged.
        /// </summary>
        public void InitializeTriggerVariableSelection(IInputAssistantCategory[] inputAssistantCategories, IntelliSenseItemsCallback callback)
        {
            if (_editorTriggerVariable == null)
            {
                _editorTriggerVariable = CreateEditor(_panelTriggerVariable, new EventHandler(TriggerVariable_TextChanged),
                    inputAssistantCategories, callback, EKindOfVariable.TriggerVariable, Strings.TooltipTriggerVariable);
            }
        }

        /// <summary>
        /// As with the trigger variable, only the first call creates the editor. Its text reaches
        /// the listener through TriggerLevel_TextChanged.
        /// </summary>
        public void InitializeTriggerLevelVariableSelection(IInputAssistantCategory[] inputAssistantCategories, IntelliSenseItemsCallback callback)
        {
            if (_editorTriggerLevel == null)
            {
                _editorTriggerLevel = CreateEditor(_panelTriggerLevel, new EventHandler(TriggerLevel_TextChanged),
                    inputAssistantCategories, callback, EKindOfVariable.TriggerLevelVariable, Strings.TooltipTriggerLevel);
            }
        }

        /// <summary>
        /// As with the trigger variable, only the first call creates the editor. Its text reaches
        /// the listener through RecordCondition_TextChanged.
        /// </summary>
        public void InitializeRecordConditionSelection(IInputAssistantCategory[] inputAssistantCategories, IntelliSenseItemsCallback callback)
        {
            if (_editorRecordCondition == null)
            {
                _editorRecordCondition = CreateEditor(_panelRecordCondition, new EventHandler(RecordCondition_TextChanged),
                    inputAssistantCategories, callback, EKindOfVariable.RecordCondition, Strings.TooltipRecordCondition);
            }
        }

        /// <summary>
        /// Same effect as ShowSignal.
        /// </summary>
        public void ShowTriggerSignal(ESignal eSignal)
        {
            ShowSignal(eSignal);
        }

        public void ShowTriggerEnabled(bool bEnabled)
        {
            // The flag makes _checkBoxTrigger_CheckedChanged ignore the change the next line
            // causes. The finally block resets the flag even if the setter throws, so later user
            // edits are still reported.
            _bFromController = true;
            try
            {
                _checkBoxTrigger.Checked = bEnabled;
            }
            finally
            {
                _bFromController = false;
            }
        }

        public void ShowTriggerVariable(string stVariable)
        {
            ShowEditorText(_editorTriggerVariable, stVariable);
        }

        public void ShowTriggerLevel(string stValue)
        {
            ShowEditorText(_editorTriggerLevel, stValue);
        }

        public void ShowRecordCondition(string stVariable)
        {
            ShowEditorText(_editorRecordCondition, stVariable);
        }

        public void ShowSignal(ESignal eSignal)
        {
            _bFromController = true;
            try
            {
                // The byte cast makes the enum value the item index. Unknown has no item and
                // clears the selection.
                int iIndex = (byte)eSignal;
                // With two items, an enum value of 1 selects the second item, and a value of 2 or
                // more gives -1, which clears the selection. The SelectedIndexChanged raised here
                // is suppressed by the flag.
                _cbTriggerSignal.SelectedIndex = iIndex < _cbTriggerSignal.Items.Count ? iIndex : -1;
            }
            finally
            {
                _bFromController = false;
            }
        }

        public void ShowAutostartOption(bool bAutostart)
        {
            _bFromController = true;
            try
            {
                _checkBoxAutostart.Checked = bAutostart;
            }
            finally
            {
                _bFromController = false;
            }
        }

        public void ShowGenerateVisuCode(bool bGenerateVisuCode)
        {
            _bFromController = true;
            try
            {
                _checkBoxGenerateVisuCode.Checked = bGenerateVisuCode;
            }
            finally
            {
                _bFromController = false;
            }
        }

        public void ShowComment(string stComment)
        {
            _bFromController = true;
            try
            {
                _textBoxComment.Text = stComment ?? string.Empty;
            }
            finally
            {
                _bFromController = false;
            }
        }

        /// <summary>
        /// The combobox items and _triggerEdges are rebuilt in the same loop and in the same order,
        /// so index i means the same edge in both. _cmbTriggerEdge_SelectedIndexChanged relies on
        /// this. Clearing the items also drops the current selection, so ShowTriggerEdge must
        /// follow.
        /// </summary>
        public void ShowTriggerEdges(ICollection<TriggerEdge> triggerEdges)
        {
            _bFromController = true;
            try
            {
                _cmbTriggerEdge.Items.Clear();
                _triggerEdges.Clear();

                foreach (TriggerEdge triggerEdge in triggerEdges)
                {
                    string stLocalizedName = Utils.GetLocalizedName(triggerEdge);
                    Icon icon = Utils.GetIcon(triggerEdge);
                    _cmbTriggerEdge.Items.Add(new IconComboBoxItem(stLocalizedName, icon, triggerEdge));
                    _triggerEdges.Add(triggerEdge);
                }
            }
            finally
            {
                _bFromController = false;
            }
        }

        public void ShowTriggerEdge(TriggerEdge eTriggerEdge)
        {
            _bFromController = true;
            try
            {
                // An edge that is not in the list, such as Undefined, clears the selection.
                _cmbTriggerEdge.SelectedIndex = _triggerEdges.IndexOf(eTriggerEdge);
            }
            finally
            {
                _bFromController = false;
            }
        }

        public void ShowResolution(EResolution eResolution)
        {
            _bFromController = true;
            try
            {
                // The items are ms and µs, in the order of the enum values.
                int iIndex = (int)eResolution;
                // Example: value 1 selects the second item; a value of 2 or more, or a negative
                // value, gives -1 and clears the selection.
                _cmbResolution.SelectedIndex = (iIndex >= 0 && iIndex < _cmbResolution.Items.Count) ? iIndex : -1;
            }
            finally
            {
                _bFromController = false;
            }
        }

        /// <summary>
        /// The combobox shows only task.Name, while _tasks keeps the wrappers at the same indexes
        /// for _cmbTask_SelectedIndexChanged. A null collection leaves both empty.
        /// </summary>
        public void ShowTasks(ICollection<ITaskWrapper> allTasks)
        {
            _bFromController = true;
            try
            {
                _cmbTask.Items.Clear();
                _tasks.Clear();
                if (allTasks != null)
                {
                    foreach (ITaskWrapper task in allTasks)
                    {
                        _cmbTask.Items.Add(task.Name);
                        _tasks.Add(task);
                    }
                }
            }
            finally
            {
                _bFromController = false;
            }
        }

        public void ShowTask(ITaskWrapper task)
        {
            _bFromController = true;
            try
            {
                int iIndex = _tasks.IndexOf(task);
                // A wrapper from an older task list is found by its name.
                if (iIndex < 0 && task != null)
                {
                    // FindIndex returns the first task with that name, or -1 when there is none. A
                    // null task skips this step, so it clears the selection unless the list itself
                    // holds null.
                    iIndex = _tasks.FindIndex(t => t.Name == task.Name);
                }
                _cmbTask.SelectedIndex = iIndex;
            }
            finally
            {
                _bFromController = false;
            }
        }

        public void ShowPostTrigger(uint uiValue)
        {
            _bFromController = true;
            try
            {
                // The invariant culture keeps the text the same on every machine, so the
                // comparison below does not depend on the user's culture.
                string stValue = uiValue.ToString(System.Globalization.CultureInfo.InvariantCulture);
                // The text is only replaced when it differs, so the caret stays where the user
                // types.
                if (_textBoxPostTrigger.Text != stValue)
                {
                    _textBoxPostTrigger.Text = stValue;
                }
            }
            finally
            {
                _bFromController = false;
            }
        }

        public void ShowBufferDuration(string stDuration)
        {
            // Not wrapped in _bFromController, because no handler is attached to this label.
            _labelBufferDurationValue.Text = stDuration ?? string.Empty;
        }

        #endregion

        #region Helpers

        private ISingleLineIECTextEditor3 CreateEditor(Panel panel, EventHandler textChanged, IInputAssistantCategory[] inputAssistantCategories,
            IntelliSenseItemsCallback callback, EKindOfVariable eKindOfVariable, string stToolTip)
        {
            // The new editor is given the panel and the TextChanged handler that reports its text
            // to the listener.
            ISingleLineIECTextEditor3 editor = Utils.CreateIECEditor(panel, textChanged, true, inputAssistantCategories, callback);
            // F2 in this editor opens its input assistant through OnKeyDown. Every other key is
            // passed on to Utils.TrySelectAll.
            editor.KeyDown += new KeyEventHandler(OnKeyDown);
            // The controller needs to know which field a completion or selection is for before it
            // starts.
            editor.Control.Enter += delegate
            {
                if (_recordSettingsControlViewListener != null)
                {
                    // eKindOfVariable is captured by this delegate, so each editor reports its own
                    // kind and not the kind of the last editor created.
                    _recordSettingsControlViewListener.BeforeVariableSelection(eKindOfVariable);
                }
            };
            m_tt.SetToolTip(editor.Control, stToolTip);
            return editor;
        }

        /// <summary>
        /// ReadOnly is kept equal to !bEnable. ShowEditorText relies on this when it briefly lifts
        /// ReadOnly and then restores it.
        /// </summary>
        private static void EnableEditor(Panel panel, ISingleLineIECTextEditor3 editor, bool bEnable)
        {
            panel.Enabled = bEnable;
            // SetEnabled can run before the editor is created. The panel state is set either way.
            if (editor != null && editor.Control != null)
            {
                editor.Control.Enabled = bEnable;
                editor.ReadOnly = !bEnable;
            }
        }

        private void ShowEditorText(ISingleLineIECTextEditor3 editor, string stText)
        {
            if (editor == null)
            {
                return;
            }

            // A null text is treated as empty. For example, editor text "x " and stText "x"
            // compare equal after the trim, so the editor is left alone.
            stText = stText ?? string.Empty;
            // The controller echoes the trimmed text it was given. The editor is only rewritten
            // when the meaning differs, so typing a blank or the caret position is not disturbed.
            if (editor.Text.Trim() == stText)
            {
                return;
            }

            _bFromController = true;
            try
            {
                // A disabled editor is read-only. ReadOnly is lifted briefly so the text can
                // still be written, then restored.
                bool bReadOnly = editor.ReadOnly;
                editor.ReadOnly = false;
                editor.Text = stText;
                editor.ReadOnly = bReadOnly;
            }
            finally
            {
                _bFromController = false;
            }
        }

        /// <summary>
        /// Used by the layout engine, which must not rely on Control.Visible while the control
        /// itself is not shown yet.
        /// </summary>
        private bool IsShown(EditorPosition editorPosition)
        {
            // A position that was never passed to SetVisible counts as shown.
            return !_hiddenPositions.Contains(editorPosition);
        }

        #endregion

        #region Events / delegates

        /// <summary>
        /// The trimmed text is what the listener receives, which is what ShowEditorText's trimmed
        /// comparison matches when the value comes back.
        /// </summary>
        private void TriggerVariable_TextChanged(object sender, EventArgs e)
        {
            if (_bFromController == false)
            {
                if (_recordSettingsControlViewListener != null)
                {
                    _recordSettingsControlViewListener.TriggerVariableChanged(_editorTriggerVariable.Text.Trim());
                }
            }
        }

        private void TriggerLevel_TextChanged(object sender, EventArgs e)
        {
            if (_bFromController == false)
            {
                if (_recordSettingsControlViewListener != null)
                {
                    _recordSettingsControlViewListener.TriggerLevelChanged(_editorTriggerLevel.Text.Trim());
                }
            }
        }

        private void RecordCondition_TextChanged(object sender, EventArgs e)
        {
            if (_bFromController == false)
            {
                if (_recordSettingsControlViewListener != null)
                {
                    _recordSettingsControlViewListener.RecordConditionChanged(_editorRecordCondition.Text.Trim());
                }
            }
        }

        private void _checkBoxTrigger_CheckedChanged(object sender, EventArgs e)
        {
            if (_bFromController == false)
            {
                if (_recordSettingsControlViewListener != null)
                {
                    _recordSettingsControlViewListener.TriggerEnabledChanged(_checkBoxTrigger.Checked);
                }
            }
        }

        private void _cbTriggerSignal_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (_bFromController == false)
            {
                // An index of -1, which appears when the selection is cleared, is not reported,
                // because it has no ESignal item.
                if (_recordSettingsControlViewListener != null && _cbTriggerSignal.SelectedIndex >= 0)
                {
                    // The index maps straight to ESignal, so the items must stay in enum order.
                    _recordSettingsControlViewListener.TriggerSignalChanged((ESignal)(byte)_cbTriggerSignal.SelectedIndex);
                }
            }
        }

        private void _cmbTriggerEdge_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (_bFromController == false)
            {
                int iIndex = _cmbTriggerEdge.SelectedIndex;
                // The edge is looked up in _triggerEdges, not in the item. The range check skips
                // -1 and any index outside the list.
                if (_recordSettingsControlViewListener != null && iIndex >= 0 && iIndex < _triggerEdges.Count)
                {
                    _recordSettingsControlViewListener.TriggerEdgeChanged(_triggerEdges[iIndex]);
                }
            }
        }

        private void _textBoxPostTrigger_TextChanged(object sender, EventArgs e)
        {
            if (_bFromController == false)
            {
                if (_recordSettingsControlViewListener != null)
                {
                    // The view does no parsing. The trimmed text goes to the listener, which
                    // decides what number it means. The listener can echo that number back through
                    // ShowPostTrigger.
                    _recordSettingsControlViewListener.PostTriggerChanged(_textBoxPostTrigger.Text.Trim());
                }
            }
        }

        private void _cmbTask_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (_bFromController == false)
            {
                int iIndex = _cmbTask.SelectedIndex;
                // The wrapper is taken from _tasks by the combobox index. A cleared selection (-1)
                // is not reported.
                if (_recordSettingsControlViewListener != null && iIndex >= 0 && iIndex < _tasks.Count)
                {
                    _recordSettingsControlViewListener.TaskChanged(_tasks[iIndex]);
                }
            }
        }

        private void _textBoxComment_TextChanged(object sender, EventArgs e)
        {
            if (_bFromController == false)
            {
                if (_recordSettingsControlViewListener != null)
                {
                    // A comment is free text and is passed on as typed.
                    _recordSettingsControlViewListener.CommentChanged(_textBoxComment.Text);
                }
            }
        }

        private void _cmbResolution_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (_bFromController == false)
            {
                if (_recordSettingsControlViewListener != null && _cmbResolution.SelectedIndex >= 0)
                {
                    // The index is cast straight to EResolution, so the resolution items must stay
                    // in enum order.
                    _recordSettingsControlViewListener.ResolutionChanged((EResolution)_cmbResolution.SelectedIndex);
                }
            }
        }

        private void _checkBoxAutostart_CheckedChanged(object sender, EventArgs e)
        {
            if (_bFromController == false)
            {
                if (_recordSettingsControlViewListener != null)
                {
                    // Reported only for user clicks; ShowAutostartOption sets the flag around its
                    // own write.
                    _recordSettingsControlViewListener.AutostartOptionChanged(_checkBoxAutostart.Checked);
                }
            }
        }

        private void _checkBoxGenerateVisuCode_CheckedChanged(object sender, EventArgs e)
        {
            if (_bFromController == false)
            {
                if (_recordSettingsControlViewListener != null)
                {
                    // Reported only for user clicks; ShowGenerateVisuCode sets the flag around its
                    // own write.
                    _recordSettingsControlViewListener.GenerateVisuCodeChanged(_checkBoxGenerateVisuCode.Checked);
                }
            }
        }

        private void _btLauchInputAssistantTriggerVariable_Click(object sender, EventArgs e)
        {
            // A click never comes from the Show methods, so no _bFromController check is needed.
            // Only a missing listener stops the call.
            if (_recordSettingsControlViewListener != null)
            {
                _recordSettingsControlViewListener.LauchInputAssistant(this, EKindOfVariable.TriggerVariable);
            }
        }

        private void _btLauchInputAssistantTriggerLevel_Click(object sender, EventArgs e)
        {
            if (_recordSettingsControlViewListener != null)
            {
                _recordSettingsControlViewListener.LauchInputAssistant(this, EKindOfVariable.TriggerLevelVariable);
            }
        }

        private void _btLauchInputAssistantRecordCondition_Click(object sender, EventArgs e)
        {
            if (_recordSettingsControlViewListener != null)
            {
                _recordSettingsControlViewListener.LauchInputAssistant(this, EKindOfVariable.RecordCondition);
            }
        }

        private void _btAdvancedSettings_Click(object sender, EventArgs e)
        {
            if (_recordSettingsControlViewListener != null)
            {
                // The control itself is passed to the listener along with the request.
                _recordSettingsControlViewListener.OpenAdvancedSettingsDialog(this);
            }
        }

        void OnKeyDown(object sender, KeyEventArgs e)
        {
            // F2 key, fire event to lauch input assistant for the editor the key came from
            if (Keys.F2 == e.KeyCode && _recordSettingsControlViewListener != null)
            {
                EKindOfVariable eKindOfVariable = EKindOfVariable.Undefined;
                // The sender is the editor object that raised KeyDown, so it is compared with the
                // editor fields. A key from anything else leaves the kind Undefined and launches
                // nothing.
                if (sender == _editorTriggerVariable)
                {
                    eKindOfVariable = EKindOfVariable.TriggerVariable;
                }
                else if (sender == _editorTriggerLevel)
                {
                    eKindOfVariable = EKindOfVariable.TriggerLevelVariable;
                }
                else if (sender == _editorRecordCondition)
                {
                    eKindOfVariable = EKindOfVariable.RecordCondition;
                }

                // The trigger level offers no input assistant while its button is hidden.
                if (EKindOfVariable.Undefined != eKindOfVariable
                    && (EKindOfVariable.TriggerLevelVariable != eKindOfVariable || IsShown(EditorPosition.TriggerLevelVariable)))
                {
                    _recordSettingsControlViewListener.LauchInputAssistant(this, eKindOfVariable);
                }
            }

            // This runs for every key, including F2, and whether or not a listener is set.
            Utils.TrySelectAll(sender, e);
        }

        #endregion

        #region Layout

        public override LayoutEngine LayoutEngine
        {
            get
            {
                // The engine is created on the first request and reused after that. The scale
                // factors it reads in its constructor are therefore fixed from then on.
                if (_layoutEngine == null)
                {
                    _layoutEngine = new RecordSettingsControlLayoutEngine();
                }

                return _layoutEngine;
            }
        }

        #endregion

        #region Attributes

        /// <summary>
        /// Holds the tooltips of the trigger edge combobox, the post trigger box and the three IEC
        /// editors.
        /// </summary>
        private ToolTip m_tt;

        private GroupBox _groupBoxTrigger;
        private CheckBox _checkBoxTrigger;
        private ComboBox _cbTriggerSignal;
        private Label _labelTriggerVariable;
        private Panel _panelTriggerVariable;
        private Button _btLauchInputAssistantTriggerVariable;
        private Label _labelTriggerEdge;
        private IconComboBox _cmbTriggerEdge;
        private Label _labelPostTrigger;
        private IntegerTextBox _textBoxPostTrigger;
        private Label _labelTriggerLevel;
        private Panel _panelTriggerLevel;
        private Button _btLauchInputAssistantTriggerLevel;
        private GroupBox _groupBoxRecord;
        private Label _labelTask;
        private ComboBox _cmbTask;
        private Label _labelRecordCondition;
        private Panel _panelRecordCondition;
        private Button _btLauchInputAssistantRecordCondition;
        private Label _labelComment;
        private TextBox _textBoxComment;
        private Label _labelResolution;
        private ComboBox _cmbResolution;
        private CheckBox _checkBoxAutostart;
        private CheckBox _checkBoxGenerateVisuCode;
        private Label _labelBufferDuration;
        private Label _labelBufferDurationValue;
        private Button _btAdvancedSettings;
        private ErrorProvider _errorProvider;
        /// <summary>
        /// These remain null until the matching Initialize...Selection runs.
        /// </summary>
        private ISingleLineIECTextEditor3 _editorTriggerVariable;
        private ISingleLineIECTextEditor3 _editorTriggerLevel;
        private ISingleLineIECTextEditor3 _editorRecordCondition;
        private IContainer components;

        /// <summary>
        /// Null until the LayoutEngine getter first runs.
        /// </summary>
        private RecordSettingsControlLayoutEngine _layoutEngine;

        #endregion
    }
}
