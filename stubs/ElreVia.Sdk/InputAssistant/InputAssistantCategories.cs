// Stand-in for the host IDE's input assistant categories and IntelliSense items: not the real one. It holds
// only the members the Trace plug-in calls: the global variables of an application and the device
// parameters of a project.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using PELTELOR.ElreVia.Core.ComponentModel;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.InputAssistant
{
	/// <summary>A category that lists its own items.</summary>
	internal interface IItemSource
	{
		/// <summary>The top-level items of the category for the application in the project.</summary>
		IInputAssistantItem[] CreateItems(int nProjectHandle, Guid gdApplication);
	}

	/// <summary>An entry of the input assistant; InsertText is the text it gives back when chosen.</summary>
	public class InputAssistantItem : IInputAssistantItem2
	{
		public InputAssistantItem(string stName, string stComment, bool bSelectable, string stInsertText)
		{
			Name = stName;
			Comment = stComment;
			Selectable = bSelectable;
			InsertText = stInsertText;
		}

		public string Name { get; }
		public string Comment { get; }
		public bool Selectable { get; }
		public string InsertText { get; }

		/// <summary>No icons in the stand-in.</summary>
		public Icon Icon
		{
			get { return null; }
		}

		public List<IInputAssistantItem> Children { get; } = new List<IInputAssistantItem>();

		public IInputAssistantItem[] GetItems()
		{
			return Children.ToArray();
		}

		public override string ToString()
		{
			return Name;
		}
	}

	/// <summary>
	/// The global variables of the application as "GVL.x", those of the type classes only when
	/// typeClasses is set (Any, AnyInt, AnyNum, AnyReal and AnyBit stand for their families), and
	/// only those CallbackVariable accepts. There are no system variables; the flags are kept.
	/// </summary>
	public class VariablesInputAssistantCategory : IVariablesInputAssistantCategory, IItemSource
	{
		public string Name { get; set; } = "Variables";

		public AcceptVariableEventHandler CallbackVariable { get; set; }

		public TypeClass[] typeClasses { get; set; }

		public CategoryFlags Flags { get; private set; } = CategoryFlags.Grid | CategoryFlags.SystemVariables;

		public void SetFlag(CategoryFlags flag, bool bValue)
		{
			Flags = bValue ? Flags | flag : Flags & ~flag;
		}

		public IInputAssistantItem[] CreateItems(int nProjectHandle, Guid gdApplication)
		{
			AppSymbols symbols = SymbolTable.Find(nProjectHandle, gdApplication) ?? SymbolTable.Find(gdApplication);
			if (symbols == null)
			{
				return new IInputAssistantItem[0];
			}
			var pcc = new PreCompileContext(symbols);
			Signature gvl = symbols.GlobalVariableList;
			return gvl.Variables
				.Where(v => v.Type != null && IsAccepted(v.Type.Class)
					&& (CallbackVariable == null || CallbackVariable(pcc, gvl, v, gvl, gvl)))
				.Select(v => (IInputAssistantItem)new InputAssistantItem(gvl.Name + "." + v.OrgName, v.Comment, true, gvl.Name + "." + v.OrgName))
				.ToArray();
		}

		private bool IsAccepted(TypeClass tc)
		{
			if (typeClasses == null || typeClasses.Length == 0)
			{
				return true;
			}
			foreach (TypeClass allowed in typeClasses)
			{
				if (allowed == tc || allowed == TypeClass.Any
					|| (allowed == TypeClass.AnyInt && ElementaryTypes.IsInteger(tc))
					|| (allowed == TypeClass.AnyReal && ElementaryTypes.IsReal(tc))
					|| (allowed == TypeClass.AnyNum && (ElementaryTypes.IsInteger(tc) || ElementaryTypes.IsReal(tc)))
					|| (allowed == TypeClass.AnyBit && (ElementaryTypes.IsBool(tc) || ElementaryTypes.IsBitString(tc))))
				{
					return true;
				}
			}
			return false;
		}
	}

	/// <summary>
	/// The parameters of the devices of the project as a tree: device (its name, not selectable),
	/// parameter and data elements (their visible names). A parameter or element gives back its
	/// parameter location ("P#1001" or "P#1001.Element").
	/// </summary>
	public class ParameterInputAssistantCategory : IInputAssistantCategory2, IItemSource
	{
		public string Name { get; set; } = "Parameters";

		public IInputAssistantItem[] CreateItems(int nProjectHandle, Guid gdApplication)
		{
			IObjectManager om = ComponentModel.Singleton.GetShared<IObjectManager>();
			var items = new List<IInputAssistantItem>();
			foreach (Guid gdObject in om.GetAllObjects(nProjectHandle))
			{
				IMetaObject mo = om.GetObjectToRead(nProjectHandle, gdObject);
				IParameterSet parameters = (mo.Object as IDeviceObject5)?.DeviceParameterSet;
				if (parameters == null)
				{
					continue;
				}
				var device = new InputAssistantItem(mo.Name, null, false, null);
				foreach (IParameter parameter in parameters)
				{
					device.Children.Add(CreateItem(parameter, (uint)parameter.Id, new List<string>()));
				}
				items.Add(device);
			}
			return items.ToArray();
		}

		private static InputAssistantItem CreateItem(IDataElement4 element, uint uiParameterId, List<string> path)
		{
			var item = new InputAssistantItem(element.VisibleName, element.GetTypeString(), true, new ParamLoc(uiParameterId, path).ToString());
			foreach (IDataElement4 sub in element.SubElements)
			{
				item.Children.Add(CreateItem(sub, uiParameterId, new List<string>(path) { sub.Identifier }));
			}
			return item;
		}
	}

	/// <summary>The top-level items of the categories (the access path is not needed for them).</summary>
	public class IntelliSenseBuilder : IIntelliSenseBuilder
	{
		public IInputAssistantCategory[] Categories { get; set; }

		public IInputAssistantItem[] GetItems(string stAccessPath, int nProjectHandle, Guid gdApplication)
		{
			return (Categories ?? new IInputAssistantCategory[0]).OfType<IItemSource>()
				.SelectMany(c => c.CreateItems(nProjectHandle, gdApplication)).ToArray();
		}
	}
}
