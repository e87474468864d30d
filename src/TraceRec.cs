using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.TraceObject;
using PELTELOR.ElreVia.FPlot;
using TraceObj = PELTELOR.ElreVia.TraceObject;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.Trace.Configuration.Appearance;

namespace PELTELOR.ElreVia.Trace
{
    /// <summary>
    /// Encapsulation of <see cref="ITraceRecord6"/> with additional fields for plotting.
    /// </summary>
    public class TraceRec
    {
        #region Fields
        // Trace object
        private readonly TraceObj.ITraceRecord6 m_tr;
        // Trace settings
        private readonly TraceObj.ITraceSettings2 m_ts;
        // List of signals
        private readonly List<TraceSignal> m_signals;
        // List of diagrams
        private readonly List<TraceDiag> m_diagrams;
        // Configuration
        private readonly AxisViewSettings m_axisViewTime;
        //Overflow
        internal bool Overflow { get; set; }
        //Count of the Overflows
        internal int CountOverflows { get; set; }
        //Max Timestamp
        internal ulong MaxTimestamp { get; set; }
        #endregion

        #region Constructors
        /// <summary>
        /// Initialises a new instance of the <see cref="TraceRec"/> class.
        /// </summary>
        /// <param name="tr">Reference to existing trace record</param>
        /// <param name="ts">Reference to existing trace settings</param>
        public TraceRec(ITraceRecord6 tr, ITraceSettings2 ts)
            : this(tr, ts, Fun.Tuple<TraceSignal>(), tr.bMicroSeconds)
        {
        }

        /// <summary>
        /// Initialises a new instance of the <see cref="TraceRec"/> class.
        /// </summary>
        /// <param name="tr">Reference to existing trace record</param>
        /// <param name="ts">Reference to existing trace settings</param>
        public TraceRec(ITraceRecord6 tr, ITraceSettings2 ts, IList<TraceSignal> oldSignals, bool bOldMicroSeconds)
        {
            m_tr = tr;
            m_ts = ts;

            // --- prepare signals (converting per-signal buffer content to new setting of microsecond argument if necessary)
            m_signals = new List<TraceSignal>(tr.VariableList.Count);
            foreach (ITraceVariable tv in tr.VariableList)
            {
                // Keeps the samples of a signal already present in oldSignals with the same guid,
                // so a reconfigured trace does not lose recorded data.
                TraceSignal orgSignal = Fun.Find(tsig => tsig.guid == tv.guid, oldSignals);
                TraceSignal signal;
                if (orgSignal != null)
                {
                    // Timestamps are rescaled when the resolution changed, because the kept
                    // samples were recorded under bOldMicroSeconds.
                    IList<TraceSample> samples = (IList<TraceSample>)Fun.Map(tsample => AdaptSample(tsample, bOldMicroSeconds, tr.bMicroSeconds), orgSignal.Buffer.Samples);
                    // MicroSeconds reads tr.bMicroSeconds, set above through m_tr, so the signal
                    // gets the new resolution.
                    signal = new TraceSignal(tv, ts.uiBufferPerVariable, MicroSeconds, samples);
                }
                else
                {
                    signal = new TraceSignal(tv, ts.uiBufferPerVariable, MicroSeconds);
                }
                m_signals.Add(signal);
            }

            // generate diagrams
            m_diagrams = new List<TraceDiag>();
            // Must run after m_signals is filled, because every TraceDiag keeps a reference to
            // this list. The parameterless overload also rewrites tr.VariableList from m_signals
            // through Record.
            RefillDiagramSettings();

            // make current view settings
            m_axisViewTime = CnfH.CreateViewSettings(TimeAxis, true, MicroSeconds);
        }

