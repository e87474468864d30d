// Stand-in for the host IDE's utility library (weak events): not the real one. It holds only the
// members the Trace plug-in calls.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace PELTELOR.ElreVia.Utilities
{
	/// <summary>
	/// A multicast delegate that holds the targets of its handlers weakly, so a subscription does
	/// not keep the subscriber alive. Handlers whose target was collected are dropped.
	/// </summary>
	public sealed class WeakMulticastDelegate
	{
		private sealed class Entry
		{
			internal WeakReference Target;	// null for a static method
			internal MethodInfo Method;

			internal bool IsAlive
			{
				get { return Target == null || Target.IsAlive; }
			}

			internal bool Matches(Delegate d)
			{
				if (Method != d.Method)
				{
					return false;
				}
				if (Target == null)
				{
					return d.Target == null;
				}
				return ReferenceEquals(Target.Target, d.Target);
			}
		}

		private readonly List<Entry> m_entries = new List<Entry>();

		/// <summary>Adds each handler of d that is not already present; null wmd starts a new one.</summary>
		public static WeakMulticastDelegate CombineUnique(WeakMulticastDelegate wmd, Delegate d)
		{
			if (d == null)
			{
				return wmd;
			}
			if (wmd == null)
			{
				wmd = new WeakMulticastDelegate();
			}
			wmd.Prune();
			foreach (Delegate single in d.GetInvocationList())
			{
				if (!wmd.m_entries.Exists(e => e.Matches(single)))
				{
					wmd.m_entries.Add(new Entry
					{
						Target = single.Target == null ? null : new WeakReference(single.Target),
						Method = single.Method
					});
				}
			}
			return wmd;
		}

		/// <summary>Removes the handlers of d; gives null once no handler is left.</summary>
		public static WeakMulticastDelegate Remove(WeakMulticastDelegate wmd, Delegate d)
		{
			if (wmd == null)
			{
				return null;
			}
			if (d != null)
			{
				foreach (Delegate single in d.GetInvocationList())
				{
					wmd.m_entries.RemoveAll(e => e.Matches(single));
				}
			}
			wmd.Prune();
			return wmd.m_entries.Count == 0 ? null : wmd;
		}

		/// <summary>Calls every live handler in subscription order with the given arguments.</summary>
		public void Invoke(object[] args)
		{
			Prune();
			foreach (Entry e in m_entries.ToArray())
			{
				object target = null;
				if (e.Target != null)
				{
					target = e.Target.Target;
					if (target == null)
					{
						continue;
					}
				}
				try
				{
					e.Method.Invoke(target, args);
				}
				catch (TargetInvocationException ex) when (ex.InnerException != null)
				{
					ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
				}
			}
		}

		private void Prune()
		{
			m_entries.RemoveAll(e => !e.IsAlive);
		}
	}
}
