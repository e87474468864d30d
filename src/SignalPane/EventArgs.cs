using PELTELOR.ElreVia.TraceObject;
using System;

namespace PELTELOR.ElreVia.Trace.SignalPane {
	/// <summary>
	/// For "AddSignalVariable".
	/// </summary>
	public class EventArgsAddSignalVariable : EventArgs {
		#region [Public Constructor]
		/// <summary>
		/// Create instance.
		/// </summary>
		/// <param name="variable">Variable from trace to add to this diagram.</param>
		/// <param name="index">Insert position in tree view, zero-based.</param>
		/// <param name="diagram">Diagram to add the variable to.</param>
		public EventArgsAddSignalVariable(ITraceVariable variable, int index, ITraceDiagram diagram) {
			if(null == variable) {
				throw new ArgumentNullException("variable");
			}
			// Zero inserts at the top; there is no upper bound here, so the handler must clamp or
			// reject an index beyond the last node.
			if(0 > index) {
				throw new ArgumentOutOfRangeException("index");
			}

			Variable = variable;
			Index = index;
			// The diagram is stored as given and is not checked, so it may be null here, unlike in
			// AddDiagramEventArgs.
			Diagram = diagram;
		}
		#endregion //[Public Constructor]

		#region [Public Properties]
		/// <summary>
		/// Descriptor for variable from trace.
		/// </summary>
		public ITraceVariable Variable { get; }

		/// <summary>
		/// Insert position in tree view, zero-based.
		/// </summary>
		public int Index { get; }
		#endregion //[Public Properties]

		#region [Internal Properties]
		/// <summary>
		/// Internal so that only this assembly reads the target diagram; outside subscribers see
		/// only the variable and the position.
		/// </summary>
		internal ITraceDiagram Diagram { get; }
		#endregion //[Internal Properties]
	}


	
	/// <summary>
	/// For "AddSignal".
	/// </summary>
	public class EventArgsAddSignal : EventArgs {
		#region [Private Fields]
		private readonly string m_stExpression;
		private readonly int m_idxDst;
		#endregion //[Private Fields]


		
		#region [Public Constructor]
		/// <summary>
		/// Create instance.
		/// </summary>
		/// <param name="stExpression">Complex variable expression to add.</param>
		/// <param name="idxDst">Target index(zero-based) to insert.</param>
		public EventArgsAddSignal(string stExpression, int idxDst) {
			// An expression made only of whitespace is rejected as well as null or empty, so
			// Expression always holds visible text.
			if(string.IsNullOrWhiteSpace(stExpression)) {
				throw new ArgumentException("stExpression");
			}
			// The index is only checked for being non-negative; whether it fits the current number
			// of nodes is left to the handler, so a value past the end must be handled there.
			if(0 > idxDst) {
				throw new ArgumentException("idxDst");
			}

			m_stExpression = stExpression;
			m_idxDst = idxDst;
		}
		#endregion //[Public Constructor]



		#region [Public Properties]
		/// <summary>
		/// Complex variable expression to add.
		/// </summary>
		public string Expression {
			get { return m_stExpression; }
		}

		/// <summary>
		/// Target index(zero-based) to insert.
		/// </summary>
		public int DestIndex {
			get { return m_idxDst; }
		}
		#endregion //[Public Properties]
	}



	/// <summary>
	/// For "AddSignalNode".
	/// </summary>
	public class EventArgsAddSignalNode : EventArgs {
		#region [Private Fields]
		private readonly TraceSignal m_ts;
		private readonly int m_idxDst;
		private readonly ITraceDiagram m_diagram;
		#endregion //[Private Fields]



		#region [Public Constructor]
		/// <summary>
		/// Create instance.
		/// </summary>
		/// <param name="ts">The signal to add.</param>
		/// <param name="idxDst">Insert position.(zero-based)</param>
		/// <param name="diagram">Diagram to add the signal to.</param>
		public EventArgsAddSignalNode(TraceSignal ts, int idxDst, ITraceDiagram diagram) {
			if(null == ts) {
				throw new ArgumentNullException("ts");
			}
			// A negative position is rejected; zero places the signal first in the tree view.
			if(0 > idxDst) {
				throw new ArgumentException("idxDst");
			}

			m_ts = ts;
			m_idxDst = idxDst;
			// The diagram is stored without a check and may be null; only the signal and the index
			// are validated.
			m_diagram = diagram;
		}
		#endregion //[Public Constructor]



