/*
 * Answers other plugins' questions about device parameters given as parameter-location strings.
 * Simple lookups go straight to PH. GetParamType and GetParamInfo first parse the string into a
 * ParamLoc and resolve it to a ParamInst through PH.FindParameter. GetParamInfo then derives size,
 * offset and value class from the instance's last data element.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Utils = PELTELOR.ElreVia.Utilities;
using Core = PELTELOR.ElreVia.Core;
using Dev = PELTELOR.ElreVia.DeviceObject;
using Engine = PELTELOR.ElreVia.Core.Engine;
using LM = PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Online;

namespace PELTELOR.ElreVia.Trace
{
    /// <summary>
    /// IParamHelper lets other plugins, e. g. the trace plugin, find and analyze device parameters.
    /// </summary>
    [TypeGuid("{352C5672-4B3F-4768-A3F9-C114027F5870}")]
    public class ParamHelper : Dev.IParamHelper
    {
        #region IParamHelper Members

        public bool IsParamLoc(string stParam)
        {
            return PH.IsParamLoc(stParam);
        }
        public string VisibleName(string stParamLoc, bool bParamString)
        {
            return PH.VisibleName(stParamLoc, bParamString, false);
        }
        public bool ParameterExists(string stParamLoc)
        {
            return PH.ParameterExists(stParamLoc);
        }
        public string FindParamLocByDisplayPath(int nProj, Guid gdApp, string stDisplayPath)
        {
            Utils.ParamLoc pl = PH.FindParamLocByDisplayPath(nProj, gdApp, stDisplayPath);
            // A null location comes back as null rather than as a string.
            return pl?.ToString();
        }

        public LM.IType GetParamType(string stParam)
        {
            // without [ArrayIndex]
            Utils.ParamLoc pl = Utils.ParamLoc.Parse(stParam);
            // Both an unparseable string and an unknown parameter give null, so callers cannot
            // tell the two cases apart.
            if (pl == null)
                return null;
            ParamInst p = PH.FindParameter(pl);
            if (p != null)
            {
                string stType = null;
                // A declared base type takes precedence over the element's own type string.
                if (p.Element.HasBaseType)
                {
                    stType = p.Element.BaseType;
                }
                else
                {
                    stType = p.Element.GetTypeString();
                }
                return Helper.ParseType(stType);
            }
            return null;
        }
        public Dev.IParamInfo GetParamInfo(string stParam)
        {
            ParamInfo info = new ParamInfo();
            // Success is the default, and each failing check below overwrites it. The early
            // returns leave the later fields at their defaults.
            info.State = Dev.EParamState.Success;
            Utils.ParamLoc pl = Utils.ParamLoc.Parse(stParam);
            if (pl == null)
            {
                info.State = Dev.EParamState.InvalidFormat;
                return info;
            }
            ParamInst p = PH.FindParameter(pl);
            if (p == null)
            {
                info.State = Dev.EParamState.NonExistent;
                return info;
            }

            info.AddressFlags = AddressFlags.IsInputAddress;

            // This replaces the input flag rather than adding to it.
            if (TraceManager.IsSystemRecordParam(p.Parameter))
                info.AddressFlags = AddressFlags.IsTriggerAddress;

            uint uiBitSize = (uint)p.Element.GetBitSize();
            info.Bitsize = uiBitSize;
            // Bytes are rounded up: 12 bits give 1 byte from the division plus 1 for the
            // remainder, so 2.
            info.Size = uiBitSize / 8;
            if ((uiBitSize % 8) != 0)
                info.Size += 1;
            // The Bitsize and Size values are already set when this state is returned.
            if (info.Size > 8)
            {
                info.State = Dev.EParamState.NonValidSize;
                return info;
            }
            uint iBitOffset = (uint)(p.Element.GetBitOffset());
            info.Offset = iBitOffset / 8;
            // A bit offset of 16 gives Offset 2 and BitOffset -1, meaning byte-aligned. An offset
            // of 19 gives Offset 2 and BitOffset 3.
            if ((iBitOffset % 8) == 0)
                info.BitOffset = -1;
            else
                info.BitOffset = (int)(iBitOffset % 8);
            info.ParameterId = (uint)p.Parameter.Id;
            info.ModuleType = p.ModuleType;
            info.Instance = p.Instance;

            string stType = p.Element.GetTypeString();
            // Enumerations are classified by their base type.
            if (p.Element.IsEnumeration)
                stType = p.Element.BaseType;
            Core.LanguageModel.ICompiledType type = Helper.ParseType(stType);
            // An unsupported class only sets the state. Every other field stays filled in.
            if (Helper.IsTraceType(type.Class))
                info.Clazz = type.Class;
            else
                info.State = Dev.EParamState.NonValidValueType;
            return info;
        }
        #endregion
    }
}
