// Stand-in for the host IDE's IEC scanner, parser and expressions: not the real one. It holds only the members
// the Trace plug-in calls: type names and variable access expressions ("GVL.x", "x.3", literals).
using System;
using System.Collections.Generic;
using System.Linq;

namespace PELTELOR.ElreVia.Core.LanguageModel
{
	internal enum TokenKind
	{
		End,
		Identifier,
		Literal,
		Dot,
		LBracket,
		RBracket,
		Comma,
		Caret,
		Minus,
		Plus,
		Error
	}

	internal struct Token
	{
		public TokenKind Kind;
		public string Text;
	}

	/// <summary>Splits IEC text into tokens. The scanner options are not used.</summary>
	public class Scanner : IScanner
	{
		public Scanner(string stText)
		{
			Initialize(stText);
		}

		public string Text { get; private set; }

		public void Initialize(string stText)
		{
			Text = stText ?? string.Empty;
		}

		internal List<Token> Tokenize()
		{
			var tokens = new List<Token>();
			string st = Text;
			int i = 0;
			while (true)
			{
				while (i < st.Length && char.IsWhiteSpace(st[i]))
				{
					i++;
				}
				if (i < st.Length - 1 && st[i] == '(' && st[i + 1] == '*')
				{
					int iEnd = st.IndexOf("*)", i + 2, StringComparison.Ordinal);
					i = iEnd < 0 ? st.Length : iEnd + 2;
					continue;
				}
				if (i < st.Length - 1 && st[i] == '/' && st[i + 1] == '/')
				{
					i = st.Length;
				}
				if (i >= st.Length)
				{
					tokens.Add(new Token { Kind = TokenKind.End, Text = string.Empty });
					return tokens;
				}
				int iStart = i;
				char c = st[i];
				TokenKind kind;
				if (char.IsLetter(c) || c == '_')
				{
					while (i < st.Length && (char.IsLetterOrDigit(st[i]) || st[i] == '_'))
					{
						i++;
					}
					kind = TokenKind.Identifier;
					if (i < st.Length && st[i] == '#')
					{
						i = SkipLiteralBody(st, i + 1);
						kind = TokenKind.Literal;
					}
					else
					{
						string stWord = st.Substring(iStart, i - iStart);
						if (string.Equals(stWord, "TRUE", StringComparison.OrdinalIgnoreCase) || string.Equals(stWord, "FALSE", StringComparison.OrdinalIgnoreCase))
						{
							kind = TokenKind.Literal;
						}
					}
				}
				else if (char.IsDigit(c))
				{
					while (i < st.Length && (char.IsDigit(st[i]) || st[i] == '_'))
					{
						i++;
					}
					if (i < st.Length && st[i] == '#')
					{
						i++;
						while (i < st.Length && (Uri.IsHexDigit(st[i]) || st[i] == '_'))
						{
							i++;
						}
					}
					else
					{
						if (i < st.Length - 1 && st[i] == '.' && char.IsDigit(st[i + 1]))
						{
							i++;
							while (i < st.Length && (char.IsDigit(st[i]) || st[i] == '_'))
							{
								i++;
							}
						}
						if (i < st.Length && (st[i] == 'e' || st[i] == 'E'))
						{
							int j = i + 1;
							if (j < st.Length && (st[j] == '+' || st[j] == '-'))
							{
								j++;
							}
							if (j < st.Length && char.IsDigit(st[j]))
							{
								i = j;
								while (i < st.Length && char.IsDigit(st[i]))
								{
									i++;
								}
							}
						}
					}
					kind = TokenKind.Literal;
				}
				else if (c == '\'' || c == '"')
				{
					i++;
					while (i < st.Length && st[i] != c)
					{
						i += st[i] == '$' ? 2 : 1;
					}
					if (i >= st.Length)
					{
						kind = TokenKind.Error;
						i = st.Length;
					}
					else
					{
						i++;
						kind = TokenKind.Literal;
					}
				}
				else
				{
					i++;
					switch (c)
					{
						case '.': kind = TokenKind.Dot; break;
						case '[': kind = TokenKind.LBracket; break;
						case ']': kind = TokenKind.RBracket; break;
						case ',': kind = TokenKind.Comma; break;
						case '^': kind = TokenKind.Caret; break;
						case '-': kind = TokenKind.Minus; break;
						case '+': kind = TokenKind.Plus; break;
						default: kind = TokenKind.Error; break;
					}
				}
				tokens.Add(new Token { Kind = kind, Text = st.Substring(iStart, i - iStart) });
			}
		}

