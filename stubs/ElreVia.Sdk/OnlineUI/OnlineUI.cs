// Stand-in for the host IDE's online UI services: not the real one. It holds only the members the Trace
// plug-in calls.
using System.Threading;

namespace PELTELOR.ElreVia.OnlineUI
{
	public interface IOnlineUIServices5
	{
		/// <summary>Lets the project be modified while logged in.</summary>
		void BeginAllowOnlineModification();

		/// <summary>Ends one BeginAllowOnlineModification.</summary>
		void EndAllowOnlineModification();
	}

	/// <summary>Counts the open Begin/EndAllowOnlineModification brackets.</summary>
	public class OnlineUIServices : IOnlineUIServices5
	{
		private int _nAllowOnlineModification;

		/// <summary>The number of BeginAllowOnlineModification calls not yet ended.</summary>
		public int AllowOnlineModificationCount => Volatile.Read(ref _nAllowOnlineModification);

		public void BeginAllowOnlineModification()
		{
			Interlocked.Increment(ref _nAllowOnlineModification);
		}

		/// <summary>Ends one BeginAllowOnlineModification; without an open one it does nothing.</summary>
		public void EndAllowOnlineModification()
		{
			int nCount;
			do
			{
				nCount = Volatile.Read(ref _nAllowOnlineModification);
				if (nCount == 0)
				{
					return;
				}
			}
			while (Interlocked.CompareExchange(ref _nAllowOnlineModification, nCount - 1, nCount) != nCount);
		}
	}
}
