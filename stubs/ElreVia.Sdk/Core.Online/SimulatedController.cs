// Stand-in for the host IDE's controller connection: not the real one. A simulated controller that runs the
// application's tasks and keeps the trace packets, so that the Trace plug-in's online functions have a device.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Threading;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.TaskConfig;
using PELTELOR.ElreVia.TraceObject;
using AppObject = PELTELOR.ElreVia.ApplicationObject.ApplicationObject;
using DeviceObj = PELTELOR.ElreVia.DeviceObject.DeviceObject;
using VariableDeclaration = PELTELOR.ElreVia.ApplicationObject.VariableDeclaration;

namespace PELTELOR.ElreVia.Core.Online
{
	/// <summary>
	/// A controller running the application against real time: a background timer runs every cycle of the
	/// tasks that is due. Each cycle of the main task ("MainTask", else the first cyclic task) changes the
	/// global variables and the device parameters; running trace packets sample their variables in the
	/// cycles of their task. The controller also offers the device packet "CpuCoreLoad". Thread-safe.
	/// </summary>
	public sealed class SimulatedController : IDisposable
	{
		/// <summary>Name of the device packet with the load of the cores.</summary>
		public const string CoreLoadPacketName = "CpuCoreLoad";

		/// <summary>Task name of the core load packet: the controller measures the load every 100 ms.</summary>
		public const string CoreLoadTaskName = "CoreLoadMonitor";

		const string MainTaskName = "MainTask";
		const long CoreLoadPeriodMicros = 100000;
		const int TimerPeriodMillis = 10;
		/// <summary>Cycles more than this late (e.g. after a debugger break) are skipped, not caught up.</summary>
		const long MaxLateMicros = 1000000;
		const int CoreCount = 2;

		readonly object _lock = new object();
		readonly AppObject _application;
		readonly DeviceObj _device;
		readonly List<TaskRun> _tasks;
		readonly List<DevicePacket> _packets = new List<DevicePacket>();
		readonly Stopwatch _clock = Stopwatch.StartNew();
		readonly DateTime _dtStartUtc = DateTime.UtcNow;
		readonly Random _random = new Random(4711);
		readonly double[] _coreBusyMicros = new double[CoreCount];
		readonly float[] _coreLoad = new float[CoreCount + 1];
		readonly Timer _timer;
		long _nextLoadDue = CoreLoadPeriodMicros;
		long _mainCycles;
		double _temperature = 40.0;
		int _nextHandle = 1;
		bool _disposed;

		public SimulatedController(AppObject application, IEnumerable<TaskObject> tasks, DeviceObj device)
		{
			_application = application ?? throw new ArgumentNullException(nameof(application));
			_device = device;
			_tasks = (tasks ?? Enumerable.Empty<TaskObject>()).Select((t, i) => new TaskRun(t, i % CoreCount)).ToList();
			Properties = new HashSet<string>(StringComparer.OrdinalIgnoreCase) { TargetProperties.MonitorService2 };
			_packets.Add(CreateCoreLoadPacket());
			_timer = new Timer(OnTimer, null, TimerPeriodMillis, TimerPeriodMillis);
		}

		/// <summary>The target properties of the device (see TargetProperties); MonitorService2 by default.</summary>
		public ISet<string> Properties { get; }

		public void Dispose()
		{
			lock (_lock)
			{
				_disposed = true;
			}
			_timer.Dispose();
		}

		#region Cycles

		long NowMicros => _clock.Elapsed.Ticks / 10;

		DateTime DateOf(long tMicros) => _dtStartUtc.AddTicks(tMicros * 10);

		void OnTimer(object state)
		{
			lock (_lock)
			{
				if (!_disposed)
					RunDueCycles(NowMicros);
			}
		}