		/// <summary>The end of a typed literal's body (e.g. "-5", "1s500ms", "2024-01-31-12:00:00").</summary>
		private static int SkipLiteralBody(string st, int i)
		{
			while (i < st.Length && (char.IsLetterOrDigit(st[i]) || "_.:#+-".IndexOf(st[i]) >= 0))
			{
				i++;
			}
			return i;
		}
	}

	/// <summary>Parses type names and variable access expressions from its scanner.</summary>
	public class Parser : IParser3
	{
		private readonly Scanner _scanner;
		private readonly Func<string, ICompiledType> _findEnumType;
		private List<Token> _tokens;
		private int _iPos;

		/// <param name="findEnumType">Finds an enumeration type by name, or gives null; may be null.</param>
		public Parser(Scanner scanner, Func<string, ICompiledType> findEnumType)
		{
			_scanner = scanner ?? throw new ArgumentNullException(nameof(scanner));
			_findEnumType = findEnumType;
		}

		/// <summary>An elementary type keyword (any letter case) or the name of an enumeration; null otherwise.</summary>
		public ICompiledType ParseTypeDeclaration()
		{
			List<Token> tokens = _scanner.Tokenize();
			if (tokens.Count != 2 || tokens[0].Kind != TokenKind.Identifier)
			{
				return null;
			}
			return ElementaryTypes.FromKeyword(tokens[0].Text) ?? _findEnumType?.Invoke(tokens[0].Text);
		}

		public IExpression ParseExpression()
		{
			_tokens = _scanner.Tokenize();
			_iPos = 0;
			Expression expr = ParseSigned();
			return expr != null && Current.Kind == TokenKind.End ? expr : null;
		}

		private Token Current
		{
			get { return _tokens[_iPos]; }
		}

		private Expression ParseSigned()
		{
			if ((Current.Kind == TokenKind.Minus || Current.Kind == TokenKind.Plus) && _tokens[_iPos + 1].Kind == TokenKind.Literal)
			{
				string stSign = Current.Kind == TokenKind.Minus ? "-" : string.Empty;
				_iPos++;
				LiteralExpression literal = LiteralExpression.Create(stSign + Current.Text);
				_iPos++;
				return literal != null && (literal.Value == null || literal.Value is bool || literal.Value is string) ? null : literal;
			}
			return ParsePostfix();
		}

		private Expression ParsePostfix()
		{
			Expression expr;
			switch (Current.Kind)
			{
				case TokenKind.Identifier:
					expr = new IdentifierExpression(Current.Text);
					break;
				case TokenKind.Literal:
					expr = LiteralExpression.Create(Current.Text);
					break;
				default:
					return null;
			}
			_iPos++;
			while (expr != null)
			{
				switch (Current.Kind)
				{
					case TokenKind.Dot:
						_iPos++;
						if (Current.Kind == TokenKind.Identifier)
						{
							expr = new CompoAccessExpression(expr, new IdentifierExpression(Current.Text));
						}
						else if (Current.Kind == TokenKind.Literal && Current.Text.All(char.IsDigit))
						{
							expr = new CompoAccessExpression(expr, LiteralExpression.Create(Current.Text));
						}
						else
						{
							return null;
						}
						_iPos++;
						break;
					case TokenKind.LBracket:
						_iPos++;
						var indices = new List<Expression>();
						while (true)
						{
							Expression index = ParseSigned();
							if (index == null)
							{
								return null;
							}
							indices.Add(index);
							if (Current.Kind == TokenKind.Comma)
							{
								_iPos++;
								continue;
							}
							if (Current.Kind != TokenKind.RBracket)
							{
								return null;
							}
							_iPos++;
							break;
						}
						expr = new IndexAccessExpression(expr, indices);
						break;
					case TokenKind.Caret:
						_iPos++;
						expr = new DerefExpression(expr);
						break;
					default:
						return expr;
				}
			}
			return null;
		}
	}

