// Stand-in for the host IDE's trace manager packet model: not the real one. It holds only the members the Trace
// plug-in calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using PELTELOR.ElreVia.Core.LanguageModel;

namespace PELTELOR.ElreVia.Core.Online
{
	/// <summary>Packet options sent to the trace manager. Names read and written for the same option share a value.</summary>
	[Flags]
	public enum PacketFlags : uint
	{
		/// <summary>Timestamps in microseconds.</summary>
		MicroSeconds = 0x1,
		TwinCAT = MicroSeconds,
		/// <summary>Timestamps in milliseconds (kept for older runtimes).</summary>
		Milliseconds = 0x2,
		Autostart = 0x4,
		AutoStart = Autostart,
		/// <summary>The packet has a record condition.</summary>
		TriggerCondition = 0x8,
	}

	/// <summary>Trigger options of a packet. Every name for "trigger enabled" is bit value 1.</summary>
	[Flags]
	public enum TriggerFlags : uint
	{
		Enabled = 0x1,
		Autostart = Enabled,
		Use = Enabled,
		Active = Enabled,
		/// <summary>The packet is started by a trigger event, which is what an enabled trigger means.</summary>
		TraceMgrTriggerEventDriven = Enabled,
		/// <summary>Resetting the trigger also restarts a packet that stopped after its post-trigger samples.</summary>
		AutoRestart = 0x8,
	}

	public enum TriggerEdge
	{
		tenNone = 0,
		Undefined = tenNone,
		tenPositive = 1,
		Positive = tenPositive,
		Rising = tenPositive,
		tenNegative = 2,
		Negative = tenNegative,
		tenBoth = 3,
		Both = tenBoth,
	}

	public enum TriggerState
	{
		Disabled = 0,
		/// <summary>The trigger event has occurred; the trigger can then be reset.</summary>
		Triggered = 2,
		TriggerReached = Triggered,
		TS_TRS_ARMED = Triggered,
	}

	public enum PacketState
	{
		Unknown = 0,
		Running = 1,
		Stopped = 2,
	}

	/// <summary>Timestamp resolution of a record.</summary>
	public enum EResolution
	{
		Milli = 0,
		Micro = 1,
		MicroSec = Micro,
	}

	/// <summary>Address information of one traced value (variable, trigger or condition).</summary>
	public interface ITraceMgrInfo
	{
		TypeClass tcTypeClass { get; set; }
		uint uiAddress { get; set; }
		uint uiOffset { get; set; }
		ushort usArea { get; set; }
		/// <summary>Size of the value in bytes.</summary>
		uint uiSize { get; set; }
		AddressFlags afAddressFlags { get; set; }
		/// <summary>Bit position inside the value, -1 for no bit access.</summary>
		int nBitOffset { get; set; }
		uint uiInstance { get; set; }
		uint uiModuleType { get; set; }
		uint uiParameterId { get; set; }
	}

	public interface ITraceMgrInfo2 : ITraceMgrInfo
	{
		/// <summary>Monitoring service bytes used in place of a plain address.</summary>
		byte[] MonitoringService { get; set; }
	}

	public interface ITraceMgrInfo3 : ITraceMgrInfo2
	{
		IList<byte> Monitoring2ByteCode { get; set; }
	}

	public interface ITraceMgrInfo4 : ITraceMgrInfo3
	{
		/// <summary>True if both infos describe the same address.</summary>
		bool IsEqualTo(ITraceMgrInfo4 other);
	}

	public interface ITraceMgrInfo5 : ITraceMgrInfo4
	{
		/// <summary>Type class before a derived type was unwrapped.</summary>
		TypeClass TypeClassOrg { get; set; }
	}

	/// <summary>Runtime status of a packet, as last reported by the trace manager.</summary>
	public interface ITraceMgrStatus
	{
		PacketState psPacketState { get; set; }
		TriggerState tsTriggerState { get; set; }
		/// <summary>Timestamps of the triggers so far, null if none are known.</summary>
		List<ulong> alTriggerTimeStampHistory { get; set; }
		ulong ulTraceStartTimeStamp { get; set; }
		ulong ulTriggerTimeStamp { get; set; }
		DateTime dtTriggerStartDate { get; set; }
	}

