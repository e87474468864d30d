// Stand-in for the host IDE's application object: not the real one. It holds only the members the Trace
// plug-in calls, and the declarations of the application that the language model stand-in and the
// simulated controller read.
using System.Collections.Generic;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.ApplicationObject
{
	public interface IApplicationObject : IObject
	{
	}

	/// <summary>An application with its global variables and enumeration types.</summary>
	public class ApplicationObject : ObjectBase, IApplicationObject
	{
		/// <summary>Name of the global variable list that declares the variables.</summary>
		public string GlobalVariableListName { get; set; } = "GVL";

		public List<VariableDeclaration> GlobalVariables { get; } = new List<VariableDeclaration>();

		public List<EnumDeclaration> Enums { get; } = new List<EnumDeclaration>();

		/// <summary>Memory area of the global variables on the controller.</summary>
		public const ushort GLOBAL_AREA = 1;

		/// <summary>
		/// Where the controller keeps a global variable: its byte offset in GLOBAL_AREA and its size.
		/// The variables lie in declaration order, each aligned to its size. False for an unknown
		/// name or a type without known size.
		/// </summary>
		public bool GetVariableAddress(string stName, out uint uiOffset, out uint uiSize)
		{
			uiOffset = 0;
			uiSize = 0;
			foreach (VariableDeclaration decl in GlobalVariables)
			{
				uint uiVarSize = GetTypeSize(decl.Type);
				if (uiVarSize == 0)
					continue;
				uiOffset = (uiOffset + uiVarSize - 1) / uiVarSize * uiVarSize;
				if (string.Equals(decl.Name, stName, System.StringComparison.OrdinalIgnoreCase))
				{
					uiSize = uiVarSize;
					return true;
				}
				uiOffset += uiVarSize;
			}
			return false;
		}

		/// <summary>The variable at the offset in GLOBAL_AREA, or null.</summary>
		public VariableDeclaration FindVariableAt(uint uiOffset)
		{
			foreach (VariableDeclaration decl in GlobalVariables)
			{
				if (GetVariableAddress(decl.Name, out uint uiVarOffset, out uint uiSize) && uiVarOffset == uiOffset)
					return decl;
			}
			return null;
		}

		/// <summary>Size in bytes of an elementary type or of an enumeration of this application (2 bytes).</summary>
		public uint GetTypeSize(string stType)
		{
			switch (stType.ToUpperInvariant())
			{
				case "BOOL": case "BYTE": case "SINT": case "USINT":
					return 1;
				case "INT": case "UINT": case "WORD":
					return 2;
				case "DINT": case "UDINT": case "DWORD": case "REAL": case "TIME": case "TOD": case "TIME_OF_DAY": case "DATE": case "DT": case "DATE_AND_TIME":
					return 4;
				case "LINT": case "ULINT": case "LWORD": case "LREAL": case "LTIME":
					return 8;
				default:
					return Enums.Exists(e => string.Equals(e.Name, stType, System.StringComparison.OrdinalIgnoreCase)) ? 2u : 0u;
			}
		}
	}

	/// <summary>One declared variable: name, IEC type, initial value and comment.</summary>
	public class VariableDeclaration
	{
		public VariableDeclaration(string stName, string stType, string stInitial = null, string stComment = null)
		{
			Name = stName;
			Type = stType;
			Initial = stInitial;
			Comment = stComment;
		}

		public string Name { get; }
		public string Type { get; }
		public string Initial { get; }
		public string Comment { get; }
	}

	/// <summary>An enumeration type with its constants and their values.</summary>
	public class EnumDeclaration
	{
		public EnumDeclaration(string stName, params KeyValuePair<string, long>[] constants)
		{
			Name = stName;
			Constants = new List<KeyValuePair<string, long>>(constants);
		}

		public string Name { get; }
		public List<KeyValuePair<string, long>> Constants { get; }
	}
}