	/// <summary>What a typified expression denotes.</summary>
	internal enum ExprKind
	{
		Untyped,
		Variable,
		BitAccess,
		Constant,
		Literal,
		GlobalVariableList,
		EnumerationType
	}

	/// <summary>
	/// An expression node; typifying it (ExpressionTypifier) sets what it denotes, its type and the
	/// variable it refers to.
	/// </summary>
	internal abstract class Expression : IExpression3
	{
		public ICompiledType Type { get; set; }

		public ExprKind Kind { get; set; }

		/// <summary>The variable or enumeration constant the expression refers to.</summary>
		public Variable Variable { get; set; }

		/// <summary>The signature named by the expression (a global variable list or an enumeration).</summary>
		public Signature Signature { get; set; }

		/// <summary>The application the expression was typified in.</summary>
		public AppSymbols Symbols { get; set; }

		public IVariable GetVariable(IScope scope)
		{
			return Variable;
		}

		/// <summary>This node and all nodes below it.</summary>
		public virtual IEnumerable<Expression> Nodes()
		{
			yield return this;
		}
	}

	internal sealed class IdentifierExpression : Expression
	{
		public IdentifierExpression(string stName)
		{
			Name = stName;
		}

		public string Name { get; }

		public override string ToString()
		{
			return Name;
		}
	}

	internal sealed class LiteralExpression : Expression, ILiteralExpression
	{
		private LiteralExpression(string stText)
		{
			Text = stText;
		}

		public string Text { get; }

		/// <summary>The value of an elementary literal; null for an enumeration literal ("E#C").</summary>
		public object Value { get; private set; }

		public TypeClass LiteralClass { get; private set; }

		/// <summary>The literal of the text, or null if the text is no literal.</summary>
		public static LiteralExpression Create(string stText)
		{
			var literal = new LiteralExpression(stText);
			object value;
			TypeClass tc;
			if (IecLiterals.TryParse(stText, out value, out tc))
			{
				literal.Value = value;
				literal.LiteralClass = tc;
				return literal;
			}
			if (stText.Length >= 2 && (stText[0] == '\'' || stText[0] == '"'))
			{
				literal.Value = stText;
				return literal;
			}
			int iHash = stText.IndexOf('#');
			if (iHash > 0 && char.IsLetter(stText[0]) && stText.IndexOf('#', iHash + 1) < 0)
			{
				literal.LiteralClass = TypeClass.Enum;
				return literal;
			}
			return null;
		}

		public override string ToString()
		{
			return Text;
		}
	}

	/// <summary>"Left.Right": a member of a variable list or enumeration, or a bit of a variable ("x.3").</summary>
	internal sealed class CompoAccessExpression : Expression, ICompoAccessExpression
	{
		public CompoAccessExpression(Expression left, Expression right)
		{
			LeftExpr = left;
			RightExpr = right;
		}

		public Expression LeftExpr { get; }

		public Expression RightExpr { get; }

		public IExpression Left
		{
			get { return LeftExpr; }
		}

		public IExpression Right
		{
			get { return RightExpr; }
		}

		public override IEnumerable<Expression> Nodes()
		{
			return base.Nodes().Concat(LeftExpr.Nodes()).Concat(RightExpr.Nodes());
		}

		public override string ToString()
		{
			return LeftExpr + "." + RightExpr;
		}
	}

