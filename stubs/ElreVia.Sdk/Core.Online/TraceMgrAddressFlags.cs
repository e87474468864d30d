// Stand-in for the host IDE's trace manager address flags: not the real one. It holds only the members the
// Trace plug-in calls.
using System;

namespace PELTELOR.ElreVia.Core.Online
{
	/// <summary>How the trace manager reaches a traced value; also used for parameter infos.</summary>
	[Flags]
	public enum AddressFlags : uint
	{
		None = 0,
		/// <summary>Area and offset address.</summary>
		Address = 0x1,
		/// <summary>Device parameter.</summary>
		TraceParam = 0x2,
		/// <summary>The address is dereferenced.</summary>
		Deref = 0x4,
		/// <summary>The value is read by calling a property getter.</summary>
		TraceFunction = 0x8,
		MonitoringService = 0x10,
		CmpMonitoringRead = 0x20,
		CmpMonitoring2Read = 0x40,
		TraceSystemRecord = 0x80,
		IsInputAddress = 0x200,
		IsTriggerAddress = 0x400,
	}
}
