// Stand-in for the host IDE's projects: not the real one. It holds only the members the Trace
// plug-in calls, and what the host start sets.
using System;
using System.Linq;

namespace PELTELOR.ElreVia.Core.Project
{
	/// <summary>An open project; the object manager creates it and marks it dirty when objects change.</summary>
	public class Project : IProject3
	{
		private volatile bool _bDirty;

		public Project(int nHandle, string stId)
		{
			Handle = nHandle;
			Id = stId;
		}

		public int Handle { get; }

		public string Id { get; }

		public bool Dirty => _bDirty;

		public void SetDirty(bool bDirty)
		{
			_bDirty = bDirty;
		}

		/// <summary>The stand-in keeps projects in memory only: saving leaves the project clean.</summary>
		public void Save()
		{
			_bDirty = false;
		}
	}

	/// <summary>The projects of the object manager; the host start sets the primary one.</summary>
	public class ProjectManager : IProjectManager
	{
		private readonly ObjectManager.ObjectManager _objectManager;

		public ProjectManager(ObjectManager.ObjectManager objectManager)
		{
			_objectManager = objectManager ?? throw new ArgumentNullException(nameof(objectManager));
		}

		public IProject PrimaryProject { get; set; }

		public IProject[] Projects => _objectManager.Projects.Cast<IProject>().ToArray();

		/// <summary>Null when there is no project with the handle.</summary>
		public IProject GetProjectByHandle(int nProjectHandle)
		{
			return _objectManager.GetProject(nProjectHandle);
		}
	}
}