	internal sealed class IndexAccessExpression : Expression
	{
		public IndexAccessExpression(Expression baseExpr, List<Expression> indices)
		{
			BaseExpr = baseExpr;
			Indices = indices;
		}

		public Expression BaseExpr { get; }

		public List<Expression> Indices { get; }

		public override IEnumerable<Expression> Nodes()
		{
			return base.Nodes().Concat(BaseExpr.Nodes()).Concat(Indices.SelectMany(e => e.Nodes()));
		}

		public override string ToString()
		{
			return BaseExpr + "[" + string.Join(", ", Indices.Select(e => e.ToString())) + "]";
		}
	}

	internal sealed class DerefExpression : Expression
	{
		public DerefExpression(Expression baseExpr)
		{
			BaseExpr = baseExpr;
		}

		public Expression BaseExpr { get; }

		public override IEnumerable<Expression> Nodes()
		{
			return base.Nodes().Concat(BaseExpr.Nodes());
		}

		public override string ToString()
		{
			return BaseExpr + "^";
		}
	}

	/// <summary>
	/// Types an expression in the symbols of one application: a global variable ("x" or "GVL.x"),
	/// a bit of an integer or bit string variable ("GVL.x.3"), an enumeration constant ("C",
	/// "E.C", "E#C") or a literal. Everything else gives an error message.
	/// </summary>
	internal sealed class ExpressionTypifier
	{
		private readonly AppSymbols _symbols;
		private readonly List<string> _errors;

		public ExpressionTypifier(AppSymbols symbols, List<string> errors)
		{
			_symbols = symbols;
			_errors = errors;
		}

		/// <summary>Types expr; a name of a variable list or enumeration is an error unless bAllowNamespace.</summary>
		public bool Typify(Expression expr, bool bAllowNamespace)
		{
			int nErrors = _errors.Count;
			Visit(expr);
			if (_errors.Count == nErrors && !bAllowNamespace
				&& (expr.Kind == ExprKind.GlobalVariableList || expr.Kind == ExprKind.EnumerationType))
			{
				_errors.Add(string.Format("'{0}' is no value", expr));
			}
			return _errors.Count == nErrors;
		}

		private void Visit(Expression expr)
		{
			expr.Symbols = _symbols;
			if (expr is IdentifierExpression)
			{
				VisitIdentifier((IdentifierExpression)expr);
			}
			else if (expr is LiteralExpression)
			{
				VisitLiteral((LiteralExpression)expr);
			}
			else if (expr is CompoAccessExpression)
			{
				VisitCompoAccess((CompoAccessExpression)expr);
			}
			else if (expr is IndexAccessExpression)
			{
				var index = (IndexAccessExpression)expr;
				Visit(index.BaseExpr);
				_errors.Add(string.Format("'{0}' is no array", index.BaseExpr));
			}
			else if (expr is DerefExpression)
			{
				var deref = (DerefExpression)expr;
				Visit(deref.BaseExpr);
				_errors.Add(string.Format("'{0}' is no pointer", deref.BaseExpr));
			}
		}

		private void VisitIdentifier(IdentifierExpression expr)
		{
			Variable global = _symbols.GlobalVariableList.Find(expr.Name);
			if (global != null)
			{
				SetVariable(expr, global);
				return;
			}
			if (string.Equals(expr.Name, _symbols.GlobalVariableList.Name, StringComparison.OrdinalIgnoreCase))
			{
				expr.Kind = ExprKind.GlobalVariableList;
				expr.Signature = _symbols.GlobalVariableList;
				return;
			}
			Signature enumSignature = _symbols.FindEnum(expr.Name);
			if (enumSignature != null)
			{
				expr.Kind = ExprKind.EnumerationType;
				expr.Signature = enumSignature;
				return;
			}
			List<Variable> constants = _symbols.FindEnumConstants(expr.Name);
			if (constants.Count == 1)
			{
				SetConstant(expr, constants[0]);
				return;
			}
			_errors.Add(constants.Count > 1
				? string.Format("Ambiguous use of name '{0}'", expr.Name)
				: string.Format("Identifier '{0}' not defined", expr.Name));
		}

