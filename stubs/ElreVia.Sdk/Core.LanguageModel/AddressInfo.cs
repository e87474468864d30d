// Stand-in for the host IDE's address information of compiled expressions: not the real one. It holds
// only the members the Trace plug-in calls.

namespace PELTELOR.ElreVia.Core.LanguageModel
{
	/// <summary>Where the value of an expression lives on the device.</summary>
	public interface IAddressInfo { }

	public interface IAddressInfo3 : IAddressInfo
	{
		ICompiledType Type { get; }
	}

	/// <summary>A plain area/offset address.</summary>
	public interface IAbsoluteAddressInfo : IAddressInfo
	{
		int Area { get; }
		int Offset { get; }
		int Size { get; }

		/// <summary>Bit number for a bit access; 0xff if the address is not a bit.</summary>
		int BitOffset { get; }
	}

	/// <summary>A bit inside the value at Base.</summary>
	public interface IBitAddressInfo : IAddressInfo
	{
		IAddressInfo Base { get; }
		int BitOffset { get; }
	}

	/// <summary>A dereference of the pointer stored at Base.</summary>
	public interface IDeRefAccessInfo : IAddressInfo
	{
		IAddressInfo Base { get; }
	}

	public interface IDeRefAccessInfo2 : IDeRefAccessInfo
	{
		/// <summary>Offset added after dereferencing.</summary>
		int Offset { get; }
	}

	/// <summary>A property read by calling its getter.</summary>
	public interface IPropertyAddressInfo : IAddressInfo
	{
		int Size { get; }
		int AreaInstance { get; }
		int OffsetInstance { get; }
		int OffsetGet { get; }
		int AreaProperty { get; }
	}

	public interface IAddressInfoCreator
	{
		/// <summary>Address of a typified expression below stInstancePath ("Device.Application.");
		/// null with stError set on failure.</summary>
		IAddressInfo GetAddressInfo(string stInstancePath, IExpression expression, out string stError);
	}

	/// <summary>A variable in the controller's memory: area, byte offset and size; BitOffset 0xff.</summary>
	public class AbsoluteAddressInfo : IAbsoluteAddressInfo, IAddressInfo3
	{
		public AbsoluteAddressInfo(int nArea, int nOffset, int nSize, ICompiledType type)
		{
			Area = nArea;
			Offset = nOffset;
			Size = nSize;
			Type = type;
		}

		public int Area { get; }
		public int Offset { get; }
		public int Size { get; }
		public ICompiledType Type { get; }

		public int BitOffset
		{
			get { return 0xff; }
		}
	}

	/// <summary>A bit of the variable at Base ("GVL.x.3").</summary>
	public class BitAddressInfo : IBitAddressInfo, IAddressInfo3
	{
		public BitAddressInfo(IAddressInfo baseAddress, int nBitOffset, ICompiledType type)
		{
			Base = baseAddress;
			BitOffset = nBitOffset;
			Type = type;
		}

		public IAddressInfo Base { get; }
		public int BitOffset { get; }
		public ICompiledType Type { get; }
	}

	/// <summary>
	/// Addresses of typified global variables and their bits, from ApplicationObject.GetVariableAddress
	/// (area ApplicationObject.GLOBAL_AREA); anything else has no address.
	/// </summary>
	public class AddressInfoCreator : IAddressInfoCreator
	{
		/// <summary>The instance path is not needed: the expression knows its application.</summary>
		public IAddressInfo GetAddressInfo(string stInstancePath, IExpression expression, out string stError)
		{
			stError = null;
			var expr = expression as Expression;
			if (expr == null || expr.Kind == ExprKind.Untyped || expr.Symbols == null)
			{
				stError = string.Format("'{0}' is not typified", expression);
				return null;
			}
			if (expr.Kind != ExprKind.Variable && expr.Kind != ExprKind.BitAccess)
			{
				stError = string.Format("'{0}' has no address", expression);
				return null;
			}
			uint uiOffset;
			uint uiSize;
			if (!expr.Symbols.Application.GetVariableAddress(expr.Variable.OrgName, out uiOffset, out uiSize))
			{
				stError = string.Format("No address for '{0}'", expr.Variable.OrgName);
				return null;
			}
			if (expr.Kind == ExprKind.Variable)
			{
				return new AbsoluteAddressInfo(ApplicationObject.ApplicationObject.GLOBAL_AREA, (int)uiOffset, (int)uiSize, expr.Type);
			}
			var bitAccess = (CompoAccessExpression)expr;
			var baseAddress = new AbsoluteAddressInfo(ApplicationObject.ApplicationObject.GLOBAL_AREA, (int)uiOffset, (int)uiSize, bitAccess.LeftExpr.Type);
			int nBit = System.Convert.ToInt32(((LiteralExpression)bitAccess.RightExpr).Value);
			return new BitAddressInfo(baseAddress, nBit, expr.Type);
		}
	}
}
