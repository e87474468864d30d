// Stand-in for the host IDE's controller connection: not the real one. One trace packet as the simulated
// controller keeps it.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using PELTELOR.ElreVia.TraceObject;

namespace PELTELOR.ElreVia.Core.Online
{
	/// <summary>
	/// A trace packet on the simulated controller: its configuration (a TraceRecord with the enabled
	/// variables only), the readers of its values and the ring of recorded samples. Used under the
	/// controller's lock.
	/// </summary>
	sealed class DevicePacket
	{
		/// <summary>The trigger waits for its edge. The plug-in names no such state, so it has no enum name.</summary>
		internal const TriggerState TriggerArmed = (TriggerState)1;

		readonly TraceRecord _config;
		readonly List<Func<object>> _readers;
		readonly Func<object> _condition;
		readonly Func<object> _trigger;
		readonly double _dTriggerLevel;
		readonly Queue<Row> _rows = new Queue<Row>();
		readonly List<ulong> _history = new List<ulong>();
		long _nextSeq = 1;
		/// <summary>Sequence number of the last sample Read handed out, for each packet object read into.</summary>
		readonly ConditionalWeakTable<ITraceMgrPacket, StrongBox<long>> _handedOut = new ConditionalWeakTable<ITraceMgrPacket, StrongBox<long>>();
		PacketState _state = PacketState.Stopped;
		TriggerState _triggerState = TriggerState.Disabled;
		/// <summary>Controller time of the first start; the timestamps count from there. -1 before.</summary>
		long _startMicros = -1;
		long _cyclesSinceStart;
		double? _prevTrigger;
		uint _postSamples;
		ulong _triggerTimeStamp;
		DateTime _dtTrigger = DateTime.MinValue;

		public DevicePacket(int nHandle, TraceRecord config, List<Func<object>> readers, Func<object> condition,
			Func<object> trigger, double dTriggerLevel, bool bBuiltIn = false)
		{
			Handle = nHandle;
			BuiltIn = bBuiltIn;
			_config = config;
			_readers = readers;
			_condition = condition;
			_trigger = trigger;
			_dTriggerLevel = dTriggerLevel;
			config.nPacketHandle = nHandle;
			for (int i = 0; i < config.VariableList.Count; i++)
				config.VariableList[i].nHandle = i + 1;
		}

		public int Handle { get; }

		/// <summary>A packet of the device itself, which cannot be deleted.</summary>
		public bool BuiltIn { get; }

		public string Name => _config.stPacketName;

		public string TaskName => _config.stTaskName;

		bool MicroSeconds => (_config.pfPacketFlags & PacketFlags.MicroSeconds) != 0;

		int Capacity => (int)Math.Max(1u, Math.Min(_config.uiBufferEntries, int.MaxValue));

		/// <summary>A deep copy of the packet as TraceRecord, without disabled variables, samples and status.</summary>
		public static TraceRecord CopyPacket(ITraceMgrPacket packet)
		{
			var rec = (packet as ICloneable)?.Clone() as TraceRecord;
			if (rec == null)
			{
				rec = new TraceRecord
				{
					stPacketName = packet.stPacketName,
					stApplicationName = packet.stApplicationName,
					stTaskName = packet.stTaskName,
					stComment = packet.stComment,
					stCondition = packet.stCondition,
					tmiCondition = CloneInfo(packet.tmiCondition),
					pfPacketFlags = packet.pfPacketFlags,
					uiEveryNCycles = packet.uiEveryNCycles,
					uiBufferEntries = packet.uiBufferEntries,
				};
				if (packet is ITraceMgrPacket3 p3)
				{
					rec.tfTriggerFlags = p3.tfTriggerFlags;
					rec.teTriggerEdge = p3.teTriggerEdge;
					rec.stTriggerVariable = p3.stTriggerVariable;
					rec.stTriggerLevel = p3.stTriggerLevel;
					rec.tmiTrigger = CloneInfo(p3.tmiTrigger);
					rec.uiPostTriggerSamples = p3.uiPostTriggerSamples;
				}
				foreach (ITraceMgrVariable v in packet.Variables)
				{
					if (!(v is ITraceVariable4 v4) || v4.Enabled)
						rec.VariableList.Add(new TraceVariable { stVariableName = v.stVariableName, tmiVariableInfo = CloneInfo(v.tmiVariableInfo) });
				}
			}
			foreach (ITraceVariable tv in rec.VariableList.ToList())
			{
				if (tv is ITraceVariable4 tv4 && !tv4.Enabled)
				{
					rec.VariableList.Remove(tv);
				}
				else if (tv is ITraceMgrVariable3 tv3)
				{
					tv3.ValueBuffer.Clear();
					tv3.TimeStampBuffer.Clear();
				}
			}
			rec.tmsStatus = new TraceMgrStatus();
			return rec;
		}

