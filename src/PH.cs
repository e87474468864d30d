using System;
using System.Collections.Generic;
using System.Linq;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.InputAssistant;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.Trace
{
	/// <summary>
	/// Parameter helper: finds the device parameters that a parameter location (ParamLoc) names in
	/// the devices of the primary project, and gives their visible names. A parameter is shown
	/// by its display path "Device.Parameter{.Element}".
	/// </summary>
	internal static class PH
	{
		public static bool IsParamLoc(string stParam)
		{
			return ParamLoc.Parse(stParam) != null;
		}

		public static bool ParameterExists(string stParamLoc)
		{
			ParamLoc pl = ParamLoc.Parse(stParamLoc);
			return pl != null && FindParameter(pl) != null;
		}

		/// <summary>
		/// The device parameter at the location, with the chain of its data elements; null if no
		/// device of the primary project has it.
		/// </summary>
		public static ParamInst FindParameter(ParamLoc pl)
		{
			IProject proj = APEnvironment.Engine.Projects.PrimaryProject;
			if (pl == null || proj == null)
				return null;
			foreach (Guid gdObj in APEnvironment.ObjectMgr.GetAllObjects(proj.Handle))
			{
				IParameterSet ps = (APEnvironment.ObjectMgr.GetObjectToRead(proj.Handle, gdObj).Object as IDeviceObject5)?.DeviceParameterSet;
				IParameter parameter = ps?.GetParameter(pl.ParameterId);
				if (parameter == null)
					continue;
				var elems = new List<IDataElement4> { parameter };
				foreach (string stElement in pl.SubElements)
				{
					IDataElement4 elem = elems[elems.Count - 1].GetSubElement(stElement);
					if (elem == null)
						return null;
					elems.Add(elem);
				}
				return new ParamInst(proj.Handle, gdObj, elems, ps.ModuleType, ps.Instance);
			}
			return null;
		}

		/// <summary>
		/// Visible name of a parameter: the names of its data elements, with bWithDevice the
		/// display path that starts with the device name, with bParamString followed by the
		/// location in brackets.
		/// </summary>
		public static string VisibleName(ParamInst pi, bool bParamString, bool bWithDevice)
		{
			string stName = string.Join(".", pi.Elements.Select(elem => elem.VisibleName));
			if (bWithDevice)
				stName = APEnvironment.ObjectMgr.GetMetaObjectStub(pi.ProjectHandle, pi.DeviceGuid).Name + "." + stName;
			if (bParamString)
				stName += " (" + ParamLocOf(pi) + ")";
			return stName;
		}

		/// <summary>
		/// s. VisibleName(ParamInst, ...); an unknown parameter is named by its location.
		/// </summary>
		public static string VisibleName(ParamLoc pl, bool bParamString, bool bWithDevice)
		{
			ParamInst pi = FindParameter(pl);
			return pi != null ? VisibleName(pi, bParamString, bWithDevice) : pl.ToString();
		}

		/// <summary>
		/// s. VisibleName(ParamInst, ...); text that is no parameter location is given back as it is.
		/// </summary>
		public static string VisibleName(string stParamLoc, bool bParamString, bool bWithDevice)
		{
			ParamLoc pl = ParamLoc.Parse(stParamLoc);
			return pl != null ? VisibleName(pl, bParamString, bWithDevice) : stParamLoc;
		}

		/// <summary>
		/// The name to show for a traced expression: the visible name of a parameter, any other
		/// expression as it is.
		/// </summary>
		public static string DisplayName(string stVariable)
		{
			return VisibleName(stVariable, false, false);
		}

		public static string DisplayName(TraceSignal ts)
		{
			return DisplayName(ts, false);
		}

		/// <summary>
		/// With bHideInstancePaths a variable is shown without the instance path before its last
		/// component, e.g. "PLC_PRG.fbMotor.rSpeed" as "rSpeed".
		/// </summary>
		public static string DisplayName(TraceSignal ts, bool bHideInstancePaths)
		{
			string stName = DisplayName(ts.VariableName);
			if (bHideInstancePaths && !IsParamLoc(ts.VariableName))
				stName = stName.Substring(stName.LastIndexOf('.') + 1);
			return stName;
		}

		/// <summary>
		/// The parameters of the devices that the input assistant offers for the application, as
		/// a tree: device, parameter, data element.
		/// </summary>
		public static IInputAssistantItem[] DetermineParamInputAssistantItems(int nProj, Guid gdApp)
		{
			IIntelliSenseBuilder builder = APEnvironment.CreateIntelliSenseBuilder();
			builder.Categories = new IInputAssistantCategory[] { ConfH.CreateParamInputCategory() };
			return builder.GetItems(string.Empty, nProj, gdApp);
		}

		/// <summary>
		/// The location of the parameter whose display path is given, if the items offer it.
		/// </summary>
		public static ParamLoc FindParamLocByDisplayPath(IInputAssistantItem[] paramInputAssistantItems, string stDisplayPath)
		{
			if (paramInputAssistantItems == null || string.IsNullOrEmpty(stDisplayPath))
				return null;
			string[] path = stDisplayPath.Split('.');
			IInputAssistantItem[] items = paramInputAssistantItems;
			for (int i = 0; i < path.Length; i++)
			{
				IInputAssistantItem2 item = items.OfType<IInputAssistantItem2>().FirstOrDefault(it => ConfH.StrEqI(it.Name, path[i].Trim()));
				if (item == null)
					return null;
				if (i == path.Length - 1)
					return item.Selectable ? FindParamLocByNames(path) : null;
				items = item.GetItems();
			}
			return null;
		}

		public static ParamLoc FindParamLocByDisplayPath(int nProj, Guid gdApp, string stDisplayPath)
		{
			return FindParamLocByDisplayPath(DetermineParamInputAssistantItems(nProj, gdApp), stDisplayPath);
		}

		/// <summary>
		/// Resolves "Device.Parameter{.Element}" in the primary project.
		/// </summary>
		static ParamLoc FindParamLocByNames(string[] path)
		{
			IProject proj = APEnvironment.Engine.Projects.PrimaryProject;
			if (proj == null || path.Length < 2)
				return null;
			foreach (Guid gdObj in APEnvironment.ObjectMgr.GetAllObjects(proj.Handle))
			{
				IMetaObject mo = APEnvironment.ObjectMgr.GetObjectToRead(proj.Handle, gdObj);
				IParameterSet ps = (mo.Object as IDeviceObject5)?.DeviceParameterSet;
				if (ps == null || !ConfH.StrEqI(mo.Name, path[0].Trim()))
					continue;
				IParameter parameter = ps.FirstOrDefault(p => ConfH.StrEqI(p.VisibleName, path[1].Trim()));
				if (parameter == null)
					return null;
				var elements = new List<string>();
				IDataElement4 elem = parameter;
				for (int i = 2; i < path.Length && elem != null; i++)
				{
					elem = elem.SubElements.FirstOrDefault(e => ConfH.StrEqI(e.VisibleName, path[i].Trim()));
					elements.Add(elem?.Identifier);
				}
				return elem != null ? new ParamLoc((uint)parameter.Id, elements) : null;
			}
			return null;
		}

		static ParamLoc ParamLocOf(ParamInst pi)
		{
			return new ParamLoc((uint)pi.Parameter.Id, pi.Elements.Skip(1).Select(elem => elem.Identifier));
		}
	}
}
