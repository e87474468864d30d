/*
 * Turns signal pane requests into changes on a trace configuration: adding, renaming, moving and
 * deleting signals and diagrams. Most handlers build a new TraceRec from the editor's record, edit
 * its signal list and engine diagrams, call RefillDiagramSettings where diagrams changed, and pass
 * it to ApplyConfigChanges. The project option for hiding diagrams switches between two views.
 * Hidden, the pane shows flat signal rows, each diagram's signals in turn, and row indices are
 * mapped to diagram indices by counting signals. Shown, diagrams are root nodes with signal
 * children. Diagram variables are tied to signals by guid, and node selection is sent through the
 * engine's primary thread.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Trace.Configuration;
using PELTELOR.ElreVia.Trace.SignalPane;
using PELTELOR.ElreVia.TraceObject;

namespace PELTELOR.ElreVia.Trace
{
    /// <summary>
    ///     Contains methods for handling request events from signal pane in context of a trace editor
    ///     This is to avoid cluttering in TraceEditor class
    /// </summary>
    public class SignalPaneHandler
    {
        /// <summary>
        /// Owning editor: its Record is the source of every copy made here and ApplyConfigChanges
        /// is where edited records go.
        /// </summary>
        private readonly TraceEditor _traceEditor;

        /// <summary>
        /// Pane that supplies the project options and carries out node selection and removal of the
        /// selected signal.
        /// </summary>
        private readonly SignalPane.SignalPane _signalPane;

        /// <summary>
        /// Both references are stored without null checks, and every handler dereferences them.
        /// </summary>
        internal SignalPaneHandler(TraceEditor traceEditor, SignalPane.SignalPane signalPane)
        {
            _traceEditor = traceEditor;
            _signalPane = signalPane;
        }

        /// <summary>
        /// Read on each access so the hide-diagrams flag always reflects the pane's current
        /// options.
        /// </summary>
        private IUserProjectOptions Options
        {
            get { return _signalPane.Options; }
        }

        /// <summary>
        /// Diagram variables find their signal by guid, so a copied or newly created signal must
        /// not share one with a signal already in tr. On a clash a fresh Guid.NewGuid() replaces
        /// it; otherwise the guid is kept.
        /// </summary>
        private void UniquifyVariableGuid(TraceRec tr, TraceSignal ts)
        {
            Debug.Assert(tr != null, "tr != null");
            Debug.Assert(ts != null, "ts != null");

            if (tr.Signals.Any(tsInList => tsInList.guid == ts.guid))
                ts.guid = Guid.NewGuid();
        }

        /// <summary>
        /// index may equal the signal count, which appends; a negative or larger index or a null
        /// variable ends the call with no change. The same index is used for the signal list and
        /// for the diagram insertion.
        /// </summary>
        internal void OnSignalPaneAddSignalVariableRequested(ITraceVariable variable, int index,
            ITraceDiagram diagram)
        {
            if (0 > index || index > _traceEditor.Record.Signals.Count || variable == null)
                return;


            TraceRec trClone = new TraceRec(_traceEditor.Record);
            TraceSignal signalToAdd = ConfH.CreateNewTraceSignal(variable, trClone);
            UniquifyVariableGuid(trClone, signalToAdd);

            trClone.Signals.Insert(index, signalToAdd);
            InsertVariableIntoDiagram(trClone, signalToAdd, index, diagram);

            _traceEditor.ApplyConfigChanges(trClone);
        }

        /// <summary>
        /// The expression becomes the variable name of a signal built from the editor's trace
        /// object. The signal is appended to the list, and idxDst only places it inside the
        /// diagram.
        /// </summary>
        internal void OnSignalPaneAddSignalRequested(string expression, int idxDst, ITraceDiagram diagram)
        {
            TraceRec trClone = new TraceRec(_traceEditor.Record);
            TraceSignal signalToAdd = ConfH.CreateNewTraceSignal((ITraceObject5)_traceEditor.GetTraceObject(false), trClone);
            signalToAdd.VariableName = expression;
            trClone.Signals.Add(signalToAdd);
            InsertVariableIntoDiagram(trClone, signalToAdd, idxDst, diagram);

            _traceEditor.ApplyConfigChanges(trClone);
        }

        /// <summary>
        /// With diagrams hidden and no target diagram, a new diagram is first created, named with
        /// the prefix and count + 1 (e.g. "…3" when two exist), inserted at idxDst or appended, and
        /// applied at once. The copy made below therefore already contains it. The later bounds
        /// check reads the signal count after that apply.
        /// </summary>
        internal void OnSignalPaneAddSignalNodeRequested(TraceSignal tsToCopy, int idxDst,
            ITraceDiagram diagram = null)
        {
            ITraceDiagram theNewlyAddedOrUsedDiagram;
            bool bDiagramsHidden = Options.GetHideDiagrams(_traceEditor.ObjectGuid);
            if (bDiagramsHidden && diagram == null)
            {
                // Add a new diagram! 
                // No variant code necessary here because this code block is only executed if the diagrams are hidden!
                TraceRec tr = new TraceRec(_traceEditor.Record);
                string stNewDiagramName = $@"{Strings.DiagramPrefix}{tr.Record.Diagrams.Count + 1}";
                var diag = tr.Record.Diagrams.CreateDiagram();
                diag.Name = stNewDiagramName; 
                if (idxDst < tr.Record.Diagrams.Count)
                    tr.Record.Diagrams.Insert(idxDst, diag);
                else
                    tr.Record.Diagrams.Add(diag);
                _traceEditor.ApplyConfigChanges(tr);
                theNewlyAddedOrUsedDiagram = diag;
            }
            else
            {
                theNewlyAddedOrUsedDiagram = diagram;
            }

            // idxDst may equal the signal count (append); out of range, no signal is added,
            // although a diagram created above stays applied.
            if (0 <= idxDst && idxDst <= _traceEditor.Record.Signals.Count)
            {
                TraceSignal tsNew;
                TraceRec trClone = CloneTraceRec(tsToCopy, bDiagramsHidden, out tsNew);
            
                // Without a diagram, idxDst is the position in the signal list. With one, the
                // signal is appended and idxDst is its position inside the diagram; a diagram
                // created above is empty and gets the signal at 0.
                if (null == theNewlyAddedOrUsedDiagram)
                    trClone.Signals.Insert(idxDst, tsNew);
                else
                    trClone.Signals.Add(tsNew);
                // Selection is queued before ApplyConfigChanges. Hidden: the diagram index is
                // converted to the flat row of its first signal. Shown: child idxDst of root idx
                // is selected.
                InsertVariableIntoDiagram(trClone, tsNew, theNewlyAddedOrUsedDiagram == diagram ? idxDst : 0, theNewlyAddedOrUsedDiagram);
                int idx = trClone.Record.Diagrams.IndexOf(theNewlyAddedOrUsedDiagram);
               
                if (bDiagramsHidden)
                {
                    int iIndexInSignallist = GetFirstSignalIndexByDiagramIndex(trClone, idx);
                    SelectNth_RootNode(iIndexInSignallist);
                }
                else
                {
                    SelectNth_ChildNodeOfMthRootNode(idxDst, idx);
                }
                _traceEditor.ApplyConfigChanges(trClone);
            }
        }

        /// <summary>
        /// Copies tsToCopy into a fresh signal with a guid unique in the new record. A random
        /// palette colour is set only when diagrams are shown; hidden, the copied colour stays.
        /// </summary>
        private TraceRec CloneTraceRec(TraceSignal tsToCopy, bool bDiagramsHidden, out TraceSignal ts)
        {
            TraceRec trClone = new TraceRec(_traceEditor.Record);
            ts = new TraceSignal(tsToCopy, false);
            UniquifyVariableGuid(trClone, ts);
            if (!bDiagramsHidden)
                ts.nGraphColor = APEnvironment.TraceVariableColorPalette.GetRandomColor();

            return trClone;
        }

        /// <summary>
        /// A negative destination parent index means the drop was in the flat view, so parent
        /// indices are not used there.
        /// </summary>
        internal void OnSignalPaneMoveSignalRequested(int idxSrcIndexInSignalList, int idxDstIndexInControl,
            int iParentNodeIndexSrc, int iParentNodeIndexDst, bool bCopy)
        {
            if (0 <= iParentNodeIndexDst)
            {
                this.OnSignalPaneMoveSignalRequestedTreePresentation(idxSrcIndexInSignalList, idxDstIndexInControl,
                    iParentNodeIndexSrc, iParentNodeIndexDst, bCopy);
            }
            else
            {
                this.OnSignalPaneMoveSignalRequestedFlatPresentation(idxSrcIndexInSignalList, idxDstIndexInControl);
            }
        }

        /// <summary>
        /// Returns the first signal whose name matches under case-insensitive invariant-culture
        /// comparison, so "Var1" and "VAR1" are the same signal; on no match ts is null.
        /// </summary>
        private bool GetExistingSignal(TraceRec trClone, string stNewName, out TraceSignal ts)
        {
            ts = null;
            foreach (TraceSignal traceSignal in trClone.Signals)
            {
                if (string.Equals(traceSignal.VariableName, stNewName, StringComparison.InvariantCultureIgnoreCase))
                {
                    ts = traceSignal;
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Builds the signal from the editor's trace object, gives it a unique guid and the name,
        /// and appends it to trClone's signal list.
        /// </summary>
        private TraceSignal CreateNewSignal(TraceRec trClone, string stNewName)
        {
            TraceSignal tsNew;
            tsNew = ConfH.CreateNewTraceSignal((ITraceObject5)_traceEditor.GetTraceObject(false), trClone);
            UniquifyVariableGuid(trClone, tsNew);
            tsNew.VariableName = stNewName;
            trClone.Signals.Add(tsNew);
            return tsNew;
        }

        /// <summary>
        /// The new signal takes the old signal's graph colour and the old one's slot: the engine
        /// diagram variable at the old signal's reference index is removed and a variable for tsNew
        /// is inserted there. With no parent diagram or no reference, nothing is applied.
        /// </summary>
        private void ChangeTraceSignal(TraceRec trClone, SignalNode sn, TraceSignal tsNew)
        {
            TraceSignal tsOld = sn.Signal;
            tsNew.nGraphColor = tsOld.nGraphColor;

            // In the flat list of a single diagram the node's diagram is TheOneAndOnlyDiagram.
            TraceDiag tdParent = (sn.Parent as DiagramNode)?.Diag ?? sn.TheOneAndOnlyDiagram;
            if (tdParent == null)
                return;

            int iIndex = tdParent.IndexOfSignalReference(tsOld);
            if (0 > iIndex) return;
            ITraceDiagram tdEngineHidden = TH.FindDiagram(trClone.Record, tdParent.Diagram);
            tdEngineHidden.Variables.RemoveAt(iIndex);
            tdEngineHidden.Variables.Insert(iIndex, tdEngineHidden.Variables.CreateVar(tsNew.Variable));
            trClone.RefillDiagramSettings();
            _traceEditor.ApplyConfigChanges(trClone);
        }

        /// <summary>
        /// A rename reuses an existing signal of that name (case-insensitive) or appends a new one;
        /// either way only the node's diagram reference is swapped, and the old signal stays in the
        /// list.
        /// </summary>
        internal void OnSignalPaneSignalNameChanged(SignalNode sn, string stNewName)
        {
            TraceRec trClone = new TraceRec(_traceEditor.Record);

            TraceSignal tsNew;
            if (!GetExistingSignal(trClone, stNewName, out tsNew))
                tsNew = CreateNewSignal(trClone, stNewName);

            ChangeTraceSignal(trClone, sn, tsNew);
        }

        /// <summary>
        /// The configuration is applied only when MoveDiagram reports that it moved something.
        /// </summary>
        internal void OnSignalPaneMoveDiagramRequested(int idxSrc, int idxDst)
        {
            TraceRec trClone = new TraceRec(_traceEditor.Record);
            if (trClone.MoveDiagram(idxSrc, idxDst))
                _traceEditor.ApplyConfigChanges(trClone);
        }

        /// <summary>
        /// Only the source index is range-checked here. A parent index that does not name a diagram
        /// gives null; for the destination that leaves bDiagramRefersToDst true, so nothing is
        /// moved.
        /// </summary>
        private void OnSignalPaneMoveSignalRequestedTreePresentation(int idxSrcIndexInSignallist,
            int idxDstIndexInControl, int iParentNodeIndexSrc, int iParentNodeIndexDst, bool bCopy)
        {
            if (0 > idxSrcIndexInSignallist || idxSrcIndexInSignallist >= _traceEditor.Record.Signals.Count) return;

            TraceRec trClone = new TraceRec(_traceEditor.Record);
            TraceSignal tsToMove = trClone.Signals[idxSrcIndexInSignallist];
            TraceDiag[] tds = trClone.Diagrams.ToArray();
            TraceDiag src = GetDiagram(tds, iParentNodeIndexSrc);
            bool bDiagramRefersToSrc = false;
            if (null != src)
                bDiagramRefersToSrc = src.References(tsToMove);

            TraceDiag dst = GetDiagram(tds, iParentNodeIndexDst);
            bool bDiagramRefersToDst = true;
            if (null != dst)
                bDiagramRefersToDst = dst.References(tsToMove);

            // Within one parent the reference is reordered in place and applied; with no source
            // diagram only the unchanged copy is applied.
            if (iParentNodeIndexSrc == iParentNodeIndexDst)
            {
                src?.ReorderReference(idxSrcIndexInSignallist, idxDstIndexInControl);
                _traceEditor.ApplyConfigChanges(trClone);
                return;
            }

            // A move across diagrams happens only when the source holds the signal and the
            // destination does not yet, so no diagram gets two references to it; otherwise nothing
            // is applied.
            if (bDiagramRefersToSrc && !bDiagramRefersToDst)
                MoveSignalBetweenDiagrams(idxDstIndexInControl, iParentNodeIndexSrc, iParentNodeIndexDst, bCopy,
                    trClone, tsToMove);
        }

        /// <summary>
        /// Parent node indices are used directly as positions in the engine diagram list. Without
        /// bCopy, only the first source variable with the signal's guid is removed. The moved node
        /// is selected straight away, not through the primary-thread call.
        /// </summary>
        private void MoveSignalBetweenDiagrams(int idxDstIndexInControl, int iParentNodeIndexSrc,
            int iParentNodeIndexDst, bool bCopy, TraceRec trClone, TraceSignal ts)
        {
            ITraceDiagram tdSrcHidden = trClone.Record.Diagrams.ElementAt(iParentNodeIndexSrc);
            ITraceDiagram tdDstHidden = trClone.Record.Diagrams.ElementAt(iParentNodeIndexDst);

            if (!bCopy)
            {
                // remove variable from old parent diagram
                var theVar =
                    tdSrcHidden.Variables.FirstOrDefault(tdv => tdv.RelatedVariableIdentification == ts.guid);
                if (null != theVar)
                    tdSrcHidden.Variables.Remove(theVar);
            }

            tdDstHidden.Variables.Insert(idxDstIndexInControl, tdDstHidden.Variables.CreateVar(ts.Variable));
            trClone.RefillDiagramSettings();
            _traceEditor.ApplyConfigChanges(trClone);
            SelectNthChildNodeOfMthRootNode(idxDstIndexInControl, iParentNodeIndexDst);
        }

        /// <summary>
        /// Edits the editor's own Record in place and then applies it. A negative diagram index
        /// (diagrams shown) reorders the signal list. Otherwise the diagram containing the signal
        /// is moved.
        /// </summary>
        private void OnSignalPaneMoveSignalRequestedFlatPresentation(int idxSrcIndexInSignalList,
            int idxDstIndexInControl)
        {
            TraceSignal ts = _traceEditor.Record.Signals[idxSrcIndexInSignalList];
            int idxDst = GetDiagramIndexBySignalIndexInControl(idxDstIndexInControl);
            if (0 > idxDst)
                MoveSignalForFlatPresentation(_traceEditor.Record, ts, idxSrcIndexInSignalList, idxDstIndexInControl);
            else
                MoveDiagramsForFlatPresentation(_traceEditor.Record, ts, idxDst, idxDstIndexInControl);
            _traceEditor.ApplyConfigChanges(_traceEditor.Record);
        }

        /// <summary>
        /// Maps a flat row to a diagram index using cumulative signal counts; returns -1 when
        /// diagrams are shown. Example: counts [2,0,3]. Row 2 hits the total of 2 exactly and gives
        /// 1. Row 3 passes diagrams 0 and 1 and gives 2 when the total reaches 5. Rows past the end
        /// give the last index.
        /// </summary>
        private int GetDiagramIndexBySignalIndexInControl(int idxDstIndexInControl)
        {
            int iIndexOfDiagramToDropOver = -1;
            if (Options.GetHideDiagrams(_traceEditor.ObjectGuid))
            {
                if (0 >= idxDstIndexInControl)
                    return 0;
                int diagramIndex = 0;
                int signalsCounter = 0;
                foreach (var diagram in _traceEditor.Record.Diagrams)
                {
                    if (!diagram.Signals.Any())
                    {
                        diagramIndex++;
                        continue;
                    }

                    signalsCounter += diagram.Signals.Count();
                    if (signalsCounter == idxDstIndexInControl)
                        return diagramIndex + 1;

                    if (signalsCounter > idxDstIndexInControl)
                        return diagramIndex;

                    diagramIndex++;
                }

                if (diagramIndex >= _traceEditor.Record.Diagrams.Count())
                    return _traceEditor.Record.Diagrams.Count() - 1;

                return diagramIndex;
            }

            return iIndexOfDiagramToDropOver;
        }

        /// <summary>
        /// For a move downwards the signal is inserted first and the earlier copy removed after, so
        /// the later index stays valid. Example: [a,b,c,d,e], src 1, dst 3: insert b at 4 gives
        /// [a,b,c,d,b,e]; removing index 1 gives [a,c,d,b,e]. Equal indices change nothing.
        /// </summary>
        private void MoveSignalForFlatPresentation(TraceRec trClone, TraceSignal ts, int idxSrc, int idxDst)
        {
            if (idxDst < idxSrc)
            {
                trClone.Signals.RemoveAt(idxSrc);
                trClone.Signals.Insert(idxDst, ts);
            }
            else if (idxDst > idxSrc)
            {
                trClone.Signals.Insert(idxDst + 1, ts);
                trClone.Signals.RemoveAt(idxSrc);
            }
        }

        /// <summary>
        /// Only in Standard compatibility mode: the first diagram containing the signal (by guid)
        /// is moved to idxDst, using the same insert-then-remove order as signal moves. If no
        /// diagram holds the signal, nothing changes.
        /// </summary>
        private void MoveDiagramsForFlatPresentation(TraceRec trClone, TraceSignal ts, int idxDst,
            int idxDstIndexInControl)
        {
            if (trClone.Record.Diagrams.CompatibilityOption == DiagramCompatibilityOption.Standard)
            {
                int iIndexOfSrcWithSignal = FindFirstDiagramIndexWithVariable(trClone, ts);
                if (0 <= iIndexOfSrcWithSignal)
                {
                    ITraceDiagram td2Hidden = trClone.Record.Diagrams[iIndexOfSrcWithSignal];

                    if (idxDst < iIndexOfSrcWithSignal)
                    {
                        trClone.Record.Diagrams.RemoveAt(iIndexOfSrcWithSignal);
                        trClone.Record.Diagrams.Insert(idxDst, td2Hidden);
                    }
                    else if (idxDst > iIndexOfSrcWithSignal)
                    {
                        trClone.Record.Diagrams.Insert(idxDst + 1, td2Hidden);
                        trClone.Record.Diagrams.RemoveAt(iIndexOfSrcWithSignal);
                    }
                }
            }
        }

        /// <summary>
        /// Queues SelectNthRootNode on the engine's primary thread with the index as its single
        /// argument.
        /// </summary>
        public   void SelectNth_RootNode(int iWhichRootNodeToSelect)
        {
            APEnvironment.Engine.InvokeInPrimaryThread(new SelectNthRootNodeDelegate(SelectNthRootNode), new object[] { iWhichRootNodeToSelect }, true);
        }
        /// <summary>
        /// Runs the selection directly on the pane from the calling thread.
        /// </summary>
        public   void SelectNthRootNode(int iWhichRootNodeToSelect)
        {
            _signalPane.SelectNthRootNode(iWhichRootNodeToSelect);
        }

        /// <summary>
        /// Queues SelectNthChildNodeOfMthRootNode on the engine's primary thread; argument order is
        /// child index, then root index.
        /// </summary>
        private   void SelectNth_ChildNodeOfMthRootNode(int iWhichChildNodeToSelect,
            int iWhichRootNodeToConsider)
        {
            APEnvironment.Engine.InvokeInPrimaryThread(
                new SelectNthChildNodeOfMthRootNodeDelegate(SelectNthChildNodeOfMthRootNode),
                new object[] { iWhichChildNodeToSelect, iWhichRootNodeToConsider }, true);
        }

        /// <summary>
        /// Runs the selection directly on the pane from the calling thread.
        /// </summary>
        public   void SelectNthChildNodeOfMthRootNode(int iWhichChildNodeToSelect, int iWhichRootNodeToConsider)
        {
            _signalPane.SelectNthChildNodeOfMthRootNode(iWhichChildNodeToSelect, iWhichRootNodeToConsider);
        }

        /// <summary>
        /// Bounds-checked lookup: any index outside the array gives null instead of throwing.
        /// </summary>
        private TraceDiag GetDiagram(TraceDiag[] diags, int iParentNodeIndex)
        {
            TraceDiag retVal = null;
            if (0 <= iParentNodeIndex && diags.Length > iParentNodeIndex)
                retVal = diags[iParentNodeIndex];
            return retVal;
        }

        /// <summary>
        /// With diagrams hidden, every added signal gets a new diagram of its own holding only that
        /// variable. idxDst arrives as a flat row and is converted to a diagram index, counting
        /// signals in the editor's current Record, not in tr.
        /// </summary>
        private void InsertVariableIntoHiddenDiagramTree(TraceRec tr, TraceSignal ts, int idxDst)
        {
            ITraceRecord6 trEngine = tr.Record;
            ITraceDiagram diagramEngine = trEngine.Diagrams.CreateDiagram();
            SetUniqueNameForHiddenDiagram(tr, diagramEngine);
            idxDst = GetDiagramIndexBySignalIndexInControl(idxDst);
            trEngine.Diagrams.Insert(idxDst, diagramEngine);
            diagramEngine.Variables.Insert(0, diagramEngine.Variables.CreateVar(ts.Variable));
        }

        /// <summary>
        /// Tries the numbered pattern with 1, 2, 3 and so on until no diagram in tr has that name;
        /// if 1 and 2 are taken, 3 is used.
        /// </summary>
        private void SetUniqueNameForHiddenDiagram(TraceRec tr, ITraceDiagram diagram)
        {
            int iIndex = 1;
            string name = string.Format(Strings.NumberedDiagramNamePattern, iIndex);
            while (tr.Record.Diagrams.FirstOrDefault(diag => diag.Name == name) != null)
            {
                name = string.Format(Strings.NumberedDiagramNamePattern, ++iIndex);
            }
            diagram.Name = name;
        }

        /// <summary>
        /// Does nothing outside Standard compatibility mode, not even the refill. Hidden with no
        /// target diagram, the signal goes into a new diagram of its own. With no target but
        /// exactly one diagram, that diagram is used. With no target and zero or several diagrams,
        /// a new diagram is appended. In these no-target cases idxDst is reset to 0.
        /// </summary>
        internal void InsertVariableIntoDiagram(TraceRec tr, TraceSignal ts, int idxDst,
            ITraceDiagram diagram = null)
        {
            Debug.Assert(tr != null, "tr != null");
            Debug.Assert(ts != null, "ts != null");
            if (tr.Record.Diagrams.CompatibilityOption != DiagramCompatibilityOption.Standard) return;
            if (     Options.GetHideDiagrams(_traceEditor.ObjectGuid) && diagram == null)
            {
                InsertVariableIntoHiddenDiagramTree(tr, ts, idxDst);
                return;
            }

            ITraceRecord6 trEngine  = tr.Record;
            ITraceDiagram td = null;
            if (null == diagram)
            {
                if (1 == trEngine.Diagrams.Count)
                {
                    td = trEngine.Diagrams[0];
                }
                else
                {
                    diagram = trEngine.Diagrams.CreateDiagram();
                    trEngine.Diagrams.Add(diagram);
                    td = diagram;
                }
                idxDst = 0;
            }
            else
            {
                // The given diagram is matched to its counterpart in this record, and the variable
                // is inserted there.
                td = TH.FindDiagram(trEngine, diagram);
            }

            if (null != td)
            {
                ITraceDiagramVariable tdv = td.Variables.CreateVar(ts.Variable);
                td.Variables.Insert(idxDst, tdv);

                // A visible variable makes a hidden diagram visible, so the added signal does not
                // end up out of view; the optional interfaces are checked with as-casts.
                var tdv2 = tdv as ITraceDiagramVariable2;
                if (tdv2 != null && tdv2.Visible)
                {
                    var td2 = td as ITraceDiagram2;
                    if (td2 != null && !td2.Visible)
                        td2.Visible = true;
                }
            }

            // The refill runs even when no diagram was found, so the record's settings are rebuilt
            // after every call that reaches this point.
            tr.RefillDiagramSettings();
        }

        /// <summary>
        /// Returns the position of the first diagram whose signals include one with ts's guid, or
        /// -1 when none does.
        /// </summary>
        private int FindFirstDiagramIndexWithVariable(TraceRec tr, TraceSignal ts)
        {
            Debug.Assert(tr != null, "tr != null");
            Debug.Assert(ts != null, "ts != null");
            int idx = 0;
            foreach (TraceDiag td in tr.Diagrams)
            {
                if (td.Signals.FirstOrDefault(signal => signal.guid == ts.guid) != null)
                    return idx;
                ++idx;
            }
            return -1;
        }

        /// <summary>
        /// Works on the editor passed in, not the stored one. The generator is seeded with the
        /// existing diagrams so the new name does not repeat one. After applying, the row to select
        /// is that of the new diagram's first signal when diagrams are hidden.
        /// </summary>
        public void OnSignalPaneAddDiagramRequested(ITraceDiagram diagram, int idxDst, TraceEditor traceEditor)
        {
            TraceRec trClone = new TraceRec(traceEditor.Record);

            DiagramUniqueIdGenerator diagramUniqueIdGenerator = new DiagramUniqueIdGenerator();
            diagramUniqueIdGenerator.Initialize(trClone.Record.Diagrams);
            diagram.Name =diagramUniqueIdGenerator.GetUniqueName();

            trClone.InsertDiagram(diagram, idxDst);

            traceEditor.ApplyConfigChanges(trClone);
            int iIndexForSelection = GetFirstSignalIndexByDiagramIndex(trClone, idxDst);
            SelectNth_RootNode(iIndexForSelection);
        }

        private int GetFirstSignalIndexByDiagramIndex(TraceRec trClone, int idxDst)
        {
            // this function converts the index of a diagram to the index of the first signal contained in the specific diagram
            // this is necessary to scroll to the newly added diagram
            if (!Options.GetHideDiagrams(_traceEditor.ObjectGuid))
                return idxDst;
            // Sums the variable counts of all diagrams before idxDst. Example: counts [2,3] and
            // idxDst 1 give row 2. An index at or past the diagram count is returned unchanged.
            ITraceRecord6 trEngine = trClone.Record;
            if (idxDst >= trEngine.Diagrams.Count)
                return idxDst;
            int nFirstSignalIndexByDiagramIndex = 0;
            for (int index = 0; index < idxDst; index++)
            {
                var diag = trEngine.Diagrams[index];
                nFirstSignalIndexByDiagramIndex += diag.Variables.Count;
            }
            return nFirstSignalIndexByDiagramIndex;
        }

        /// <summary>
        /// The pane removes the selected node first and returns its signal; null means nothing
        /// removable was selected. Monitoring is stopped before the configuration changes, and the
        /// selection indices are read before the edit so a nearby node can be selected afterwards.
        /// </summary>
        public void OnSignalPaneDeleteVariableRequested()
        {
            ITreeTableNode parentNode;
            bool isItemPartOfDiagram;
            ITraceDiagram diagramOfSelectedVariable;
            TraceSignal ts = _signalPane.RemoveSelectedSignal(out parentNode, out isItemPartOfDiagram, out diagramOfSelectedVariable);
            if (ts == null)
                return;

            _traceEditor.StopMonitoring();

            TraceRec trClone = new TraceRec(_traceEditor.Record);
            bool diagramHidden = Options.GetHideDiagrams(_traceEditor.ObjectGuid);
            int iIndexDiagramNode;
            int iIndexSignalNode;
            _signalPane.GetIndicesOfSelectedNode(parentNode, isItemPartOfDiagram, diagramHidden, out iIndexDiagramNode, out iIndexSignalNode);

            // The signal list entry is kept while a second diagram still references the signal.
            if (!IsSignalUsedInMoreThanOneDiagram(trClone, ts))
            {
                TraceSignal signal = trClone.Signals.FirstOrDefault(s => s.guid == ts.guid);
                if (signal != null)
                    trClone.Signals.Remove(signal);
            }

            if (trClone.Record.Diagrams.CompatibilityOption == DiagramCompatibilityOption.Standard)
                DeleteVariableFromDiagram(trClone, ts, diagramOfSelectedVariable);

            trClone.RefillDiagramSettings();
            _traceEditor.ApplyConfigChanges(trClone);

            _traceEditor.SelectNodeAfterDeleteVariable(iIndexDiagramNode, iIndexSignalNode);
        }

        /// <summary>
        /// Counts diagrams, not references: one diagram holding the signal twice counts once.
        /// Outside Standard mode the result is always false.
        /// </summary>
        public bool IsSignalUsedInMoreThanOneDiagram(TraceRec tr, TraceSignal ts)
        {
            int nUsedCount = 0;
            if (tr.Record.Diagrams.CompatibilityOption == DiagramCompatibilityOption.Standard)
                foreach (ITraceDiagram diag in tr.Record.Diagrams)
                    if (diag.Variables.Any(var => var.RelatedVariableIdentification == ts.guid))
                        nUsedCount++;

            return nUsedCount > 1;
        }

        /// <summary>
        /// Without an owning diagram, every diagram whose only variable is this signal is removed,
        /// but the diagram count is checked on each removal so at least one remains. Every
        /// remaining reference in every diagram is then removed. With an owner, only that diagram's
        /// references are removed.
        /// </summary>
        private void DeleteVariableFromDiagram(TraceRec trToEdit, TraceSignal ts, ITraceDiagram owningDiagram)
        {
            if (owningDiagram == null)
            {
                // Remove diagrams that now contain only the removed variable
                foreach (ITraceDiagram td in
                    new List<ITraceDiagram>(
                        trToEdit.Record.Diagrams.Where(
                            diag => diag.Variables.Count == 1 && diag.Variables[0].RelatedVariableIdentification == ts.guid)))
                    if (trToEdit.Record.Diagrams.Count() > 1)
                        trToEdit.Record.Diagrams.Remove(td);

                // Remove variables that point to the removed variable
                foreach (ITraceDiagram diag in trToEdit.Record.Diagrams)
                {
                    // The matches are copied into a list first, because removing from
                    // diag.Variables while enumerating it would break the enumeration.
                    List<ITraceDiagramVariable> defectVars =
                        new List<ITraceDiagramVariable>(
                            from var in diag.Variables where var.RelatedVariableIdentification == ts.guid select var);
                    foreach (ITraceDiagramVariable tdv in defectVars)
                        diag.Variables.Remove(tdv);
                }
            }
            else
            {
                // The owning diagram is matched to its counterpart in the record being edited; if
                // none is found, nothing is removed.
                ITraceDiagram diag = TH.FindDiagram(trToEdit.Record, owningDiagram);
                if (diag != null)
                {
                    List<ITraceDiagramVariable> defectVars =
                        new List<ITraceDiagramVariable>(
                            from var in diag.Variables where var.RelatedVariableIdentification == ts.guid select var);
                    foreach (ITraceDiagramVariable tdv in defectVars)
                        diag.Variables.Remove(tdv);
                }
            }
        }


        /// <summary>
        /// Signature that lets SelectNthRootNode be passed to InvokeInPrimaryThread.
        /// </summary>
        private delegate void SelectNthRootNodeDelegate(int iWhichRootNodeToSelect);

        /// <summary>
        /// Signature that lets SelectNthChildNodeOfMthRootNode be passed to InvokeInPrimaryThread,
        /// taking child index then root index.
        /// </summary>
        private delegate void SelectNthChildNodeOfMthRootNodeDelegate(int iWhichChildNodeToSelect, int iWhichRootNodeToConsider);

        /// <summary>
        /// Selects the root first and then its child, so the final selection is the signal node
        /// when it exists.
        /// </summary>
        internal void SelectNodeAfterDeleteVariable(int iIndexDiagramNode, int iIndexSignalNode)
        {
            _signalPane.SelectNthRootNode(iIndexDiagramNode);
            _signalPane.SelectNthChildNodeOfMthRootNode(iIndexSignalNode, iIndexDiagramNode);
        }

        /// <summary>
        /// Passes the change on to the snap handling of the editor given as an argument.
        /// </summary>
        public void HandleSelectedSignalChanged(TraceSignal selectedSignal, TraceEditor traceEditor)
        {
            traceEditor.TraceEditorSnapHandling.HandleSelectedSignalChanged(selectedSignal, traceEditor);
        }
    }
}
