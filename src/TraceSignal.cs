/*
 * Wraps one trace variable together with a sample buffer and a plot data source that reads from
 * that buffer. Most properties pass straight through to the variable's fields, while PlotConfig
 * rebuilds the plotting settings from those fields each time it is read. Visibility is per diagram
 * when the diagram has an entry whose RelatedVariableIdentification matches this signal's guid,
 * and otherwise falls back to the variable's own flag. EnumSignature stays null until
 * DetermineEnumSignatureIfPossible finds an enum type for the variable.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PELTELOR.ElreVia.FPlot;
using PELTELOR.ElreVia.TraceObject;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.LanguageModelUtilities;

namespace PELTELOR.ElreVia.Trace
{
	[System.Diagnostics.DebuggerDisplayAttribute("{m_tv.stVariableName}")]
	public class TraceSignal
	{
		readonly ITraceVariable3 m_tv;
		readonly TraceBuffer m_tb;
		readonly PlotDataSource m_ds;
        private ISignature _enumSignature;

		public TraceSignal(ITraceVariable tv, uint uiBufferSize, bool bMicroSeconds)
		{
			// The cast throws InvalidCastException if the supplied variable does not implement
			// ITraceVariable3.
			this.m_tv = (ITraceVariable3)tv;
			this.m_tb = new TraceBuffer(uiBufferSize, bMicroSeconds);
			// The data source is built on this same buffer, so samples written to the buffer are
			// what the plot reads.
			this.m_ds = new PlotDataSource(this.m_tb, tv);
		}

		public TraceSignal(ITraceVariable tv, uint uiBufferSize, bool bMicroSeconds, ICollection<TraceSample> samples)
		{
			this.m_tv = (ITraceVariable3)tv;
			// Same as the other constructor, but the buffer starts out filled with the given
			// samples.
			this.m_tb = new TraceBuffer(uiBufferSize, bMicroSeconds, samples);
			this.m_ds = new PlotDataSource(this.m_tb, tv);
		}

		public TraceSignal(TraceSignal ts, bool bUniqueBuffer)
		{
			// The copy holds the object returned by Clone on the source's variable, so setting
			// properties on the copy writes to that object.
			this.m_tv = (ITraceVariable3)((ICloneable)ts.m_tv).Clone();
			if (bUniqueBuffer)
			{
				// A fresh buffer with the source's capacity and time resolution; the source's
				// samples are not carried over.
				this.m_tb = new TraceBuffer((uint)ts.Buffer.Capacity, ts.MicroSeconds);
				this.m_ds = new PlotDataSource(this.m_tb, ts.Variable);
			}
			else
			{
				// Buffer and data source are shared with ts, so adding samples to or clearing
				// either signal affects both.
				this.m_tb = ts.m_tb;
				this.m_ds = ts.m_ds;
			}
		}

		internal void CursorSnapBehaviourChanged()
		{
			m_tb.CursorSnapBehaviourChanged();
		}

        /// <summary>
        /// Acts only when the variable's info reports an original type class of Enum. It parses the
        /// variable name in the application's context, preferring ICompileUtilities7 when
        /// available, then resolves an address at the application's instance path. If the resolved
        /// type is an IEnumType2, its signature is looked up by id in the compile context. In every
        /// other case _enumSignature keeps its previous value.
        /// </summary>
        internal void DetermineEnumSignatureIfPossible(Guid gdApplication)
        {
            var tmiTraceVariable = m_tv.tmiVariableInfo as ITraceMgrInfo5;
            if (tmiTraceVariable != null && TypeClass.Enum == tmiTraceVariable.TypeClassOrg)
            {
                var compileUtil = APEnvironment.LanguageModelUtilities.CompileUtils;
                IExpression exp;
                if (!(compileUtil is ICompileUtilities7 compileUtils7))
                {
                    exp = compileUtil.ParseAndTypifyExpression(gdApplication, m_tv.stVariableName, -1, out var messages);
                }
                else
                {
                    exp = compileUtils7.ParseAndTypifyExpression2(gdApplication, m_tv.stVariableName, -1, out var messages, true);
                }

                var iaCreator = compileUtil.CreateAddressInfoCreator();
                string stInstancePath = Helper.GetInstancePath(gdApplication);
                IAddressInfo iai = null;
                // If parsing failed, exp is null and iai stays null, so the check below fails and
                // no signature is set.
                if (exp != null)
                {
                    string stErrorMessage;
                    iai = iaCreator.GetAddressInfo(stInstancePath, exp, out stErrorMessage);
                }

                if (iai is IAddressInfo3 iai3 && iai3.Type is IEnumType2 et2)
                {
                    var cContext = (APEnvironment.LanguageModelMgr as ILanguageModelManager21).GetCompileContext(gdApplication);
                    _enumSignature = cContext.GetSignatureById(et2.SignatureId);
                }
            }
        }

        /// <summary>
        /// Null until DetermineEnumSignatureIfPossible has found an enum signature.
        /// </summary>
        internal ISignature EnumSignature => _enumSignature;

        public ITraceVariable3 Variable { get { return this.m_tv; } }
		/// <summary>
		/// Returns a new PlotConfig on each read, built from the variable's current graph type,
		/// colour and max/min warning limits. The colours are stored as ARGB ints, so for example
		/// -65536 (0xFFFF0000) gives opaque red.
		/// </summary>
		public PlotConfig PlotConfig
		{
			get
			{
				var lineType = TH.CvtToLineType(this.Variable.nGraphType);
				var pointType = TH.CvtToPointType(this.Variable.nGraphType);
				var color = System.Drawing.Color.FromArgb(this.Variable.nGraphColor);
				return new PlotConfig(m_ds, new PenConfig(color), lineType, pointType, new WarningLimit(this.Variable.bActivateMaxWarning, this.Variable.fMaxWarningArea, System.Drawing.Color.FromArgb(this.Variable.nMaxColor)), new WarningLimit(this.Variable.bActivateMinWarning, this.Variable.fMinWarningArea, System.Drawing.Color.FromArgb(this.Variable.nMinColor)), this);
			}
		}
		public TraceBuffer Buffer { get { return m_tb; } }

        public void SetTimeResolution(bool bMicros)
		{
			m_tb.SetTimeResolution(bMicros);
		}

		public void ClearBuffer()
		{
			// The buffer is cleared first, then the data source is told its size changed so the
			// plot follows the now empty buffer.
			m_tb.Clear();
			m_ds.BufferSizeChanged();
		}

		bool MicroSeconds { get { return m_tb.MicroSeconds; } }

        public string VariableName
        {
            get
            {
                return m_tv.stVariableName;
            }
            set
            {
                m_tv.stVariableName = value;
            }
        }

        public int nGraphColor
        {
            get
            {
                return m_tv.nGraphColor;
            }
            set
            {
                m_tv.nGraphColor = value;
            }
        }

        public int nGraphType
        {
            get
            {
                return m_tv.nGraphType;
            }
            set
            {
                m_tv.nGraphType = value;
            }
        }

        public void SetOutOfRange(bool bOutOfRange)
        {
            m_ds.OutOfRange = bOutOfRange;
        }

        public void SetMonitoringBad(bool bMonitoringBad)
        {
            m_ds.MonitoringBad = bMonitoringBad;
        }

        /// <summary>
        /// The getter reads false whenever nGraphType is 0, whatever bVisible holds. Because the
        /// setter writes only bVisible, setting true on a signal with graph type 0 still reads back
        /// false.
        /// </summary>
        private bool Visible
        {
            get { return this.nGraphType != 0 && this.m_tv.bVisible; }
            set { this.m_tv.bVisible = value; }
        }

        public float fMaxWarningArea
        {
            get { return m_tv.fMaxWarningArea; }
            set { m_tv.fMaxWarningArea = value; }
        }

        public bool bActivateMaxWarning
        {
            get { return m_tv.bActivateMaxWarning; }
            set { m_tv.bActivateMaxWarning = value; }
        }

        public int nMaxColor
        {
            get { return m_tv.nMaxColor; }
            set { m_tv.nMaxColor = value; }
        }

        public float fMinWarningArea
        {
            get { return m_tv.fMinWarningArea; }
            set { m_tv.fMinWarningArea = value; }
        }

        public bool bActivateMinWarning
        {
            get { return m_tv.bActivateMinWarning; }
            set { m_tv.bActivateMinWarning = value; }
        }

        public int nMinColor
        {
            get { return m_tv.nMinColor; }
            set { m_tv.nMinColor = value; }
        }

        public Guid guid
        {
            get { return m_tv.guid; }
            set { m_tv.guid = value; } 
        }

        /// <summary>
        /// Returns the first diagram variable whose related id equals this signal's guid. The
        /// result is null if diagram is null, if nothing matches, or if the match is not an
        /// ITraceDiagramVariable2.
        /// </summary>
        ITraceDiagramVariable2 GetTraceDiagramVariable(ITraceDiagram diagram)
        {
            ITraceDiagramVariable2 result = null;
            if (diagram != null)
            {
                result = diagram.Variables.FirstOrDefault(var =>
                    var.RelatedVariableIdentification == this.guid) as ITraceDiagramVariable2;
            }
            return result;
        }

        /// <summary>
        /// A diagram entry overrides the variable's own visibility; without one, the graph-type
        /// rule in Visible applies.
        /// </summary>
        internal bool IsVisible(ITraceDiagram diagram)
        {
            var diagramVar = GetTraceDiagramVariable(diagram);
            if (diagramVar == null)
            {
                return Visible;
            }
            else
            {
                return diagramVar.Visible;
            }
        }

        /// <summary>
        /// Writes to the diagram entry when there is one, so other diagrams and the variable's own
        /// flag stay unchanged.
        /// </summary>
        internal void SetVisible(ITraceDiagram diagram, bool bVisible)
        {
            var diagramVar = GetTraceDiagramVariable(diagram);
            if (diagramVar == null)
            {
                Visible = bVisible;
            }
            else
            {
                diagramVar.Visible = bVisible;
            }
        }

        internal void ChangeGraphColorRandomly()
        {
            // PlotConfig picks up the new colour the next time it is read.
            Variable.nGraphColor = APEnvironment.TraceVariableColorPalette.GetRandomColor();
        }
    }
}
