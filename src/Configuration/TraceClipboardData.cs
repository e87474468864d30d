/*
 * Wraps one or more trace nodes so the trace configuration dialog can copy, paste, drag, drop,
 * undo and redo them. Nodes are archived in a list, and a separate single-node field is also
 * filled when exactly one node is stored. Both fields are marked to be ignored on duplication.
 * KindOf and TraceNodes read the single field only when the list is null or empty, and read the
 * list otherwise.
 */
using System.Collections;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Trace.Configuration.TableModel;

namespace PELTELOR.ElreVia.Trace.Configuration
{
    /// <summary>
    /// container class used by the trace configuration dialog for copy/paste/drag+drop/undo/redo
    /// the ITraceNode implements IDuplicate which creates a deep copy of itself
    /// </summary>
    [TypeGuid("{EBB12EDF-4826-44EC-9B30-8E706FA5CA00}")]
    [StorageVersion("3.5.11.0")]
    public class TraceClipboardData : GenericObject2, IArchivable
    {
        // file format is no longer used - kept only for backwards compatibility
        internal const string KEYWORD = "TraceNode";

        /// <summary>
        /// Single-node field archived under the "TraceNode" key; the getters read it only when the
        /// list holds nothing.
        /// </summary>
        [DefaultSerialization(KEYWORD)]
        [StorageVersion("3.5.11.0")]
        [DefaultDuplication(DuplicationMethod.Ignore)]
        private ITraceNode _traceNode;

        [DefaultSerialization("TraceNodes")]
        [StorageVersion("3.5.14.0")]
        [StorageDefaultValue(null)]
        [DefaultDuplication(DuplicationMethod.Ignore)]
        private ArrayList _traceNodes = new ArrayList();

        #region Constructors

        // ctor is required for IArchivable interface

        public TraceClipboardData()
            :  base()
        {
        }

        /// <summary>
        /// The node goes into both the list and the single field, so either reading path finds it.
        /// </summary>
        internal TraceClipboardData(ITraceNode traceNode)
        {
            _traceNodes.Add(traceNode);
            // restore the traceNode class variable
            _traceNode = traceNode;
        }

        /// <summary>
        /// traceNodes must not be null, since both AddRange and Length dereference it; with two or
        /// more nodes the single field stays null.
        /// </summary>
        internal TraceClipboardData(ITraceNode[] traceNodes)
        {
            _traceNodes.AddRange(traceNodes);
            if (1 == traceNodes.Length)
            {
                // if collection contains only one element - copy it also into _traceNode
                // for backwards compatibility with existing code
                _traceNode = traceNodes[0];
            }
        }

        #endregion // Constructors

        #region Conversion to Legacy ITraceNode objects

        /// <summary>
        /// When true, the single field is the only place a node can come from.
        /// </summary>
        private bool IsLegacyClipboardData
        {
            get { return (_traceNodes == null || _traceNodes.Count == 0); }
        }
        #endregion // Conversion to Legacy ITraceNode objects

        #region Internal Interface

        internal EKindOfNode KindOf
        {
            get
            {
                EKindOfNode eType = EKindOfNode.Undefined;

                // The list takes precedence whenever it has entries, even if the single field is
                // also set; with no node in either field the result stays Undefined.
                if (_traceNode != null && IsLegacyClipboardData)
                {
                    eType = _traceNode.WhichNode;
                }
                else if (_traceNodes.Count > 0)
                {
                    // Only the first node's kind is reported; the other nodes are not checked
                    // against it.
                    eType = ((ITraceNode)_traceNodes[0]).WhichNode;
                }
                return eType;
            }
        }

        internal ITraceNode[] TraceNodes
        {
            get
            {
                ITraceNode[] traceNodes = null;
                // Returns null rather than an empty array when no node is stored.
                if (_traceNode != null && IsLegacyClipboardData)
                {
                    traceNodes = new ITraceNode[1];
                    traceNodes[0] = _traceNode;
                }
                else if (_traceNodes.Count > 0)
                {
                    // A new array is built on each call, so changing it leaves the list untouched,
                    // although the node objects themselves are shared.
                    traceNodes = new ITraceNode[_traceNodes.Count];
                    for(int i = 0; i < _traceNodes.Count; i++)
                        traceNodes[i] = (ITraceNode)_traceNodes[i];
                }
                return traceNodes;
            }
        }

        /// <summary>
        /// Always the legacy keyword, regardless of which field holds the data.
        /// </summary>
        internal string Format
        {
            get { return KEYWORD; }
        }

        #endregion // Internal Interface
    }
}
