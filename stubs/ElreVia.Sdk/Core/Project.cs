// Stand-in for the host IDE's project contracts: not the real one. It holds only the members the Trace
// plug-in calls.

namespace PELTELOR.ElreVia.Core
{
	public interface IProject
	{
		int Handle { get; }

		/// <summary>Identifies the project; for a library project it is its library path.</summary>
		string Id { get; }

		bool Dirty { get; }

		void Save();
	}

	public interface IProject3 : IProject
	{
		void SetDirty(bool bDirty);
	}

	/// <summary>The engine's collection of open projects.</summary>
	public interface IProjectManager
	{
		/// <summary>Null when no project is open.</summary>
		IProject PrimaryProject { get; }

		IProject[] Projects { get; }

		IProject GetProjectByHandle(int nProjectHandle);
	}
}