        /// <summary>
        /// Initialises a new instance of the <see cref="TraceRec"/> class, copying all data from
        /// an existing ITraceRecord, used for one reading of the current trace Data
        /// </summary>
        /// <param name="tr">Reference to existing trace record</param>
        internal TraceRec(ITraceRecord6 tr)
        {
            // Snapshot of live data: settings, diagrams and the time-axis view stay unset here, so
            // members that use them must not be called on such an instance.
            m_tr = tr;
            m_signals = new List<TraceSignal>(tr.VariableList.Count);
            foreach (ITraceVariable tv in tr.VariableList)
            {
                // Only manager variables carry value and timestamp buffers; other variables are
                // left out, so Signals can be shorter than VariableList.
                if (tv is ITraceMgrVariable3 tmVar)
                {
                    // Takes the shorter of the two buffers so that each sample pairs a timestamp
                    // with a value at the same index.
                    int iItems = Math.Min(((List<object>)tmVar.ValueBuffer).Count, tmVar.TimeStampBuffer.Count);
                    TraceSignal signal = new TraceSignal(tv, (uint)iItems, false);
                    for (int i = 0; i < iItems; i++)
                    {
                        TraceSample sample = new TraceSample(tmVar.TimeStampBuffer[i], ((List<object>)tmVar.ValueBuffer)[i]);
                        signal.Buffer.AddSample(sample);
                    }
                    m_signals.Add(signal);
                }
            }
        }

        /// <summary>
        /// Initialises a new instance of the <see cref="TraceRec"/> class by making a deep copy of an existing one.
        /// </summary>
        /// <param name="tr">Reference to existing trace record</param>
        public TraceRec(TraceRec tr)
        {
            // Record and settings are cloned so that edits to the copy do not reach the source.
            m_tr = (ITraceRecord6)tr.m_tr.Clone();
            m_ts = (ITraceSettings2)tr.m_ts.Clone();
            m_signals = new List<TraceSignal>(tr.m_signals.Count);
            foreach (TraceSignal src in tr.m_signals)
            {
                m_signals.Add(new TraceSignal(src, false));
            }
            m_diagrams = new List<TraceDiag>(tr.m_diagrams.Count);
            // Diagrams are rebuilt over the cloned record so they refer to the cloned diagrams and
            // to this instance's signal list.
            RefillDiagramSettings(m_tr);
            m_axisViewTime = new AxisViewSettings(tr.m_axisViewTime);
        }
        #endregion

        #region Properties
        internal ulong ReconstructTimestampOfRuntime(ulong ulTimestamp)
        {
            // Adds 2^32 for each counted wrap of the 32-bit runtime timestamp. Example: 100 with
            // CountOverflows 2 gives 8589934692. The OR works like an addition only while
            // ulTimestamp fits in 32 bits.
            return ulTimestamp | 4294967296ul * (ulong)CountOverflows;
        }

        internal void ResetOverflowHandlingProperties()
        {
            MaxTimestamp = 0;
            CountOverflows = 0;
            Overflow = false;
        }

        internal void CursorSnapBehaviourChanged()
        {
            if (m_signals != null)
            {
                foreach (var signal in m_signals)
                {
                    signal.CursorSnapBehaviourChanged();
                }
            }
        }

        /// <summary>
        /// Conversion of timestamps if used microsecond setting changes.
        /// </summary>
        /// <param name="tsample">Sample with old timestamp related to bOldMicroSeconds argument.</param>
        /// <param name="bOldMicroSeconds">Used timestamp resolution for given sample</param>
        /// <param name="bNewMicroSeconds">Requested timestamp resolution</param>
        /// <returns>Sample with old or corrected timestamp</returns>
        public static TraceSample AdaptSample(TraceSample tsample, bool bOldMicroSeconds, bool bNewMicroSeconds)
        {
            if (bOldMicroSeconds && !bNewMicroSeconds) //old in µsec., new in msec
            {
                // Adding 500 before dividing rounds to the nearest millisecond: 1499 µs gives 1 ms
                // and 1500 µs gives 2 ms.
                return new TraceSample((tsample.TimeStamp + 500) / 1000, tsample.Value);
            }
            else if (!bOldMicroSeconds && bNewMicroSeconds) //old in msec, new in µsec
            {
                // An unsigned multiplication like this can overflow for very large millisecond
                // values.
                return new TraceSample(tsample.TimeStamp * 1000, tsample.Value);
            }
            // Resolution unchanged, so the same sample instance is returned.
            return tsample;
        }

