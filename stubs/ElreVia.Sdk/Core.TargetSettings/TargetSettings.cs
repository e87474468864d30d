// Stand-in for the host IDE's target settings: not the real one. It holds only the members the Trace
// plug-in calls, and what the host start sets.
using System;
using System.Collections.Generic;
using PELTELOR.ElreVia.DeviceObject;

namespace PELTELOR.ElreVia.Core.TargetSettings
{
	public interface ITargetSettingsManager
	{
		ITargetSettingsCollection Settings { get; }
	}

	public interface ITargetSettingsCollection
	{
		/// <summary>Target settings of the device description, or null when none are known.</summary>
		ITargetSettings GetTargetSettingsById(IDeviceIdentification deviceId);
	}

	/// <summary>The target settings of one device description.</summary>
	public interface ITargetSettings
	{
		/// <summary>Value of a setting in a section, or null when the description does not set it.</summary>
		string GetValue(string stSection, string stName);
	}

	public interface ITargetSettingsProvider
	{
	}

	public class TargetSettingsManager : ITargetSettingsManager
	{
		public TargetSettingsCollection Settings { get; } = new TargetSettingsCollection();

		ITargetSettingsCollection ITargetSettingsManager.Settings => Settings;
	}

	/// <summary>Target settings keyed by device identification (as its Equals compares). Thread-safe.</summary>
	public class TargetSettingsCollection : ITargetSettingsCollection
	{
		private readonly Dictionary<IDeviceIdentification, TargetSettings> _settings = new Dictionary<IDeviceIdentification, TargetSettings>();

		/// <summary>Sets (or replaces) the settings of the device identification.</summary>
		public void Add(IDeviceIdentification deviceId, TargetSettings settings)
		{
			if (deviceId == null)
			{
				throw new ArgumentNullException(nameof(deviceId));
			}
			lock (_settings)
			{
				_settings[deviceId] = settings ?? throw new ArgumentNullException(nameof(settings));
			}
		}

		public ITargetSettings GetTargetSettingsById(IDeviceIdentification deviceId)
		{
			if (deviceId == null)
			{
				return null;
			}
			lock (_settings)
			{
				TargetSettings settings;
				return _settings.TryGetValue(deviceId, out settings) ? settings : null;
			}
		}
	}

	/// <summary>Values by section and name, as the host sets them. Thread-safe.</summary>
	public class TargetSettings : ITargetSettings
	{
		private readonly Dictionary<string, string> _values = new Dictionary<string, string>();

		/// <summary>Null removes the value.</summary>
		public void SetValue(string stSection, string stName, string stValue)
		{
			lock (_values)
			{
				if (stValue == null)
				{
					_values.Remove(Key(stSection, stName));
				}
				else
				{
					_values[Key(stSection, stName)] = stValue;
				}
			}
		}

		public string GetValue(string stSection, string stName)
		{
			lock (_values)
			{
				string stValue;
				return _values.TryGetValue(Key(stSection, stName), out stValue) ? stValue : null;
			}
		}

		private static string Key(string stSection, string stName)
		{
			return stSection + "\n" + stName;
		}
	}
}
