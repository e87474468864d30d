using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Messages;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.Core.Views;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.Trace.Configuration.Appearance;
using PELTELOR.ElreVia.TraceEditor;
using PELTELOR.ElreVia.TraceObject;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.Trace
{
    /// <summary>
    /// The editor of a trace object: the signal pane on the left and the plot on the right, both
    /// showing the record (TraceRec) built from the trace object. It owns the trace manager that
    /// talks to the trace packet on the device and the monitoring that reads the packet while it
    /// runs. Changes of the configuration are written back into the trace object.
    /// </summary>
    public partial class TraceEditor : UserControl, ITraceEditor, IEmbeddableTraceEditor
    {
        #region member variables

        // object
        int m_nProj = -1;
        Guid m_gdObj = Guid.Empty;
        IMetaObject m_moTrace;
        Guid m_gdDevice = Guid.Empty;
        Guid m_gdApplication = Guid.Empty;

        // data
        TraceRec m_tr;
        TraceManager m_manager;

        // view
        readonly SplitContainer m_split;
        readonly SignalPane.SignalPane m_pane;
        readonly Plotter m_plotter;
        readonly SignalPaneHandler m_signalPaneHandler;
        bool m_bPlacingSplitter;
        ITraceEditorSnapHandling m_snapHandling;

        // monitoring
        readonly Timer m_timerMonitoring;
        bool m_bReading;

        readonly HashSet<ETraceEditorCommand> m_hiddenCommands = new HashSet<ETraceEditorCommand>();

        /// <summary>Refresh rate of the monitoring in milliseconds.</summary>
        internal const int REFRESH_RATE_MILLIS = 200;

        #endregion

        #region construction

        public TraceEditor()
        {
            m_pane = new SignalPane.SignalPane { Dock = DockStyle.Fill };
            m_plotter = new Plotter { Dock = DockStyle.Fill };
            m_split = new SplitContainer { Dock = DockStyle.Fill, FixedPanel = FixedPanel.Panel1 };
            m_split.Panel1.Controls.Add(m_pane);
            m_split.Panel2.Controls.Add(m_plotter);
            m_split.SplitterMoved += OnSplitterMoved;
            Controls.Add(m_split);

            m_plotter.Init(() => Record, m_pane);
            m_pane.SetOwningEditor(this);
            m_plotter.AddSelectionChangeListener(m_pane);
            m_pane.AddSelectionChangeListener(m_plotter);
            m_signalPaneHandler = new SignalPaneHandler(this, m_pane);
            m_snapHandling = CursorSnapHandlingFactory.Instance.CreateTraceEditorSnapHandling();

            m_plotter.MouseUp += OnPlotterMouseUp;
            // the keys reach the plot control inside the plotter (arrow keys move the cursors)
            m_plotter.FPlotControl.KeyUp += (sender, e) => m_pane.InvalidateValues();
            m_plotter.FCursorsChanged += (sender, e) => RefillSignalPane();
            InitSignalPaneEditing();

            m_timerMonitoring = new Timer { Interval = REFRESH_RATE_MILLIS };
            m_timerMonitoring.Tick += OnMonitoringTick;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                StopMonitoring();
                m_timerMonitoring.Dispose();
                m_manager?.SharedDisconnect(this);
            }
            base.Dispose(disposing);
        }

        #endregion

        #region object

        public int ProjectHandle => m_nProj;

        public Guid ObjectGuid => m_gdObj;

        public IMetaObject MetaObject => m_moTrace;

        public Guid DeviceGuid => m_gdDevice;

        public Control Control => this;

        public void SetObject(int nProjectHandle, Guid objectGuid)
        {
            m_nProj = nProjectHandle;
            m_gdObj = objectGuid;
            Reload();
        }

        /// <summary>
        /// Reads the trace object again and builds a new record from it; samples of signals that
        /// stay in the record are kept.
        /// </summary>
        public void Reload()
        {
            StopMonitoring();
            m_moTrace = APEnvironment.ObjectMgr.GetObjectToRead(m_nProj, m_gdObj);
            var to = (ITraceObject6)m_moTrace.Object;
            var record = (ITraceRecord6)((ITraceRecord6)to.Record).Clone();
            var settings = (ITraceSettings2)((ITraceSettings2)to.Settings).Clone();
            record.AssureDiagramConfiguration();
            m_tr = m_tr == null
                ? new TraceRec(record, settings)
                : new TraceRec(record, settings, m_tr.Signals, m_tr.MicroSeconds);

            FindDeviceAndApplication();
            m_manager?.SharedDisconnect(this);
            m_manager = (m_gdDevice != Guid.Empty && m_gdApplication != Guid.Empty)
                ? new TraceManager(m_moTrace, () => m_tr, () => PacketName, m_gdDevice, m_gdApplication)
                : null;

            TakeOverSamples();
            m_plotter.SetObjectGuid(m_gdObj);
            PlaceSplitter();
            RefillSignalPane();
            m_plotter.RefillFPlot();
        }

        /// <summary>
        /// The trace object lies below an application, or below the device itself for a device
        /// trace; the device is the nearest device object above it.
        /// </summary>
        void FindDeviceAndApplication()
        {
            m_gdDevice = Guid.Empty;
            m_gdApplication = Guid.Empty;
            Guid gdParent = m_moTrace.ParentObjectGuid;
            while (gdParent != Guid.Empty)
            {
                IMetaObject mo = APEnvironment.ObjectMgr.GetObjectToRead(m_nProj, gdParent);
                if (mo.Object is IDeviceObject)
                {
                    m_gdDevice = gdParent;
                    break;
                }
                if (m_gdApplication == Guid.Empty && mo.Object is ApplicationObject.IApplicationObject)
                    m_gdApplication = gdParent;
                gdParent = mo.ParentObjectGuid;
            }
            // A device trace uses the first application of its device for symbols.
            if (m_gdApplication == Guid.Empty && m_gdDevice != Guid.Empty)
            {
                IMetaObject moDevice = APEnvironment.ObjectMgr.GetObjectToRead(m_nProj, m_gdDevice);
                m_gdApplication = moDevice.SubObjectGuids.FirstOrDefault(gd =>
                    APEnvironment.ObjectMgr.GetObjectToRead(m_nProj, gd).Object is ApplicationObject.IApplicationObject);
            }
        }

        /// <summary>
        /// The trace object of the project; with bModify taken for modification, which the caller
        /// ends with IObjectManager.SetObject.
        /// </summary>
        internal IObject GetTraceObject(bool bModify)
        {
            return bModify ? GetObjectToModify().Object : m_moTrace.Object;
        }

        public IMetaObject GetObjectToModify()
        {
            return APEnvironment.ObjectMgr.GetObjectToModify(m_nProj, m_gdObj);
        }

        /// <summary>
        /// Keeps the trace object taken for modification, so that commands can change it in place.
        /// </summary>
        public void MakeModifiable()
        {
            m_moTrace = GetObjectToModify();
        }

        public bool IsDeviceTrace()
        {
            return m_moTrace != null && m_gdDevice != Guid.Empty && m_moTrace.ParentObjectGuid == m_gdDevice;
        }

        public ITraceSettings TraceSettings => m_tr?.Settings;

        public TraceRec Record => m_tr;

        public TraceManager Manager => m_manager;

        internal Plotter Plotter => m_plotter;

        internal SignalPaneHandler SignalPaneHandler => m_signalPaneHandler;

        internal ITraceEditorSnapHandling TraceEditorSnapHandling => m_snapHandling;

        /// <summary>
        /// Packets of an application trace are named "Application.Trace" on the device; a device
        /// trace uses its own name.
        /// </summary>
        string PacketName => IsDeviceTrace() ? m_tr.RecordName : ApplicationPrefix + m_moTrace.Name;

        public string ApplicationPrefix => Helper.GetApplicationName(m_moTrace) + ".";

        #endregion

        #region configuration

        /// <summary>
        /// Takes over a changed copy of the record: writes it into the trace object and shows it.
        /// </summary>
        internal void ApplyConfigChanges(TraceRec trNew)
        {
            bool bUpToDate = TraceRec.IsUpToDate(m_tr.Record, trNew.Record);
            m_tr = new TraceRec(trNew.Record, trNew.Settings, m_tr.Signals.Concat(trNew.Signals).ToList(), m_tr.MicroSeconds);
            WriteRecordToObject();
            if (!bUpToDate)
            {
                // the packet on the device no longer matches the record: Start waits for a download
                StopMonitoring();
                m_manager?.Logout();
            }
            RefillSignalPane();
            m_plotter.RefillFPlot();
        }

        /// <summary>
        /// The record object was changed in place: signals, diagrams and the views follow it, and
        /// the trace object keeps the change.
        /// </summary>
        public void ConfigChanged()
        {
            m_tr.UpdateSignalsAndDiagrams(m_tr.Record, m_tr.Settings.uiBufferPerVariable);
            if (!IsDeviceTrace())
                WriteRecordToObject();
            RefillSignalPane();
            m_plotter.RefillFPlot();
        }

        /// <summary>
        /// The signal pane changed visibilities of the record: they are written to the trace
        /// object and the plot is rebuilt.
        /// </summary>
        internal void RefillSignalPaneAndModifyObject()
        {
            WriteRecordToObject();
            RefillSignalPane();
            m_plotter.RefillFPlot();
        }

        void WriteRecordToObject()
        {
            IMetaObject mo = GetObjectToModify();
            bool bSuccess = false;
            try
            {
                var to = (ITraceObject6)mo.Object;
                to.Record = (ITraceRecord)m_tr.Record.Clone();
                to.Settings = (ITraceSettings)m_tr.Settings.Clone();
                bSuccess = true;
            }
            finally
            {
                APEnvironment.ObjectMgr.SetObject(mo, bSuccess, this);
            }
            m_moTrace = APEnvironment.ObjectMgr.GetObjectToRead(m_nProj, m_gdObj);
        }

        void RefillSignalPane()
        {
            if (m_tr == null)
                return;
            m_pane.Refill(m_nProj, m_gdObj, m_tr, ts => m_snapHandling.GetCursorsDrawInfo(ts, this),
                m_plotter.FCursors.Count, m_manager != null, m_gdApplication);
        }

        public void OpenConfiguration(EditAction ea, ITraceDiagram diagram = null)
        {
            var trWorking = new TraceRec(m_tr);
            ITraceRecord6 record = trWorking.Record;
            using (var dlg = CreateConfigDialog(record, trWorking.Settings, ea, diagram))
            {
                if (dlg.ShowDialog(this) == DialogResult.OK)
                    ApplyConfigDialog(trWorking, record);
            }
        }

        /// <summary>
        /// Opens the configuration at the place of an error that Helper.Pos encoded: the entry
        /// of the record list is 0 for the record, i + 1 for the variable i.
        /// </summary>
        internal void OpenConfigurationAtError(long lPosition, int nLength)
        {
            var trWorking = new TraceRec(m_tr);
            ITraceRecord6 record = trWorking.Record;
            using (var dlg = CreateConfigDialogAtError(record, trWorking.Settings, lPosition, nLength))
            {
                if (dlg.ShowDialog(this) == DialogResult.OK)
                    ApplyConfigDialog(trWorking, record);
            }
        }

        internal Configuration.TraceConfigDialog CreateConfigDialogAtError(ITraceRecord6 record, ITraceSettings settings,
            long lPosition, int nLength)
        {
            var ip = (InputPosition)((int)(lPosition & 0xFFFFFFFF) % 100);
            int nEntry = (int)(lPosition & 0xFFFFFFFF) / 100;
            var sOffset = (short)(lPosition >> 32);
            return new Configuration.TraceConfigDialog(m_nProj, m_gdApplication, m_moTrace, record, settings, this,
                REFRESH_RATE_MILLIS, nEntry, ip, sOffset, nLength);
        }

        /// <summary>
        /// The configuration dialog as OpenConfiguration shows it, editing a copy of the record
        /// and settings.
        /// </summary>
        internal Configuration.TraceConfigDialog CreateConfigDialog(ITraceRecord6 record, ITraceSettings settings,
            EditAction ea, ITraceDiagram diagram)
        {
            return new Configuration.TraceConfigDialog(m_nProj, m_gdApplication, m_moTrace, record, settings, this,
                REFRESH_RATE_MILLIS, ea, diagram);
        }

        /// <summary>
        /// Takes over the record the dialog edited (OK): the signals of trWorking follow its
        /// variable list. The record is the one handed to the dialog, read before it was shown,
        /// because TraceRec.Record rebuilds the variable list from the signals and so would drop
        /// the variables the dialog added.
        /// </summary>
        internal void ApplyConfigDialog(TraceRec trWorking, ITraceRecord6 record)
        {
            trWorking.UpdateSignalsAndDiagrams(record, trWorking.Settings.uiBufferPerVariable);
            ApplyConfigChanges(trWorking);
        }

        /// <summary>
        /// Shows the place of a message of this trace in the configuration.
        /// </summary>
        public void Select(long lPosition, int nLength)
        {
            OpenConfigurationAtError(lPosition, nLength);
        }

        public void AddVariable(ITraceDiagram diagram)
        {
            OpenConfiguration(EditAction.AddVariable, diagram);
        }

        public ITraceDiagram SelectedDiagram
        {
            get
            {
                int i = GetSelectedDiagramIndex();
                var diagrams = m_tr.Diagrams.ToList();
                return (i >= 0 && i < diagrams.Count) ? diagrams[i].Diagram : null;
            }
        }

        public int GetSelectedDiagramIndex()
        {
            return m_plotter.GetSelectedDiagram();
        }

        /// <summary>
        /// Diagrams can be shown unless the trace keeps its multichannel mode in the options.
        /// </summary>
        internal bool CanDisplayDiagrams()
        {
            return m_tr.Record.Diagrams.CompatibilityOption == DiagramCompatibilityOption.None;
        }

        internal void OnSignalNodeNameChanged(SignalPane.SignalNode sn, string stNewName)
        {
            m_signalPaneHandler.OnSignalPaneSignalNameChanged(sn, stNewName);
        }

        internal void SelectNodeAfterDeleteVariable(int iIndexDiagramNode, int iIndexSignalNode)
        {
            m_signalPaneHandler.SelectNodeAfterDeleteVariable(iIndexDiagramNode, iIndexSignalNode);
        }

        public void HideCommand(ETraceEditorCommand eCommand)
        {
            m_hiddenCommands.Add(eCommand);
        }

        public bool IsCommandVisible(ETraceEditorCommand eCommand)
        {
            return !m_hiddenCommands.Contains(eCommand);
        }

        /// <summary>
        /// Filter of the plot's context menu: the commands hidden with HideCommand are left out.
        /// </summary>
        internal bool ContextMenuCallback(Guid commandTypeGuid)
        {
            foreach (var entry in s_commandsOfEditor)
            {
                if (TypeGuidAttribute.FromType(entry.Key).Guid == commandTypeGuid)
                    return IsCommandVisible(entry.Value);
            }
            return true;
        }

        static readonly Dictionary<Type, ETraceEditorCommand> s_commandsOfEditor = new Dictionary<Type, ETraceEditorCommand>
        {
            { typeof(AddCursor), ETraceEditorCommand.AddFCursor },
            { typeof(AddTraceVariable), ETraceEditorCommand.AddTrace },
            { typeof(TraceConfiguration), ETraceEditorCommand.Configure },
            { typeof(StretchTrace), ETraceEditorCommand.StretchTrace },
            { typeof(CompressTrace), ETraceEditorCommand.CompressTrace },
            { typeof(ResetView), ETraceEditorCommand.ResetView },
            { typeof(AutoFit), ETraceEditorCommand.ToggleAutoFit },
            { typeof(TraceStatistics), ETraceEditorCommand.TraceStatistics },
        };

        #endregion

        #region view

        public bool HasData() => m_plotter.HasData();

        public bool ViewSettingsEqualToConfig() => m_tr.ViewSettingsEqualToConfig();

        public void ResetViewSettings() => m_plotter.ResetViewSettings();

        public bool CanStretch() => m_plotter.CanStretchTime();

        public bool CanCompress() => m_plotter.CanCompressTime();

        public void Stretch() => m_plotter.StretchTime();

        public void Compress() => m_plotter.CompressTime();

        public Plotter.EMode InteractionMode
        {
            get => m_plotter.InteractionMode;
            set => m_plotter.InteractionMode = value;
        }

        public EAxisScaleMode YAxisScaleMode => m_plotter.YAxisScaleMode;

        public void ToggleAutoFitMode() => m_plotter.ToggleAutoFitMode();

        public void ToggleHorizontalAutoScrolling() => m_plotter.ToggleHorizontalAutoScrolling();

        public bool HorizontalAutoScrollingActive => m_plotter.HorizontalAutoScrollingActive;

        public string MousePositionString => m_plotter.MousePositionString;

        public TraceSignal GetSelectedSignal() => m_pane.GetSelectedSignal();

        /// <summary>
        /// The splitter stays where the user left it for this trace, else the signal pane gets a
        /// quarter of the width.
        /// </summary>
        void PlaceSplitter()
        {
            int iSplitter = UserProjectOptions.GetSplitterPosition(m_gdObj);
            if (iSplitter <= 0)
                iSplitter = Math.Max(m_split.Panel1MinSize, Width / 4);
            if (iSplitter < m_split.Width - m_split.Panel2MinSize)
            {
                m_bPlacingSplitter = true;
                m_split.SplitterDistance = iSplitter;
                m_bPlacingSplitter = false;
            }
        }

        protected override void OnSizeChanged(EventArgs e)
        {
            base.OnSizeChanged(e);
            if (m_gdObj != Guid.Empty && m_split != null)
                PlaceSplitter();
        }

        void OnSplitterMoved(object sender, SplitterEventArgs e)
        {
            if (m_gdObj != Guid.Empty && !m_bPlacingSplitter)
                UserProjectOptions.SetSplitterPosition(m_gdObj, m_split.SplitterDistance);
        }

        void OnPlotterMouseUp(object sender, MouseEventArgs e)
        {
            m_snapHandling.Trace_MouseUp(sender, e, this);
            m_pane.InvalidateValues();
        }

        #endregion

        /// <summary>
        /// Shows for each signal the statistics of its samples, of those between the two cursors
        /// when two cursors are set: value minimum, maximum, average, median, standard deviation,
        /// root mean square, integral over time (in seconds) and the same for the time steps.
        /// </summary>
        public void Statistics()
        {
            string[] columns = { Strings.Stat_Index, Strings.Stat_Signal, Strings.Stat_Min, Strings.Stat_Max, Strings.Stat_Avg,
                Strings.Stat_Median, Strings.Stat_StdDev, Strings.Stat_Rms, Strings.Stat_Integral, Strings.Stat_DeltaT_Min,
                Strings.Stat_DeltaT_Max, Strings.Stat_DeltaT_Avg, Strings.Stat_DeltaT_Median, Strings.Stat_DeltaT_StdDev };
            var list = new ListView { Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true };
            foreach (string stColumn in columns)
                list.Columns.Add(stColumn, 90);
            Pair<FCursor, FCursor> curs = GetCursorsSorted();
            for (int i = 0; i < m_tr.Signals.Count; i++)
            {
                TraceSignal ts = m_tr.Signals[i];
                IEnumerable<TraceSample> samples = ts.Buffer.Samples;
                if (curs.second != null)
                {
                    ulong ulFrom = curs.first.GetTimestamp(ts), ulTo = curs.second.GetTimestamp(ts);
                    samples = samples.Where(sample => sample.TimeStamp >= ulFrom && sample.TimeStamp <= ulTo);
                }
                var item = new ListViewItem(new[] { i.ToString(CultureInfo.CurrentCulture), PH.DisplayName(ts) });
                item.SubItems.AddRange(SampleStatistics(samples.ToList(), ts.Buffer.TimeScale));
                list.Items.Add(item);
            }
            using (var form = new Form { Text = Strings.Cmd_Statistics_Name, Size = new Size(900, 300), StartPosition = FormStartPosition.CenterParent, KeyPreview = true })
            {
                form.KeyDown += (sender, e) =>
                {
                    if (e.KeyCode == Keys.Escape)
                        form.Close();
                };
                Point pos = UserProjectOptions.GetStatWindowPos();
                Size size = UserProjectOptions.GetStatWindowSize();
                if (pos.X >= 0 && pos.Y >= 0)
                {
                    form.StartPosition = FormStartPosition.Manual;
                    form.Location = pos;
                }
                if (size.Width > 0 && size.Height > 0)
                    form.Size = size;
                form.Controls.Add(list);
                form.ShowDialog(this);
                UserProjectOptions.SetStatWindowPos(form.Location);
                UserProjectOptions.SetStatWindowSize(form.Size);
            }
        }

        static string[] SampleStatistics(IList<TraceSample> samples, double dTimeScale)
        {
            if (samples.Count == 0)
                return Enumerable.Repeat(string.Empty, 12).ToArray();
            double[] values = samples.Select(sample => sample.Value).ToArray();
            double[] steps = samples.Skip(1).Select((sample, i) => (sample.TimeStamp - samples[i].TimeStamp) * dTimeScale / 1000.0).ToArray();
            double dIntegral = 0;
            for (int i = 1; i < samples.Count; i++)
                dIntegral += values[i - 1] * (samples[i].TimeStamp - samples[i - 1].TimeStamp) * dTimeScale / 1e6;
            return Describe(values)
                .Concat(new[] { Math.Sqrt(values.Average(v => v * v)), dIntegral })
                .Select(d => d.ToString("G6", CultureInfo.CurrentCulture))
                .Concat(steps.Length == 0 ? Enumerable.Repeat(string.Empty, 5) : Describe(steps).Select(d => d.ToString("G6", CultureInfo.CurrentCulture)))
                .ToArray();
        }

        /// <summary>
        /// Minimum, maximum, average, median and standard deviation.
        /// </summary>
        static double[] Describe(double[] values)
        {
            double dAvg = values.Average();
            double[] sorted = values.OrderBy(v => v).ToArray();
            double dMedian = sorted.Length % 2 == 1 ? sorted[sorted.Length / 2] : (sorted[sorted.Length / 2 - 1] + sorted[sorted.Length / 2]) / 2;
            return new[] { sorted[0], sorted[sorted.Length - 1], dAvg, dMedian, Math.Sqrt(values.Average(v => (v - dAvg) * (v - dAvg))) };
        }

        public Core.Printing.IPrintPainterEx CreatePrintPainterEx()
        {
            return new TracePrintPainter(this, m_pane);
        }

        #region cursors

        public IList<FCursor> FCursors => m_plotter.FCursors;

        public int GetNumFCursors() => m_plotter.FCursors.Count;

        public void AddFCursor()
        {
            m_snapHandling.AddFCursor(this);
        }

        public void RemoveFCursors()
        {
            foreach (FCursor fc in m_plotter.FCursors.ToList())
                m_plotter.RemoveFCursor(fc);
        }

        public void CursorSnapBehaviourChanged()
        {
            m_snapHandling = CursorSnapHandlingFactory.Instance.CreateTraceEditorSnapHandling();
            m_plotter.CursorSnapBehaviourChanged();
            m_tr.CursorSnapBehaviourChanged();
            m_pane.InvalidateValues();
        }

        /// <summary>
        /// The cursors ordered by their position on the time axis.
        /// </summary>
        internal Pair<FCursor, FCursor> GetCursorsSorted()
        {
            var cursors = m_plotter.FCursors.OrderBy(fc => fc.GetXValue()).ToList();
            return new Pair<FCursor, FCursor>(cursors.FirstOrDefault(), cursors.Skip(1).FirstOrDefault());
        }

        /// <summary>
        /// The last sample at or before the time (on the microsecond axis), if any.
        /// </summary>
        internal static TraceSample? FindPrevSampleByTime(TraceBuffer buffer, double dTime)
        {
            if (dTime < 0)
                return null;
            int i = buffer.GLB((ulong)(dTime / buffer.TimeScale));
            return i >= 0 ? buffer.GetSample(i) : (TraceSample?)null;
        }

        /// <summary>
        /// The time of the cursors for the status bar: the first, the second and their distance.
        /// </summary>
        public string GetCursorTimeString()
        {
            Pair<FCursor, FCursor> curs = GetCursorsSorted();
            if (curs.first == null)
                return string.Empty;
            Func<double, double, string> toStr = m_tr.MicroSeconds ? CnfH.LTimeToStr : (Func<double, double, string>)CnfH.TimeToStr;
            string st = Strings.Time + toStr(curs.first.GetXValue(), 1);
            if (curs.second != null)
            {
                st += "  " + Strings.Time + toStr(curs.second.GetXValue(), 1)
                    + "  \u0394 " + toStr(curs.second.GetXValue() - curs.first.GetXValue(), 1);
            }
            return st;
        }

        /// <summary>
        /// The values of the variable at the cursors, as the signal pane shows them.
        /// </summary>
        public string GetFCursorValue(ITraceVariable tv)
        {
            TraceSignal ts = m_tr.Signals.FirstOrDefault(s => s.guid == tv.guid);
            FCursorsDrawInfo info = ts != null ? m_snapHandling.GetCursorsDrawInfo(ts, this) : null;
            if (info?.FirstCursor == null)
                return string.Empty;
            string st = info.FirstCursor.Value;
            if (info.SecondCursor != null)
                st += " / " + info.SecondCursor.Value + " (\u0394 " + info.DiffString + ")";
            return st;
        }

        /// <summary>
        /// A value as the monitoring shows it: Boolean and enumeration values by name, real values
        /// with the decimal places of the monitoring options (if set), others as IEC literal.
        /// </summary>
        internal string GetDisplayValueString(object value, TypeClass tc, ISignature enumSignature)
        {
            double dValue = Convert.ToDouble(value, CultureInfo.InvariantCulture);
            if (enumSignature != null)
            {
                IVariable constant = enumSignature.All.FirstOrDefault(v => v.GetFlag(VarFlag.EnumConst)
                    && double.TryParse(v.Initial, NumberStyles.Float, CultureInfo.InvariantCulture, out double d) && d == dValue);
                if (constant != null)
                    return constant.OrgName;
            }
            if (Helper.IsBool(tc))
                return dValue != 0 ? "TRUE" : "FALSE";
            int nDecimalPlaces = MonitoringOptions.DecimalPlaces;
            if ((tc == TypeClass.Real || tc == TypeClass.LReal) && nDecimalPlaces != MonitoringOptions.DECIMAL_PLACES_VARIABLE)
                return dValue.ToString("F" + nDecimalPlaces, CultureInfo.InvariantCulture);
            return ConfH.ConvertToIEC(value, tc);
        }

        /// <summary>
        /// The difference of two values (second minus first) in the type of the values.
        /// </summary>
        internal string GetDiffString(object valueSecond, object valueFirst, TypeClass tc)
        {
            double dDiff = Convert.ToDouble(valueSecond, CultureInfo.InvariantCulture) - Convert.ToDouble(valueFirst, CultureInfo.InvariantCulture);
            if (Helper.IsBool(tc))
                return dDiff.ToString(CultureInfo.InvariantCulture);
            return GetDisplayValueString(dDiff, tc, null);
        }

        #endregion

        #region online

        ITraceEditorController Controller => this;

        public bool IsOnline()
        {
            return m_manager != null
                && APEnvironment.OnlineMgr.GetOnlineDevice(m_gdDevice) is IOnlineDevice6 device
                && device.IsConnected;
        }

        public bool IsLoggedIn() => IsOnline() && m_manager.IsLoggedIn();

        public bool IsRunning() => IsLoggedIn() && m_manager.IsRunning();

        public bool CanDownloadTrace => IsOnline() && !IsDeviceTrace();

        /// <summary>
        /// A device trace can start the device's packet it shows without a download: Start takes
        /// over the handles of the packet first.
        /// </summary>
        public bool CanStart => IsOnline() && (m_manager.IsLoggedIn() || IsDeviceTrace()) && !m_manager.IsRunning();

        public bool CanStop => IsRunning();

        /// <summary>
        /// Creates the packet on the device from the record; errors go to the message list. The
        /// samples of a loaded file are dropped, and with them the loaded-trace notice.
        /// </summary>
        public void DownloadTrace()
        {
            StopMonitoring();
            Helper.ClearMessages();
            m_manager.Logout();
            if (m_manager.DownloadTrace())
            {
                m_tr.ClearTraceBuffers();
                m_tr.ResetOverflowHandlingProperties();
                LoadedTraceInfoPanel.Remove(this);
                if (m_tr.Autostart)
                    Start();
                RefillSignalPane();
                m_plotter.RefillFPlot();
            }
        }

        public void Start()
        {
            if (m_manager == null)
                return;
            if (IsDeviceTrace() && !m_manager.IsLoggedIn() && !m_manager.UpdateHandles(m_tr.Record))
                return;
            m_manager.StartPacket();
            StartMonitoring();
        }

        public void Stop()
        {
            if (m_manager == null)
                return;
            m_manager.StopPacket();
            StopMonitoring();
        }

        /// <summary>
        /// Re-arms the trigger on the device; a packet that stopped after its trigger runs again
        /// there, and the monitoring reads its new state.
        /// </summary>
        public void ResetTrace()
        {
            if (m_manager == null)
                return;
            m_manager.ResetTrigger();
            StartMonitoring();
        }

        public IList<string> GetOnlineTraces()
        {
            return m_manager.ReadRecordList(string.Empty);
        }

        public void SharedConnectDeviceTrace()
        {
            m_manager?.SharedConnect(this);
        }

        /// <summary>
        /// The packet of that name on the device as record with the samples it holds.
        /// </summary>
        internal TraceRec UploadRecord(string stRecordName)
        {
            return new TraceRec((ITraceRecord6)m_manager.UploadRecord(stRecordName));
        }

        /// <summary>
        /// Takes the configuration of the packet on the device into the trace.
        /// </summary>
        public void UploadTrace()
        {
            ITraceRecord6 record = (ITraceRecord6)m_manager.UploadRecord();
            record.stRecordName = m_tr.RecordName;
            ApplyUploaded(record);
        }

        /// <summary>
        /// A device trace shows a packet of the device with its samples; while the packet runs,
        /// the monitoring goes on reading it.
        /// </summary>
        public void UploadToDeviceTrace(TraceRec tr)
        {
            ApplyUploaded(tr.Record);
            for (int i = 0; i < tr.Signals.Count && i < m_tr.Signals.Count; i++)
            {
                foreach (TraceSample sample in tr.Signals[i].Buffer.Samples)
                    m_tr.Signals[i].Buffer.AddSample(sample);
            }
            m_plotter.RefillFPlot();
            if (m_manager.IsRunning() && m_manager.UpdateHandles(m_tr.Record))
                StartMonitoring();
        }

        /// <summary>
        /// Loads the configuration of the device's trace of that name into this (device) trace;
        /// null if the device has no such trace.
        /// </summary>
        public ITraceRecord6 LoadDeviceTrace(string stTraceName)
        {
            if (m_manager == null || !IsOnline())
                return null;
            if (!m_manager.ReadRecordList(string.Empty).Contains(stTraceName))
                return null;
            var record = (ITraceRecord6)m_manager.UploadRecord(stTraceName);
            record.stRecordName = stTraceName;
            record.AssureDiagramConfiguration();
            m_tr = new TraceRec(record, m_tr.Settings, m_tr.Signals, m_tr.MicroSeconds);
            m_manager.UpdateHandles(record);
            return m_tr.Record;
        }

        void ApplyUploaded(ITraceRecord6 record)
        {
            record.AssureDiagramConfiguration();
            var trNew = new TraceRec(record, m_tr.Settings);
            trNew.UpdateSignalsAndDiagrams(record, m_tr.Settings.uiBufferPerVariable);
            ApplyConfigChanges(trNew);
        }

        void StartMonitoring()
        {
            m_timerMonitoring.Start();
        }

        /// <summary>
        /// The samples that were read stay in the views.
        /// </summary>
        internal void StopMonitoring()
        {
            m_timerMonitoring.Stop();
        }

        /// <summary>
        /// Reads the new samples of the packet and shows them; a stopped packet or an error ends
        /// the monitoring. While the device is not connected (logged out) nothing is read, and
        /// the reading goes on after the next login; a manager logged out of its packet (deleted
        /// in the online list) ends the monitoring.
        /// </summary>
        async void OnMonitoringTick(object sender, EventArgs e)
        {
            if (m_bReading || m_manager == null || !IsOnline())
                return;
            if (!m_manager.IsLoggedIn())
            {
                StopMonitoring();
                return;
            }
            m_bReading = true;
            try
            {
                ReadResultAndMessage res = await m_manager.ReadPacketAsync();
                TakeOverSamples();
                switch (res.Result)
                {
                    case ReadResult.OK:
                    case ReadResult.TemporaryError:
                        break;
                    case ReadResult.TraceStopped:
                        StopMonitoring();
                        break;
                    default:
                        StopMonitoring();
                        // a read under way when the packet was deleted (manager logged out) is no error
                        if (m_manager.IsLoggedIn())
                            Helper.AddError(m_moTrace, res.Message, Helper.Pos(InputPosition.None), 0);
                        break;
                }
                m_plotter.UpdatePlotScales();
                m_plotter.FPlotControl.Invalidate();
                m_pane.InvalidateValues();
            }
            finally
            {
                m_bReading = false;
            }
        }

        /// <summary>
        /// Moves the samples the device wrote into the packet variables into the signal buffers.
        /// </summary>
        void TakeOverSamples()
        {
            foreach (TraceSignal ts in m_tr.Signals)
            {
                if (!(ts.Variable is ITraceMgrVariable3 tmVar))
                    continue;
                int iItems = Math.Min(tmVar.ValueBuffer.Count, tmVar.TimeStampBuffer.Count);
                for (int i = 0; i < iItems; i++)
                    ts.Buffer.AddSample(new TraceSample(tmVar.TimeStampBuffer[i], tmVar.ValueBuffer[i]));
                tmVar.ValueBuffer.Clear();
                tmVar.TimeStampBuffer.Clear();
            }
        }

        public DateTime GetTriggerStartTime()
        {
            return m_tr.Status.dtTriggerStartDate;
        }

        /// <summary>
        /// The trigger of the record for printing; empty without trigger.
        /// </summary>
        public string GetTriggerText()
        {
            if ((m_tr.TriggerFlags & TriggerFlags.Use) == 0 || string.IsNullOrEmpty(m_tr.TriggerVariable))
                return string.Empty;
            string st = Strings.TriggerVariable + ": " + PH.DisplayName(m_tr.TriggerVariable);
            if (m_tr.Status.tsTriggerState == TriggerState.TriggerReached)
                st += "  " + Strings.TriggerReached + " " + GetTriggerStartTime().ToLocalTime();
            return st;
        }

        #endregion
    }
}