	public interface ITraceMgrVariable
	{
		string stVariableName { get; set; }
		ITraceMgrInfo tmiVariableInfo { get; set; }
		/// <summary>Handle of the variable in the trace manager.</summary>
		int nHandle { get; set; }
	}

	public interface ITraceMgrVariable3 : ITraceMgrVariable
	{
		/// <summary>Values read from the device; a List&lt;object&gt; parallel to TimeStampBuffer.</summary>
		IList ValueBuffer { get; }
		IList<ulong> TimeStampBuffer { get; }
	}

	/// <summary>A trace packet as the trace manager sees it.</summary>
	public interface ITraceMgrPacket
	{
		string stPacketName { get; set; }
		string stApplicationName { get; set; }
		string stTaskName { get; set; }
		string stComment { get; set; }
		/// <summary>Record condition expression, empty for none.</summary>
		string stCondition { get; set; }
		ITraceMgrInfo tmiCondition { get; }
		PacketFlags pfPacketFlags { get; set; }
		/// <summary>Handle of the packet on the device, -1 while it has none.</summary>
		int nPacketHandle { get; set; }
		uint uiEveryNCycles { get; set; }
		uint uiBufferEntries { get; set; }
		ITraceMgrStatus tmsStatus { get; }
		IEnumerable<ITraceMgrVariable> Variables { get; }
	}

	public interface ITraceMgrPacket3 : ITraceMgrPacket
	{
		TriggerFlags tfTriggerFlags { get; set; }
		TriggerEdge teTriggerEdge { get; set; }
		string stTriggerVariable { get; set; }
		string stTriggerLevel { get; set; }
		ITraceMgrInfo tmiTrigger { get; }
		uint uiPostTriggerSamples { get; set; }
	}

	public class TraceMgrInfo : ITraceMgrInfo5, ICloneable
	{
		public TypeClass tcTypeClass { get; set; }
		public uint uiAddress { get; set; }
		public uint uiOffset { get; set; }
		public ushort usArea { get; set; }
		public uint uiSize { get; set; }
		public AddressFlags afAddressFlags { get; set; }
		public int nBitOffset { get; set; } = -1;
		public uint uiInstance { get; set; }
		public uint uiModuleType { get; set; }
		public uint uiParameterId { get; set; }
		public byte[] MonitoringService { get; set; }
		public IList<byte> Monitoring2ByteCode { get; set; }
		public TypeClass TypeClassOrg { get; set; }

		public bool IsEqualTo(ITraceMgrInfo4 other)
		{
			if (other == null)
				return false;
			if (ReferenceEquals(this, other))
				return true;
			return tcTypeClass == other.tcTypeClass && uiAddress == other.uiAddress && uiOffset == other.uiOffset
				&& usArea == other.usArea && uiSize == other.uiSize && afAddressFlags == other.afAddressFlags
				&& nBitOffset == other.nBitOffset && uiInstance == other.uiInstance && uiModuleType == other.uiModuleType
				&& uiParameterId == other.uiParameterId
				&& SameBytes(MonitoringService, other.MonitoringService)
				&& SameBytes(Monitoring2ByteCode, other.Monitoring2ByteCode);
		}

		static bool SameBytes(IList<byte> a, IList<byte> b)
		{
			if (a == null || b == null)
				return a == null && b == null;
			return a.SequenceEqual(b);
		}

		public object Clone()
		{
			var c = (TraceMgrInfo)MemberwiseClone();
			c.MonitoringService = (byte[])MonitoringService?.Clone();
			c.Monitoring2ByteCode = Monitoring2ByteCode == null ? null : new List<byte>(Monitoring2ByteCode);
			return c;
		}
	}

	public class TraceMgrStatus : ITraceMgrStatus, ICloneable
	{
		public PacketState psPacketState { get; set; }
		public TriggerState tsTriggerState { get; set; }
		public List<ulong> alTriggerTimeStampHistory { get; set; }
		public ulong ulTraceStartTimeStamp { get; set; }
		public ulong ulTriggerTimeStamp { get; set; }
		public DateTime dtTriggerStartDate { get; set; }

		public object Clone()
		{
			var c = (TraceMgrStatus)MemberwiseClone();
			c.alTriggerTimeStampHistory = alTriggerTimeStampHistory == null ? null : new List<ulong>(alTriggerTimeStampHistory);
			return c;
		}
	}
}
