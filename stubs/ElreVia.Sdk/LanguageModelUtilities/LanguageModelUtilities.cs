// Stand-in for the host IDE's language model utilities: not the real one. It holds only the members the
// Trace plug-in calls.
using System;
using System.Collections.Generic;
using System.Linq;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Messages;

namespace PELTELOR.ElreVia.LanguageModelUtilities
{
	public interface ILanguageModelUtilities2
	{
		ICompileUtilities CompileUtils { get; }
	}

	/// <summary>What an IEC expression resolves to in an application.</summary>
	public interface IIECExprInfo
	{
		/// <summary>The variable the expression denotes, or null.</summary>
		IVariable Var { get; }
		IType Type { get; }
		bool IsProperty { get; }
	}

	public interface ITypeHelper
	{
		/// <summary>Info on stExpression in the application; null if it does not resolve.</summary>
		IIECExprInfo GetIECExprInfo(string stExpression, Guid gdApplication);

		/// <summary>True if stExpression contains a pointer dereference ("^").</summary>
		bool ContainsPointerDeref(string stExpression);
	}

	public class LanguageModelUtilities : ILanguageModelUtilities2
	{
		private readonly CompileUtilities _compileUtils = new CompileUtilities();

		public ICompileUtilities CompileUtils
		{
			get { return _compileUtils; }
		}
	}

	/// <summary>An error found while parsing or typing an expression.</summary>
	public class CompileMessage : IMessage
	{
		public CompileMessage(Guid gdApplication, string stText, long lPosition, Severity severity)
		{
			ObjectGuid = gdApplication;
			Text = stText;
			Position = lPosition;
			Severity = severity;
		}

		/// <summary>-1: the message belongs to no project object.</summary>
		public int ProjectHandle
		{
			get { return -1; }
		}

		public Guid ObjectGuid { get; }
		public long Position { get; }

		public short PositionOffset
		{
			get { return 0; }
		}

		public short Length
		{
			get { return 0; }
		}

		public string Text { get; }
		public Severity Severity { get; }

		public override string ToString()
		{
			return Text;
		}
	}

	/// <summary>Parses and types expressions in the symbols of an application (see SymbolTable).</summary>
	public class CompileUtilities : ICompileUtilities7
	{
		/// <summary>The typed expression, or null with error messages (syntax errors, unknown names ...).</summary>
		public IExpression ParseAndTypifyExpression(Guid gdApplication, string stExpression, long lPosition,
			out IEnumerable<IMessage> messages)
		{
			var errors = new List<string>();
			IExpression expr = null;
			AppSymbols symbols = SymbolTable.Find(gdApplication);
			if (symbols == null)
			{
				errors.Add(string.Format("No application with the guid {0}", gdApplication));
			}
			else
			{
				expr = SymbolTable.ParseAndTypify(symbols, stExpression ?? string.Empty, false, errors);
			}
			messages = errors.Select(st => (IMessage)new CompileMessage(gdApplication, st, Math.Max(lPosition, 0), Severity.Error)).ToList();
			return expr;
		}

		/// <summary>As ParseAndTypifyExpression; the flag is not used.</summary>
		public IExpression ParseAndTypifyExpression2(Guid gdApplication, string stExpression, long lPosition,
			out IEnumerable<IMessage> messages, bool bFlag)
		{
			return ParseAndTypifyExpression(gdApplication, stExpression, lPosition, out messages);
		}

		/// <summary>The first error or fatal message, or null.</summary>
		public IMessage GetOnlineVarReferenceRelevantError(IEnumerable<IMessage> messages)
		{
			return messages?.FirstOrDefault(m => m.Severity == Severity.Error || m.Severity == Severity.Fatal);
		}

		public IAddressInfoCreator CreateAddressInfoCreator()
		{
			return new AddressInfoCreator();
		}
	}

	public class IECExprInfo : IIECExprInfo
	{
		public IECExprInfo(IVariable variable, IType type)
		{
			Var = variable;
			Type = type;
		}

		public IVariable Var { get; }
		public IType Type { get; }

		/// <summary>Variables of an application are never properties.</summary>
		public bool IsProperty
		{
			get { return false; }
		}
	}

	/// <summary>Type information on expressions of an application (see SymbolTable).</summary>
	public class TypeHelper : ITypeHelper
	{
		/// <summary>
		/// Var is the variable of a variable or bit access and null for literals and enumeration
		/// constants, which still have their Type; null if the expression does not type.
		/// </summary>
		public IIECExprInfo GetIECExprInfo(string stExpression, Guid gdApplication)
		{
			AppSymbols symbols = SymbolTable.Find(gdApplication);
			if (symbols == null || string.IsNullOrWhiteSpace(stExpression))
			{
				return null;
			}
			IExpression3 expr = SymbolTable.ParseAndTypify(symbols, stExpression.Trim(), false, new List<string>()) as IExpression3;
			if (expr == null)
			{
				return null;
			}
			IVariable variable = expr.GetVariable(null);
			return new IECExprInfo(variable != null && !variable.GetFlag(VarFlag.EnumConst) ? variable : null, expr.Type);
		}

		/// <summary>True if the text has a "^" outside of string literals.</summary>
		public bool ContainsPointerDeref(string stExpression)
		{
			return SymbolTable.ContainsDereference(stExpression ?? string.Empty);
		}
	}
}
