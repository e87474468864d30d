/*
 * Lets the user edit advanced trace buffer settings: the trace buffer sample count, which task
 * cycle to sample (picked from a fixed table), and the runtime buffer size, either computed as a
 * recommendation or typed in as an override. Every input change runs the same pipeline: both
 * buffer sizes are validated, failures are recorded in an error set that enables or disables OK,
 * and the duration labels are refreshed from the task interval. Callers read the results through
 * the public properties after the dialog closes; the size getters throw while their field is in
 * error, and OK is enabled only while no field is in error. Without a task interval the
 * recommendation and durations are skipped and the override is forced on.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;

using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.TraceObject;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.Core.OnlineHelp;

namespace PELTELOR.ElreVia.Trace.Configuration.Advanced
{
    [AssociatedOnlineHelpTopic("core.TraceEditor.Editor.chm::/trace_advanced_trace_settings.htm")]
    [AssociatedOnlineHelpTopic("elrevia.chm::/_cds_dlg_trace_advanced_settings.htm")]
    public class AdvancedSettingsDialog : Form
    {
        /// <summary>
        /// Selectable sampling divisors in combo box order; a combo index maps to the value at that
        /// position, so reordering this array changes which value a stored index means.
        /// </summary>
        private static readonly uint[] s_CycleSteps = new uint[] 
        { 
            1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12, 13, 14, 15, 20, 100, 200, 500, 1000
        };

        /// <summary>
        /// Used as a set of controls currently showing an error (the value is always true); OK is
        /// enabled only while this is empty.
        /// </summary>
        private readonly Dictionary<Control, bool> m_errorCtrls = new Dictionary<Control, bool>();
        
        private readonly bool m_bTraceManager;
        /// <summary>
        /// Largest variable size for the traced variables; divides the upper override bound when
        /// the dialog is not for the trace manager.
        /// </summary>
        private readonly uint m_uiMaxVarSize;
        private readonly ITraceRecord m_tr;
        /// <summary>
        /// Null disables the override check box and the recommended field, hides all duration
        /// labels, and skips the recommendation and minimum-size checks.
        /// </summary>
        private readonly ulong? m_ulTaskIntervalMicros;
        /// <summary>
        /// Kept in milliseconds and converted to microseconds (times 1000) wherever the buffer
        /// helpers are called.
        /// </summary>
        private readonly int m_refreshRateMillis;

        private System.ComponentModel.IContainer components;


        /// <summary>
        /// Konstruktor
        /// </summary>
        /// <param name="ulTaskIntervalMicros">
        /// Zykluszeit der Task in der der TM laufen soll in Mikrosekunden. Taskzyklustime zwischen 1us ... UInt32.MaxValue us.
        /// Falls es ein Gerätetrace ist null setzen.
        /// </param>
        /// <param name="tr">Trace, der editiert werden soll.</param>
        /// <param name="ts">Traceeinstellungen, bei denen maxBufferEntries und maxSamples gefüllt wurde, es ist garantiert, dass sie größer 0 sind.</param>
        /// <param name="bTraceManager">Ist true falls TraceManager, sonst TraceWindow</param>
        public AdvancedSettingsDialog(ulong? ulTaskIntervalMicros,
            ITraceRecord tr,
            ITraceSettings ts,
            bool bTraceManager,
            IMetaObject moTrace,
            bool bIsDeviceTrace,
            int refreshRateMillis)
        {
            m_bTraceManager = bTraceManager;
            m_uiMaxVarSize = Helper.GetMaxVarSize(moTrace, tr);
            m_tr = tr;
            m_ulTaskIntervalMicros = ulTaskIntervalMicros;
            m_refreshRateMillis = refreshRateMillis;

            // Controls exist only after this call, so every control access must come after it.
            InitializeComponent();

            // Set before the TextChanged handler is attached, so filling the initial value does
            // not trigger validation.
            m_tbTraceBufferSamples.Text = ts.uiBufferPerVariable.ToString(NumberFormatInfo.InvariantInfo);

            // Items must be added before SelectedIndex is set; an interval not found in the table
            // selects index 0, meaning every cycle.
            foreach (uint x in s_CycleSteps)
            {
                m_cbEveryNth.Items.Add(x);
            }
            m_cbEveryNth.SelectedIndex = (int)EveryNthToIndex(m_tr.uiEveryNCycles);

            ITraceSettings2 ts2 = ts as ITraceSettings2;
            // The override starts checked when the settings lack the ITraceSettings2 flag, when
            // that flag is set, or when there is no task interval, because no recommendation can
            // be computed then.
            bool bChecked = ts2 == null || ts2.bOverrideRTSBufferSize || !m_ulTaskIntervalMicros.HasValue;
            m_cbOverride.Checked = bChecked;
            m_cbOverride.Enabled = m_ulTaskIntervalMicros.HasValue;
            m_tbRTSBufferRecommended.Enabled = m_ulTaskIntervalMicros.HasValue;
            FillOverrideRTSBufferSize();

            // Attached for both trace kinds; for a device trace the box is read-only, so the user
            // cannot edit it.
            m_tbTraceBufferSamples.TextChanged += TraceBufferSamplesChanged;

            // A device trace gets read-only fields and no change handlers, so its values stay as
            // loaded.
            if (bIsDeviceTrace)
            {
                m_cbEveryNth.Enabled = false;

                m_tbRTSBufferRecommended.ReadOnly = true;
                
                m_cbOverride.Enabled = false;
                
                m_tbRTSBufferOverride.ReadOnly = true;
                
                m_tbTraceBufferSamples.ReadOnly = true;
                
                // Both sizes are passed as valid here because the durations are drawn before
                // CheckContentValid runs at the end of the constructor.
                UpdateBufferDurations(true, true);
            }
            else
            {
                // Handlers are attached only after the initial selection and check state were set,
                // so those assignments fire nothing.
                m_cbEveryNth.SelectedIndexChanged += EveryNthChanged;
                m_cbOverride.CheckedChanged += OverrideChanged;
                m_tbRTSBufferOverride.TextChanged += RTSBufferOverrideChanged;

                // Computes the first recommendation, validates, and fills the duration labels.
                MeasurementIntervalChanged();
            }

            bool bRTSBufferSizeValid = false;
            bool bTraceBufferSizeValid = false;
            // Runs validation once more so error icons and the OK state match the loaded values
            // for both trace kinds.
            CheckContentValid(out bRTSBufferSizeValid, out bTraceBufferSizeValid);
        }

        private bool InError
        {
            get { return m_errorCtrls.Count != 0; }
        }

        /// <summary>
        /// Parses the trace buffer text; throws InvalidOperationException while that field carries
        /// an error.
        /// </summary>
        public uint TraceBufferSize
        {
            get
            {
                if (HasError(m_tbTraceBufferSamples))
                {
                    throw new InvalidOperationException("AdvancedSettingsDialog");
                }
                return UInt32.Parse(m_tbTraceBufferSamples.Text, NumberFormatInfo.InvariantInfo);
            }
        }

        /// <summary>
        /// Maps the combo selection to its cycle divisor; with no selection index 0 is used, giving
        /// 1.
        /// </summary>
        public uint EveryNCycles
        {
            get
            {
                int index = m_cbEveryNth.SelectedIndex;
                Debug.Assert(index != -1);
                return IndexToEveryNth((uint) (index == -1 ? 0 : index));
            }
        }

        /// <summary>
        /// Returns the override value when the override box is checked, otherwise the
        /// recommendation; throws while either size field carries an error.
        /// </summary>
        public uint RTSBufferSize
        {
            get
            {
                if (HasError(m_tbRTSBufferRecommended) || HasError(m_tbRTSBufferOverride))
                {
                    throw new InvalidOperationException("AdvancedSettingsDialog");
                }

                return OverrideRTSBufferSize ? OverRTSBufferSize : RecRTSBufferSize;
            }
        }

        private uint RecRTSBufferSize
        {
            get
            {
                Debug.Assert(!HasError(m_tbRTSBufferRecommended));
                return UInt32.Parse(m_tbRTSBufferRecommended.Text, NumberFormatInfo.InvariantInfo);
            }
        }

        private uint OverRTSBufferSize
        {
            get
            {
                Debug.Assert(!HasError(m_tbRTSBufferOverride));
                return UInt32.Parse(m_tbRTSBufferOverride.Text, NumberFormatInfo.InvariantInfo);
            }
        }

        public bool OverrideRTSBufferSize
        {
            get { return m_cbOverride.Checked; }
        }

        /// <summary>
        /// Shows the message on the control, records the control as erroneous and disables OK.
        /// </summary>
        private void SetError(Control c, string stErrorMsg)
        {
            Debug.Assert(!String.IsNullOrEmpty(stErrorMsg));

            m_errorProvider.SetError(c, stErrorMsg);
            m_errorProvider.SetIconAlignment(c, ErrorIconAlignment.MiddleLeft);
            m_errorCtrls[c] = true;
            m_btOK.Enabled = false; // Can't be true
        }

        /// <summary>
        /// Clears the icon; OK is re-enabled only if this control had an error and no other control
        /// still has one.
        /// </summary>
        private void ClearError(Control c)
        {
            m_errorProvider.SetError(c, "");
            if (m_errorCtrls.Remove(c))
            {
                m_btOK.Enabled = !InError;
            }
        }

        private bool HasError(Control c)
        {
            return m_errorCtrls.ContainsKey(c);
        }

        /// <summary>
        /// Finds the combo index for a cycle divisor, e.g. 20 gives index 15; when the lookup
        /// yields -1, such as for 16, index 0 is returned.
        /// </summary>
        private static uint EveryNthToIndex(uint uiEveryNth)
        {
            int i = Fun.FindFirstEqIdx(uiEveryNth, s_CycleSteps);
            if (i == -1)
            {
                return 0;
            }
            else
            {
                return (uint) i;
            }
        }

        /// <summary>
        /// Inverse of EveryNthToIndex; an index past the table end yields 1.
        /// </summary>
        private static uint IndexToEveryNth(uint uiIndex)
        {
            if ((uint) uiIndex >= s_CycleSteps.Length)
            {
                return 1;
            }
            else
            {
                return s_CycleSteps[(int) uiIndex];
            }
        }

        /// <summary>
        /// When the override is checked the field becomes editable and is seeded with the record's
        /// current buffer entries; when unchecked it is emptied and read-only.
        /// </summary>
        private void FillOverrideRTSBufferSize()
        {
            m_tbRTSBufferOverride.ReadOnly = !m_cbOverride.Checked;
            m_tbRTSBufferOverride.Text = m_cbOverride.Checked ? m_tr.uiBufferEntries.ToString(NumberFormatInfo.InvariantInfo) : "";
        }

        /// <summary>
        /// Recomputes the recommendation from the task interval, divisor, refresh time, largest
        /// variable size and trace kind, then validates and updates durations; reached from the
        /// constructor and from a divisor change.
        /// </summary>
        private void MeasurementIntervalChanged()
        {
            if (m_ulTaskIntervalMicros.HasValue)
            {
                uint uiRecRTSBufferSize = ConfH.RecRTSBufferSize(m_ulTaskIntervalMicros.Value, EveryNCycles,
                    (ulong) m_refreshRateMillis * 1000,
                    m_uiMaxVarSize, m_bTraceManager);

                m_tbRTSBufferRecommended.Text = uiRecRTSBufferSize.ToString(NumberFormatInfo.InvariantInfo);
            }

            bool bRTSBufferSizeValid = false;
            bool bTraceBufferSizeValid = false;

            CheckContentValid(out bRTSBufferSizeValid, out bTraceBufferSizeValid);
            UpdateBufferDurations(bRTSBufferSizeValid, bTraceBufferSizeValid);
        }

        /// <summary>
        /// Shows the four duration labels only when a task interval is known; each buffer duration
        /// is left empty while its size is invalid.
        /// </summary>
        private void UpdateBufferDurations(bool bRTSBufferSizeValid, bool bTraceBufferSizeValid)
        {
            if (!m_ulTaskIntervalMicros.HasValue)
            {
                m_lbTimeBetweenSamples.Visible = false;
                m_lbOverDur.Visible = false;
                m_lbRecDur.Visible = false;
                m_lbBufDur.Visible = false;
            }
            else
            {
                m_lbTimeBetweenSamples.Visible = true;
                m_lbOverDur.Visible = true;
                m_lbRecDur.Visible = true;
                m_lbBufDur.Visible = true;

                // The override duration label is visible only while the override is checked.
                m_lbOverDur.Visible = m_cbOverride.Checked;

                string stMillis = String.Empty;
                if (m_ulTaskIntervalMicros.HasValue)
                {
                    // Time between samples in milliseconds, e.g. a 500 µs interval with every 4th
                    // cycle gives 500 * 4 / 1000 = 2 ms.
                    stMillis = MillisToStr(m_ulTaskIntervalMicros.Value * EveryNCycles / 1000.0);
                }

                m_lbTimeBetweenSamples.Text = stMillis;

                m_lbRecDur.Text = MillisToStr(GetDurationMillis(RecRTSBufferSize));
                m_lbOverDur.Text = m_cbOverride.Checked && bRTSBufferSizeValid  ? MillisToStr(GetDurationMillis(OverRTSBufferSize)) : String.Empty;
                m_lbBufDur.Text = bTraceBufferSizeValid ? MillisToStr(GetDurationMillis(TraceBufferSize)) : String.Empty;
            }
        }

        /// <summary>
        /// Takes milliseconds and passes microseconds to the formatter, e.g. 2.5 ms becomes 2500.
        /// </summary>
        public static string MillisToStr(double dTMillis)
        {
            return Appearance.CnfH.TimeToStr(dTMillis * 1000.0, 1);
        }

        /// <summary>
        /// Buffer duration from sample count, divisor and task interval, converted from
        /// microseconds to milliseconds; needs a task interval.
        /// </summary>
        private double GetDurationMillis(uint uiNumSamples)
        {
            Debug.Assert(m_ulTaskIntervalMicros.HasValue);
            return (ConfH.BufferDurationMicros(uiNumSamples, EveryNCycles, m_ulTaskIntervalMicros.Value) / 1000.0);
        }

        private void TraceBufferSamplesChanged(Object sender, EventArgs e)
        {
            bool bRTSBufferSizeValid = false;
            bool bTraceBufferSizeValid = false;

            CheckContentValid(out bRTSBufferSizeValid, out bTraceBufferSizeValid);
            UpdateBufferDurations(bRTSBufferSizeValid, bTraceBufferSizeValid);
        }

        private void EveryNthChanged(Object sender, EventArgs e)
        {
            MeasurementIntervalChanged();
        }

        /// <summary>
        /// The override field is refilled before validation so the check sees the new text and
        /// editability.
        /// </summary>
        private void OverrideChanged(Object sender, EventArgs e)
        {
            FillOverrideRTSBufferSize();
            bool bRTSBufferSizeValid = false;
            bool bTraceBufferSizeValid = false;

            CheckContentValid(out bRTSBufferSizeValid, out bTraceBufferSizeValid);
            UpdateBufferDurations(bRTSBufferSizeValid, bTraceBufferSizeValid);
        }

        private void RTSBufferOverrideChanged(Object sender, EventArgs e)
        {
            bool bRTSBufferSizeValid = false;
            bool bTraceBufferSizeValid = false;

            CheckContentValid(out bRTSBufferSizeValid, out bTraceBufferSizeValid);
            UpdateBufferDurations(bRTSBufferSizeValid, bTraceBufferSizeValid);
        }

        /// <summary>
        /// The RTS size is checked first because the trace buffer check reads its error state and
        /// RTSBufferSize; both checks always run so each field gets its own error.
        /// </summary>
        private bool CheckContentValid(out bool bRTSBufferSizeValid, out bool bTraceBufferSizeValid)
        {
            bool bInputValid = true;
            bRTSBufferSizeValid = CheckRTSBufferSize();
            bInputValid = bRTSBufferSizeValid && bInputValid;
            bTraceBufferSizeValid = CheckTraceBufferSize();
            bInputValid = bTraceBufferSizeValid && bInputValid;
            return bInputValid;
        }

        /// <summary>
        /// Checks, in order, syntax, the 10 to 10,000,000 range, and that the trace buffer holds at
        /// least twice the runtime buffer, e.g. an RTS size of 500 requires 1000 or more.
        /// </summary>
        private bool CheckTraceBufferSize()
        {
            uint uiTraceBufferSize = 0;
            
            if (!ConfH.ParseUInt(m_tbTraceBufferSamples.Text.Trim(), out uiTraceBufferSize))
            {
                SetError(m_tbTraceBufferSamples, Strings.InvalidTraceBufferSizeSyntax);
                return false;
            }

            if (uiTraceBufferSize < 10u || uiTraceBufferSize > 10000000u)
            {
                string stError = String.Format(Strings.InvalidTraceBufferSizeRange_2, 10u, 10000000u);
                SetError(m_tbTraceBufferSamples, stError);
                return false;
            }

            // The twice-size rule is skipped while the override field is in error.
            if (!HasError(m_tbRTSBufferOverride) && uiTraceBufferSize < 2u * RTSBufferSize)
            {
                SetError(m_tbTraceBufferSamples, Strings.TraceBufferSmallerThanTwiceRTSBuffer);
                return false;
            }

            ClearError(m_tbTraceBufferSamples);
            return true;
        }

        /// <summary>
        /// Only validates when the override is checked; an unchecked override always clears its
        /// error.
        /// </summary>
        private bool CheckRTSBufferSize()
        {
            if (m_cbOverride.Checked)
            {
                uint uiMinSize = 10;
                // For the trace manager the bound is the full uint range; otherwise, e.g. with a
                // largest variable size of 4, it is 32767 / 4 = 8191.
                uint uiMaxSize = m_bTraceManager ? UInt32.MaxValue : 32767 / m_uiMaxVarSize;
                uint uiOverSize = 0;

                if (!ConfH.ParseUInt(m_tbRTSBufferOverride.Text.Trim(), out uiOverSize))
                {
                    SetError(m_tbRTSBufferOverride, Strings.InvalidBufferSizeSyntax);
                    return false;
                }

                if (uiOverSize < uiMinSize || uiOverSize > uiMaxSize)
                {
                    string stError = String.Format(Strings.InvalidBufferSizeRange_2, uiMinSize, uiMaxSize);
                    SetError(m_tbRTSBufferOverride, stError);
                    return false;
                }

                // With a known task interval the override must also reach the minimum size for the
                // divisor and refresh time.
                if (m_ulTaskIntervalMicros.HasValue)
                {
                    uint uiMinInBuffer = ConfH.MinBufferSize(m_ulTaskIntervalMicros.Value, EveryNCycles, 
                        (ulong) m_refreshRateMillis * 1000);

                    if (uiOverSize < uiMinInBuffer)
                    {
                        string stError = String.Format(Strings.TraceBufferTooSmall_1, uiMinInBuffer);
                        SetError(m_tbRTSBufferOverride, stError);
                        return false;
                    }
                }
            }

            ClearError(m_tbRTSBufferOverride);
            return true;
        }

        /// <summary>
        /// Disposes the designer container, which owns the tool tip and error provider.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            if( disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose( disposing );
        }

        #region Vom Windows Form Designer generierter Code

        /// <summary>
        /// Erforderliche Methode für die Designerunterstützung.
        /// Der Inhalt der Methode darf nicht mit dem Code-Editor geändert werden.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AdvancedSettingsDialog));
            this.m_btCancel = new System.Windows.Forms.Button();
            this.m_btOK = new System.Windows.Forms.Button();
            this.m_tbRTSBufferRecommended = new System.Windows.Forms.TextBox();
            this.m_lbRTSBufferSizeRecommended = new System.Windows.Forms.Label();
            this.m_cbOverride = new System.Windows.Forms.CheckBox();
            this.m_tbRTSBufferOverride = new System.Windows.Forms.TextBox();
            this.m_tt = new System.Windows.Forms.ToolTip(this.components);
            this.m_errorProvider = new System.Windows.Forms.ErrorProvider(this.components);
            this.m_lbEveryNth = new System.Windows.Forms.Label();
            this.m_cbEveryNth = new System.Windows.Forms.ComboBox();
            this.m_lbRecDur = new System.Windows.Forms.Label();
            this.m_lbOverDur = new System.Windows.Forms.Label();
            this.m_lbTimeBetweenSamples = new System.Windows.Forms.Label();
            this.m_tbTraceBufferSamples = new System.Windows.Forms.TextBox();
            this.m_lbBufDur = new System.Windows.Forms.Label();
            this.m_lbTraceBufferSize = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.m_errorProvider)).BeginInit();
            this.SuspendLayout();
            // 
            // m_btCancel
            // 
            resources.ApplyResources(this.m_btCancel, "m_btCancel");
            this.m_btCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.m_btCancel.Name = "m_btCancel";
            // 
            // m_btOK
            // 
            resources.ApplyResources(this.m_btOK, "m_btOK");
            this.m_btOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.m_btOK.Name = "m_btOK";
            // 
            // m_tbRTSBufferRecommended
            // 
            resources.ApplyResources(this.m_tbRTSBufferRecommended, "m_tbRTSBufferRecommended");
            this.m_tbRTSBufferRecommended.Name = "m_tbRTSBufferRecommended";
            this.m_tbRTSBufferRecommended.ReadOnly = true;
            this.m_tt.SetToolTip(this.m_tbRTSBufferRecommended, resources.GetString("m_tbRTSBufferRecommended.ToolTip"));
            // 
            // m_lbRTSBufferSizeRecommended
            // 
            resources.ApplyResources(this.m_lbRTSBufferSizeRecommended, "m_lbRTSBufferSizeRecommended");
            this.m_lbRTSBufferSizeRecommended.Name = "m_lbRTSBufferSizeRecommended";
            // 
            // m_cbOverride
            // 
            resources.ApplyResources(this.m_cbOverride, "m_cbOverride");
            this.m_cbOverride.Name = "m_cbOverride";
            this.m_tt.SetToolTip(this.m_cbOverride, resources.GetString("m_cbOverride.ToolTip"));
            this.m_cbOverride.UseVisualStyleBackColor = true;
            // 
            // m_tbRTSBufferOverride
            // 
            resources.ApplyResources(this.m_tbRTSBufferOverride, "m_tbRTSBufferOverride");
            this.m_tbRTSBufferOverride.Name = "m_tbRTSBufferOverride";
            this.m_tbRTSBufferOverride.ReadOnly = true;
            // 
            // m_errorProvider
            // 
            this.m_errorProvider.ContainerControl = this;
            // 
            // m_lbEveryNth
            // 
            resources.ApplyResources(this.m_lbEveryNth, "m_lbEveryNth");
            this.m_lbEveryNth.Name = "m_lbEveryNth";
            // 
            // m_cbEveryNth
            // 
            this.m_cbEveryNth.DisplayMember = "1";
            this.m_cbEveryNth.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            resources.ApplyResources(this.m_cbEveryNth, "m_cbEveryNth");
            this.m_cbEveryNth.Name = "m_cbEveryNth";
            this.m_cbEveryNth.ValueMember = "1";
            // 
            // m_lbRecDur
            // 
            resources.ApplyResources(this.m_lbRecDur, "m_lbRecDur");
            this.m_lbRecDur.Name = "m_lbRecDur";
            // 
            // m_lbOverDur
            // 
            resources.ApplyResources(this.m_lbOverDur, "m_lbOverDur");
            this.m_lbOverDur.Name = "m_lbOverDur";
            // 
            // m_lbTimeBetweenSamples
            // 
            resources.ApplyResources(this.m_lbTimeBetweenSamples, "m_lbTimeBetweenSamples");
            this.m_lbTimeBetweenSamples.Name = "m_lbTimeBetweenSamples";
            // 
            // m_tbTraceBufferSamples
            // 
            resources.ApplyResources(this.m_tbTraceBufferSamples, "m_tbTraceBufferSamples");
            this.m_tbTraceBufferSamples.Name = "m_tbTraceBufferSamples";
            // 
            // m_lbBufDur
            // 
            resources.ApplyResources(this.m_lbBufDur, "m_lbBufDur");
            this.m_lbBufDur.Name = "m_lbBufDur";
            // 
            // m_lbTraceBufferSize
            // 
            resources.ApplyResources(this.m_lbTraceBufferSize, "m_lbTraceBufferSize");
            this.m_lbTraceBufferSize.Name = "m_lbTraceBufferSize";
            // 
            // AdvancedSettingsDialog
            // 
            this.AcceptButton = this.m_btOK;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.m_btCancel;
            this.Controls.Add(this.m_lbTraceBufferSize);
            this.Controls.Add(this.m_lbBufDur);
            this.Controls.Add(this.m_tbTraceBufferSamples);
            this.Controls.Add(this.m_lbTimeBetweenSamples);
            this.Controls.Add(this.m_lbOverDur);
            this.Controls.Add(this.m_lbRecDur);
            this.Controls.Add(this.m_lbEveryNth);
            this.Controls.Add(this.m_cbEveryNth);
            this.Controls.Add(this.m_tbRTSBufferOverride);
            this.Controls.Add(this.m_cbOverride);
            this.Controls.Add(this.m_tbRTSBufferRecommended);
            this.Controls.Add(this.m_lbRTSBufferSizeRecommended);
            this.Controls.Add(this.m_btCancel);
            this.Controls.Add(this.m_btOK);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "AdvancedSettingsDialog";
            this.ShowInTaskbar = false;
            ((System.ComponentModel.ISupportInitialize)(this.m_errorProvider)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        /// <summary>
        /// OK and Cancel set the dialog result through their DialogResult and act as the form's
        /// accept and cancel buttons.
        /// </summary>
        private Button m_btCancel;
        private Button m_btOK;
        private TextBox m_tbRTSBufferRecommended;
        private Label m_lbRTSBufferSizeRecommended;
        private CheckBox m_cbOverride;
        private TextBox m_tbRTSBufferOverride;
        private ToolTip m_tt;
        /// <summary>
        /// Shows the icons placed by SetError, aligned to the left of each control.
        /// </summary>
        private ErrorProvider m_errorProvider;
        private Label m_lbEveryNth;
        private ComboBox m_cbEveryNth;
        private Label m_lbOverDur;
        private Label m_lbRecDur;
        private Label m_lbTimeBetweenSamples;
        private TextBox m_tbTraceBufferSamples;
        private Label m_lbBufDur;
        private Label m_lbTraceBufferSize;

        #endregion
    }
}