		static ITraceMgrInfo CloneInfo(ITraceMgrInfo info)
		{
			return info is ICloneable c ? (ITraceMgrInfo)c.Clone() : info;
		}

		/// <summary>Starts a stopped packet and arms its trigger.</summary>
		public void Start(long tNow)
		{
			if (_state == PacketState.Running)
				return;
			if (_startMicros < 0)
				_startMicros = tNow;
			_state = PacketState.Running;
			_cyclesSinceStart = 0;
			Arm();
		}

		public void Stop()
		{
			_state = PacketState.Stopped;
		}

		/// <summary>Re-arms the trigger; with AutoRestart a stopped packet runs again.</summary>
		public void ResetTrigger(long tNow)
		{
			if (_trigger == null)
				return;
			Arm();
			if (_state != PacketState.Running && (_config.tfTriggerFlags & TriggerFlags.AutoRestart) != 0)
			{
				if (_startMicros < 0)
					_startMicros = tNow;
				_state = PacketState.Running;
				_cyclesSinceStart = 0;
			}
		}

		void Arm()
		{
			_triggerState = _trigger != null ? TriggerArmed : TriggerState.Disabled;
			_prevTrigger = null;
			_postSamples = 0;
		}

		/// <summary>
		/// One cycle of the packet's task: every uiEveryNCycles-th cycle the trigger is checked and, if
		/// the condition holds, the variables are sampled. Returns the number of values sampled.
		/// </summary>
		public int OnCycle(long tCycle, DateTime dtCycle)
		{
			if (_state != PacketState.Running)
				return 0;
			long lEvery = Math.Max(1u, _config.uiEveryNCycles);
			if (_cyclesSinceStart++ % lEvery != 0)
				return 0;
			ulong ulMicros = (ulong)Math.Max(0, tCycle - _startMicros);
			ulong ulStamp = MicroSeconds ? ulMicros : ulMicros / 1000;

			bool bJustTriggered = false;
			if (_trigger != null)
			{
				double dValue = Convert.ToDouble(_trigger(), CultureInfo.InvariantCulture);
				if (_triggerState == TriggerArmed && _prevTrigger.HasValue && IsTriggerEdge(_prevTrigger.Value, dValue))
				{
					_triggerState = TriggerState.Triggered;
					_triggerTimeStamp = ulStamp;
					_dtTrigger = dtCycle;
					_history.Add(ulStamp);
					_postSamples = 0;
					bJustTriggered = true;
				}
				_prevTrigger = dValue;
			}

			bool bRecord = _condition == null || Convert.ToDouble(_condition(), CultureInfo.InvariantCulture) != 0;
			if (bRecord)
			{
				_rows.Enqueue(new Row(_nextSeq++, ulStamp, _readers.Select(r => r()).ToArray()));
				while (_rows.Count > Capacity)
					_rows.Dequeue();
			}
			if (_triggerState == TriggerState.Triggered)
			{
				if (bRecord && !bJustTriggered)
					_postSamples++;
				if (_postSamples >= _config.uiPostTriggerSamples)
					_state = PacketState.Stopped;
			}
			return bRecord ? _readers.Count : 0;
		}

		bool IsTriggerEdge(double dPrev, double dValue)
		{
			bool bRising = dPrev < _dTriggerLevel && dValue >= _dTriggerLevel;
			bool bFalling = dPrev > _dTriggerLevel && dValue <= _dTriggerLevel;
			switch (_config.teTriggerEdge)
			{
				case TriggerEdge.tenPositive: return bRising;
				case TriggerEdge.tenNegative: return bFalling;
				default: return bRising || bFalling;
			}
		}

