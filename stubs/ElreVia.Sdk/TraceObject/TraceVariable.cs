// Stand-in for the host IDE's trace variables: not the real ones. They hold only the members the Trace
// plug-in calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Online;

namespace PELTELOR.ElreVia.TraceObject
{
	/// <summary>A traced variable with its graph settings and the buffers read from the device.</summary>
	public class TraceVariable : GenericObject2, IArchivable, ITraceVariable4, ITraceMgrVariable3, ICloneable
	{
		public TraceVariable()
		{
			guid = Guid.NewGuid();
			stVariableName = string.Empty;
			stGraphName = string.Empty;
			tmiVariableInfo = new TraceMgrInfo();
			nGraphColor = Color.Black.ToArgb();
			// Straight line without points; 0 would hide the graph.
			nGraphType = 8;
			nMinColor = Color.Blue.ToArgb();
			nMaxColor = Color.Red.ToArgb();
			bVisible = true;
			Enabled = true;
			ValueBuffer = new List<object>();
			TimeStampBuffer = new List<ulong>();
		}

		public Guid guid { get; set; }
		public string stVariableName { get; set; }
		public string stGraphName { get; set; }
		public ITraceMgrInfo tmiVariableInfo { get; set; }
		public int nHandle { get; set; }
		public int nGraphColor { get; set; }
		public int nGraphType { get; set; }
		public int nMinColor { get; set; }
		public int nMaxColor { get; set; }
		public float fMinWarningArea { get; set; }
		public float fMaxWarningArea { get; set; }
		public bool bActivateMinWarning { get; set; }
		public bool bActivateMaxWarning { get; set; }
		public bool bVisible { get; set; }
		public bool Enabled { get; set; }
		public IList ValueBuffer { get; private set; }
		public IList<ulong> TimeStampBuffer { get; private set; }

		public object Clone()
		{
			var c = (TraceVariable)MemberwiseClone();
			c.tmiVariableInfo = TraceRecord.CloneInfo(tmiVariableInfo);
			c.ValueBuffer = new List<object>(ValueBuffer.Cast<object>());
			c.TimeStampBuffer = new List<ulong>(TimeStampBuffer);
			return c;
		}
	}

	public class TraceVariableList : GenericObject2, IArchivable, ITraceVariableList, ICloneable
	{
		private readonly List<ITraceVariable> _items = new List<ITraceVariable>();

		public int Count => _items.Count;
		public ITraceVariable this[int index] => _items[index];

		public int Add(ITraceVariable variable)
		{
			_items.Add(variable);
			return _items.Count - 1;
		}

		public bool Remove(ITraceVariable variable) => _items.Remove(variable);
		public void Clear() => _items.Clear();
		public IEnumerator<ITraceVariable> GetEnumerator() => _items.GetEnumerator();
		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

		/// <summary>Deep copy: the variables are cloned as well.</summary>
		public object Clone()
		{
			var c = new TraceVariableList();
			foreach (ITraceVariable v in _items)
				c._items.Add(v is ICloneable cl ? (ITraceVariable)cl.Clone() : v);
			return c;
		}
	}
}
