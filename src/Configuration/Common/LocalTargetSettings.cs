using System;
using PELTELOR.ElreVia.Core.TargetSettings;

namespace PELTELOR.ElreVia.Trace.Configuration.Common
{
	/// <summary>
	/// The target settings of a device description that the trace reads.
	/// </summary>
	internal static class LocalTargetSettings
	{
		/// <summary>The device runs a trace manager of its own (system tasks, parameters).</summary>
		internal static readonly LocalTargetSetting Tracemanager = new LocalTargetSetting("trace", "tracemanager", "false");

		/// <summary>Comma separated names of the system tasks the trace manager offers.</summary>
		internal static readonly LocalTargetSetting SystemTasks = new LocalTargetSetting("trace", "systemtasks", string.Empty);

		/// <summary>Version of the runtime system on the device.</summary>
		internal static readonly LocalTargetSetting RuntimeVersion = new LocalTargetSetting("runtime_identification", "version", "0.0.0.0");
	}

	/// <summary>
	/// One target setting with the value it has when a device description does not set it.
	/// </summary>
	internal sealed class LocalTargetSetting
	{
		internal LocalTargetSetting(string stSection, string stName, string stDefault)
		{
			_stSection = stSection;
			_stName = stName;
			_stDefault = stDefault;
		}

		internal string GetStringValue(ITargetSettings targetSettings)
		{
			return targetSettings?.GetValue(_stSection, _stName) ?? _stDefault;
		}

		internal bool GetBoolValue(ITargetSettings targetSettings)
		{
			return bool.TryParse(GetStringValue(targetSettings), out bool bValue) && bValue;
		}

		private readonly string _stSection;
		private readonly string _stName;
		private readonly string _stDefault;
	}
}
