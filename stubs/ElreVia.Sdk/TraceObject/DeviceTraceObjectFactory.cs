// Stand-in for the host IDE's factory of device trace objects: not the real one. It holds only the members the
// Trace plug-in calls.
using System;
using PELTELOR.ElreVia.Core.ComponentModel;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Online;

namespace PELTELOR.ElreVia.TraceObject
{
	/// <summary>Creates the trace objects of device traces, which show a packet the device offers.</summary>
	public class DeviceTraceObjectFactory : IObjectFactory, IDeviceTraceObjectFactory
	{
		/// <summary>Samples kept of the core load: five minutes at one sample each 100 ms.</summary>
		public const uint CoreLoadBufferEntries = 3000;

		/// <summary>
		/// A trace object whose record names the device packet: "CpuCoreLoad" with ECF_CoreLoad, else the
		/// name is given by ObjectCreated.
		/// </summary>
		public IObject Create(EDeviceTraceCreationFlags flags)
		{
			var traceObject = new TraceObject();
			traceObject.Settings.uiBufferPerVariable = CoreLoadBufferEntries;
			if ((flags & EDeviceTraceCreationFlags.ECF_CoreLoad) != 0)
			{
				var record = (ITraceRecord6)traceObject.Record;
				record.stRecordName = SimulatedController.CoreLoadPacketName;
				record.stPacketName = SimulatedController.CoreLoadPacketName;
				record.stTaskName = SimulatedController.CoreLoadTaskName;
			}
			return traceObject;
		}

		/// <summary>A device trace created without a packet name shows the packet named like the object.</summary>
		public void ObjectCreated(int nProjectHandle, Guid objectGuid)
		{
			IObjectManager objectManager = ComponentModel.Singleton.GetShared<IObjectManager>();
			IMetaObject mo = objectManager.GetObjectToRead(nProjectHandle, objectGuid);
			if (!(mo.Object is ITraceObject6 to) || !(to.Record is ITraceRecord6 record) || !string.IsNullOrEmpty(record.stRecordName))
				return;

			IMetaObject moModify = objectManager.GetObjectToModify(nProjectHandle, objectGuid);
			bool bSuccess = false;
			try
			{
				var recordModify = (ITraceRecord6)((ITraceObject6)moModify.Object).Record;
				recordModify.stRecordName = mo.Name;
				recordModify.stPacketName = mo.Name;
				bSuccess = true;
			}
			finally
			{
				objectManager.SetObject(moModify, bSuccess, this);
			}
		}
	}
}
