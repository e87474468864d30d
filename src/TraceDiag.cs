/*
 * Wraps one trace diagram and tracks which signals it shows as a set of signal guids, built once
 * from the diagram's variables. The Signals property filters a shared signal sequence through that
 * set. The insert, remove and reorder methods change the set and the diagram's variable collection
 * together so the two stay in step. Y-axis view settings are created once from the diagram's
 * default Y-axis appearance and can be reset from it later. Visibility is only stored when the
 * diagram also implements ITraceDiagram2.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using PELTELOR.ElreVia.Core.Objects;
using TraceObject = PELTELOR.ElreVia.TraceObject;
using Trace = PELTELOR.ElreVia.Trace;
using PELTELOR.ElreVia.FPlot;
using PELTELOR.ElreVia.Trace.Configuration.Appearance;


namespace PELTELOR.ElreVia.Trace
{
    internal class TraceDiag
    {
        /// <summary>
        /// Intitialises a new instance of the <see cref="TraceDiag"/> class.
        /// </summary>
        internal TraceDiag(TraceObject.ITraceDiagram diag, bool bMicroSeconds, IEnumerable<TraceSignal> signals)
        {
            Debug.Assert(diag != null, "diag != null");
            Debug.Assert(signals != null, "signals != null");
            _diag = diag;
            _microSeconds = bMicroSeconds;
            _signals = signals;
            _viewSettings = CnfH.CreateViewSettings(_diag.Appearance.YAxisDefault, false, _microSeconds);
            // Variables that share a guid collapse into a single entry in the HashSet.
            foreach (TraceObject.ITraceDiagramVariable tdv in diag.Variables)
            {
                _referencedVars.Add(tdv.RelatedVariableIdentification);
            }
        }

        internal void ResetViewSettings(bool bMic)
        {
            // The field is readonly, so the reset has to work on the existing settings instance
            // instead of replacing it.
            CnfH.CopyViewSettings(_viewSettings, Diagram.Appearance.YAxisDefault, false, _microSeconds);
        }

        /// <summary>
        /// Converted anew on every access, so changes to the diagram's appearance show up without a
        /// refresh.
        /// </summary>
        internal PlotDiagramConfig PlotDiagramConfig => CnfH.CnvtDiagSettings(_diag.Appearance.DiagramSettings);

        internal PlotAxisConfig YAxisConfig => CnfH.CnvtAxisSettings(_diag.Appearance.YAxisDefault, PlotAxisConfig.EType.Y, _viewSettings, _microSeconds);

        internal AxisViewSettings AxisViewSettings => _viewSettings;

        internal TraceObject.ITraceDiagram Diagram => _diag;

        internal IEnumerable<TraceSignal> Signals
        {
            // Yields lazily in the order of the shared signal sequence, not the diagram's variable
            // order. Each enumeration re-reads the sequence, so signals added to it later are
            // picked up.
            get { foreach (TraceSignal sig in _signals) if (_referencedVars.Contains(sig.guid)) yield return sig; }
        }

        internal bool References(TraceSignal signal)
        {
            return _referencedVars.Contains(signal.guid);
        }

        internal void RemoveReference(TraceSignal signal)
        {
            if (References(signal))
            {
                // Only the first diagram variable with this guid is removed, while the guid leaves
                // the set entirely.
                _ = _referencedVars.Remove(signal.guid);
                TraceObject.ITraceDiagramVariable toRemove = _diag.Variables.FirstOrDefault(tdv => tdv.RelatedVariableIdentification == signal.guid);
                if (toRemove != null)
                {
                    _ = _diag.Variables.Remove(toRemove);
                }
            }
        }

        internal int IndexOfSignalReference(TraceSignal signal)
        {
            TraceObject.ITraceDiagramVariableCollection tdvCol = Diagram.Variables;
            for (int i = 0; i < tdvCol.Count; i++)
            {
                // The index follows the diagram's variable order, as used by InsertReference
                // and ReorderReference.
                if (tdvCol[i].RelatedVariableIdentification == signal.guid)
                {
                    return i;
                }
            }
            // Returns -1 when no diagram variable refers to the signal.
            return -1;
        }

        internal void InsertReference(TraceSignal signal, int iInsertPosition)
        {
            // An already referenced signal is ignored, so no duplicate variable is created.
            if (!References(signal))
            {
                _ = _referencedVars.Add(signal.guid);
                TraceObject.ITraceDiagramVariable toInsert = _diag.Variables.CreateVar(signal.Variable);
                // An out-of-range position appends. For example, with Count 3, position 3 or -1
                // adds the variable at the end.
                if (iInsertPosition >= 0 && iInsertPosition < _diag.Variables.Count)
                {
                    _diag.Variables.Insert(iInsertPosition, toInsert);
                }
                else
                {
                    _ = _diag.Variables.Add(toInsert);
                }
            }
        }

        internal void ReorderReference(int iRemovePosition, int iInsertPosition)
        {
            TraceObject.ITraceDiagramVariableCollection tdvCol = Diagram.Variables;
            // If either index is out of range, nothing changes. For example, in a list of 3,
            // moving 0 to 2 removes the first item and reinserts it last. The guid set needs no
            // update because membership stays the same.
            if (iRemovePosition >= 0 && iRemovePosition < tdvCol.Count &&
                iInsertPosition >= 0 && iInsertPosition < tdvCol.Count)
            {
                TraceObject.ITraceDiagramVariable tdv = tdvCol[iRemovePosition];
                tdvCol.RemoveAt(iRemovePosition);
                tdvCol.Insert(iInsertPosition, tdv);
            }
        }

        internal bool Visible
        {
            get
            {
                bool visible = true;
                // A diagram without ITraceDiagram2 always reads as visible, and writes to it are
                // dropped.
                if (_diag is TraceObject.ITraceDiagram2 diag2)
                {
                    visible = diag2.Visible;
                }
                return visible;
            }
            set
            {
                if (_diag is TraceObject.ITraceDiagram2 diag2)
                {
                    diag2.Visible = value;
                }
            }
        }

        #region Fields
        // Usage of this type: Define a list of referenced traceVariables in ITraceDiagram
        // Using HashSet simplified algorithmic realisation
        private readonly HashSet<Guid> _referencedVars = new HashSet<Guid>();
        // Reference to diagram
        private readonly TraceObject.ITraceDiagram _diag;
        // Flag if TraceRecord is in microseconds
        private readonly bool _microSeconds;
        // Reference to list of traceSignals
        private readonly IEnumerable<TraceSignal> _signals;
        // Configuration
        private readonly AxisViewSettings _viewSettings;
        #endregion
    }
}
