/*
 * Represents one trace diagram as a top-level row of the signal pane's tree table, with the
 * model's sentinel as its parent and signal nodes as its children, added through AddChildNode.
 * Visibility is kept on two levels: the diagram's own Visible flag, and each signal's visibility
 * within this diagram. The checkbox state and the toggle methods reconcile the two by counting
 * visible and invisible children. Column 0 shows and renames the diagram, and
 * SortChildrenAccordingToDiagram reorders the children to follow the diagram's variable list.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Windows.Forms;
using System.Windows.Forms.VisualStyles;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.TraceObject;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.Trace.SignalPane
{
    #region Helper classes
    internal sealed class DiagramNode : AbstractEditableNode, ITreeTableNode
    {
        #region Private members
        /// <summary>The parent node of the diagram node - it is the TreeTable's Sentinel.</summary>
        private readonly ITreeTableNode m_ndParent;

        /// <summary>The diagram of this node - object/presenter separation.</summary>
        private readonly TraceDiag m_diag;

        /// <summary>The nodes contained in the diagram node.</summary>
        private readonly LList<ISignalNode> m_Children;
        #endregion

        #region Constructor
        internal DiagramNode(DefaultTreeTableModel owningModel, TraceEditor owningEditor, TraceDiag diag)
            : base(owningModel, owningEditor)
        {
            m_diag = diag;

            // The parent is fixed at construction to the model's sentinel, so a diagram node sits
            // directly below the root.
            m_ndParent = owningModel.Sentinel;

            // Create children
            m_Children = new LList<ISignalNode>();
        }
        #endregion

        #region Internal methods (helpers)

        /// <summary>
        /// Children are appended in call order; SortChildrenAccordingToDiagram can later reorder
        /// them.
        /// </summary>
        internal void AddChildNode(ISignalNode child)
        {
            m_Children.Add(child);
        }

        internal ITraceDiagram TraceDiagram
        {
            get
            {
                // Yields null when no diagram object was passed to the constructor.
                return m_diag?.Diagram;
            }
        }

        internal TraceDiag Diag
        {
            get
            {
                return m_diag;
            }
        }

        /// <summary>
        /// Counts children by asking each signal whether it is visible in this node's diagram, so
        /// the two counts always add up to ChildCount. Both are zero when there are no children.
        /// </summary>
        private void DetermineChildrenVisibilityStates(out int iCountVisible, out int iCountInvisible)
        {
            iCountVisible = 0;
            iCountInvisible = 0;

            foreach (ISignalNode signalNode in m_Children)
            {
                if (signalNode.Signal.IsVisible(this.Diag?.Diagram))
                {
                    iCountVisible++;
                }
                else
                {
                    iCountInvisible++;
                }
            }
        }

        internal CheckBoxState CheckBoxState
        {
            get
            {
                // A hidden diagram shows as unchecked however many of its signals are visible.
                if (m_diag.Visible == false)
                {
                    return CheckBoxState.UncheckedNormal;
                }

                DetermineChildrenVisibilityStates(out int iCountVisible, out int iCountInvisible);

                // With no children the box shows unchecked. A mix of visible and invisible
                // signals, e.g. 2 and 1, falls through to the indeterminate state.
                if (iCountVisible == 0 && iCountInvisible == 0)
                {
                    // no signals!
                    return CheckBoxState.UncheckedNormal;
                }
                else if (iCountVisible > 0 && iCountInvisible == 0)
                {
                    // all signals visible - Check entire diagram
                    return CheckBoxState.CheckedNormal;
                }
                else if (iCountVisible == 0 && iCountInvisible > 0)
                {
                    // all signals inivisible - Uncheck entire diagram
                    return CheckBoxState.UncheckedNormal;
                }

                return CheckBoxState.MixedNormal;
            }
        }

        /// <summary>
        /// Applies one visibility to the diagram and to every child signal. A uniform state is
        /// flipped, and a mixed state follows the majority, with a tie counting as visible: 2
        /// visible and 3 invisible hides all, while 2 and 2 shows all. With no children both counts
        /// are zero, so the else branch picks checked and the diagram becomes visible.
        /// </summary>
        internal void ToggleDiagramAndChildrenVisibilityState()
        {
            DetermineChildrenVisibilityStates(out int iCountVisible, out int iCountInvisible);

            CheckBoxState eNewState;
            if (iCountVisible > 0 && iCountInvisible == 0)
            {
                // all signals visible before toggle - Uncheck entire diagram
                eNewState = CheckBoxState.UncheckedNormal;
            }
            else if (iCountVisible == 0 && iCountInvisible > 0)
            {
                // all signals inivisible - Check entire diagram
                eNewState = CheckBoxState.CheckedNormal;
            }
            else
            {
                if (iCountVisible < iCountInvisible)
                {
                    eNewState = CheckBoxState.UncheckedNormal;
                }
                else
                {
                    eNewState = CheckBoxState.CheckedNormal;
                }
            }

            // Signals are updated before the diagram flag, and the diagram ends up with the same
            // visibility as its children.
            bool bNewVisibilityState = CheckBoxState.CheckedNormal == eNewState;
            foreach (ISignalNode signalNode in m_Children)
            {
                signalNode.Signal.SetVisible(this.Diag?.Diagram, bNewVisibilityState);
            }

            m_diag.Visible = bNewVisibilityState;
        }

        /// <summary>
        /// Leaves the signals alone. The diagram flag becomes visible exactly when at least one
        /// child signal is visible in it, so a diagram with no visible signals is hidden.
        /// </summary>
        internal void ToggleDiagramVisibilityState()
        {
            DetermineChildrenVisibilityStates(out int iCountVisible, out _);

            bool bNewVisibilityState = iCountVisible > 0;
            m_diag.Visible = bNewVisibilityState;
        }

        /// <summary>
        /// Forces the given state onto every child and onto the diagram, unlike the two toggles,
        /// which derive the state from the current counts.
        /// </summary>
        internal void ToggleVisibilityState(bool bNewVisibilityState)
        {
            foreach (ISignalNode signalNode in m_Children)
            {
                signalNode.Signal.SetVisible(m_diag.Diagram, bNewVisibilityState);
            }

            m_diag.Visible = bNewVisibilityState;
        }
        #endregion

        #region ITreeTableNode Member
        /// <summary>
        /// Any index greater than zero yields an empty string; every other index, including a
        /// negative one, yields the diagram name.
        /// </summary>
        public object GetValue(int nColumnIndex)
        {
            if (0 < nColumnIndex)
            {
                return string.Empty;
            }

            return m_diag.Diagram.Name;
        }

        /// <summary>
        /// The base class decides first; after that, only the name column of a diagram that allows
        /// renaming can be edited.
        /// </summary>
        public override bool IsEditable(int nColumnIndex)
        {
            if (false == base.IsEditable(nColumnIndex))
            {
                return false;
            }
            return nColumnIndex == 0 && m_diag.Diagram.CanRename;
        }

        protected override ITreeTableNode SetValue(string stValue)
        {
            // An empty or null name is refused with an error message and the old name stays. In
            // both cases the node itself is returned.
            if (string.IsNullOrEmpty(stValue))
            {
                APEnvironment.MessageService.Error(Strings.InvalidDiagramName, "InvalidDiagramName");
            }
            else
            {
                m_diag.Diagram.Name = stValue;
            }
            return this;
        }

        public bool HasChildren
        {
            get
            {
                return ((0 < this.ChildCount));
            }
        }

        public int ChildCount
        {
            get
            {
                return m_Children.Count;
            }
        }

        public ITreeTableNode GetChild(int nIndex)
        {
            return m_Children[nIndex];
        }

        public ITreeTableNode Parent
        {
            get
            {
                return m_ndParent;
            }
        }

        public int GetIndex(ITreeTableNode node)
        {
            return m_Children.IndexOf(node as ISignalNode);
        }

        /// <summary>
        /// Rebuilds the child list in the order of the diagram's variables by matching each
        /// signal's guid against RelatedVariableIdentification. Children whose guid matches no
        /// variable are dropped, and variables without a node are skipped. If two children share a
        /// guid, the later one replaces the earlier in the lookup, so only one of them survives.
        /// </summary>
        internal void SortChildrenAccordingToDiagram()
        {
            System.Collections.Generic.Dictionary<Guid, ISignalNode> lut = new System.Collections.Generic.Dictionary<Guid, ISignalNode>();
            foreach (ISignalNode node in m_Children)
            {
                lut[node.Signal.guid] = node;
            }
            m_Children.Clear();
            foreach (ITraceDiagramVariable variable in m_diag.Diagram.Variables)
            {
                ISignalNode node;
                if (lut.TryGetValue(variable.RelatedVariableIdentification, out node))
                {
                    m_Children.Add(node);
                    // Removing the match means a variable listed twice places its node only once.
                    // Whatever remains afterwards are nodes with no variable, which the assertion
                    // expects to be none.
                    lut.Remove(variable.RelatedVariableIdentification);
                }
            }
            Debug.Assert(0 == lut.Count);
        }

        /// <summary>
        /// Only children of the concrete SignalNode type are yielded; other ISignalNode
        /// implementations are filtered out.
        /// </summary>
        internal System.Collections.Generic.IEnumerable<SignalNode> Children
        {
            get
            {
                return m_Children.OfType<SignalNode>();
            }
        }
        #endregion
    }
    #endregion
}