		/// <summary>Runs, in time order, every task cycle and load measurement due up to tNow.</summary>
		void RunDueCycles(long tNow)
		{
			TaskRun main = _tasks.FirstOrDefault(t => string.Equals(t.Task.Name, MainTaskName, StringComparison.OrdinalIgnoreCase) && t.IntervalMicros > 0)
				?? _tasks.FirstOrDefault(t => t.IntervalMicros > 0);
			while (true)
			{
				TaskRun next = null;
				long tDue = _nextLoadDue;
				foreach (TaskRun run in _tasks)
				{
					long lInterval = run.IntervalMicros;
					if (lInterval <= 0)
						continue;
					if (run.NextDue < 0)
						run.NextDue = tNow;
					if (run.NextDue < tDue)
					{
						tDue = run.NextDue;
						next = run;
					}
				}
				if (tDue > tNow)
					return;
				long lPeriod = next?.IntervalMicros ?? CoreLoadPeriodMicros;
				if (tNow - tDue > MaxLateMicros)
				{
					tDue += (tNow - tDue) / lPeriod * lPeriod;
					if (next == null)
						_nextLoadDue = tDue;
					else
						next.NextDue = tDue;
					continue;
				}
				if (next == null)
				{
					RunCoreLoadMeasurement(tDue);
					_nextLoadDue = tDue + CoreLoadPeriodMicros;
				}
				else
				{
					RunCycle(next, next == main, tDue);
					next.NextDue = tDue + lPeriod;
				}
			}
		}

		void RunCycle(TaskRun run, bool bMain, long tCycle)
		{
			run.Cycles++;
			// Simulated execution time of the cycle: the task's own work, the application's work in the
			// main task and the sampling of the traced variables.
			double dExecMicros = 150;
			if (bMain)
			{
				_mainCycles = run.Cycles;
				_temperature += (_random.NextDouble() - 0.5) * 0.2 + (40.0 - _temperature) * 0.001;
				dExecMicros += 40 * _application.GlobalVariables.Count;
			}
			string stTask = run.Task.Name;
			foreach (DevicePacket packet in _packets)
			{
				if (string.Equals(packet.TaskName, stTask, StringComparison.OrdinalIgnoreCase))
					dExecMicros += 25 * packet.OnCycle(tCycle, DateOf(tCycle));
			}
			_coreBusyMicros[run.Core] += dExecMicros * (0.8 + 0.4 * _random.NextDouble());
		}

		void RunCoreLoadMeasurement(long tNow)
		{
			double dSum = 0;
			for (int i = 0; i < CoreCount; i++)
			{
				double dVarying = 2.0 + 1.5 * Math.Sin(tNow / 7e6 + i) + _random.NextDouble();
				double dLoad = _coreBusyMicros[i] * 100.0 / CoreLoadPeriodMicros + dVarying;
				_coreLoad[i] = (float)Math.Max(0.0, Math.Min(100.0, dLoad));
				_coreBusyMicros[i] = 0;
				dSum += _coreLoad[i];
			}
			_coreLoad[CoreCount] = (float)(dSum / CoreCount);
			foreach (DevicePacket packet in _packets)
			{
				if (packet.TaskName == CoreLoadTaskName)
					packet.OnCycle(tNow, DateOf(tNow));
			}
		}

		sealed class TaskRun
		{
			public TaskRun(TaskObject task, int nCore)
			{
				Task = task;
				Core = nCore;
			}

			public TaskObject Task { get; }
			public int Core { get; }
			public long NextDue { get; set; } = -1;
			public long Cycles { get; set; }

			/// <summary>0 for a task without interval, which does not run cyclically.</summary>
			public long IntervalMicros => Task.Interval.HasValue ? Math.Max(50L, Task.Interval.Value.Ticks / 10) : 0;
		}

		#endregion

		#region Values

		/// <summary>The value of a global variable after the current cycle of the main task.</summary>
		object GlobalValue(VariableDeclaration decl)
		{
			return ValueOfType(decl.Type, _mainCycles);
		}