        /// <summary>
        /// Gets the used <see cref="ITraceSettings2"/>.
        /// </summary>
        public ITraceSettings2 Settings => m_ts;

        /// <summary>
        /// Gets the list of <see cref="TraceSignal"/>.
        /// </summary>
        public IList<TraceSignal> Signals => m_signals;

        /// <summary>
        /// updates signals and diagram settings with the new values of src.
        /// </summary>
        /// <param name="uiBufferSize">the new bufersize</param>
        internal void UpdateSignalsAndDiagrams(ITraceRecord6 src, uint uiBufferSize)
        {
            Debug.Assert(src != null, "src != null");
            //update signals
            List<TraceSignal> sigsOld = new List<TraceSignal>(m_signals);
            m_signals.Clear();
            foreach (ITraceVariable tv in src.VariableList)
            {
                ICollection<TraceSample> samples = null;
                foreach (TraceSignal traceSig in sigsOld)
                {
                    if (traceSig.guid == tv.guid)
                    {
                        samples = (IList<TraceSample>)Fun.Map(tsample => AdaptSample(tsample, MicroSeconds, src.bMicroSeconds), traceSig.Buffer.Samples);
                        break;
                    }
                }
                TraceSignal newSignal;
                if (samples != null)
                {
                    // Samples are taken over with their timestamps rescaled to the resolution of
                    // src.
                    newSignal = new TraceSignal(tv, uiBufferSize, src.bMicroSeconds, samples);
                }
                else
                {
                    newSignal = new TraceSignal(tv, uiBufferSize, src.bMicroSeconds);
                }
                m_signals.Add(newSignal);
            }

            //update diagrams
            m_diagrams.Clear();
            // Diagrams are rebuilt after the signals so the new TraceDiags filter the updated
            // list.
            RefillDiagramSettings(src);
        }

        /// <summary>
        /// Gets the <see cref="ITraceRecord6"/> object.
        /// </summary>
        public ITraceRecord6 Record
        {
            get
            {
                //correct list of traceVariables because of hide and show of curves (all displayed variables are stored in m_signals)
                m_tr.VariableList.Clear();
                foreach (TraceSignal signal in m_signals)
                {
                    m_tr.VariableList.Add(signal.Variable);
                }
                return m_tr;
            }
        }

        /// <summary>
        /// Gets the <see cref="IAxisSettings2"/> for time axis.
        /// </summary>
        public IAxisSettings2 TimeAxis => m_tr.TimeAxis;

        /// <summary>
        /// Gets the <see cref="PlotAxisConfig"/> for time axis.
        /// </summary>
        public PlotAxisConfig TAxisConfig => CnfH.CnvtAxisSettings(TimeAxis, PlotAxisConfig.EType.T,
            m_axisViewTime, m_tr.bMicroSeconds);

        /// <summary>
        /// Gets the <see cref="AxisViewSettings"/> for time axis.
        /// </summary>
        public AxisViewSettings ViewSettingsTime => m_axisViewTime;

        /// <summary>
        /// Resets view settings of time axis and diagrams to configuration.
        /// </summary>
        public void ResetViewSettings()
        {
            CnfH.CopyViewSettings(m_axisViewTime, TimeAxis, true, MicroSeconds);
            foreach (TraceDiag td in Diagrams)
            {
                td.ResetViewSettings(MicroSeconds);
            }
        }

        /// <summary>
        /// Reloads diagram settings from underlying <see cref="ITraceRecord6"/>. Call
        /// this method if member of referenced ITraceRecord6 changes.
        /// Additionally in case of "add/delete variable(s)" use RefillVariableSettings(ITraceRecord tr)
        /// inside UpdateTrace(...) if record changes
        /// </summary>
        internal void RefillDiagramSettings()
        {
            // Reading Record rewrites the record's variable list first.
            RefillDiagramSettings(Record);
        }

