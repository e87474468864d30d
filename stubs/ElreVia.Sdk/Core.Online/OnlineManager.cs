// Stand-in for the host IDE's online manager and online devices: not the real ones. They hold only the members
// the Trace plug-in calls, plus what the host start and its Online menu need.
using System;
using System.Collections.Generic;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.Core.Online
{
	/// <summary>The online devices of the devices the host start added.</summary>
	public class OnlineManager : IOnlineManager2
	{
		readonly object _lock = new object();
		readonly Dictionary<Guid, OnlineDevice> _devices = new Dictionary<Guid, OnlineDevice>();

		/// <summary>Connects the device object to its controller; the online device starts logged out.</summary>
		public OnlineDevice AddDevice(Guid gdDevice, SimulatedController controller)
		{
			var device = new OnlineDevice(gdDevice, controller);
			lock (_lock)
			{
				_devices[gdDevice] = device;
			}
			return device;
		}

		/// <exception cref="InvalidObjectGuidException">The device was not added.</exception>
		public IOnlineDevice GetOnlineDevice(Guid gdDevice)
		{
			lock (_lock)
			{
				OnlineDevice device;
				if (!_devices.TryGetValue(gdDevice, out device))
					throw new InvalidObjectGuidException(gdDevice);
				return device;
			}
		}
	}

	/// <summary>
	/// The connection to one simulated controller. It is connected while the user is logged in or any
	/// owner holds a shared connection.
	/// </summary>
	public class OnlineDevice : IOnlineDevice15
	{
		readonly object _lock = new object();
		readonly Dictionary<object, int> _sharedOwners = new Dictionary<object, int>();
		bool _bLoggedIn;

		public OnlineDevice(Guid gdDevice, SimulatedController controller)
		{
			DeviceGuid = gdDevice;
			Controller = controller ?? throw new ArgumentNullException(nameof(controller));
		}

		public Guid DeviceGuid { get; }

		public SimulatedController Controller { get; }

		/// <summary>Raised after IsLoggedIn or IsConnected changed.</summary>
		public event EventHandler LoginStateChanged;

		public bool IsLoggedIn
		{
			get { lock (_lock) return _bLoggedIn; }
		}

		public bool IsConnected
		{
			get { lock (_lock) return _bLoggedIn || _sharedOwners.Count > 0; }
		}

		public void Login()
		{
			ChangeState(() => _bLoggedIn = true);
		}

		public void Logout()
		{
			ChangeState(() => _bLoggedIn = false);
		}

		/// <summary>Counts the connections of each owner; a shared connection connects the device.</summary>
		public void SharedConnect(object owner)
		{
			if (owner == null)
				throw new ArgumentNullException(nameof(owner));
			ChangeState(() =>
			{
				int n;
				_sharedOwners.TryGetValue(owner, out n);
				_sharedOwners[owner] = n + 1;
			});
		}

		public void SharedDisconnect(object owner)
		{
			if (owner == null)
				throw new ArgumentNullException(nameof(owner));
			ChangeState(() =>
			{
				int n;
				if (!_sharedOwners.TryGetValue(owner, out n))
					return;
				if (n > 1)
					_sharedOwners[owner] = n - 1;
				else
					_sharedOwners.Remove(owner);
			});
		}

		void ChangeState(Action change)
		{
			bool bChanged;
			lock (_lock)
			{
				bool bLoggedIn = _bLoggedIn, bConnected = _bLoggedIn || _sharedOwners.Count > 0;
				change();
				bChanged = bLoggedIn != _bLoggedIn || bConnected != (_bLoggedIn || _sharedOwners.Count > 0);
			}
			if (bChanged)
				LoginStateChanged?.Invoke(this, EventArgs.Empty);
		}

		public bool HasProperty(string stProperty)
		{
			return stProperty != null && Controller.Properties.Contains(stProperty);
		}

		public byte[] CreateReadMonitoringService2(IAddressInfo addressInfo, int nFlags, out string stErrorMsg)
		{
			return Controller.CreateMonitoringCode(addressInfo, out stErrorMsg) ?? new byte[0];
		}

		public IList<byte> CreateMonitoring2ReadByteCode2(IAddressInfo addressInfo, out uint uiByteCodeSize, out string stErrorMsg)
		{
			byte[] code = Controller.CreateMonitoringCode(addressInfo, out stErrorMsg) ?? new byte[0];
			uiByteCodeSize = (uint)code.Length;
			return new List<byte>(code);
		}
	}
}