		/// <summary>
		/// BOOL toggles every 50 cycles, integers count the cycles and wrap, REAL is 10*sin(cycle/20), an
		/// enumeration steps through its constants every 100 cycles.
		/// </summary>
		object ValueOfType(string stType, long n)
		{
			switch (stType.ToUpperInvariant())
			{
				case "BOOL": return (n / 50) % 2 == 1;
				case "SINT": return unchecked((sbyte)n);
				case "USINT": case "BYTE": return unchecked((byte)n);
				case "INT": return unchecked((short)n);
				case "UINT": case "WORD": return unchecked((ushort)n);
				case "DINT": return unchecked((int)n);
				case "UDINT": case "DWORD": case "TIME": case "TOD": case "TIME_OF_DAY": case "DATE": case "DT": case "DATE_AND_TIME": return unchecked((uint)n);
				case "LINT": return n;
				case "ULINT": case "LWORD": case "LTIME": return unchecked((ulong)n);
				case "REAL": return (float)(10.0 * Math.Sin(n / 20.0));
				case "LREAL": return 10.0 * Math.Sin(n / 20.0);
			}
			var e = _application.Enums.FirstOrDefault(en => string.Equals(en.Name, stType, StringComparison.OrdinalIgnoreCase));
			if (e != null && e.Constants.Count > 0)
				return unchecked((short)e.Constants[(int)((n / 100) % e.Constants.Count)].Value);
			return null;
		}

		object ParameterValue(IParameter parameter)
		{
			switch (parameter.Identifier.ToUpperInvariant())
			{
				case "CYCLECOUNTER": return unchecked((uint)_mainCycles);
				case "TEMPERATURE": return (float)_temperature;
			}
			return ValueOfType(parameter.GetTypeString(), _mainCycles);
		}

		/// <summary>A reader of the value the info addresses, or null with stError set.</summary>
		Func<object> CreateReader(ITraceMgrInfo info, out string stError)
		{
			stError = null;
			if (info == null)
			{
				stError = "The value has no address.";
				return null;
			}
			if ((info.afAddressFlags & (AddressFlags.TraceParam | AddressFlags.TraceSystemRecord)) != 0)
				return CreateParameterReader(info, out stError);

			ushort usArea;
			uint uiOffset;
			int nBit;
			IList<byte> code = null;
			if ((info.afAddressFlags & AddressFlags.CmpMonitoring2Read) != 0)
				code = (info as ITraceMgrInfo3)?.Monitoring2ByteCode;
			else if ((info.afAddressFlags & AddressFlags.MonitoringService) != 0)
				code = (info as ITraceMgrInfo2)?.MonitoringService;
			if (code != null)
			{
				if (!MonitoringCode.Decode(code, out usArea, out uiOffset, out uint uiSize, out nBit))
				{
					stError = "The monitoring code of the value is not readable by the simulated controller.";
					return null;
				}
			}
			else if ((info.afAddressFlags & AddressFlags.Address) != 0
				&& (info.afAddressFlags & (AddressFlags.Deref | AddressFlags.TraceFunction)) == 0)
			{
				usArea = info.usArea;
				uiOffset = info.uiOffset;
				nBit = info.nBitOffset;
			}
			else
			{
				stError = string.Format(CultureInfo.InvariantCulture, "The simulated controller cannot read values addressed with {0}.", info.afAddressFlags);
				return null;
			}
			VariableDeclaration decl = usArea == AppObject.GLOBAL_AREA ? _application.FindVariableAt(uiOffset) : null;
			if (decl == null || ValueOfType(decl.Type, 0) == null)
			{
				stError = string.Format(CultureInfo.InvariantCulture, "The simulated controller has no variable at area {0}, offset {1}.", usArea, uiOffset);
				return null;
			}
			if (nBit >= 0)
				return () => ((Convert.ToInt64(GlobalValue(decl), CultureInfo.InvariantCulture) >> nBit) & 1) != 0;
			return () => GlobalValue(decl);
		}

		Func<object> CreateParameterReader(ITraceMgrInfo info, out string stError)
		{
			stError = null;
			IParameter parameter = _device?.DeviceParameterSet?.GetParameter(info.uiParameterId);
			if (parameter == null)
			{
				stError = string.Format(CultureInfo.InvariantCulture, "The device has no parameter {0}.", info.uiParameterId);
				return null;
			}
			int nBitPos = (int)info.uiOffset * 8 + Math.Max(0, info.nBitOffset);
			if (nBitPos == 0 && info.nBitOffset < 0)
				return () => ParameterValue(parameter);
			// A member of the parameter: its bits are taken from the integer value of the parameter.
			int nBits = info.nBitOffset >= 0 ? 1 : (int)Math.Min(64, info.uiSize * 8);
			return () =>
			{
				ulong ul = unchecked((ulong)Convert.ToInt64(ParameterValue(parameter), CultureInfo.InvariantCulture)) >> nBitPos;
				if (nBits == 1)
					return (ul & 1) != 0;
				return nBits < 64 ? ul & ((1UL << nBits) - 1) : ul;
			};
		}