		#region [Public Properties]
		/// <summary>
		/// The signal to add.
		/// </summary>
		public TraceSignal Signal {
			get { return m_ts; }
		}

		/// <summary>
		/// Insert position in the tree view.(zero-based)
		/// </summary>
		public int DestIndex {
			get { return m_idxDst; }
		}
		#endregion //[Public Properties]

		#region [Internal Properties]
		/// <summary>
		/// Internal, like the other diagram properties, so the target diagram is not exposed to
		/// outside subscribers.
		/// </summary>
		internal ITraceDiagram Diagram {
			get { return m_diagram; }
		}
		#endregion //[Internal Properties]
	}

	/// <summary>
	/// For selected signal changed.
	/// </summary>
	public class SelectedSignalChangedEventArgs : EventArgs {
		/// <summary>
		/// Create instance.
		/// </summary>
		/// <param name="selectedSignal">Signal that is going to be selected, could be null.</param>
		public SelectedSignalChangedEventArgs(TraceSignal selectedSignal) {
			// Null is accepted and means no signal is selected, so handlers must allow for a null
			// SelectedSignal.
			SelectedSignal = selectedSignal;
		}

		/// <summary>
		/// Signal that is going to be selected, could be null.
		/// </summary>
		public TraceSignal SelectedSignal { get; }
	}

	/// <summary>
	/// For "MoveSignal"/"CopySignal".
	/// </summary>
	public class EventArgsMoveSignal : EventArgs {
		#region [Private Fields]
		private readonly int m_idxSrc;
		private readonly int m_idxDst;
		private readonly int m_iParentNodeIndexSrc;
		private readonly int m_iParentNodeIndexDst;
		/// <summary>
		/// When true, the signal stays at the source index and a copy is inserted at the
		/// destination; otherwise it is moved.
		/// </summary>
		private readonly bool m_bCopy;
		#endregion //[Private Fields]



		#region [Public Constructor]
		/// <summary>
		/// Create instance, must specify source and destination index.
		/// </summary>
		/// <param name="idxSrc">Source index, zero-based.</param>
		/// <param name="idxDst">Destination index, zero-based.</param>
		/// <param name="iParentNodeIndexSrc">For new signal browser, to force add signal to new browser.</param>
		/// <param name="iParentNodeIndexDst">For new signal browser, to force add signal to new browser.</param>
		/// <param name="bCopy">Is to copy the signal instead of moving it to dest.</param>
		public EventArgsMoveSignal(int idxSrc, int idxDst, int iParentNodeIndexSrc, int iParentNodeIndexDst, bool bCopy) {
			// Only the two tree indices must be non-negative; the parent node indices are stored
			// unchecked, so negative values pass through to handlers.
			if(0 > idxSrc || 0 > idxDst) {
				throw new ArgumentException();
			}
			m_idxSrc = idxSrc;
			m_idxDst = idxDst;
			// The parent node indices are kept apart from the signal indices so a handler can tell
			// which browser node the source and target belong to.
			m_iParentNodeIndexSrc = iParentNodeIndexSrc;
			m_iParentNodeIndexDst = iParentNodeIndexDst;
			m_bCopy = bCopy;
		}
		#endregion //[Public Constructor]



		#region [Public Properties]
		/// <summary>
		/// Source index, zero-based.
		/// </summary>
		public int SourceIndex {
			get { return m_idxSrc; }
		}

		/// <summary>
		/// Destination index, zero-based.
		/// </summary>
		public int DestIndex {
			get { return m_idxDst; }
		}
		#endregion //[Public Properties]

		#region [Internal Properties]
		/// <summary>
		/// Internal, as is the destination parent index and the copy flag, so only this assembly
		/// sees them.
		/// </summary>
		internal int ParentNodeIndexSrc {
			get { return m_iParentNodeIndexSrc; }
		}

		internal int ParentNodeIndexDst {
			get { return m_iParentNodeIndexDst; }
		}

		internal bool Copy {
			get { return m_bCopy; }
		}
		#endregion //[Internal Properties]
	}

