// Stand-in for the host IDE's symbol information (signatures, variables, compile contexts and scopes): not the
// real one. It holds only the members the Trace plug-in calls. The symbols of an application are built
// from its ApplicationObject: the global variable list and the enumerations.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using PELTELOR.ElreVia.ApplicationObject;
using PELTELOR.ElreVia.Core.ComponentModel;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.LanguageModelManager.InternalInterfaces;

namespace PELTELOR.ElreVia.Core.LanguageModel
{
	/// <summary>A declared variable of a global variable list, or a constant of an enumeration.</summary>
	public class Variable : _IVariable
	{
		public Variable(Signature owner, string stName, string stTypeName, ICompiledType type, string stInitial, string stComment, bool bEnumConstant)
		{
			Owner = owner;
			OrgName = stName;
			TypeName = stTypeName;
			Type = type;
			Initial = stInitial;
			Comment = stComment;
			IsEnumConstant = bEnumConstant;
		}

		public Signature Owner { get; }

		public string OrgName { get; }

		/// <summary>The type as declared.</summary>
		public string TypeName { get; }

		/// <summary>Null when the declared type is not known.</summary>
		public ICompiledType Type { get; }

		IType IVariable.Type
		{
			get { return Type; }
		}

		public string Initial { get; }

		public string Comment { get; }

		public bool IsEnumConstant { get; }

		/// <summary>Variables of an application are never properties.</summary>
		public bool IsProperty
		{
			get { return false; }
		}

		/// <summary>EnumConst for enumeration constants, UnicodeName for names with non-ASCII letters.</summary>
		public bool GetFlag(VarFlag flag)
		{
			switch (flag)
			{
				case VarFlag.EnumConst:
					return IsEnumConstant;
				case VarFlag.UnicodeName:
					return OrgName.Any(c => c > 127);
				default:
					return false;
			}
		}

		/// <summary>The declarations carry no attributes.</summary>
		public bool HasAttribute(string stAttribute)
		{
			return false;
		}

		public string GetAttributeValue(string stAttribute)
		{
			return null;
		}

		public override string ToString()
		{
			return OrgName;
		}
	}

	/// <summary>The signature of a global variable list or of an enumeration.</summary>
	public class Signature : ISignature
	{
		private readonly List<Variable> _variables = new List<Variable>();

		public Signature(string stName, Guid gdObject)
		{
			Name = stName;
			ObjectGuid = gdObject;
		}

		public string Name { get; }

		public Guid ObjectGuid { get; }

		/// <summary>The enumeration type, for an enumeration's signature.</summary>
		public EnumType EnumType { get; set; }

		public List<Variable> Variables
		{
			get { return _variables; }
		}

		public IVariable[] All
		{
			get { return _variables.ToArray<IVariable>(); }
		}

		public Variable Find(string stName)
		{
			return _variables.FirstOrDefault(v => string.Equals(v.OrgName, stName, StringComparison.OrdinalIgnoreCase));
		}

		public override string ToString()
		{
			return Name;
		}
	}

	/// <summary>The symbols of one application, as they are in its ApplicationObject now.</summary>
	public class AppSymbols
	{
		public AppSymbols(int nProjectHandle, Guid gdApplication, ApplicationObject.ApplicationObject app)
		{
			ProjectHandle = nProjectHandle;
			ApplicationGuid = gdApplication;
			Application = app;
			Enums = new List<Signature>();
			foreach (EnumDeclaration decl in app.Enums)
			{
				var signature = new Signature(decl.Name, DerivedGuid(gdApplication, "enum", decl.Name));
				signature.EnumType = new EnumType(decl.Name, signature.ObjectGuid);
				foreach (KeyValuePair<string, long> constant in decl.Constants)
				{
					signature.Variables.Add(new Variable(signature, constant.Key, decl.Name, signature.EnumType,
						constant.Value.ToString(CultureInfo.InvariantCulture), null, true));
				}
				Enums.Add(signature);
			}
			string stGvl = app.GlobalVariableListName ?? string.Empty;
			GlobalVariableList = new Signature(stGvl, DerivedGuid(gdApplication, "gvl", stGvl));
			foreach (VariableDeclaration decl in app.GlobalVariables)
			{
				GlobalVariableList.Variables.Add(new Variable(GlobalVariableList, decl.Name, decl.Type, ResolveType(decl.Type),
					decl.Initial, decl.Comment, false));
			}
		}

		public int ProjectHandle { get; }

		public Guid ApplicationGuid { get; }

		public ApplicationObject.ApplicationObject Application { get; }

		public Signature GlobalVariableList { get; }

		public List<Signature> Enums { get; }

		public IEnumerable<Signature> Signatures
		{
			get { return new[] { GlobalVariableList }.Concat(Enums); }
		}

		public Signature FindEnum(string stName)
		{
			return Enums.FirstOrDefault(s => string.Equals(s.Name, stName, StringComparison.OrdinalIgnoreCase));
		}

