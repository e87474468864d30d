// Stand-in for the host IDE's trace monitoring component: not the real one. It holds only the members the Trace
// plug-in calls.
using System;
using System.Globalization;
using PELTELOR.ElreVia.Core.ComponentModel;
using PELTELOR.ElreVia.Core.LanguageModel;

namespace ELREVIA.Cmp.Trace.Monitoring
{
	public interface ITriggerLevelService
	{
		/// <summary>True when stLevel is a valid trigger level for a trigger of type class tcTrigger in the application.</summary>
		bool IsTriggerLevelValid(string stLevel, TypeClass tcTrigger, Guid gdApplication);
	}

	/// <summary>
	/// Checks trigger levels with the IEC literal converter of the language model manager: the level must be a literal that fits
	/// the trigger's type (e.g. 100 or INT#100 for an INT trigger, 1.5 for a REAL, T#5ms for a TIME);
	/// for an enumeration trigger it must be a constant of an enumeration of the application
	/// ("Running", "E_State.Running" or "E_State#Running").
	/// </summary>
	public class TriggerLevelService : ITriggerLevelService
	{
		public bool IsTriggerLevelValid(string stLevel, TypeClass tcTrigger, Guid gdApplication)
		{
			string st = stLevel?.Trim();
			if (string.IsNullOrEmpty(st))
			{
				return false;
			}
			if (tcTrigger == TypeClass.Enum)
			{
				return IsEnumConstant(st, gdApplication);
			}
			object value;
			TypeClass tcLiteral;
			ComponentModel.Singleton.GetShared<ILanguageModelManager30>().GetConverterFromIEC().GetLiteralValue(st, out value, out tcLiteral);
			if (value == null)
			{
				return false;
			}
			if (ElementaryTypes.IsBool(tcTrigger))
			{
				return value is bool;
			}
			if (ElementaryTypes.IsInteger(tcTrigger) || ElementaryTypes.IsBitString(tcTrigger))
			{
				return IecLiterals.IsIntegral(value) && (ElementaryTypes.IsInteger(tcLiteral) || ElementaryTypes.IsBitString(tcLiteral))
					&& ElementaryTypes.FitsInteger(Convert.ToDecimal(value, CultureInfo.InvariantCulture), tcTrigger);
			}
			if (ElementaryTypes.IsReal(tcTrigger))
			{
				if (!(IecLiterals.IsIntegral(value) || value is float || value is double) || tcLiteral == TypeClass.Time || tcLiteral == TypeClass.LTIME)
				{
					return false;
				}
				double d = Convert.ToDouble(value, CultureInfo.InvariantCulture);
				return tcTrigger != TypeClass.Real || Math.Abs(d) <= float.MaxValue;
			}
			if (tcTrigger == TypeClass.LTIME)
			{
				return tcLiteral == TypeClass.Time || tcLiteral == TypeClass.LTIME;
			}
			return tcLiteral == tcTrigger && (tcTrigger == TypeClass.Time || tcTrigger == TypeClass.Date
				|| tcTrigger == TypeClass.Timestamp || tcTrigger == TypeClass.Timeofday
				|| tcTrigger == TypeClass.LTimestamp || tcTrigger == TypeClass.LTimeofday);
		}

		private static bool IsEnumConstant(string stLevel, Guid gdApplication)
		{
			AppSymbols symbols = SymbolTable.Find(gdApplication);
			if (symbols == null)
			{
				return false;
			}
			int iSeparator = stLevel.IndexOfAny(new[] { '#', '.' });
			if (iSeparator < 0)
			{
				return symbols.FindEnumConstants(stLevel).Count == 1;
			}
			Signature enumSignature = symbols.FindEnum(stLevel.Substring(0, iSeparator).Trim());
			return enumSignature?.Find(stLevel.Substring(iSeparator + 1).Trim()) != null;
		}
	}
}
