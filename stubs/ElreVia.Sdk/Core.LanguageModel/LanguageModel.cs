// Stand-in for the host IDE's language model (types, expressions, variables): not the real one. It holds
// only the members the Trace plug-in calls.
using System;

namespace PELTELOR.ElreVia.Core.LanguageModel
{
	/// <summary>
	/// Class of an IEC type. Names that the plug-in uses for the same type share one value
	/// (BOOL/Bool, BIT/Bit, TIME/Time, DT/Timestamp, TIME_OF_DAY/TOD/Timeofday).
	/// </summary>
	public enum TypeClass
	{
		None,
		VOID,
		Bool,
		BOOL = Bool,
		Bit,
		BIT = Bit,
		XBool,
		WBool,
		Byte,
		Word,
		DWord,
		LWord,
		SInt,
		Int,
		DInt,
		LInt,
		USInt,
		UInt,
		UDInt,
		ULInt,
		Real,
		LReal,
		Double,
		Time,
		TIME = Time,
		LTIME,
		Date,
		Timestamp,
		DT = Timestamp,
		LTimestamp,
		Timeofday,
		TIME_OF_DAY = Timeofday,
		TOD = Timeofday,
		LTimeofday,
		Enum,
		Pointer,
		Reference,
		REF_TO_BOOL,
		DERIVED,
		Function,
		FunctionBlock,
		Program,
		Any,
		AnyBit,
		AnyInt,
		AnyNum,
		AnyReal
	}

	public interface IType
	{
		TypeClass Class { get; }
	}

	public interface ICompiledType : IType
	{
		/// <summary>Underlying type, e.g. of a DERIVED type.</summary>
		ICompiledType BaseType { get; }

		/// <summary>Size in bytes; the plug-in passes null when it has no scope.</summary>
		int Size(IScope scope);
	}

	public interface ICompiledType2 : ICompiledType
	{
		/// <summary>True if a value of this type can be assigned to <paramref name="typeDest"/>.</summary>
		bool IsCompatible(ICompiledType2 typeDest, IScope scope);
	}

	public interface IPointerType : IType
	{
		/// <summary>The type pointed to.</summary>
		IType Base { get; }
	}

	public interface IReferenceType : IType { }

	public interface IEnumType2 : IType
	{
		/// <summary>Id of the signature that declares the enumeration.</summary>
		Guid SignatureId { get; }
	}

	/// <summary>Classification of type classes.</summary>
	public interface ITypeInfo
	{
		bool IsInteger(TypeClass typeClass);
		bool IsSigned(TypeClass typeClass);
	}

	/// <summary>Builds language model objects.</summary>
	public interface ILanguageModelBuilder
	{
		IType CreateSimpleType(TypeClass typeClass);
	}

	public interface IExpression { }

	public interface IExpression3 : IExpression
	{
		/// <summary>Type of the typified expression; null for untyped ones such as some literals.</summary>
		ICompiledType Type { get; }

		/// <summary>The variable the expression refers to in the scope, or null.</summary>
		IVariable GetVariable(IScope scope);
	}

	public interface ILiteralExpression : IExpression { }

	/// <summary>Member access "Left.Right".</summary>
	public interface ICompoAccessExpression : IExpression
	{
		IExpression Left { get; }
		IExpression Right { get; }
	}

	public interface ISignature
	{
		/// <summary>Guid of the object (POU, DUT, GVL ...) that declares the signature.</summary>
		Guid ObjectGuid { get; }

		/// <summary>The declared variables, for an enumeration its constants.</summary>
		IVariable[] All { get; }
	}

	public enum VarFlag
	{
		Input,
		Output,
		InOut,
		Static,
		Temp,
		EnumConst,
		UnicodeName
	}

	public interface IVariable
	{
		/// <summary>Name as written in the declaration.</summary>
		string OrgName { get; }
		IType Type { get; }
		/// <summary>Text of the initial value, e.g. the value of an enumeration constant.</summary>
		string Initial { get; }
		bool GetFlag(VarFlag flag);
		bool HasAttribute(string stAttribute);
		string GetAttributeValue(string stAttribute);
	}

	/// <summary>Names and values of compile attributes ({attribute 'name' := 'value'}).</summary>
	public static class CompileAttributes
	{
		public const string ATTRIBUTE_MONITORING = "monitoring";
		public const string ATTRIBUTE_PROPERTY = "property";
		public const string ATTRIBUTEVALUE_VARIABLE = "variable";
		public const string ATTRIBUTEVALUE_CALL = "call";
	}

	[Flags]
	public enum IdentifierInfoFlags
	{
		Variable = 0x1,
		Signature = 0x2
	}

	/// <summary>An identifier found in a precompile scope: a variable, a signature or both.</summary>
	public interface IIdentifierInfo
	{
		IdentifierInfoFlags Flags { get; }
		string Name { get; }
		string Comment { get; }
		IVariable Variable { get; }
		ISignature Signature { get; }
	}

	/// <summary>Online context of an editor selection.</summary>
	public struct OnlineState
	{
		/// <summary>Instance path of the edited object when online; null otherwise.</summary>
		public string InstancePath;
		public Guid OnlineApplication;
	}

	/// <summary>Filter asked by the input assistant for each variable it would offer.</summary>
	public delegate bool AcceptVariableEventHandler(IPreCompileContext pcc, ISignature signature,
		IVariable variable, ISignature signTopLevel, ISignature signCurrent);
}