		/// <summary>The constants of all enumerations with that name.</summary>
		public List<Variable> FindEnumConstants(string stName)
		{
			return Enums.Select(s => s.Find(stName)).Where(v => v != null).ToList();
		}

		public Signature FindSignature(Guid gdSignature)
		{
			return Signatures.FirstOrDefault(s => s.ObjectGuid == gdSignature);
		}

		/// <summary>An elementary type or an enumeration of this application; null if not known.</summary>
		public ICompiledType ResolveType(string stType)
		{
			return (ICompiledType)ElementaryTypes.FromKeyword(stType) ?? FindEnum(stType)?.EnumType;
		}

		/// <summary>The same guid for the same application, kind and name (the signatures are no project objects).</summary>
		private static Guid DerivedGuid(Guid gdApplication, string stKind, string stName)
		{
			using (MD5 md5 = MD5.Create())
			{
				byte[] name = Encoding.UTF8.GetBytes(stKind + ":" + stName.ToUpperInvariant());
				byte[] data = gdApplication.ToByteArray().Concat(name).ToArray();
				return new Guid(md5.ComputeHash(data));
			}
		}
	}

	/// <summary>Finds the applications of the open projects through the object manager and the engine.</summary>
	public static class SymbolTable
	{
		private static IObjectManager ObjectManager
		{
			get { return ComponentModel.ComponentModel.Singleton.GetShared<IObjectManager>(); }
		}

		/// <summary>The handles of the open projects, the primary project first.</summary>
		public static IEnumerable<int> ProjectHandles()
		{
			IProjectManager projects = ComponentModel.ComponentModel.Singleton.GetShared<IEngine9>().Projects;
			var handles = new List<int>();
			if (projects?.PrimaryProject != null)
			{
				handles.Add(projects.PrimaryProject.Handle);
			}
			foreach (IProject project in projects?.Projects ?? new IProject[0])
			{
				if (project != null && !handles.Contains(project.Handle))
				{
					handles.Add(project.Handle);
				}
			}
			return handles;
		}

		public static bool IsPrimaryProject(int nProjectHandle)
		{
			IProject primary = ComponentModel.ComponentModel.Singleton.GetShared<IEngine9>().Projects?.PrimaryProject;
			return primary != null && primary.Handle == nProjectHandle;
		}

		/// <summary>The library path of a project's contexts: empty for the primary project, else its Id.</summary>
		public static string LibraryPath(int nProjectHandle)
		{
			if (IsPrimaryProject(nProjectHandle))
			{
				return string.Empty;
			}
			IProject project = ComponentModel.ComponentModel.Singleton.GetShared<IEngine9>().Projects?.GetProjectByHandle(nProjectHandle);
			return project?.Id ?? string.Empty;
		}

		/// <summary>The symbols of the application in the project, or null if it is no application there.</summary>
		public static AppSymbols Find(int nProjectHandle, Guid gdApplication)
		{
			IObjectManager om = ObjectManager;
			if (gdApplication == Guid.Empty || !om.ExistsObject(nProjectHandle, gdApplication))
			{
				return null;
			}
			var app = om.GetObjectToRead(nProjectHandle, gdApplication).Object as ApplicationObject.ApplicationObject;
			return app != null ? new AppSymbols(nProjectHandle, gdApplication, app) : null;
		}

		/// <summary>The symbols of the application in any open project, or null.</summary>
		public static AppSymbols Find(Guid gdApplication)
		{
			foreach (int nHandle in ProjectHandles())
			{
				AppSymbols symbols = Find(nHandle, gdApplication);
				if (symbols != null)
				{
					return symbols;
				}
			}
			return null;
		}

		/// <summary>The symbols of the application that contains the object (or is it), or null.</summary>
		public static AppSymbols FindContaining(int nProjectHandle, Guid gdObject)
		{
			IObjectManager om = ObjectManager;
			Guid gd = gdObject;
			while (gd != Guid.Empty && om.ExistsObject(nProjectHandle, gd))
			{
				IMetaObjectStub stub = om.GetMetaObjectStub(nProjectHandle, gd);
				if (typeof(ApplicationObject.ApplicationObject).IsAssignableFrom(stub.ObjectType))
				{
					return Find(nProjectHandle, gd);
				}
				gd = stub.ParentObjectGuid;
			}
			return null;
		}

		/// <summary>The symbols of all applications of the open projects.</summary>
		public static IEnumerable<AppSymbols> All()
		{
			IObjectManager om = ObjectManager;
			foreach (int nHandle in ProjectHandles())
			{
				foreach (Guid gd in om.GetAllObjects(nHandle))
				{
					if (typeof(ApplicationObject.ApplicationObject).IsAssignableFrom(om.GetMetaObjectStub(nHandle, gd).ObjectType))
					{
						AppSymbols symbols = Find(nHandle, gd);
						if (symbols != null)
						{
							yield return symbols;
						}
					}
				}
			}
		}

