// Stand-in for the host IDE's library manager: not the real one. It holds only the members the Trace
// plug-in calls.
using System;
using System.Collections.Generic;
using System.Linq;
using PELTELOR.ElreVia.ApplicationObject;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.LibManObject
{
	public interface ILibraryLoader6
	{
		/// <summary>
		/// Makes sure the library placeholder is referenced by the application, resolving it to the
		/// default library (e.g. "TraceManager, * (System)"); returns false when it cannot be loaded.
		/// </summary>
		bool LoadPlaceholderLibrary(string stPlaceholderName, string stDefaultLibrary, int nProjectHandle,
			Guid applicationGuid, Guid libraryManagerGuid, bool bSystemLibrary);
	}

	/// <summary>A library placeholder referenced by an application.</summary>
	public class LoadedLibrary
	{
		public LoadedLibrary(int nProjectHandle, Guid applicationGuid, string stPlaceholderName, string stLibrary, bool bSystemLibrary)
		{
			ProjectHandle = nProjectHandle;
			ApplicationGuid = applicationGuid;
			PlaceholderName = stPlaceholderName;
			Library = stLibrary;
			SystemLibrary = bSystemLibrary;
		}

		public int ProjectHandle { get; }

		public Guid ApplicationGuid { get; }

		public string PlaceholderName { get; }

		public string Library { get; }

		public bool SystemLibrary { get; }
	}

	/// <summary>Records the placeholders referenced per application of the object manager's projects. Thread-safe.</summary>
	public class LibraryLoader : ILibraryLoader6
	{
		private readonly IObjectManager _objectManager;
		private readonly List<LoadedLibrary> _libraries = new List<LoadedLibrary>();

		public LibraryLoader(IObjectManager objectManager)
		{
			_objectManager = objectManager ?? throw new ArgumentNullException(nameof(objectManager));
		}

		/// <summary>The placeholders referenced by the application.</summary>
		public LoadedLibrary[] GetLibraries(int nProjectHandle, Guid applicationGuid)
		{
			lock (_libraries)
			{
				return _libraries.Where(l => l.ProjectHandle == nProjectHandle && l.ApplicationGuid == applicationGuid).ToArray();
			}
		}

		/// <summary>
		/// False when the placeholder name is empty or the guid is no application of the project;
		/// a placeholder already referenced stays as it is.
		/// </summary>
		public bool LoadPlaceholderLibrary(string stPlaceholderName, string stDefaultLibrary, int nProjectHandle,
			Guid applicationGuid, Guid libraryManagerGuid, bool bSystemLibrary)
		{
			if (string.IsNullOrEmpty(stPlaceholderName) || !_objectManager.ExistsObject(nProjectHandle, applicationGuid)
				|| !(_objectManager.GetObjectToRead(nProjectHandle, applicationGuid).Object is IApplicationObject))
			{
				return false;
			}
			lock (_libraries)
			{
				if (!_libraries.Any(l => l.ProjectHandle == nProjectHandle && l.ApplicationGuid == applicationGuid
					&& string.Equals(l.PlaceholderName, stPlaceholderName, StringComparison.OrdinalIgnoreCase)))
				{
					_libraries.Add(new LoadedLibrary(nProjectHandle, applicationGuid, stPlaceholderName, stDefaultLibrary, bSystemLibrary));
				}
			}
			return true;
		}
	}
}