        /// <summary>
        /// Reloads diagram settings from given <see cref="ITraceRecord6"/>. Call
        /// this method if member of referenced ITraceRecord6 changes.
        /// Additionally in case of "add/delete variable(s)" use RefillVariableSettings(ITraceRecord tr)
        /// </summary>
        private void RefillDiagramSettings(ITraceRecord6 tr)
        {
            Debug.Assert(tr != null, "tr != null");
            m_diagrams.Clear();
            foreach (ITraceDiagram diag in tr.Diagrams)
            {
                m_diagrams.Add(new TraceDiag(diag, tr.bMicroSeconds, m_signals));
            }
        }

        /// <summary>
        /// Gets or sets the trigger variable. No type check!
        /// </summary>
        public string TriggerVariable
        {
            get
            {
                return m_tr.stTriggerVariable;
            }
            set
            {
                m_tr.stTriggerVariable = value;
            }
        }

        /// <summary>
        /// Gets or sets the trigger mode.
        /// </summary>
        public TriggerFlags TriggerFlags
        {
            get
            {
                return m_tr.tfTriggerFlags;
            }
            set
            {
                m_tr.tfTriggerFlags = value;
            }
        }

        /// <summary>
        /// Gets or sets the edge type for event trigger condition.
        /// </summary>
        public TriggerEdge TriggerEdge
        {
            get
            {
                return m_tr.teTriggerEdge;
            }
            set
            {
                m_tr.teTriggerEdge = value;
            }
        }

        #region Trigger level

        /// <summary>
        /// Gets or sets the trigger value
        /// </summary>
        public string TriggerLevel
        {
            get
            {
                return m_tr.stTriggerLevel;
            }
            set
            {
                m_tr.stTriggerLevel = value;
            }
        }
        #endregion

        /// <summary>
        /// Gets or sets the task name.
        /// </summary>
        public string TaskName
        {
            get
            {
                return m_tr.stTaskName;
            }
            set
            {
                m_tr.stTaskName = value;
            }
        }

        /// <summary>
        /// Gets or sets the number of trace buffer entries that are transferred during one batch of communication.
        /// </summary>
        public uint BufferEntries
        {
            get
            {
                return m_tr.uiBufferEntries;
            }
            set
            {
                m_tr.uiBufferEntries = value;
            }
        }

        public string Condition
        {
            get
            {
                return m_tr.stCondition;
            }
            set
            {
                m_tr.stCondition = value;
            }
        }

        /// <summary>
        /// Gets or sets the resolution of timestamps.
        /// </summary>
        public bool MicroSeconds
        {
            get
            {
                return m_tr.bMicroSeconds;
            }
            set
            {
                m_tr.bMicroSeconds = value;
            }
        }

        public bool Autostart
        {
            get
            {
                return m_tr.bAutostart;
            }
            set
            {
                m_tr.bAutostart = value;
            }
        }

        /// <summary>
        /// Gets or sets the name of the associated packet.
        /// </summary>
        public string PacketName
        {
            get
            {
                return m_tr.stPacketName;
            }
            set
            {
                m_tr.stPacketName = value;
            }
        }

        public string RecordName
        {
            get
            {
                return m_tr.stRecordName;
            }
            set
            {
                m_tr.stRecordName = value;
            }
        }

        /// <summary>
        /// Gets or sets the unique identifier of the associated packet.
        /// </summary>
        public int PacketHandle
        {
            get
            {
                return m_tr.nPacketHandle;
            }
            set
            {
                m_tr.nPacketHandle = value;
            }
        }

        /// <summary>
        /// Retrieves the current RecordStatus.
        /// The access is to a volatile property and reflects the last status message on the record.
        /// </summary>
        public ITraceMgrStatus Status
        {
            get
            {
                return m_tr.tmsStatus;
            }
        }

