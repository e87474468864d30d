/*
 * Represents one trace signal as a leaf row under a diagram in the signal pane's tree table.
 * Column 0 returns the TraceSignal object itself. Columns 1 to 3 show the first cursor value, the
 * second cursor value and their difference, fetched on each call through the cursor draw-info
 * delegate supplied at construction. The same delegate drives bold text for a selected cursor.
 * Renaming is forwarded to the owning editor, and visibility is asked of the signal for the parent
 * diagram.
 */
using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.TraceObject;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.Trace.SignalPane
{
    internal sealed class SignalNode : AbstractEditableNode, ISignalNode, ITreeTableNode
    {
        #region Private members
        /// <summary>The parent node of the signal node.</summary>
        private readonly ITreeTableNode m_ndParent;
        /// <summary>
        /// May be null; then every cursor column is empty and no cell is bold.
        /// </summary>
        private readonly GetCursorsDrawInfo m_getCursorsDrawInfo;

        #endregion

        #region Constructor
        private readonly TraceEditor _editor;

        public SignalNode(DefaultTreeTableModel owningModel, TraceEditor owningEditor, TraceSignal ts, GetCursorsDrawInfo getCursorsDrawInfo, ITreeTableNode ndParent, int signalIndex)
            : base(owningModel, owningEditor)
        {
            this.Signal = ts;
            m_ndParent = ndParent;
            this.SignalIndex = signalIndex;
            m_getCursorsDrawInfo = getCursorsDrawInfo;
            _editor = owningEditor;
        }
        #endregion

        #region internal members
        internal TraceDiag TheOneAndOnlyDiagram
        {
            get;
            set;
        }

        /// <summary>
        /// Only columns 1 and 2 can become bold, each when its own cursor reports Selected. A
        /// missing draw info or a missing cursor counts as not selected and gives Regular.
        /// </summary>
        [SuppressMessage("Code Smell", "S2589:Expression is always true", Justification = "concrete case is better readable than default")]
        internal FontStyle GetFontStyle(int nColumnIndex)
        {
            var fontStyle = FontStyle.Regular;

            if (null != m_getCursorsDrawInfo)
            {
                if (1 == nColumnIndex || 2 == nColumnIndex)
                {
                    var cursorsDrawInfo = m_getCursorsDrawInfo(this.Signal);

                    switch(nColumnIndex)
                    {
                        case 1:
                        {
                            if (cursorsDrawInfo?.FirstCursor?.Selected == true)
                            {
                                fontStyle = FontStyle.Bold;
                            }
                            break;
                        }
                        case 2:
                        {
                            if (cursorsDrawInfo?.SecondCursor?.Selected == true)
                            {
                                fontStyle = FontStyle.Bold;
                            }
                            break;
                        }
                    }
                }
            }

            return fontStyle;
        }
        #endregion

        #region ITreeTableNode Member
        public object GetValue(int nColumnIndex)
        {
            // The draw info is fetched once per call and shared by the cursor columns; it may
            // itself be null.
            var cursorsDrawInfo = m_getCursorsDrawInfo != null ? m_getCursorsDrawInfo(this.Signal) : null;

            switch (nColumnIndex)
            {
                case 0:
                    {
                        return this.Signal;
                    }
                case 1:
                    {
                        var stCursor1 = cursorsDrawInfo?.FirstCursor?.Value;
                        if (stCursor1 != null)
                        {
                            return stCursor1;
                        }
                        break;
                    }
                case 2:
                    {
                        var stCursor2 = cursorsDrawInfo?.SecondCursor?.Value;
                        if (stCursor2 != null)
                        {
                            return stCursor2;
                        }
                        break;
                    }
                case 3:
                    {
                        var stDiff = cursorsDrawInfo?.DiffString;
                        if (stDiff != null)
                        {
                            // The difference gets a delta prefix, e.g. a DiffString of 2ms shows
                            // as Δ2ms.
                            return "Δ" + stDiff;
                        }
                        break;
                    }
            }

            // Reached for a missing cursor value and for any column outside 0 to 3.
            return string.Empty;
        }

        protected override ITreeTableNode SetValue(string stValue)
        {
            // The node does not rename itself; the editor receives the new text and handles it,
            // and the row is returned as is.
            _editor.OnSignalNodeNameChanged(this, stValue);
            return this;
        }

        public bool HasChildren
        {
            get
            {
                return false;
            }
        }

        public int ChildCount
        {
            get
            {
                return 0;
            }
        }

        public ITreeTableNode GetChild(int nIndex)
        {
            // A signal has no children, so any index request throws.
            throw new InvalidOperationException();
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
            // Always -1, since a leaf contains no nodes.
            return -1;
        }

        public TraceSignal Signal
        {
            get;
            set;
        }

        public int SignalIndex
        {
            get;
        }

        /// <summary>
        /// When the parent is not a DiagramNode, null is passed to IsVisible as the diagram.
        /// </summary>
        internal bool IsSignalVisible()
        {
            var parent = this.Parent as DiagramNode;
            var result = this.Signal.IsVisible(parent?.Diag?.Diagram);
            return result;
        }
        #endregion
    }
}
