// Stand-in for the host IDE's trace diagrams: not the real ones. They hold only the members the Trace
// plug-in calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.TraceObject
{
	/// <summary>
	/// A diagram of a record. Diagrams are equal when they have the same identification, so a
	/// clone equals its original until EnsureUniqueDiagramIdentification is called.
	/// </summary>
	public class TraceDiagram : GenericObject2, IArchivable, ITraceDiagram3
	{
		/// <summary>
		/// Equals and GetHashCode use only this id, and the MemberwiseClone in Clone copies it. A
		/// clone that keeps the id is therefore matched by Remove and IndexOf of a
		/// TraceDiagramCollection in place of its original, whichever of the two comes first in the
		/// list. Both collections wrap a List whose Add returns the new index, and their Clone
		/// methods clone each cloneable item rather than share it. GetVariable returns the first
		/// record variable with the referenced guid, or null for a null record.
		/// </summary>
		private Guid _id = Guid.NewGuid();

		public TraceDiagram()
		{
			Name = string.Empty;
			CanRename = true;
			Visible = true;
			Appearance = new TraceDiagramAppearance();
			Variables = new TraceDiagramVariableCollection();
		}

		public string Name { get; set; }
		public bool CanRename { get; set; }
		public bool Visible { get; set; }
		public ITraceDiagramAppearance Appearance { get; private set; }
		public ITraceDiagramVariableCollection Variables { get; private set; }

		public void EnsureUniqueDiagramIdentification()
		{
			_id = Guid.NewGuid();
		}

		/// <summary>Deep copy with the same identification.</summary>
		public object Clone()
		{
			var c = (TraceDiagram)MemberwiseClone();
			c.Appearance = (ITraceDiagramAppearance)((ICloneable)Appearance).Clone();
			c.Variables = (ITraceDiagramVariableCollection)((ICloneable)Variables).Clone();
			return c;
		}

		public override bool Equals(object obj)
		{
			return obj is TraceDiagram other && other._id == _id;
		}

		public override int GetHashCode()
		{
			return _id.GetHashCode();
		}
	}

	public class TraceDiagramAppearance : GenericObject2, ITraceDiagramAppearance, ICloneable
	{
		public TraceDiagramAppearance()
		{
			DiagramSettings = new DiagramSettings();
			YAxisDefault = new AxisSettings();
		}

		public IDiagramSettings DiagramSettings { get; private set; }
		public IAxisSettings2 YAxisDefault { get; private set; }

		public object Clone()
		{
			var c = (TraceDiagramAppearance)MemberwiseClone();
			c.DiagramSettings = (IDiagramSettings)((ICloneable)DiagramSettings).Clone();
			c.YAxisDefault = (IAxisSettings2)((ICloneable)YAxisDefault).Clone();
			return c;
		}
	}

	public class TraceDiagramCollection : GenericObject2, IArchivable, ITraceDiagramCollection, ICloneable
	{
		private readonly List<ITraceDiagram> _items = new List<ITraceDiagram>();

		public DiagramCompatibilityOption CompatibilityOption { get; set; }
		public int Count => _items.Count;
		public ITraceDiagram this[int index] => _items[index];

		public int Add(ITraceDiagram diagram)
		{
			_items.Add(diagram);
			return _items.Count - 1;
		}

		public void Insert(int index, ITraceDiagram diagram) => _items.Insert(index, diagram);
		public bool Remove(ITraceDiagram diagram) => _items.Remove(diagram);
		public void RemoveAt(int index) => _items.RemoveAt(index);
		public void Clear() => _items.Clear();
		public int IndexOf(ITraceDiagram diagram) => _items.IndexOf(diagram);
		public IEnumerator<ITraceDiagram> GetEnumerator() => _items.GetEnumerator();
		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

		/// <summary>
		/// New diagram named "Diagram n" with the lowest n not used in this collection, and with
		/// the default appearance.
		/// </summary>
		public ITraceDiagram CreateDiagram()
		{
			var d = new TraceDiagram();
			int n = 1;
			while (_items.Any(x => x.Name == "Diagram " + n))
				n++;
			d.Name = "Diagram " + n;
			IAppearanceSettings def = new TraceDefaultConfiguration().GetDefaultAppearance();
			AppearanceSettings.CopyDiagram(def.Diagram, d.Appearance.DiagramSettings);
			AppearanceSettings.CopyAxis(def.YAxisCommon, d.Appearance.YAxisDefault);
			return d;
		}

		/// <summary>Deep copy: the diagrams are cloned as well.</summary>
		public object Clone()
		{
			var c = new TraceDiagramCollection { CompatibilityOption = CompatibilityOption };
			foreach (ITraceDiagram d in _items)
				c._items.Add((ITraceDiagram)d.Clone());
			return c;
		}
	}

	public class TraceDiagramVariable : GenericObject2, IArchivable, ITraceDiagramVariable2, ICloneable
	{
		public TraceDiagramVariable()
		{
			Visible = true;
		}

		public Guid RelatedVariableIdentification { get; set; }
		public bool Visible { get; set; }

		public ITraceVariable GetVariable(ITraceRecord6 record)
		{
			return record?.VariableList.FirstOrDefault(v => v.guid == RelatedVariableIdentification);
		}

		public object Clone()
		{
			return MemberwiseClone();
		}
	}

	public class TraceDiagramVariableCollection : GenericObject2, IArchivable, ITraceDiagramVariableCollection, ICloneable
	{
		private readonly List<ITraceDiagramVariable> _items = new List<ITraceDiagramVariable>();

		public int Count => _items.Count;
		public ITraceDiagramVariable this[int index] => _items[index];

		public int Add(ITraceDiagramVariable variable)
		{
			_items.Add(variable);
			return _items.Count - 1;
		}

		public void Insert(int index, ITraceDiagramVariable variable) => _items.Insert(index, variable);
		public bool Remove(ITraceDiagramVariable variable) => _items.Remove(variable);
		public void RemoveAt(int index) => _items.RemoveAt(index);
		public void Clear() => _items.Clear();
		public IEnumerator<ITraceDiagramVariable> GetEnumerator() => _items.GetEnumerator();
		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

		public ITraceDiagramVariable CreateVar(ITraceVariable variable)
		{
			return new TraceDiagramVariable { RelatedVariableIdentification = variable.guid };
		}

		/// <summary>Deep copy: the references are cloned as well.</summary>
		public object Clone()
		{
			var c = new TraceDiagramVariableCollection();
			foreach (ITraceDiagramVariable v in _items)
				c._items.Add(v is ICloneable cl ? (ITraceDiagramVariable)cl.Clone() : v);
			return c;
		}
	}
}
