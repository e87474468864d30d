/*
 * Framework for commands that rewrite a trace record's diagrams: it prepares the active trace,
 * hands its record and object GUID to the derived DoExecuteBatch overload, then pushes the result
 * back into the editor and, for non-device traces, into the stored object.
 */
using System;
using System.Drawing;
using PELTELOR.ElreVia.TraceEditor;
using PELTELOR.ElreVia.TraceObject;
using System.Diagnostics;

namespace PELTELOR.ElreVia.Trace
{
	/// <summary>
	/// Base class for commands that rearrange the variables and diagrams of a trace.
	/// </summary>
	public abstract class TraceConvertingBaseCommand : TraceBaseCommand
	{
		/// <summary>
		/// Executes a batch command without session handling.
		/// </summary>
		protected abstract void DoExecuteBatch(string[] arguments, ITraceRecord6 traceRecord, Guid objectGuid);

		protected TraceConvertingBaseCommand(string stName, string stDesc, int nArgs, Icon icoSmall, Icon icoLarge)
			: base(stName, stDesc, nArgs, icoSmall, icoLarge)
		{
		}

		protected override void DoExecuteBatch(string[] arguments)
		{
			var trace = TraceBaseCommand.ActiveTrace;
			Debug.Assert(trace != null, "trace != null");

			// Non-device traces are made modifiable before any change; device traces skip this and
			// the final write-back.
			if (!trace.IsDeviceTrace())
			{
				trace.MakeModifiable();
			}

			var traceRec = trace.Record;
			Debug.Assert(traceRec != null, "traceRec != null");
			var traceRecord = traceRec.Record;
			Debug.Assert(traceRecord != null, "tr != null");

			DoExecuteBatch(arguments, traceRecord, trace.ObjectGuid);

			// Signals and diagrams are rebuilt from the edited record before ConfigChanged
			// notifies the editor.
			traceRec.UpdateSignalsAndDiagrams(traceRecord, traceRec.Settings.uiBufferPerVariable);
			trace.ConfigChanged();
			
			if (!trace.IsDeviceTrace())
			{
				var metaObject = (ITraceObject6)trace.MetaObject.Object;
				metaObject.Record = traceRecord;
			}
		}
	}
}
