// Stand-in for the host IDE's language model types: not the real one. It holds only the members the Trace
// plug-in calls: the elementary IEC types, the enumerations of an application and literal types.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace PELTELOR.ElreVia.Core.LanguageModel
{
	/// <summary>A compiled type: its class, its IEC name and its size in bytes (0 when it has none).</summary>
	public class CompiledType : ICompiledType2
	{
		public CompiledType(TypeClass typeClass, string stName, int nSize)
		{
			Class = typeClass;
			Name = stName;
			ByteSize = nSize;
		}

		public TypeClass Class { get; }

		/// <summary>IEC name, e.g. "INT" or the name of an enumeration.</summary>
		public string Name { get; }

		public int ByteSize { get; }

		/// <summary>Null: elementary types have no underlying type.</summary>
		public virtual ICompiledType BaseType
		{
			get { return null; }
		}

		public int Size(IScope scope)
		{
			return ByteSize;
		}

		/// <summary>
		/// Same class (for enumerations the same enumeration), or one of the implicit widening
		/// conversions of IEC 61131-3 (e.g. INT to DINT or REAL, BYTE to WORD, an enumeration to INT).
		/// </summary>
		public virtual bool IsCompatible(ICompiledType2 typeDest, IScope scope)
		{
			if (typeDest == null)
			{
				return false;
			}
			if (typeDest.Class == Class)
			{
				return Class != TypeClass.Enum || string.Equals(Name, (typeDest as CompiledType)?.Name, StringComparison.OrdinalIgnoreCase);
			}
			TypeClass[] targets;
			return s_widenings.TryGetValue(Class, out targets) && Array.IndexOf(targets, typeDest.Class) >= 0;
		}

		public override string ToString()
		{
			return Name;
		}

		private static readonly Dictionary<TypeClass, TypeClass[]> s_widenings = new Dictionary<TypeClass, TypeClass[]>
		{
			{ TypeClass.SInt, new[] { TypeClass.Int, TypeClass.DInt, TypeClass.LInt, TypeClass.Real, TypeClass.LReal } },
			{ TypeClass.Int, new[] { TypeClass.DInt, TypeClass.LInt, TypeClass.Real, TypeClass.LReal } },
			{ TypeClass.DInt, new[] { TypeClass.LInt, TypeClass.LReal } },
			{ TypeClass.USInt, new[] { TypeClass.UInt, TypeClass.UDInt, TypeClass.ULInt, TypeClass.Int, TypeClass.DInt, TypeClass.LInt, TypeClass.Real, TypeClass.LReal } },
			{ TypeClass.UInt, new[] { TypeClass.UDInt, TypeClass.ULInt, TypeClass.DInt, TypeClass.LInt, TypeClass.Real, TypeClass.LReal } },
			{ TypeClass.UDInt, new[] { TypeClass.ULInt, TypeClass.LInt, TypeClass.LReal } },
			{ TypeClass.Real, new[] { TypeClass.LReal } },
			{ TypeClass.Byte, new[] { TypeClass.Word, TypeClass.DWord, TypeClass.LWord } },
			{ TypeClass.Word, new[] { TypeClass.DWord, TypeClass.LWord } },
			{ TypeClass.DWord, new[] { TypeClass.LWord } },
			{ TypeClass.Time, new[] { TypeClass.LTIME } },
			{ TypeClass.Enum, new[] { TypeClass.Int, TypeClass.DInt, TypeClass.LInt, TypeClass.Real, TypeClass.LReal } },
		};
	}

	/// <summary>An enumeration of an application; its values are INT.</summary>
	public class EnumType : CompiledType, IEnumType2
	{
		public EnumType(string stName, Guid gdSignature)
			: base(TypeClass.Enum, stName, ElementaryTypes.Int.ByteSize)
		{
			SignatureId = gdSignature;
		}

		public Guid SignatureId { get; }

		/// <summary>INT, the type of the values.</summary>
		public override ICompiledType BaseType
		{
			get { return ElementaryTypes.Int; }
		}
	}

	/// <summary>
	/// Type of a literal: compatible with a type that can hold its value (e.g. 300 with INT but not
	/// with SINT, 1.5 with REAL and LREAL).
	/// </summary>
	public class LiteralType : CompiledType
	{
		public LiteralType(TypeClass typeClass, string stName, int nSize, object value)
			: base(typeClass, stName, nSize)
		{
			Value = value;
		}

		public object Value { get; }

		public override bool IsCompatible(ICompiledType2 typeDest, IScope scope)
		{
			if (typeDest == null)
			{
				return false;
			}
			if (Value is bool)
			{
				return ElementaryTypes.IsBool(typeDest.Class);
			}
			if (IecLiterals.IsIntegral(Value))
			{
				return ElementaryTypes.FitsInteger(Convert.ToDecimal(Value, CultureInfo.InvariantCulture), typeDest.Class)
					|| ElementaryTypes.IsReal(typeDest.Class);
			}
			if (Value is double || Value is float)
			{
				return ElementaryTypes.IsReal(typeDest.Class);
			}
			return base.IsCompatible(typeDest, scope);
		}
	}

	/// <summary>The elementary IEC types by keyword and by class.</summary>
	public static class ElementaryTypes
	{
		private static readonly Dictionary<string, CompiledType> s_byKeyword = new Dictionary<string, CompiledType>(StringComparer.OrdinalIgnoreCase);
		private static readonly Dictionary<TypeClass, CompiledType> s_byClass = new Dictionary<TypeClass, CompiledType>();

		public static readonly CompiledType Bool = Add(TypeClass.Bool, 1, "BOOL");
		public static readonly CompiledType Int = Add(TypeClass.Int, 2, "INT");

		static ElementaryTypes()
		{
			Add(TypeClass.Bit, 1, "BIT");
			Add(TypeClass.Byte, 1, "BYTE");
			Add(TypeClass.Word, 2, "WORD");
			Add(TypeClass.DWord, 4, "DWORD");
			Add(TypeClass.LWord, 8, "LWORD");
			Add(TypeClass.SInt, 1, "SINT");
			Add(TypeClass.DInt, 4, "DINT");
			Add(TypeClass.LInt, 8, "LINT");
			Add(TypeClass.USInt, 1, "USINT");
			Add(TypeClass.UInt, 2, "UINT");
			Add(TypeClass.UDInt, 4, "UDINT");
			Add(TypeClass.ULInt, 8, "ULINT");
			Add(TypeClass.Real, 4, "REAL");
			Add(TypeClass.LReal, 8, "LREAL");
			Add(TypeClass.Time, 4, "TIME");
			Add(TypeClass.LTIME, 8, "LTIME");
			Add(TypeClass.Date, 4, "DATE");
			Add(TypeClass.Timestamp, 4, "DATE_AND_TIME", "DT");
			Add(TypeClass.Timeofday, 4, "TIME_OF_DAY", "TOD");
			Add(TypeClass.LTimestamp, 8, "LDATE_AND_TIME", "LDT");
			Add(TypeClass.LTimeofday, 8, "LTIME_OF_DAY", "LTOD");
		}

		private static CompiledType Add(TypeClass typeClass, int nSize, params string[] keywords)
		{
			var type = new CompiledType(typeClass, keywords[0], nSize);
			foreach (string stKeyword in keywords)
			{
				s_byKeyword[stKeyword] = type;
			}
			s_byClass[typeClass] = type;
			return type;
		}

		/// <summary>The type of a keyword (any letter case), or null.</summary>
		public static CompiledType FromKeyword(string stKeyword)
		{
			CompiledType type;
			return stKeyword != null && s_byKeyword.TryGetValue(stKeyword, out type) ? type : null;
		}

		/// <summary>The elementary type of the class, or null for classes without one (Enum, Any ...).</summary>
		public static CompiledType FromClass(TypeClass typeClass)
		{
			CompiledType type;
			return s_byClass.TryGetValue(typeClass, out type) ? type : null;
		}

		public static bool IsBool(TypeClass tc)
		{
			return tc == TypeClass.Bool || tc == TypeClass.Bit || tc == TypeClass.XBool || tc == TypeClass.WBool;
		}

		public static bool IsReal(TypeClass tc)
		{
			return tc == TypeClass.Real || tc == TypeClass.LReal || tc == TypeClass.Double;
		}

		/// <summary>Signed and unsigned integers (ANY_INT).</summary>
		public static bool IsInteger(TypeClass tc)
		{
			switch (tc)
			{
				case TypeClass.SInt: case TypeClass.Int: case TypeClass.DInt: case TypeClass.LInt:
				case TypeClass.USInt: case TypeClass.UInt: case TypeClass.UDInt: case TypeClass.ULInt:
					return true;
				default:
					return false;
			}
		}

		public static bool IsBitString(TypeClass tc)
		{
			return tc == TypeClass.Byte || tc == TypeClass.Word || tc == TypeClass.DWord || tc == TypeClass.LWord;
		}

		/// <summary>True when the whole number d lies in the range of an integer or bit string class.</summary>
		public static bool FitsInteger(decimal d, TypeClass tc)
		{
			switch (tc)
			{
				case TypeClass.SInt: return d >= sbyte.MinValue && d <= sbyte.MaxValue;
				case TypeClass.Int: return d >= short.MinValue && d <= short.MaxValue;
				case TypeClass.DInt: return d >= int.MinValue && d <= int.MaxValue;
				case TypeClass.LInt: return d >= long.MinValue && d <= long.MaxValue;
				case TypeClass.USInt: case TypeClass.Byte: return d >= 0 && d <= byte.MaxValue;
				case TypeClass.UInt: case TypeClass.Word: return d >= 0 && d <= ushort.MaxValue;
				case TypeClass.UDInt: case TypeClass.DWord: return d >= 0 && d <= uint.MaxValue;
				case TypeClass.ULInt: case TypeClass.LWord: return d >= 0 && d <= ulong.MaxValue;
				default: return false;
			}
		}
	}

	public class TypeInfo : ITypeInfo
	{
		/// <summary>True for ANY_INT (SINT ... ULINT).</summary>
		public bool IsInteger(TypeClass typeClass)
		{
			return ElementaryTypes.IsInteger(typeClass);
		}

		/// <summary>True for the signed integers and the real types.</summary>
		public bool IsSigned(TypeClass typeClass)
		{
			switch (typeClass)
			{
				case TypeClass.SInt: case TypeClass.Int: case TypeClass.DInt: case TypeClass.LInt:
				case TypeClass.Real: case TypeClass.LReal: case TypeClass.Double:
					return true;
				default:
					return false;
			}
		}
	}

	public class LanguageModelBuilder : ILanguageModelBuilder
	{
		/// <summary>The elementary type of the class; for a class without one a type of that class and size 0.</summary>
		public IType CreateSimpleType(TypeClass typeClass)
		{
			return (IType)ElementaryTypes.FromClass(typeClass)
				?? new CompiledType(typeClass, typeClass.ToString().ToUpperInvariant(), 0);
		}
	}
}
