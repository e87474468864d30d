// Stand-in for the host IDE's engine: not the real one. It holds only the members the Trace
// plug-in calls.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core.Views;

namespace PELTELOR.ElreVia.Core
{
	public interface IEngine
	{
		IResourceManager ResourceManager { get; }

		/// <summary>Shows the busy indicator until the returned callback's Finish is called.</summary>
		IProgressCallback StartLengthyOperation();
	}

	public interface IEngine3 : IEngine
	{
		/// <summary>Null when no OEM customization is installed.</summary>
		IOEMCustomization OEMCustomization { get; }
	}

	public interface IEngine9 : IEngine3
	{
		IProjectManager Projects { get; }

		/// <summary>The main window; null when the engine runs without UI.</summary>
		IFrame Frame { get; }

		IEditorManager EditorManager { get; }

		ICommandLineManager CommandLineManager { get; }

		IMessageService MessageService { get; }

		/// <summary>
		/// Runs the delegate with the arguments on the primary (UI) thread; when bAsync is true it is
		/// queued and the call returns at once (result null), otherwise the delegate's result is returned.
		/// </summary>
		object InvokeInPrimaryThread(Delegate method, object[] args, bool bAsync);
	}

	/// <summary>Loads resources that are embedded in, or compiled into, the assembly of a given type.</summary>
	public interface IResourceManager
	{
		Icon GetIcon(Type type, string stResourceName);

		Cursor GetCursor(Type type, string stResourceName);

		/// <summary>Looks the key up in the string resources whose designer class is the given type.</summary>
		string GetString(Type type, string stKey);
	}

	public interface IOEMCustomization
	{
		bool HasValue(string stSection, string stKey);

		string GetStringValue(string stSection, string stKey);
	}

	public interface ICommandLineManager
	{
		bool HasSwitch(string stSwitch);
	}

	public interface IEditorManager
	{
		/// <summary>All currently open editors.</summary>
		IEditor[] GetEditors();
	}

	/// <summary>Resource lookup by manifest resource name and by string resource key.</summary>
	public class ResourceManager : IResourceManager
	{
		private readonly Dictionary<Type, System.Resources.ResourceManager> _stringResources =
			new Dictionary<Type, System.Resources.ResourceManager>();

		/// <summary>Null when the assembly has no resource of that name.</summary>
		public Icon GetIcon(Type type, string stResourceName)
		{
			using (Stream stream = OpenResource(type, stResourceName))
			{
				return stream == null ? null : new Icon(stream);
			}
		}

		/// <summary>Null when the assembly has no resource of that name.</summary>
		public Cursor GetCursor(Type type, string stResourceName)
		{
			using (Stream stream = OpenResource(type, stResourceName))
			{
				return stream == null ? null : new Cursor(stream);
			}
		}

		public string GetString(Type type, string stKey)
		{
			if (type == null)
			{
				throw new ArgumentNullException(nameof(type));
			}
			System.Resources.ResourceManager resources;
			lock (_stringResources)
			{
				if (!_stringResources.TryGetValue(type, out resources))
				{
					resources = new System.Resources.ResourceManager(type);
					_stringResources.Add(type, resources);
				}
			}
			return resources.GetString(stKey);
		}

		private static Stream OpenResource(Type type, string stResourceName)
		{
			if (type == null)
			{
				throw new ArgumentNullException(nameof(type));
			}
			return type.Assembly.GetManifestResourceStream(stResourceName);
		}
	}

	/// <summary>OEM settings as section/key/value strings.</summary>
	public class OEMCustomization : IOEMCustomization
	{
		private readonly Dictionary<string, string> _values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

		public void SetStringValue(string stSection, string stKey, string stValue)
		{
			_values[Key(stSection, stKey)] = stValue;
		}

		public bool HasValue(string stSection, string stKey)
		{
			return _values.ContainsKey(Key(stSection, stKey));
		}

		/// <summary>Null when the value is not set.</summary>
		public string GetStringValue(string stSection, string stKey)
		{
			string stValue;
			return _values.TryGetValue(Key(stSection, stKey), out stValue) ? stValue : null;
		}

		private static string Key(string stSection, string stKey)
		{
			return stSection + "\n" + stKey;
		}
	}

	/// <summary>
	/// Command line switches: an argument "-name", "--name" or "/name" (case-insensitive) is the
	/// switch "name".
	/// </summary>
	public class CommandLineManager : ICommandLineManager
	{
		private readonly string[] _args;

		/// <summary>Uses the arguments of the running process (without the program path).</summary>
		public CommandLineManager() : this(ProcessArguments())
		{
		}

		public CommandLineManager(string[] args)
		{
			_args = args ?? new string[0];
		}

		private static string[] ProcessArguments()
		{
			string[] args = Environment.GetCommandLineArgs();
			string[] result = new string[Math.Max(0, args.Length - 1)];
			Array.Copy(args, 1, result, 0, result.Length);
			return result;
		}

		public bool HasSwitch(string stSwitch)
		{
			foreach (string stArg in _args)
			{
				if (stArg == null)
				{
					continue;
				}
				string stName = stArg.StartsWith("--") ? stArg.Substring(2)
					: (stArg.StartsWith("-") || stArg.StartsWith("/")) ? stArg.Substring(1)
					: null;
				if (stName != null && string.Equals(stName, stSwitch, StringComparison.OrdinalIgnoreCase))
				{
					return true;
				}
			}
			return false;
		}
	}

	/// <summary>The open editors: the host registers an editor when it opens and unregisters it when it closes.</summary>
	public class EditorManager : IEditorManager
	{
		private readonly List<IEditor> _editors = new List<IEditor>();

		public void Register(IEditor editor)
		{
			if (editor == null)
			{
				throw new ArgumentNullException(nameof(editor));
			}
			lock (_editors)
			{
				if (!_editors.Contains(editor))
				{
					_editors.Add(editor);
				}
			}
		}

		public void Unregister(IEditor editor)
		{
			lock (_editors)
			{
				_editors.Remove(editor);
			}
		}

		public IEditor[] GetEditors()
		{
			lock (_editors)
			{
				return _editors.ToArray();
			}
		}
	}
}
