// Stand-in for the host IDE's device object: not the real one. Plain data classes for the device of
// the stand-in project and its parameters.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.DeviceObject
{
	/// <summary>A device with its description, its parameters and whether it runs simulated.</summary>
	public class DeviceObject : ObjectBase, IDeviceObject5
	{
		public IDeviceIdentification DeviceIdentification { get; set; }

		public bool SimulationMode { get; set; }

		public IParameterSet DeviceParameterSet { get; set; }
	}

	public class DeviceIdentification : IDeviceIdentification
	{
		public DeviceIdentification(int nType, string stId, string stVersion)
		{
			Type = nType;
			Id = stId;
			Version = stVersion;
		}

		public int Type { get; }
		public string Id { get; }
		public string Version { get; }

		public override bool Equals(object obj)
		{
			return obj is DeviceIdentification other && other.Type == Type && other.Id == Id && other.Version == Version;
		}

		public override int GetHashCode()
		{
			return Type ^ (Id ?? string.Empty).GetHashCode() ^ (Version ?? string.Empty).GetHashCode();
		}
	}

	public class ParameterSet : IParameterSet
	{
		private readonly List<IParameter> _parameters;

		public ParameterSet(uint uiModuleType, uint uiInstance, params IParameter[] parameters)
		{
			ModuleType = uiModuleType;
			Instance = uiInstance;
			_parameters = new List<IParameter>(parameters);
		}

		public uint ModuleType { get; }

		public uint Instance { get; }

		public IParameter GetParameter(long lId)
		{
			return _parameters.FirstOrDefault(p => p.Id == lId);
		}

		public IEnumerator<IParameter> GetEnumerator()
		{
			return _parameters.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}

	/// <summary>
	/// A data element of a parameter: its type, its place in the parameter in bits, and its
	/// members.
	/// </summary>
	public class DataElement : IDataElement4
	{
		private readonly List<IDataElement4> _subElements = new List<IDataElement4>();

		public DataElement(string stIdentifier, string stVisibleName, string stType, long lBitSize, long lBitOffset, string stBaseType = null)
		{
			Identifier = stIdentifier;
			VisibleName = stVisibleName;
			Type = stType;
			BitSize = lBitSize;
			BitOffset = lBitOffset;
			BaseType = stBaseType;
		}

		public string Identifier { get; }
		public string VisibleName { get; }
		public string Type { get; }
		public long BitSize { get; }
		public long BitOffset { get; }
		public string BaseType { get; }
		public bool HasBaseType => BaseType != null;

		/// <summary>An element with a base type is an enumeration of that base type.</summary>
		public bool IsEnumeration => HasBaseType;

		public IEnumerable<IDataElement4> SubElements => _subElements;

		public DataElement Add(DataElement element)
		{
			_subElements.Add(element);
			return this;
		}

		public string GetTypeString()
		{
			return Type;
		}

		public long GetBitSize()
		{
			return BitSize;
		}

		public long GetBitOffset()
		{
			return BitOffset;
		}

		public IDataElement4 GetSubElement(string stIdentifier)
		{
			return _subElements.FirstOrDefault(e => string.Equals(e.Identifier, stIdentifier, StringComparison.OrdinalIgnoreCase));
		}
	}

	public class Parameter : DataElement, IParameter12
	{
		public Parameter(long lId, string stIdentifier, string stVisibleName, string stType, long lBitSize, string stBaseType = null)
			: base(stIdentifier, stVisibleName, stType, lBitSize, 0, stBaseType)
		{
			Id = lId;
		}

		public long Id { get; }

		public bool TraceSystemRecord { get; set; }
	}
}
