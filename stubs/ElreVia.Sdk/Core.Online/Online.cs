// Stand-in for the host IDE's online layer: not the real one. It holds only the members the Trace
// plug-in calls.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.TraceObject;
using ELREVIA.Cmp.Trace.Monitoring;

namespace PELTELOR.ElreVia.Core.Online
{
	public interface IOnlineManager2
	{
		/// <summary>Online device for a device object; an unknown GUID throws.</summary>
		IOnlineDevice GetOnlineDevice(Guid gdDevice);
	}

	public interface IOnlineDevice
	{
	}

	public interface IOnlineDevice6 : IOnlineDevice
	{
		bool IsConnected { get; }

		/// <summary>True when the connected target has the property (see TargetProperties).</summary>
		bool HasProperty(string stProperty);

		/// <summary>Adds a connection held by owner; the device stays connected while any owner holds one.</summary>
		void SharedConnect(object owner);

		void SharedDisconnect(object owner);
	}

	public interface IOnlineDevice15 : IOnlineDevice6
	{
		/// <summary>Monitoring service that reads the addressed value; empty on failure, with stErrorMsg set.</summary>
		byte[] CreateReadMonitoringService2(IAddressInfo addressInfo, int nFlags, out string stErrorMsg);

		/// <summary>Monitoring2 byte code that reads the addressed value; empty on failure, with stErrorMsg set.</summary>
		IList<byte> CreateMonitoring2ReadByteCode2(IAddressInfo addressInfo, out uint uiByteCodeSize, out string stErrorMsg);
	}

	/// <summary>Names of target properties asked with IOnlineDevice6.HasProperty.</summary>
	public static class TargetProperties
	{
		public const string MonitorService2 = "MonitorService2";
	}

	/// <summary>The trace manager of one online device: its packets are addressed by name or by handle.</summary>
	public interface IDeviceTraceManager6
	{
		List<string> ReadPacketList();

		ITraceMgrPacket ReadPacketConfig(string stPacketName);

		void CreatePacket(ITraceMgrPacket packet);

		void DeletePacket(string stPacketName);

		void StartPacket(int nPacketHandle);

		void StopPacket(int nPacketHandle);

		void ResetTrigger(int nPacketHandle);

		/// <summary>Reads the samples from ulPacketTimeStamp on into the packet; false when the trace has stopped.</summary>
		bool ReadPacket3(ITraceMgrPacket packet, ulong ulPacketTimeStamp);
	}

	public interface IDeviceTraceManagerFactory
	{
		IDeviceTraceManager6 CreateDeviceTraceManager(IOnlineDevice onlineDevice, ITraceObject5 traceObject);

		ITriggerLevelService GetTriggerLevelService();
	}
}