	/// <summary>
	/// For "MoveDiagram"
	/// </summary>
	public class MoveDiagramEventArgs : EventArgs {
		#region [Internal Constructor]
		internal MoveDiagramEventArgs(int idxSrc, int idxDst) {
			// Equal source and destination indices are accepted, so a handler may receive a move
			// that changes nothing.
			if(0 > idxSrc || 0 > idxDst) {
				throw new ArgumentException();
			}
			SourceIndex = idxSrc;
			DestIndex = idxDst;
		}
		#endregion //[Internal Constructor]

		#region [Internal Properties]
		/// <summary>
		/// Both indices are internal, so this event can only be created and read inside this
		/// assembly.
		/// </summary>
		internal int SourceIndex { get; }
		internal int DestIndex { get; }
		#endregion //[Internal Properties]
	}

	/// <summary>
	/// For "AddDiagram"
	/// </summary>
	public class AddDiagramEventArgs : EventArgs {
		#region [Internal Constructor]
		internal AddDiagramEventArgs(ITraceDiagram diagram, int idxDst) {
			// The index is checked before the diagram, so when both are invalid the index error is
			// the one reported.
			if(0 > idxDst) {
				throw new ArgumentException("Invalid destination index");
			}
			// The diagram is required here and a null one is rejected with ArgumentException, so
			// handlers can use Diagram without a null check.
			Diagram = diagram ?? throw new ArgumentException("Invalid diagram");
			DestIndex = idxDst;
		}
		#endregion //[Internal Constructor]

		#region [Internal Properties]
		internal ITraceDiagram Diagram { get; }
		internal int DestIndex { get; }
		#endregion //[Internal Properties]
	}

	/// <summary>
	/// Delegate for event <see cref="SignalPane.SignalPaneSimple.AddSignalVariable"/>.
	/// </summary>
	/// <param name="sender">Specifies the object triggering the event (normally the <b>window</b>).</param>
	/// <param name="eventArgs">The <see cref="EventArgsAddSignalVariable"/> containing all data of the event.</param>
	public delegate void EventHandlerAddSignalVariable(object sender, EventArgsAddSignalVariable eventArgs);

	/// <summary>
	/// Delegate for event <see cref="SignalPane.SignalPaneSimple.AddSignal"/>.
	/// </summary>
	/// <param name="sender">Specifies the object triggering the event (normally the <b>window</b>).</param>
	/// <param name="eventArgs">The <see cref="EventArgsAddSignal"/> containing all data of the event.</param>
	public delegate void EventHandlerAddSignal(object sender, EventArgsAddSignal eventArgs);

	/// <summary>
	/// Delegate for event <see cref="SignalPane.SignalPaneSimple.AddSignalNode"/>.
	/// </summary>
	/// <param name="sender">Specifies the object triggering the event (normally the <b>window</b>).</param>
	/// <param name="eventArgs">The <see cref="EventArgsAddSignalNode"/> containing all data of the event.</param>
	public delegate void EventHandlerAddSignalNode(object sender, EventArgsAddSignalNode eventArgs);

	/// <summary>
	/// Delegate for event <see cref="SignalPane.SignalPaneSimple.SelectedSignalChanged"/>.
	/// </summary>
	/// <param name="sender">The source of the event, <see cref="SignalPaneSimple"/>.</param>
	/// <param name="e">An object containing the event data.<see cref="SelectedSignalChangedEventArgs"/></param>
	public delegate void SelectedSignalChangedEventHandler(object sender, SelectedSignalChangedEventArgs e);

	/// <summary>
	/// Delegate for event <see cref="SignalPane.SignalPaneSimple.MoveSignal"/>.
	/// </summary>
	/// <param name="sender">Specifies the object triggering the event (normally the <b>window</b>).</param>
	/// <param name="eventArgs">The <see cref="EventArgsMoveSignal"/> containing all data of the event.</param>
	public delegate void EventHandlerMoveSignal(object sender, EventArgsMoveSignal eventArgs);

	/// <summary>
	/// Handler for MoveDiagramEventArgs; its data is internal, so only handlers in this assembly
	/// can read it.
	/// </summary>
	public delegate void EventHandlerMoveDiagram(object sender, MoveDiagramEventArgs eventArgs);

	/// <summary>
	/// Handler for AddDiagramEventArgs; the diagram it carries is never null.
	/// </summary>
	public delegate void EventHandlerAddDiagram(object sender, AddDiagramEventArgs eventArgs);
}
