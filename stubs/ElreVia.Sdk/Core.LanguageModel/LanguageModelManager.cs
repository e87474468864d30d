// Stand-in for the host IDE's language model manager, compile contexts and IEC converters: not the real
// one. It holds only the members the Trace plug-in calls.
using System;
using System.Collections.Generic;
using System.Linq;
using PELTELOR.ElreVia.Core.Messages;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.Core.LanguageModel
{
	public interface ILanguageModelManager21
	{
		ICompileContext GetCompileContext(Guid gdApplication);

		/// <summary>Finds a signature by its object guid; pcc receives the context that contains it.</summary>
		ISignature FindSignature(Guid gdObject, out IPreCompileContext pcc);

		/// <summary>The plug-in passes true for both flags.</summary>
		IConverterToIEC GetConverterToIEC(bool bFlag1, bool bFlag2, DisplayMode displayMode);
	}

	public interface ILanguageModelManager30 : ILanguageModelManager21
	{
		ITypeInfo TypeInfo { get; }

		/// <summary>Creates a scanner over stText; the plug-in passes false for all four options.</summary>
		IScanner CreateScanner(string stText, bool bOption1, bool bOption2, bool bOption3, bool bOption4);

		IParser CreateParser(IScanner scanner);

		ILanguageModelBuilder CreateLanguageModelBuilder();

		IConverterFromIEC GetConverterFromIEC();

		IExpression FindExpressionAtSourcePosition(ISourcePosition position, WhatToFind whatToFind,
			out IPreCompileContext pcc);

		IPreCompileContext GetPrecompileContext(Guid gdApplication);

		void RemoveLanguageModelOfObject(int nProjectHandle, Guid gdObject);
	}

	public enum WhatToFind
	{
		Innermost
	}

	/// <summary>Number display of the IEC text converter.</summary>
	public enum DisplayMode
	{
		Decimal,
		IL
	}

	public interface IScanner
	{
		/// <summary>Restarts the scanner on a new text.</summary>
		void Initialize(string stText);
	}

	public interface IParser { }

	public interface IParser3 : IParser
	{
		/// <summary>Parses a type declaration; null on error.</summary>
		ICompiledType ParseTypeDeclaration();

		/// <summary>Parses an (untyped) expression; null on a syntax error.</summary>
		IExpression ParseExpression();
	}

	public interface IScope { }

	public interface ICompileContext
	{
		ISignature GetSignatureById(Guid gdSignature);
	}

	public interface ICompileContext4 : ICompileContext
	{
		IScope CreateGlobalIScope();
	}

	[Flags]
	public enum FindSubelementsFlags
	{
	}

	public interface IPreCompileContext
	{
		/// <summary>Library the context belongs to; empty for the primary project.</summary>
		string LibraryPath { get; }

		IPrecompileScope CreatePrecompileScope(Guid gdObject);

		/// <summary>Sub elements of the access path stAccessPath (e.g. the members of "a.b").</summary>
		IIdentifierInfo[] FindSubelements(Guid gdObject, string stAccessPath, FindSubelementsFlags flags,
			out bool bFlag);
	}

	public interface IPrecompileScope { }

	public interface IPrecompileScope5 : IPrecompileScope
	{
		/// <summary>Identifiers an expression refers to; null if there are none.</summary>
		IIdentifierInfo[] GetIdentifierInfo(string stExpression);
	}

	public interface ILMCompileOptions
	{
		bool UnicodeIdentifiers { get; }
	}

	public interface ICompileUtilities
	{
		/// <summary>Parses stExpression and types it in the application; lPosition -1 means none.</summary>
		IExpression ParseAndTypifyExpression(Guid gdApplication, string stExpression, long lPosition,
			out IEnumerable<IMessage> messages);

		IAddressInfoCreator CreateAddressInfoCreator();
	}

	public interface ICompileUtilities7 : ICompileUtilities
	{
		IExpression ParseAndTypifyExpression2(Guid gdApplication, string stExpression, long lPosition,
			out IEnumerable<IMessage> messages, bool bFlag);

		/// <summary>The message among messages that makes an online variable reference invalid, or null.</summary>
		IMessage GetOnlineVarReferenceRelevantError(IEnumerable<IMessage> messages);
	}

	public interface IConverterToIEC
	{
		/// <summary>IEC literal text of value o of type class tc.</summary>
		string GetLiteralText(object o, TypeClass tc);
	}

	public interface IConverterToIEC2 : IConverterToIEC
	{
		/// <summary>TIME literal (e.g. "T#5ms") of a duration in milliseconds.</summary>
		string GetDuration(long lMilliseconds);

		/// <summary>LTIME literal of a duration in nanoseconds.</summary>
		string GetLDuration(long lNanoseconds);
	}

	public interface IConverterFromIEC
	{
		/// <summary>Value and type class of an IEC literal.</summary>
		void GetLiteralValue(string stLiteral, out object value, out TypeClass typeClass);
	}

	/// <summary>
	/// The language model of the open projects: answers from the ApplicationObjects found through the
	/// object manager (see SymbolTable), read anew on each call, so nothing is cached.
	/// </summary>
	public class LanguageModelManager : ILanguageModelManager30
	{
		private readonly TypeInfo _typeInfo = new TypeInfo();

		public ITypeInfo TypeInfo
		{
			get { return _typeInfo; }
		}

		/// <summary>Null if gdApplication is no application of an open project.</summary>
		public ICompileContext GetCompileContext(Guid gdApplication)
		{
			AppSymbols symbols = SymbolTable.Find(gdApplication);
			return symbols != null ? new CompileContext(symbols) : null;
		}

		/// <summary>Null if gdApplication is no application of an open project.</summary>
		public IPreCompileContext GetPrecompileContext(Guid gdApplication)
		{
			AppSymbols symbols = SymbolTable.Find(gdApplication);
			return symbols != null ? new PreCompileContext(symbols) : null;
		}

		public ISignature FindSignature(Guid gdObject, out IPreCompileContext pcc)
		{
			foreach (AppSymbols symbols in SymbolTable.All())
			{
				Signature signature = symbols.FindSignature(gdObject);
				if (signature != null)
				{
					pcc = new PreCompileContext(symbols);
					return signature;
				}
			}
			pcc = null;
			return null;
		}

		/// <summary>The two flags are not used.</summary>
		public IConverterToIEC GetConverterToIEC(bool bFlag1, bool bFlag2, DisplayMode displayMode)
		{
			return new ConverterToIEC(displayMode);
		}

		/// <summary>Enumeration literals ("E_State#Running") are looked up in all applications.</summary>
		public IConverterFromIEC GetConverterFromIEC()
		{
			return new ConverterFromIEC(FindEnumValue);
		}

		public IScanner CreateScanner(string stText, bool bOption1, bool bOption2, bool bOption3, bool bOption4)
		{
			return new Scanner(stText);
		}

		/// <summary>The parser finds enumeration type names in all applications of the open projects.</summary>
		public IParser CreateParser(IScanner scanner)
		{
			return new Parser((Scanner)scanner, FindEnumType);
		}

		public ILanguageModelBuilder CreateLanguageModelBuilder()
		{
			return new LanguageModelBuilder();
		}

		/// <summary>
		/// The expression in the text of the object at the position (read with the object's
		/// GetContentString), typed in the application that contains the object; pcc is that
		/// application's context (null outside an application).
		/// </summary>
		public IExpression FindExpressionAtSourcePosition(ISourcePosition position, WhatToFind whatToFind, out IPreCompileContext pcc)
		{
			pcc = null;
			AppSymbols symbols = SymbolTable.FindContaining(position.ProjectHandle, position.ObjectGuid);
			if (symbols == null)
			{
				return null;
			}
			pcc = new PreCompileContext(symbols);
			IObject obj = ComponentModel.ComponentModel.Singleton.GetShared<IObjectManager>()
				.GetObjectToRead(position.ProjectHandle, position.ObjectGuid).Object;
			long lPosition = position.PositionCombination;
			int nLength = position.Length;
			string stText = obj?.GetContentString(ref lPosition, ref nLength, true);
			if (string.IsNullOrWhiteSpace(stText))
			{
				return null;
			}
			return SymbolTable.ParseAndTypify(symbols, stText.Trim(), false, new List<string>());
		}

		/// <summary>Nothing to do: no language model is kept between calls.</summary>
		public void RemoveLanguageModelOfObject(int nProjectHandle, Guid gdObject)
		{
		}

		private static ICompiledType FindEnumType(string stName)
		{
			return SymbolTable.All().Select(s => s.FindEnum(stName)?.EnumType).FirstOrDefault(t => t != null);
		}

		private static long? FindEnumValue(string stEnum, string stConstant)
		{
			foreach (AppSymbols symbols in SymbolTable.All())
			{
				Variable constant = symbols.FindEnum(stEnum)?.Find(stConstant);
				if (constant != null)
				{
					return long.Parse(constant.Initial, System.Globalization.CultureInfo.InvariantCulture);
				}
			}
			return null;
		}
	}

	public class LMCompileOptions : ILMCompileOptions
	{
		/// <summary>Whether identifiers may contain non-ASCII letters; off unless set.</summary>
		public bool UnicodeIdentifiers { get; set; }
	}
}
