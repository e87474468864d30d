// Stand-in for the host IDE's device trace manager: not the real one. It holds only the members the Trace
// plug-in calls and passes them on to the simulated controller.
using System;
using System.Collections.Generic;
using ELREVIA.Cmp.Trace.Monitoring;
using PELTELOR.ElreVia.TraceObject;

namespace PELTELOR.ElreVia.Core.Online
{
	public class DeviceTraceManagerFactory : IDeviceTraceManagerFactory
	{
		/// <summary>A trace manager of the online device's controller; the trace object is not needed for that.</summary>
		public IDeviceTraceManager6 CreateDeviceTraceManager(IOnlineDevice onlineDevice, ITraceObject5 traceObject)
		{
			var device = onlineDevice as OnlineDevice;
			if (device == null)
				throw new ArgumentException("The online device has no simulated controller.", nameof(onlineDevice));
			return new DeviceTraceManager(device);
		}

		public ITriggerLevelService GetTriggerLevelService()
		{
			return new ELREVIA.Cmp.Trace.Monitoring.TriggerLevelService();
		}
	}

	/// <summary>The trace packets of one online device. Every call needs the device to be connected.</summary>
	public class DeviceTraceManager : IDeviceTraceManager6
	{
		readonly OnlineDevice _device;

		public DeviceTraceManager(OnlineDevice device)
		{
			_device = device ?? throw new ArgumentNullException(nameof(device));
		}

		SimulatedController Controller
		{
			get
			{
				if (!_device.IsConnected)
					throw new InvalidOperationException("The device is not connected.");
				return _device.Controller;
			}
		}

		public List<string> ReadPacketList()
		{
			return Controller.ReadPacketList();
		}

		public ITraceMgrPacket ReadPacketConfig(string stPacketName)
		{
			return Controller.ReadPacketConfig(stPacketName);
		}

		public void CreatePacket(ITraceMgrPacket packet)
		{
			Controller.CreatePacket(packet);
		}

		public void DeletePacket(string stPacketName)
		{
			Controller.DeletePacket(stPacketName);
		}

		public void StartPacket(int nPacketHandle)
		{
			Controller.StartPacket(nPacketHandle);
		}

		public void StopPacket(int nPacketHandle)
		{
			Controller.StopPacket(nPacketHandle);
		}

		public void ResetTrigger(int nPacketHandle)
		{
			Controller.ResetTrigger(nPacketHandle);
		}

		public bool ReadPacket3(ITraceMgrPacket packet, ulong ulPacketTimeStamp)
		{
			return Controller.ReadPacket(packet, ulPacketTimeStamp);
		}
	}
}