		/// <summary>
		/// A copy of the configuration with all samples held, as ReadPacketConfig returns it; the
		/// device knows its packets by name only, so the record is named after the packet.
		/// </summary>
		public TraceRecord CopyWithSamples()
		{
			var rec = (TraceRecord)_config.Clone();
			rec.stRecordName = rec.stPacketName;
			rec.tmsStatus = new TraceMgrStatus();
			WriteStatus(rec.tmsStatus);
			foreach (Row row in _rows)
			{
				for (int i = 0; i < rec.VariableList.Count; i++)
				{
					var tv = (ITraceMgrVariable3)rec.VariableList[i];
					tv.TimeStampBuffer.Add(row.TimeStamp);
					tv.ValueBuffer.Add(row.Values[i]);
				}
			}
			return rec;
		}

		/// <summary>
		/// Appends to each enabled variable of the packet the samples from ulFromTimeStamp on that were not
		/// handed out to that packet object yet (several editors may read one device packet), and writes
		/// the status. False once the packet has stopped.
		/// </summary>
		public bool Read(ITraceMgrPacket packet, ulong ulFromTimeStamp)
		{
			StrongBox<long> handedOut = _handedOut.GetOrCreateValue(packet);
			var targets = new List<KeyValuePair<ITraceMgrVariable3, int>>();
			var used = new bool[_config.VariableList.Count];
			foreach (ITraceMgrVariable v in Snapshot(packet.Variables))
			{
				if (v is ITraceVariable4 v4 && !v4.Enabled || !(v is ITraceMgrVariable3 v3))
					continue;
				int i = FindVariable(v, used);
				if (i >= 0)
				{
					used[i] = true;
					targets.Add(new KeyValuePair<ITraceMgrVariable3, int>(v3, i));
				}
			}
			foreach (Row row in _rows)
			{
				if (row.Seq <= handedOut.Value || row.TimeStamp < ulFromTimeStamp)
					continue;
				foreach (KeyValuePair<ITraceMgrVariable3, int> t in targets)
				{
					t.Key.TimeStampBuffer.Add(row.TimeStamp);
					t.Key.ValueBuffer.Add(row.Values[t.Value]);
				}
			}
			handedOut.Value = _nextSeq - 1;
			WriteStatus(packet.tmsStatus);
			return _state != PacketState.Stopped;
		}

		/// <summary>The device variable with the same handle and name, else the same name, else the same handle.</summary>
		int FindVariable(ITraceMgrVariable v, bool[] used)
		{
			ITraceVariableList list = _config.VariableList;
			for (int pass = 0; pass < 3; pass++)
			{
				for (int i = 0; i < list.Count; i++)
				{
					if (used[i])
						continue;
					bool bHandle = v.nHandle > 0 && list[i].nHandle == v.nHandle;
					bool bName = list[i].stVariableName == v.stVariableName;
					if (pass == 0 ? bHandle && bName : pass == 1 ? bName : bHandle)
						return i;
				}
			}
			return -1;
		}

		/// <summary>
		/// The variables of the packet; the editor may rebuild the list on the UI thread while a read runs
		/// on a worker, so a failed enumeration is tried again.
		/// </summary>
		static List<ITraceMgrVariable> Snapshot(IEnumerable<ITraceMgrVariable> variables)
		{
			for (int nTry = 0; ; nTry++)
			{
				try
				{
					return variables.ToList();
				}
				catch (InvalidOperationException) when (nTry < 3)
				{
					Thread.Yield();
				}
			}
		}

		void WriteStatus(ITraceMgrStatus status)
		{
			if (status == null)
				return;
			status.psPacketState = _state;
			status.tsTriggerState = _triggerState;
			status.ulTriggerTimeStamp = _triggerTimeStamp;
			status.dtTriggerStartDate = _dtTrigger;
			status.ulTraceStartTimeStamp = _startMicros < 0 ? 0 : MicroSeconds ? (ulong)_startMicros : (ulong)_startMicros / 1000;
			status.alTriggerTimeStampHistory = _history.Count > 0 ? new List<ulong>(_history) : null;
		}

		struct Row
		{
			public Row(long lSeq, ulong ulTimeStamp, object[] values)
			{
				Seq = lSeq;
				TimeStamp = ulTimeStamp;
				Values = values;
			}

			public long Seq { get; }
			public ulong TimeStamp { get; }
			public object[] Values { get; }
		}
	}
}