		/// <summary>Monitoring code for the address, or null with stError set if the controller cannot read it.</summary>
		internal byte[] CreateMonitoringCode(IAddressInfo addressInfo, out string stError)
		{
			var aa = addressInfo as IAbsoluteAddressInfo;
			int nBit = aa?.BitOffset ?? 0xff;
			if (aa == null && addressInfo is IBitAddressInfo bit && bit.Base is IAbsoluteAddressInfo aaBase)
			{
				aa = aaBase;
				nBit = bit.BitOffset;
			}
			if (aa == null)
			{
				stError = "The simulated controller monitors plain addresses only.";
				return null;
			}
			lock (_lock)
			{
				if (aa.Area != AppObject.GLOBAL_AREA || _application.FindVariableAt((uint)aa.Offset) == null)
				{
					stError = string.Format(CultureInfo.InvariantCulture, "The simulated controller has no variable at area {0}, offset {1}.", aa.Area, aa.Offset);
					return null;
				}
			}
			stError = string.Empty;
			return MonitoringCode.Encode((ushort)aa.Area, (uint)aa.Offset, (uint)aa.Size, nBit == 0xff ? -1 : nBit);
		}

		/// <summary>
		/// A trigger level as number: a number, TRUE/FALSE, a based or typed literal (16#FF, INT#5) or an
		/// enumeration constant (E_State.Running or Running).
		/// </summary>
		bool TryParseLevel(string stLevel, out double dLevel)
		{
			dLevel = 0;
			string st = (stLevel ?? string.Empty).Trim();
			if (st.Length == 0)
				return false;
			if (string.Equals(st, "TRUE", StringComparison.OrdinalIgnoreCase) || string.Equals(st, "FALSE", StringComparison.OrdinalIgnoreCase))
			{
				dLevel = string.Equals(st, "TRUE", StringComparison.OrdinalIgnoreCase) ? 1 : 0;
				return true;
			}
			if (double.TryParse(st.Replace("_", string.Empty), NumberStyles.Float, CultureInfo.InvariantCulture, out dLevel))
				return true;
			int iHash = st.IndexOf('#');
			if (iHash > 0)
			{
				string stPrefix = st.Substring(0, iHash), stRest = st.Substring(iHash + 1);
				if (stPrefix == "2" || stPrefix == "8" || stPrefix == "16")
				{
					try
					{
						dLevel = Convert.ToInt64(stRest.Replace("_", string.Empty), int.Parse(stPrefix, CultureInfo.InvariantCulture));
						return true;
					}
					catch (Exception ex) when (ex is FormatException || ex is OverflowException || ex is ArgumentException)
					{
						return false;
					}
				}
				return TryParseEnumConstant(stPrefix, stRest, out dLevel) || TryParseLevel(stRest, out dLevel);
			}
			int iDot = st.LastIndexOf('.');
			return iDot > 0 ? TryParseEnumConstant(st.Substring(0, iDot), st.Substring(iDot + 1), out dLevel) : TryParseEnumConstant(null, st, out dLevel);
		}

		bool TryParseEnumConstant(string stEnum, string stConstant, out double dValue)
		{
			dValue = 0;
			foreach (var e in _application.Enums)
			{
				if (stEnum != null && !string.Equals(e.Name, stEnum, StringComparison.OrdinalIgnoreCase))
					continue;
				foreach (KeyValuePair<string, long> c in e.Constants)
				{
					if (string.Equals(c.Key, stConstant, StringComparison.OrdinalIgnoreCase))
					{
						dValue = c.Value;
						return true;
					}
				}
			}
			return false;
		}

		#endregion

		#region Packets

