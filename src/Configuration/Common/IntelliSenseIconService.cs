/*
 * Chooses a small IntelliSense icon for an identifier. Variables get an icon by their declaration
 * flag. Signatures get the object icon from the frame, after finding which project holds the
 * defining object. A null is returned whenever no icon can be found.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.LanguageModelManager.InternalInterfaces;

namespace PELTELOR.ElreVia.Trace.Configuration.Common
{
	internal static class IntelliSenseIconService
	{
		internal static Icon GetIcon(IIdentifierInfo iii)
		{
			if (iii == null)
			{
				throw new ArgumentNullException("iii");
			}

			// The Variable flag is tested before the Signature flag; with neither set, the result
			// is null.
			if ((iii.Flags & IdentifierInfoFlags.Variable) != 0)
			{
				return GetIcon(iii.Variable);
			}
			else if ((iii.Flags & IdentifierInfoFlags.Signature) != 0)
			{
				return GetIcon(iii.Signature);
			}
			else
			{
				return null;
			}
		}

		private static Icon GetIcon(ISignature signature)
		{
			if (signature == null)
			{
				return null;
			}

			IPreCompileContext containingPou;
			((ILanguageModelManager21)APEnvironment.LanguageModelMgr).FindSignature(signature.ObjectGuid, out containingPou);
			if (containingPou == null)
			{
				return null;
			}

			int iProjectHandle = -1;
			string stLibraryPath = containingPou.LibraryPath;

			// An empty library path means the object is in the primary project. Otherwise the
			// project whose Id matches the path, ignoring case, is used. If none matches, the
			// handle stays -1.
			if (stLibraryPath == null || stLibraryPath.Length == 0)
			{
				iProjectHandle = APEnvironment.Engine.Projects.PrimaryProject.Handle;
			}
			else
			{
				var projects = APEnvironment.Engine.Projects.Projects;
				Debug.Assert(projects != null);
				foreach (var project in projects)
				{
					if (string.Compare(project.Id, stLibraryPath, StringComparison.OrdinalIgnoreCase) == 0)
					{
						iProjectHandle = project.Handle;
						break;
					}
				}
			}

			try
			{
				// Any exception in the lookup is swallowed and yields null. The frame is asked for
				// an icon with false first and then with true.
				if (APEnvironment.ObjectMgr.ExistsObject(iProjectHandle, signature.ObjectGuid))
				{
					IMetaObjectStub metaObjectStub = APEnvironment.ObjectMgr.GetMetaObjectStub(iProjectHandle, signature.ObjectGuid);
					Debug.Assert(metaObjectStub != null);
					Icon icon = APEnvironment.Engine.Frame.GetIconForObject(metaObjectStub, false);
					if (icon == null)
					{
						icon = APEnvironment.Engine.Frame.GetIconForObject(metaObjectStub, true);
					}
					return icon;
				}
			}
			catch
			{ }

			return null;
		}

		private static Icon GetIcon(IVariable variable)
		{
			if (variable == null)
			{
				return null;
			}

			// The first matching flag wins. A variable flagged both Input and Static gets
			// VarInputSmall.
			if (variable.GetFlag(VarFlag.Input))
			{
				return IntelliSenseIcons.VarInputSmall;
			}
			else if (variable.GetFlag(VarFlag.Output))
			{
				return IntelliSenseIcons.VarOutputSmall;
			}
			else if (variable.GetFlag(VarFlag.InOut))
			{
				return IntelliSenseIcons.VarInOutSmall;
			}
			else if (variable.GetFlag(VarFlag.Static))
			{
				return IntelliSenseIcons.VarStatSmall;
			}
			else if (variable.GetFlag(VarFlag.Temp))
			{
				return IntelliSenseIcons.VarTempSmall;
			}
			else if (variable.GetFlag(VarFlag.EnumConst))
			{
				return IntelliSenseIcons.EnumSmall;
			}

			// Only after no flag matched is the property check made, through the _IVariable cast.
			_IVariable internalVariable = variable as _IVariable;
			if (internalVariable != null && internalVariable.IsProperty)
			{
				return IntelliSenseIcons.PropertySmall;
			}

			return IntelliSenseIcons.VarSmall;
		}
	}
}