		/// <summary>
		/// Parses stExpression and types it in the application; null with the reasons in errors when
		/// it does not parse or does not type.
		/// </summary>
		internal static Expression ParseAndTypify(AppSymbols symbols, string stExpression, bool bAllowNamespace, List<string> errors)
		{
			var parser = new Parser(new Scanner(stExpression), null);
			var expr = parser.ParseExpression() as Expression;
			if (expr == null)
			{
				errors.Add(string.Format("Syntax error in '{0}'", stExpression));
				return null;
			}
			return new ExpressionTypifier(symbols, errors).Typify(expr, bAllowNamespace) ? expr : null;
		}

		/// <summary>True if the text has a dereference "^" (outside of string literals and comments).</summary>
		internal static bool ContainsDereference(string stText)
		{
			return new Scanner(stText).Tokenize().Any(t => t.Kind == TokenKind.Caret);
		}
	}

	public class GlobalScope : IScope
	{
		public GlobalScope(AppSymbols symbols)
		{
			Symbols = symbols;
		}

		public AppSymbols Symbols { get; }
	}

	public class CompileContext : ICompileContext4
	{
		public CompileContext(AppSymbols symbols)
		{
			Symbols = symbols;
		}

		public AppSymbols Symbols { get; }

		public ISignature GetSignatureById(Guid gdSignature)
		{
			return Symbols.FindSignature(gdSignature);
		}

		public IScope CreateGlobalIScope()
		{
			return new GlobalScope(Symbols);
		}
	}

	public class PreCompileContext : IPreCompileContext
	{
		public PreCompileContext(AppSymbols symbols)
		{
			Symbols = symbols;
		}

		public AppSymbols Symbols { get; }

		public string LibraryPath
		{
			get { return SymbolTable.LibraryPath(Symbols.ProjectHandle); }
		}

		/// <summary>The application's global scope, whatever object of it is given.</summary>
		public IPrecompileScope CreatePrecompileScope(Guid gdObject)
		{
			return new PrecompileScope(Symbols);
		}

		/// <summary>
		/// The members of the variable list or enumeration stAccessPath names ("GVL", "GVL." or
		/// "E_State"); for an empty path the list, the enumerations and the global variables. Empty
		/// for a value, null for a path that does not type. bFlag is always false.
		/// </summary>
		public IIdentifierInfo[] FindSubelements(Guid gdObject, string stAccessPath, FindSubelementsFlags flags, out bool bFlag)
		{
			bFlag = false;
			string stPath = (stAccessPath ?? string.Empty).Trim().TrimEnd('.').Trim();
			if (stPath.Length == 0)
			{
				return Symbols.Signatures.Select(IdentifierInfo.Of)
					.Concat(Symbols.GlobalVariableList.Variables.Select(IdentifierInfo.Of)).ToArray();
			}
			Expression expr = SymbolTable.ParseAndTypify(Symbols, stPath, true, new List<string>());
			if (expr == null)
			{
				return null;
			}
			if (expr.Kind == ExprKind.GlobalVariableList || expr.Kind == ExprKind.EnumerationType)
			{
				return expr.Signature.Variables.Select(IdentifierInfo.Of).ToArray();
			}
			return new IIdentifierInfo[0];
		}
	}

	public class PrecompileScope : IPrecompileScope5
	{
		public PrecompileScope(AppSymbols symbols)
		{
			Symbols = symbols;
		}

		public AppSymbols Symbols { get; }

		/// <summary>The variables, constants, variable lists and enumerations the expression names.</summary>
		public IIdentifierInfo[] GetIdentifierInfo(string stExpression)
		{
			Expression expr = SymbolTable.ParseAndTypify(Symbols, stExpression ?? string.Empty, true, new List<string>());
			if (expr == null)
			{
				return null;
			}
			var infos = new List<IIdentifierInfo>();
			foreach (Expression node in expr.Nodes())
			{
				if (node is IdentifierExpression || (node is LiteralExpression && node.Kind == ExprKind.Constant))
				{
					if (node.Variable != null)
					{
						infos.Add(IdentifierInfo.Of(node.Variable));
					}
					else if (node.Signature != null)
					{
						infos.Add(IdentifierInfo.Of(node.Signature));
					}
				}
			}
			return infos.Count > 0 ? infos.ToArray() : null;
		}
	}

	public class IdentifierInfo : IIdentifierInfo
	{
		public IdentifierInfoFlags Flags { get; set; }
		public string Name { get; set; }
		public string Comment { get; set; }
		public IVariable Variable { get; set; }
		public ISignature Signature { get; set; }

		/// <summary>A variable or constant with the signature that declares it.</summary>
		public static IIdentifierInfo Of(Variable variable)
		{
			return new IdentifierInfo { Flags = IdentifierInfoFlags.Variable, Name = variable.OrgName, Comment = variable.Comment, Variable = variable, Signature = variable.Owner };
		}

		public static IIdentifierInfo Of(Signature signature)
		{
			return new IdentifierInfo { Flags = IdentifierInfoFlags.Signature, Name = signature.Name, Signature = signature };
		}
	}
}
