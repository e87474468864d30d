// Stand-in for the host IDE's device object: not the real one. It holds only the members the Trace
// plug-in calls.
using System;
using System.Collections.Generic;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Online;

namespace PELTELOR.ElreVia.DeviceObject
{
	public interface IDeviceObject : IObject
	{
		/// <summary>Identifies the device description; the key for its target settings.</summary>
		IDeviceIdentification DeviceIdentification { get; }
	}

	public interface IDeviceObject4 : IDeviceObject
	{
		bool SimulationMode { get; }
	}

	public interface IDeviceObject5 : IDeviceObject4
	{
		/// <summary>The parameters of the device; null for a device without parameters.</summary>
		IParameterSet DeviceParameterSet { get; }
	}

	/// <summary>The parameters of one device module, addressed by module type and instance.</summary>
	public interface IParameterSet : IEnumerable<IParameter>
	{
		uint ModuleType { get; }

		uint Instance { get; }

		/// <summary>The parameter with the id, or null.</summary>
		IParameter GetParameter(long lId);
	}

	public interface IDeviceIdentification
	{
	}

	public interface IDeviceManager
	{
	}

	/// <summary>Finds and analyses device parameters for other plug-ins.</summary>
	public interface IParamHelper
	{
		bool IsParamLoc(string stParam);

		string VisibleName(string stParamLoc, bool bParamString);

		bool ParameterExists(string stParamLoc);

		/// <summary>Parameter location text for a display path, or null.</summary>
		string FindParamLocByDisplayPath(int nProj, Guid gdApp, string stDisplayPath);

		/// <summary>Type of the parameter, or null for unparsable or unknown parameters.</summary>
		IType GetParamType(string stParam);

		/// <summary>Always an info object; State says whether the rest is filled in.</summary>
		IParamInfo GetParamInfo(string stParam);
	}

	/// <summary>Result of IParamHelper.GetParamInfo: Size in bytes, Offset in bytes, BitOffset -1 when byte aligned.</summary>
	public interface IParamInfo
	{
		EParamState State { get; }
		AddressFlags AddressFlags { get; }
		uint Bitsize { get; }
		uint Size { get; }
		uint Offset { get; }
		int BitOffset { get; }
		uint ParameterId { get; }
		uint ModuleType { get; }
		uint Instance { get; }
		TypeClass Clazz { get; }
	}

	public enum EParamState
	{
		Success,
		InvalidFormat,
		NonExistent,
		NonValidSize,
		NonValidValueType,
	}

	/// <summary>A data element of a device parameter: the parameter itself or a member inside it.</summary>
	public interface IDataElement4
	{
		/// <summary>Name of the element within its parent, as a parameter location writes it.</summary>
		string Identifier { get; }

		string VisibleName { get; }

		IEnumerable<IDataElement4> SubElements { get; }

		/// <summary>The member with the identifier, or null.</summary>
		IDataElement4 GetSubElement(string stIdentifier);

		/// <summary>IEC type of the element.</summary>
		string GetTypeString();

		bool HasBaseType { get; }

		/// <summary>IEC base type, e.g. of an enumeration.</summary>
		string BaseType { get; }

		bool IsEnumeration { get; }

		long GetBitSize();

		/// <summary>Bit position of the element within the parameter.</summary>
		long GetBitOffset();
	}

	public interface IParameter : IDataElement4
	{
		long Id { get; }
	}

	public interface IParameter12 : IParameter
	{
		/// <summary>True for a parameter traced as part of the system record.</summary>
		bool TraceSystemRecord { get; }
	}
}
