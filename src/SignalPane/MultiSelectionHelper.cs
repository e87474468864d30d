/*
 * Evaluates and applies show/hide and color commands for the signal pane's current selection. A
 * selection is treated as either signals only or diagrams only: for a mixed selection both getters
 * return empty sequences, which disables show/hide and color changes. The check-state methods
 * summarise visibility as Checked, Unchecked or Indeterminate. DetermineNewVisibilityState turns
 * that summary into the value to set, and SetNewVisibilityState writes it to the diagrams, or to
 * the signals when no diagrams are given.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Windows.Forms.VisualStyles;

namespace PELTELOR.ElreVia.Trace.SignalPane
{
    internal static class MultiSelectionHelper
    {
        /// <summary>
        /// Only the three normal states are examined. Unchecked when UncheckedNormal occurs without
        /// CheckedNormal or MixedNormal; Checked when CheckedNormal occurs without the other two.
        /// Everything else gives Indeterminate, including no diagrams at all.
        /// </summary>
        internal static CheckState GetShowHideDiagramCheckState(IEnumerable<DiagramNode> diagramNodes)
        {
            HashSet<CheckBoxState> cbss = new HashSet<CheckBoxState>();
            foreach (DiagramNode diagNode in diagramNodes)
            {
                cbss.Add(diagNode.CheckBoxState);
            }
            if (cbss.Contains(CheckBoxState.UncheckedNormal) && (!cbss.Contains(CheckBoxState.CheckedNormal)) && (!cbss.Contains(CheckBoxState.MixedNormal)))
            {
                return CheckState.Unchecked;
            }
            if ((!cbss.Contains(CheckBoxState.UncheckedNormal)) && cbss.Contains(CheckBoxState.CheckedNormal) && (!cbss.Contains(CheckBoxState.MixedNormal)))
            {
                return CheckState.Checked;
            }
            return CheckState.Indeterminate;
        }
        /// <summary>
        /// Checked when every signal is visible, Unchecked when none is, and Indeterminate for a
        /// mix or an empty sequence.
        /// </summary>
        internal static CheckState GetShowHideVariableCheckState(IEnumerable<SignalNode> signalNodes)
        {
            bool bVisible = false, bInvisible = false;
            foreach (SignalNode signalNode in signalNodes)
            {
                if (signalNode.IsSignalVisible())
                {
                    bVisible = true;
                }
                else
                {
                    bInvisible = true;
                }
            }
            if (bInvisible && !bVisible)
            {
                return CheckState.Unchecked;
            }
            if (!bInvisible && bVisible)
            {
                return CheckState.Checked;
            }
            return CheckState.Indeterminate;
        }
        internal static CheckState GetShowHideVariableOrDiagramCheckState(SignalPane signalPane)
        {
            IEnumerable<DiagramNode> selectedDiagrams = GetSelectedDiagrams(signalPane);
            IEnumerable<SignalNode> selectedSignals = GetSelectedSignals(signalPane);
            if (selectedSignals.Any() && selectedDiagrams.Any())
            {
                return CheckState.Unchecked;
            }
            else if (!selectedSignals.Any() && selectedDiagrams.Any())
            {
                return GetShowHideDiagramCheckState(selectedDiagrams);
            }
            else if (selectedSignals.Any() && !selectedDiagrams.Any())
            {
                return GetShowHideVariableCheckState(selectedSignals);
            }
            // Reached for an empty selection, and for a mixed one, because both getters return
            // nothing for a mix.
            return CheckState.Unchecked;
        }
        internal static bool IsShowHideVariableOrDiagramEnabled(SignalPane signalPane)
        {
            IEnumerable<DiagramNode> selectedDiagrams = GetSelectedDiagrams(signalPane);
            IEnumerable<SignalNode> selectedSignals = GetSelectedSignals(signalPane);
            if (selectedDiagrams.Any() && selectedSignals.Any())
            {
                return false;
            }
            return selectedDiagrams.Any() || selectedSignals.Any();
        }
        internal static bool IsChangeVariableColorEnabled(SignalPane signalPane)
        {
            IEnumerable<DiagramNode> selectedDiagrams = GetSelectedDiagrams(signalPane);
            IEnumerable<SignalNode> selectedSignals = GetSelectedSignals(signalPane);
            return selectedSignals.Any() && !selectedDiagrams.Any();
        }
        /// <summary>
        /// Returns the selected diagrams only when no signal is selected. A selection containing
        /// any signal, or containing nothing, gives an empty array.
        /// </summary>
        internal static IEnumerable<DiagramNode> GetSelectedDiagrams(SignalPane signalPane)
        {
            IEnumerable<AbstractEditableNode> selectedNodes = signalPane.GetSelectedNodes();
            int nodeCount = selectedNodes.Count(aen => aen is SignalNode);
            int diagsCount = selectedNodes.Count(aen => aen is DiagramNode);
            if (0 < nodeCount && 0 < diagsCount)
            {
                return new DiagramNode[] { };
            }
            else if (nodeCount == 0 && 0 < diagsCount)
            {
                return selectedNodes
                    .Where(aen => aen is DiagramNode)
                    .Cast<DiagramNode>();
            }
            return new DiagramNode[] { };
        }
        /// <summary>
        /// Returns the selected signals only when no diagram is selected. A selection containing
        /// any diagram, or containing nothing, gives an empty array.
        /// </summary>
        internal static IEnumerable<SignalNode> GetSelectedSignals(SignalPane signalPane)
        {
            IEnumerable<AbstractEditableNode> selectedNodes = signalPane.GetSelectedNodes();
            int nodeCount = selectedNodes.Count(aen => aen is SignalNode);
            int diagsCount = selectedNodes.Count(aen => aen is DiagramNode);
            if (0 < nodeCount && 0 < diagsCount)
            {
                return new SignalNode[] { };
            }
            else if (0 < nodeCount && diagsCount == 0)
            {
                return selectedNodes
                    .Where(aen => aen is SignalNode)
                    .Cast<SignalNode>();
            }
            return new SignalNode[] { };
        }

        /// <summary>
        /// The new state inverts full visibility: only a Checked summary leads to hiding. Example:
        /// one visible and one hidden signal give Indeterminate, so both are shown. Diagrams take
        /// precedence over signals, and with nothing given the result is false.
        /// </summary>
        internal static bool DetermineNewVisibilityState(IEnumerable<SignalNode> selectedSignals, IEnumerable<DiagramNode> selectedDiagrams)
        {
            bool bVisibleNew = false;
            if (selectedDiagrams.Any())
            {
                CheckState csNew = GetShowHideDiagramCheckState(selectedDiagrams);
                bVisibleNew = CheckState.Checked != csNew;
            }
            else if (selectedSignals.Any())
            {
                CheckState csNew = GetShowHideVariableCheckState(selectedSignals);
                bVisibleNew = CheckState.Checked != csNew;
            }
            return bVisibleNew;
        }
        /// <summary>
        /// Applies bVisibleNew to the diagrams if any are given; otherwise it applies it to each
        /// signal, in the diagram the pane resolves for that signal's parent. Returns false only
        /// when both sequences are empty.
        /// </summary>
        internal static bool SetNewVisibilityState(SignalPane signalPane, IEnumerable<SignalNode> selectedSignals, IEnumerable<DiagramNode> selectedDiagrams, bool bVisibleNew)
        {
            bool bSuccess = false;
            if (selectedDiagrams.Any())
            {
                foreach (DiagramNode diagNode in selectedDiagrams)
                {
                    diagNode.ToggleVisibilityState(bVisibleNew);
                }
                bSuccess = true;
            }
            else if (selectedSignals.Any())
            {
                foreach (SignalNode signalNode in selectedSignals)
                {
                    TraceSignal signal = signalNode.Signal;
                    DiagramNode dgrNode = signalNode?.Parent as DiagramNode;
                    var oldDiagram = signalPane.GetDiagram(dgrNode?.Diag?.Diagram);
                    signal.SetVisible(oldDiagram, bVisibleNew);
                    // After each signal changes, its parent diagram, if there is one, updates its
                    // own visibility state through ToggleDiagramVisibilityState.
                    dgrNode?.ToggleDiagramVisibilityState();
                }
                bSuccess = true;
            }
            return bSuccess;
        }
    }
}
