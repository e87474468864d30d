// Stand-in for the host IDE's utility library: not the real one. It holds only the members the Trace
// plug-in calls.
using System;
using System.Collections;
using System.Collections.Generic;

namespace PELTELOR.ElreVia.Utilities
{
	public delegate T Fun0<T>();
	public delegate R Fun1<A, R>(A a);
	public delegate void Proc0();

	/// <summary>Two values held together.</summary>
	public struct Pair<A, B>
	{
		public A first;
		public B second;

		public Pair(A a, B b)
		{
			first = a;
			second = b;
		}
	}

	/// <summary>Small helpers over sequences.</summary>
	public static class Fun
	{
		/// <summary>Applies f to every element, in order.</summary>
		public static IList<R> Map<A, R>(Fun1<A, R> f, IEnumerable<A> seq)
		{
			var result = new List<R>();
			foreach (A a in seq)
			{
				result.Add(f(a));
			}
			return result;
		}

		/// <summary>Like Map; the second argument only fixes the result type R.</summary>
		public static IList<R> Map<A, R>(Fun1<A, R> f, R typeWitness, IEnumerable<A> seq)
		{
			return Map(f, seq);
		}

		public static bool Exists<T>(IEnumerable<T> seq, Fun1<T, bool> pred)
		{
			foreach (T t in seq)
			{
				if (pred(t))
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>The first element that satisfies pred, or default(T) if there is none.</summary>
		public static T Find<T>(Fun1<T, bool> pred, IEnumerable<T> seq)
		{
			foreach (T t in seq)
			{
				if (pred(t))
				{
					return t;
				}
			}
			return default(T);
		}

		/// <summary>Index of the first element equal to value, or -1.</summary>
		public static int FindFirstEqIdx<T>(T value, IEnumerable<T> seq)
		{
			EqualityComparer<T> cmp = EqualityComparer<T>.Default;
			int i = 0;
			foreach (T t in seq)
			{
				if (cmp.Equals(t, value))
				{
					return i;
				}
				i++;
			}
			return -1;
		}

		public static bool IsEmpty<T>(IEnumerable<T> seq)
		{
			using (IEnumerator<T> e = seq.GetEnumerator())
			{
				return !e.MoveNext();
			}
		}

		/// <summary>The first element; throws InvalidOperationException on an empty sequence.</summary>
		public static T First<T>(IEnumerable<T> seq)
		{
			using (IEnumerator<T> e = seq.GetEnumerator())
			{
				if (!e.MoveNext())
				{
					throw new InvalidOperationException("Sequence is empty");
				}
				return e.Current;
			}
		}

		/// <summary>Left fold: f(...f(f(init, x0), x1)..., xn).</summary>
		public static A Foldl<T, A>(IEnumerable<T> seq, Func<A, T, A> f, A init)
		{
			A acc = init;
			foreach (T t in seq)
			{
				acc = f(acc, t);
			}
			return acc;
		}

		/// <summary>Left fold that starts with the first element; throws on an empty sequence.</summary>
		public static T Foldl1<T>(IEnumerable<T> seq, Func<T, T, T> f)
		{
			using (IEnumerator<T> e = seq.GetEnumerator())
			{
				if (!e.MoveNext())
				{
					throw new InvalidOperationException("Sequence is empty");
				}
				T acc = e.Current;
				while (e.MoveNext())
				{
					acc = f(acc, e.Current);
				}
				return acc;
			}
		}

		/// <summary>Concatenates the sequences lazily, so an endless last sequence is allowed.</summary>
		public static IEnumerable<T> Join<T>(params IEnumerable<T>[] seqs)
		{
			foreach (IEnumerable<T> seq in seqs)
			{
				foreach (T t in seq)
				{
					yield return t;
				}
			}
		}

		/// <summary>The given items as a new array.</summary>
		public static T[] Tuple<T>(params T[] items)
		{
			return (T[])items.Clone();
		}

		public static T[] ToArr<T>(IEnumerable<T> seq)
		{
			return new List<T>(seq).ToArray();
		}

		public static Pair<A, B> Pair<A, B>(A a, B b)
		{
			return new Pair<A, B>(a, b);
		}
	}

	public static class Util
	{
		/// <summary>Repeats the given values endlessly: (5, 2) gives 5, 2, 5, 2, ...</summary>
		public static IEnumerable<uint> CyclicEnum(params uint[] values)
		{
			if (values == null || values.Length == 0)
			{
				yield break;
			}
			uint[] copy = (uint[])values.Clone();
			while (true)
			{
				foreach (uint v in copy)
				{
					yield return v;
				}
			}
		}
	}

	/// <summary>A simple list.</summary>
	public class LList<T> : IEnumerable<T>
	{
		private readonly List<T> m_items = new List<T>();

		public int Count
		{
			get { return m_items.Count; }
		}

		public T this[int index]
		{
			get { return m_items[index]; }
		}

		public void Add(T item)
		{
			m_items.Add(item);
		}

		public int IndexOf(T item)
		{
			return m_items.IndexOf(item);
		}

		public void Clear()
		{
			m_items.Clear();
		}

		public IEnumerator<T> GetEnumerator()
		{
			return m_items.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}
}
