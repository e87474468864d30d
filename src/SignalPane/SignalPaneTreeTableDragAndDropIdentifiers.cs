/*
 * Immutable values used as drag-and-drop payloads in the signal pane. One identifies a diagram by
 * trace GUID, diagram and index; the other identifies a signal by trace GUID, signal, index and
 * parent and child node positions. The constructors set every field once.
 */
using System;
using PELTELOR.ElreVia.Trace;

namespace PELTELOR.ElreVia.Trace.SignalPane {
	internal struct DragAndDropDiagramId {
		public readonly Guid gdTrace;
		public readonly TraceDiag diag;
		public readonly int Index;
		public DragAndDropDiagramId(Guid gdTr, TraceDiag diag, int iIndex) {
			gdTrace = gdTr;
			this.diag = diag;
			Index = iIndex;
		}
	}

	internal struct DragAndDropSignalId {
		public readonly Guid gdTrace;
		public readonly TraceSignal ts;
		public readonly int idx;
		public readonly int iParentNodeIndex;
		public readonly int iChildNodeIndex;
		public DragAndDropSignalId(Guid gdTr, TraceSignal ts_, int i, int iParentNodeIndex, int iChildNodeIndex) {
			gdTrace = gdTr;
			ts = ts_;
			idx = i;
			this.iParentNodeIndex = iParentNodeIndex;
			this.iChildNodeIndex = iChildNodeIndex;
		}
	}
}