		DevicePacket FindPacket(int nHandle)
		{
			DevicePacket packet = _packets.FirstOrDefault(p => p.Handle == nHandle);
			if (packet == null)
				throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture, "The device has no trace packet with handle {0}.", nHandle));
			return packet;
		}

		internal List<string> ReadPacketList()
		{
			lock (_lock)
			{
				return _packets.Select(p => p.Name).ToList();
			}
		}

		internal ITraceMgrPacket ReadPacketConfig(string stPacketName)
		{
			lock (_lock)
			{
				DevicePacket packet = _packets.FirstOrDefault(p => p.Name == stPacketName);
				if (packet == null)
					throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture, "The device has no trace packet named {0}.", stPacketName));
				return packet.CopyWithSamples();
			}
		}

		/// <summary>
		/// Keeps a copy of the packet's enabled variables; the packet gets the new packet handle, the
		/// variables their handles, and the status Stopped with the trigger Disabled.
		/// </summary>
		internal void CreatePacket(ITraceMgrPacket packet)
		{
			if (packet == null)
				throw new ArgumentNullException(nameof(packet));
			lock (_lock)
			{
				if (_packets.Any(p => p.Name == packet.stPacketName))
					throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture, "The device already has a trace packet named {0}.", packet.stPacketName));
				if (!_tasks.Any(t => string.Equals(t.Task.Name, packet.stTaskName, StringComparison.OrdinalIgnoreCase))
					&& packet.stTaskName != CoreLoadTaskName)
					throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture, "The application has no task named {0}.", packet.stTaskName));

				TraceRecord config = DevicePacket.CopyPacket(packet);
				var readers = new List<Func<object>>();
				string stError;
				foreach (ITraceVariable tv in config.VariableList)
				{
					Func<object> reader = CreateReader(tv.tmiVariableInfo, out stError);
					if (reader == null)
						throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture, "Variable {0}: {1}", tv.stVariableName, stError));
					readers.Add(reader);
				}
				Func<object> condition = null;
				if (!string.IsNullOrWhiteSpace(config.stCondition))
				{
					condition = CreateReader(config.tmiCondition, out stError);
					if (condition == null)
						throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture, "Condition {0}: {1}", config.stCondition, stError));
				}
				Func<object> trigger = null;
				double dLevel = 0.5;
				if ((config.tfTriggerFlags & TriggerFlags.Enabled) != 0)
				{
					trigger = CreateReader(config.tmiTrigger, out stError);
					if (trigger == null)
						throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture, "Trigger {0}: {1}", config.stTriggerVariable, stError));
					// A BOOL trigger fires on its edge; any other trigger on crossing its level.
					if (!(trigger() is bool) && !TryParseLevel(config.stTriggerLevel, out dLevel))
						throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture, "The trigger level {0} is not a value.", config.stTriggerLevel));
				}

				int nHandle = _nextHandle++;
				_packets.Add(new DevicePacket(nHandle, config, readers, condition, trigger, dLevel));
				packet.nPacketHandle = nHandle;
				AssignVariableHandles(packet, config);
				packet.tmsStatus.psPacketState = PacketState.Stopped;
				packet.tmsStatus.tsTriggerState = TriggerState.Disabled;
			}
		}

		/// <summary>Writes the handles of the device's variables into the enabled variables of the packet.</summary>
		static void AssignVariableHandles(ITraceMgrPacket packet, TraceRecord config)
		{
			int i = 0;
			foreach (ITraceMgrVariable v in packet.Variables)
			{
				if (v is ITraceVariable4 v4 && !v4.Enabled)
					continue;
				if (i < config.VariableList.Count)
					v.nHandle = config.VariableList[i++].nHandle;
			}
		}

		internal void DeletePacket(string stPacketName)
		{
			lock (_lock)
			{
				DevicePacket packet = _packets.FirstOrDefault(p => p.Name == stPacketName);
				if (packet == null)
					throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture, "The device has no trace packet named {0}.", stPacketName));
				if (packet.BuiltIn)
					throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture, "The trace packet {0} belongs to the device and cannot be deleted.", stPacketName));
				_packets.Remove(packet);
			}
		}

		internal void StartPacket(int nPacketHandle)
		{
			lock (_lock)
			{
				FindPacket(nPacketHandle).Start(NowMicros);
			}
		}

		internal void StopPacket(int nPacketHandle)
		{
			lock (_lock)
			{
				FindPacket(nPacketHandle).Stop();
			}
		}

		internal void ResetTrigger(int nPacketHandle)
		{
			lock (_lock)
			{
				FindPacket(nPacketHandle).ResetTrigger(NowMicros);
			}
		}

		internal bool ReadPacket(ITraceMgrPacket packet, ulong ulFromTimeStamp)
		{
			if (packet == null)
				throw new ArgumentNullException(nameof(packet));
			lock (_lock)
			{
				return FindPacket(packet.nPacketHandle).Read(packet, ulFromTimeStamp);
			}
		}

		/// <summary>
		/// The device packet with the load of each core and their average, sampled every 100 ms; its
		/// time axis follows the newest sample.
		/// </summary>
		DevicePacket CreateCoreLoadPacket()
		{
			var record = new TraceRecord
			{
				stPacketName = CoreLoadPacketName,
				stRecordName = CoreLoadPacketName,
				stTaskName = CoreLoadTaskName,
				pfPacketFlags = PacketFlags.Milliseconds,
				uiEveryNCycles = 1,
				uiBufferEntries = DeviceTraceObjectFactory.CoreLoadBufferEntries,
			};
			record.TimeAxis.Mode = EAxisScaleMode.EndToEnd;
			string[] astNames = { "CpuLoad.Core-1", "CpuLoad.Core-2", "CpuLoad-Average" };
			int[] anColors = { System.Drawing.Color.Blue.ToArgb(), System.Drawing.Color.Green.ToArgb(), System.Drawing.Color.Red.ToArgb() };
			var readers = new List<Func<object>>();
			for (int i = 0; i < astNames.Length; i++)
			{
				int iLoad = i < CoreCount ? i : CoreCount;
				var tv = new TraceVariable
				{
					stVariableName = astNames[i],
					nGraphColor = anColors[i],
					tmiVariableInfo = new TraceMgrInfo
					{
						tcTypeClass = TypeClass.Real,
						TypeClassOrg = TypeClass.Real,
						uiSize = 4,
						afAddressFlags = AddressFlags.TraceSystemRecord,
					},
				};
				record.VariableList.Add(tv);
				ITraceDiagram diagram = record.Diagrams.CreateDiagram();
				diagram.Name = astNames[i];
				diagram.Variables.Add(diagram.Variables.CreateVar(tv));
				record.Diagrams.Add(diagram);
				readers.Add(() => _coreLoad[iLoad]);
			}
			return new DevicePacket(_nextHandle++, record, readers, null, null, 0, true);
		}

		#endregion
	}

	/// <summary>The simple monitoring code of the simulated controller: it names area, offset, size and bit of a value.</summary>
	static class MonitoringCode
	{
		const byte Marker0 = 0x53, Marker1 = 0x43, KindRead = 1;
		const int Length = 14;

		public static byte[] Encode(ushort usArea, uint uiOffset, uint uiSize, int nBit)
		{
			var code = new byte[Length];
			code[0] = Marker0;
			code[1] = Marker1;
			code[2] = KindRead;
			BitConverter.GetBytes(usArea).CopyTo(code, 3);
			BitConverter.GetBytes(uiOffset).CopyTo(code, 5);
			BitConverter.GetBytes(uiSize).CopyTo(code, 9);
			code[13] = nBit < 0 ? (byte)0xff : (byte)nBit;
			return code;
		}

		public static bool Decode(IList<byte> code, out ushort usArea, out uint uiOffset, out uint uiSize, out int nBit)
		{
			usArea = 0;
			uiOffset = uiSize = 0;
			nBit = -1;
			if (code == null || code.Count != Length || code[0] != Marker0 || code[1] != Marker1 || code[2] != KindRead)
				return false;
			byte[] b = code.ToArray();
			usArea = BitConverter.ToUInt16(b, 3);
			uiOffset = BitConverter.ToUInt32(b, 5);
			uiSize = BitConverter.ToUInt32(b, 9);
			nBit = b[13] == 0xff ? -1 : b[13];
			return true;
		}
	}
}