        [SuppressMessage("Critical Code Smell", "S3776:Cognitive Complexity of methods should not be too high", Justification = "No rework for legacy trace planned")]
        /// <summary>
        /// Checks if the given records are up to date, so that not to update Records in targetupdate.
        /// </summary>
        /// <param name="trOld"></param>
        /// <param name="trNew"></param>
        /// <returns>true if no TargetUpdate has to be performed.</returns>
        public static bool IsUpToDate(ITraceRecord3 trOld, ITraceRecord3 trNew)
        {
            Debug.Assert(trOld != null && trNew != null);
            // Any difference in these basic settings means the device needs a new configuration.
            if (trNew.stTaskName != trOld.stTaskName || trNew.stCondition != trOld.stCondition ||
                trNew.uiBufferEntries != trOld.uiBufferEntries || trNew.uiEveryNCycles != trOld.uiEveryNCycles ||
                trNew.bMicroSeconds != trOld.bMicroSeconds || trNew.bAutostart != trOld.bAutostart
                )
            {
                return false;
            }

            // Condition info is compared only when a condition is set and both sides carry
            // ITraceMgrInfo4; otherwise only the strings are compared.
            if (!string.IsNullOrEmpty(trNew.stCondition))
            {
                // test if trace condition changed
                if (trNew.tmiCondition is ITraceMgrInfo4 newTMiCon &&
                    trOld.tmiCondition is ITraceMgrInfo4 oldTMiCon &&
                    !newTMiCon.IsEqualTo(oldTMiCon)
                    )
                {
                    return false;
                }
            }

            // The trigger fields matter only if either record is event-driven, so a switch to or
            // from event-driven mode is also detected.
            if ((trNew.tfTriggerFlags & TriggerFlags.TraceMgrTriggerEventDriven) != 0 || (trOld.tfTriggerFlags & TriggerFlags.TraceMgrTriggerEventDriven) != 0)
            {
                if (trNew.tfTriggerFlags != trOld.tfTriggerFlags ||
                    trNew.stTriggerVariable != trOld.stTriggerVariable ||
                    trNew.teTriggerEdge != trOld.teTriggerEdge ||
                    trNew.TriggerLevel != trOld.TriggerLevel ||
                    trNew.uiPostTriggerSamples != trOld.uiPostTriggerSamples)
                {
                    return false;
                }
            }

            if (!string.IsNullOrEmpty(trNew.stTriggerVariable))
            {
                // test if trigger variable changed
                if (trNew.tmiTrigger is ITraceMgrInfo4 newT &&
                    trOld.tmiTrigger is ITraceMgrInfo4 oldT &&
                    !newT.IsEqualTo(oldT))
                {
                    return false;
                }
            }
            // Variables are compared by position, so reordering the same variables counts as a
            // change.
            if (trNew.VariableList.Count != trOld.VariableList.Count)
            {
                return false;
            }
            for (int i = 0; i < trOld.VariableList.Count; i++)
            {
                ITraceVariable varNew = trNew.VariableList[i];
                ITraceVariable varOld = trOld.VariableList[i];
                if (varNew.stVariableName != varOld.stVariableName)
                {
                    return false;
                }
                // The enabled state is compared only when both variables implement
                // ITraceVariable4.
                if (trNew.VariableList[i] is ITraceVariable4 newVar4 &&
                    trOld.VariableList[i] is ITraceVariable4 oldVar4 &&
                    newVar4.Enabled != oldVar4.Enabled)
                {
                    return false;
                }
                if (varNew.tmiVariableInfo is ITraceMgrInfo4 newV &&
                    varOld.tmiVariableInfo is ITraceMgrInfo4 oldV &&
                    !newV.IsEqualTo(oldV))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Reports if the view settings of the time axis and of all diagrams equal their configuration
        /// </summary>
        /// <returns></returns>
        public bool ViewSettingsEqualToConfig()
        {
            // Diagram Y axes are checked with the record's current resolution, not the one each
            // TraceDiag was built with.
            return CnfH.ViewSettingsEqualToConfig(ViewSettingsTime, TimeAxis, true, MicroSeconds) &&
                Diagrams.All(diag => CnfH.ViewSettingsEqualToConfig(diag.AxisViewSettings, diag.Diagram.Appearance.YAxisDefault,
                     false, MicroSeconds));
        }

        /// <summary>
        /// Set the timing resulotion in microseconds or in milliseconds for all signals
        /// </summary>
        /// <param name="bMicros"></param>
        public void SetTimeResolution(bool bMicros)
        {
            foreach (var signal in Signals)
            {
                signal.SetTimeResolution(bMicros);
            }
        }

        /// <summary>
        /// Clear buffer of all signals.
        /// </summary>
        public void ClearTraceBuffers()
        {
            foreach (var signal in Signals)
            {
                signal.ClearBuffer();
            }
        }

        /// <summary>
        /// Gets the interval of the largest time range of all signals in this record seeing the last <paramref name="iNumSamples"/>. 
        /// </summary>
        /// <param name="iNumSamples">seeing the last <paramref name="iNumSamples"/> of each buffer if greater then 0, all samples otherwise</param>
        /// <returns>interval of largest time range. Empty interval indicates no samples are available</returns>
        public Interval GetTimeRange(int iNumSamples)
        {
            Debug.Assert(iNumSamples >= -1);
#pragma warning disable HAA0303
            // Starts from the identity interval and unions the time range of each signal, so with
            // no signals or no samples the result stays empty.
            return Fun.Foldl(Signals, (iv, ts) => Interval.Union(iv, ts.Buffer.GetTimeRange(iNumSamples)), Interval.Identity());
#pragma warning restore HAA0303
        }

        /// <summary>
        /// Gets the interval of the largest time range of all signals in this record. 
        /// </summary>
        /// <returns>interval of largest time range. Empty interval indicates no samples are available</returns>
        public Interval GetTimeRange()
        {
            // -1 means all samples are used.
            return GetTimeRange(-1);
        }

        /// <summary>
        /// Gets the list of TraceDiags; their order follows the diagrams, while they reference the TraceSignals by unique guid    
        /// </summary>
        internal IEnumerable<TraceDiag> Diagrams
        {
            get { return m_diagrams; }
        }

        /// <summary>
        /// Moves the TraceDiag from index idxSrc to idxDst in used <see cref="ITraceDiagramCollection"/>.
        /// This leads usually to an index shifting of the TraceSignals inside the list of this TraceRec, because of the guid reference.
        /// </summary>
        /// <param name="idxSrc">Source index</param>
        /// <param name="idxDst">target index</param>
        /// <returns></returns>
        internal bool MoveDiagram(int idxSrc, int idxDst)
        {
            TraceObject.ITraceDiagramCollection tdc = m_tr.Diagrams;
            int count = tdc.Count;
            if (0 <= idxSrc && idxSrc < count && 0 <= idxDst && idxDst < count)
            {
                ITraceDiagram diag = tdc[idxSrc];
                tdc.RemoveAt(idxSrc);
                // After removal the list has count - 1 items, so a target at the old last index is
                // appended instead of inserted.
                if (idxDst < count - 1)
                {
                    tdc.Insert(idxDst, diag);
                }
                else
                {
                    tdc.Add(diag);
                }
                // Only the record's collection is reordered; m_diagrams keeps its old order until
                // RefillDiagramSettings runs.
                return true;
            }
            return false;
        }

        /// <summary>
        /// Insert a new trace diagram at the given position <paramref name="idxDst"/>.
        /// </summary>
        /// <param name="diagram">the new diagram</param>
        /// <param name="idxDst">Target index</param>
        internal void InsertDiagram(ITraceDiagram diagram, int idxDst)
        {
            TraceObject.ITraceDiagramCollection tdc = m_tr.Diagrams;
            int count = tdc.Count;
            // Any index at or past the end, including a very large one, appends. A negative index
            // goes straight to Insert.
            if (idxDst < count)
            {
                tdc.Insert(idxDst, diagram);
            }
            else
            {
                tdc.Add(diagram);
            }
        }
        #endregion
    }
}
