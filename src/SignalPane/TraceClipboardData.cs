/*
 * Clipboard object for trace signals that keeps everything in one serialized list with a fixed
 * layout: element 0 is the data GUID and element 1 is the payload. AddDataGuid must be called
 * before AddPayload, and that order is checked only by debug assertions.
 */
using System;
using System.Collections;
using System.Diagnostics;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;

using PELTELOR.ElreVia.Trace;

namespace PELTELOR.ElreVia.Trace.SignalPane {
	[TypeGuid("{3112E610-45BB-4342-8438-EDBE1280748B}")]
	[StorageVersion("3.5.9.0")]
	public class TraceClipboardData : GenericObject2 {
		[DefaultSerialization("TraceSignals")]
		[StorageVersion("3.5.9.0")]
		[DefaultDuplication(DuplicationMethod.Reference)]
		private ArrayList _arrayList;

		public TraceClipboardData() {
			_arrayList = new ArrayList();
		}

		internal void AddPayload(object obj) {
			Debug.Assert(1 == _arrayList.Count,
				"The Payload must be the 2nd object, that must be added to the TraceClipboardData class");
			_arrayList.Add(obj);
		}

		/// <summary>
		/// Throws if fewer than two elements were added. If the payload went in first, GetDataGuid
		/// fails its Guid cast.
		/// </summary>
		internal object GetPayload() {
			return _arrayList[1];
		}

		internal void AddDataGuid(Guid gdDataGuid) {
			Debug.Assert(_arrayList.Count == 0, "The DataGuid must be the 1st object, that must be added to the TraceClipboardData class");
			_arrayList.Add(gdDataGuid);
		}

		internal Guid GetDataGuid() {
			return (Guid)_arrayList[0];
		}
	}
}
