// Stand-in for the host IDE's option storage: not the real one. It holds only the members the Trace
// plug-in calls; the options are kept in memory.
using System;
using System.Collections.Generic;

namespace PELTELOR.ElreVia.Core.Options
{
	public enum OptionRoot
	{
		/// <summary>Options of the user, kept across projects.</summary>
		User,
		/// <summary>Options of the user for the current project.</summary>
		Project
	}

	/// <summary>A node of the option tree: named values and named sub keys.</summary>
	public interface IOptionKey
	{
		/// <summary>The key's own name (not the path).</summary>
		string Name { get; }

		/// <summary>Null for a root key.</summary>
		IOptionKey ParentKey { get; }

		object this[string stValueName] { get; set; }

		/// <summary>True when the value exists and is of the given type.</summary>
		bool HasValue(string stValueName, Type type);

		bool HasSubKey(string stName);

		/// <summary>The existing sub key; null when there is none.</summary>
		IOptionKey OpenSubKey(string stName);

		/// <summary>The sub key, created first when missing.</summary>
		IOptionKey CreateSubKey(string stName);
	}

	public interface IOptionStorage
	{
		IOptionKey GetRootKey(OptionRoot root);

		/// <summary>Raised after a value was set in any key.</summary>
		event EventHandler<OptionEventArgs> OptionChanged;
	}

	public class OptionEventArgs : EventArgs
	{
		public OptionEventArgs(IOptionKey optionKey, string stValueName)
		{
			OptionKey = optionKey;
			Value = stValueName;
		}

		/// <summary>The key whose value changed.</summary>
		public IOptionKey OptionKey { get; }

		/// <summary>The name of the value that changed.</summary>
		public string Value { get; }
	}

	/// <summary>
	/// Option trees in memory, one per root; a root key is named after its OptionRoot. Thread-safe;
	/// OptionChanged is raised on the thread that set the value.
	/// </summary>
	public class OptionStorage : IOptionStorage
	{
		private readonly object _lock = new object();
		private readonly Dictionary<OptionRoot, OptionKey> _roots = new Dictionary<OptionRoot, OptionKey>();

		public event EventHandler<OptionEventArgs> OptionChanged;

		public IOptionKey GetRootKey(OptionRoot root)
		{
			lock (_lock)
			{
				OptionKey key;
				if (!_roots.TryGetValue(root, out key))
				{
					key = new OptionKey(this, root.ToString(), null);
					_roots.Add(root, key);
				}
				return key;
			}
		}

		private void RaiseOptionChanged(OptionKey key, string stValueName)
		{
			OptionChanged?.Invoke(this, new OptionEventArgs(key, stValueName));
		}

		/// <summary>A key of the option storage. Values are kept as given; setting null removes a value.</summary>
		private sealed class OptionKey : IOptionKey
		{
			private readonly OptionStorage _storage;
			private readonly Dictionary<string, object> _values = new Dictionary<string, object>();
			private readonly Dictionary<string, OptionKey> _subKeys = new Dictionary<string, OptionKey>();

			internal OptionKey(OptionStorage storage, string stName, OptionKey parent)
			{
				_storage = storage;
				Name = stName;
				ParentKey = parent;
			}

			public string Name { get; }

			public IOptionKey ParentKey { get; }

			/// <summary>Null when the value is not set.</summary>
			public object this[string stValueName]
			{
				get
				{
					lock (_storage._lock)
					{
						object value;
						return _values.TryGetValue(Check(stValueName), out value) ? value : null;
					}
				}
				set
				{
					lock (_storage._lock)
					{
						if (value == null)
						{
							_values.Remove(Check(stValueName));
						}
						else
						{
							_values[Check(stValueName)] = value;
						}
					}
					_storage.RaiseOptionChanged(this, stValueName);
				}
			}

			public bool HasValue(string stValueName, Type type)
			{
				if (type == null)
				{
					throw new ArgumentNullException(nameof(type));
				}
				lock (_storage._lock)
				{
					object value;
					return _values.TryGetValue(Check(stValueName), out value) && type.IsInstanceOfType(value);
				}
			}

			public bool HasSubKey(string stName)
			{
				lock (_storage._lock)
				{
					return _subKeys.ContainsKey(Check(stName));
				}
			}

			public IOptionKey OpenSubKey(string stName)
			{
				lock (_storage._lock)
				{
					OptionKey key;
					return _subKeys.TryGetValue(Check(stName), out key) ? key : null;
				}
			}

			public IOptionKey CreateSubKey(string stName)
			{
				lock (_storage._lock)
				{
					OptionKey key;
					if (!_subKeys.TryGetValue(Check(stName), out key))
					{
						key = new OptionKey(_storage, stName, this);
						_subKeys.Add(stName, key);
					}
					return key;
				}
			}

			private static string Check(string stName)
			{
				if (stName == null)
				{
					throw new ArgumentNullException(nameof(stName));
				}
				return stName;
			}
		}
	}
}