		private void VisitLiteral(LiteralExpression expr)
		{
			if (expr.Value is string)
			{
				_errors.Add(string.Format("String literal {0} is not supported here", expr.Text));
				return;
			}
			if (expr.Value != null)
			{
				CompiledType elementary = ElementaryTypes.FromClass(expr.LiteralClass);
				expr.Type = new LiteralType(expr.LiteralClass, elementary?.Name ?? expr.LiteralClass.ToString().ToUpperInvariant(),
					elementary?.ByteSize ?? 0, expr.Value);
				expr.Kind = ExprKind.Literal;
				return;
			}
			int iHash = expr.Text.IndexOf('#');
			string stEnum = expr.Text.Substring(0, iHash).Trim();
			Signature enumSignature = _symbols.FindEnum(stEnum);
			Variable constant = enumSignature?.Find(expr.Text.Substring(iHash + 1).Trim());
			if (constant == null)
			{
				_errors.Add(enumSignature == null
					? string.Format("Unknown type '{0}'", stEnum)
					: string.Format("'{0}' is no constant of '{1}'", expr.Text.Substring(iHash + 1).Trim(), enumSignature.Name));
				return;
			}
			SetConstant(expr, constant);
		}

		private void VisitCompoAccess(CompoAccessExpression expr)
		{
			Visit(expr.LeftExpr);
			Expression left = expr.LeftExpr;
			if (left.Kind == ExprKind.Untyped)
			{
				return;
			}
			var rightName = expr.RightExpr as IdentifierExpression;
			if (left.Kind == ExprKind.GlobalVariableList || left.Kind == ExprKind.EnumerationType)
			{
				Variable member = rightName != null ? left.Signature.Find(rightName.Name) : null;
				if (member == null)
				{
					_errors.Add(string.Format("'{0}' is no component of '{1}'", expr.RightExpr, left));
					return;
				}
				expr.RightExpr.Symbols = _symbols;
				if (member.IsEnumConstant)
				{
					SetConstant(expr.RightExpr, member);
					SetConstant(expr, member);
				}
				else
				{
					SetVariable(expr.RightExpr, member);
					SetVariable(expr, member);
				}
				return;
			}
			var bit = expr.RightExpr as LiteralExpression;
			if (left.Kind == ExprKind.Variable && bit != null && IecLiterals.IsIntegral(bit.Value))
			{
				int nBits = left.Type.Size(null) * 8;
				long lBit = Convert.ToInt64(bit.Value);
				if (!ElementaryTypes.IsInteger(left.Type.Class) && !ElementaryTypes.IsBitString(left.Type.Class))
				{
					_errors.Add(string.Format("Bit access is not possible on '{0}' of type {1}", left, left.Type));
					return;
				}
				if (lBit >= nBits)
				{
					_errors.Add(string.Format("Bit {0} is out of the range of '{1}' (0..{2})", lBit, left, nBits - 1));
					return;
				}
				Visit(bit);
				expr.Kind = ExprKind.BitAccess;
				expr.Type = ElementaryTypes.Bool;
				expr.Variable = left.Variable;
				return;
			}
			_errors.Add(string.Format("'{0}' is no component of '{1}'", expr.RightExpr, left));
		}

		private void SetVariable(Expression expr, Variable variable)
		{
			if (variable.Type == null)
			{
				_errors.Add(string.Format("Type '{0}' of '{1}' is not known", variable.TypeName, variable.OrgName));
				return;
			}
			expr.Kind = ExprKind.Variable;
			expr.Variable = variable;
			expr.Type = variable.Type;
			expr.Signature = variable.Owner;
		}

		private static void SetConstant(Expression expr, Variable constant)
		{
			expr.Kind = ExprKind.Constant;
			expr.Variable = constant;
			expr.Type = constant.Type;
			expr.Signature = constant.Owner;
		}
	}
}
