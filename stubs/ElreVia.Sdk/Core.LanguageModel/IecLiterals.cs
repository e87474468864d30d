// Stand-in for the host IDE's IEC literal converters: not the real one. It holds only the members the Trace
// plug-in calls: IEC literal text to values and back.
using System;
using System.Globalization;
using System.Text;

namespace PELTELOR.ElreVia.Core.LanguageModel
{
	/// <summary>Writes values as IEC literals. Numbers are written in decimal in both display modes.</summary>
	public class ConverterToIEC : IConverterToIEC2
	{
		public ConverterToIEC(DisplayMode displayMode)
		{
			DisplayMode = displayMode;
		}

		public DisplayMode DisplayMode { get; }

		public string GetLiteralText(object o, TypeClass tc)
		{
			return IecLiterals.Format(o, tc);
		}

		public string GetDuration(long lMilliseconds)
		{
			return IecLiterals.FormatDuration("T#", lMilliseconds * IecLiterals.NS_PER_MS, IecLiterals.NS_PER_MS);
		}

		public string GetLDuration(long lNanoseconds)
		{
			return IecLiterals.FormatDuration("LTIME#", lNanoseconds, 1);
		}
	}

	/// <summary>
	/// Reads IEC literals: TRUE/FALSE, integers (also based, e.g. 16#FF), reals, typed literals
	/// (INT#5), durations (T#1s500ms, LTIME#5us), dates and times, and with a language model also
	/// enumeration constants (E_State#Running).
	/// </summary>
	public class ConverterFromIEC : IConverterFromIEC
	{
		private readonly Func<string, string, long?> _findEnumValue;

		/// <param name="findEnumValue">Value of constant (2nd argument) of enumeration (1st), or null; may be null.</param>
		public ConverterFromIEC(Func<string, string, long?> findEnumValue)
		{
			_findEnumValue = findEnumValue;
		}

		/// <summary>
		/// A text that is no literal gives value null and TypeClass.None. An enumeration constant
		/// gives its value as long with TypeClass.Enum.
		/// </summary>
		public void GetLiteralValue(string stLiteral, out object value, out TypeClass typeClass)
		{
			if (IecLiterals.TryParse(stLiteral, out value, out typeClass))
			{
				return;
			}
			value = null;
			typeClass = TypeClass.None;
			int iHash = stLiteral == null ? -1 : stLiteral.IndexOf('#');
			if (iHash > 0 && _findEnumValue != null)
			{
				long? lValue = _findEnumValue(stLiteral.Substring(0, iHash).Trim(), stLiteral.Substring(iHash + 1).Trim());
				if (lValue != null)
				{
					value = lValue.Value;
					typeClass = TypeClass.Enum;
				}
			}
		}
	}

	/// <summary>Parsing and writing of IEC literals, shared by the converters and the scanner.</summary>
	public static class IecLiterals
	{
		public const long NS_PER_MS = 1000000;
		private static readonly DateTime s_epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
		private static readonly string[] s_units = { "d", "h", "ms", "m", "s", "us", "ns" };
		private static readonly long[] s_unitNanos = { 86400L * 1000000000, 3600L * 1000000000, 1000000, 60L * 1000000000, 1000000000, 1000, 1 };
		private static readonly string[] s_formatUnits = { "d", "h", "m", "s", "ms", "us", "ns" };
		private static readonly long[] s_formatUnitNanos = { 86400L * 1000000000, 3600L * 1000000000, 60L * 1000000000, 1000000000, 1000000, 1000, 1 };

		public static bool IsIntegral(object o)
		{
			return o is sbyte || o is byte || o is short || o is ushort || o is int || o is uint || o is long || o is ulong;
		}

		#region Parsing

		/// <summary>Parses an elementary literal (no enumeration constants).</summary>
		public static bool TryParse(string st, out object value, out TypeClass tc)
		{
			value = null;
			tc = TypeClass.None;
			if (st == null)
			{
				return false;
			}
			st = st.Trim();
			if (st.Length == 0)
			{
				return false;
			}
			bool b;
			if (TryParseBool(st, out b))
			{
				value = b;
				tc = TypeClass.Bool;
				return true;
			}
			int iHash = st.IndexOf('#');
			string stPrefix = iHash > 0 ? st.Substring(0, iHash).TrimStart('+', '-') : null;
			if (iHash > 0 && !IsDigits(stPrefix))
			{
				return TryParseTyped(st.Substring(0, iHash).ToUpperInvariant(), st.Substring(iHash + 1), out value, out tc);
			}
			decimal dInteger;
			double dReal;
			switch (ParseNumber(st, out dInteger, out dReal))
			{
				case NumberKind.Integer:
					if (dInteger >= int.MinValue && dInteger <= int.MaxValue)
					{
						value = (int)dInteger;
						tc = TypeClass.DInt;
					}
					else if (dInteger >= long.MinValue && dInteger <= long.MaxValue)
					{
						value = (long)dInteger;
						tc = TypeClass.LInt;
					}
					else
					{
						value = (ulong)dInteger;
						tc = TypeClass.ULInt;
					}
					return true;
				case NumberKind.Real:
					value = dReal;
					tc = TypeClass.LReal;
					return true;
				default:
					return false;
			}
		}

		private static bool TryParseBool(string st, out bool b)
		{
			b = string.Equals(st, "TRUE", StringComparison.OrdinalIgnoreCase);
			return b || string.Equals(st, "FALSE", StringComparison.OrdinalIgnoreCase);
		}

		private static bool TryParseTyped(string stPrefix, string stBody, out object value, out TypeClass tc)
		{
			value = null;
			tc = TypeClass.None;
			long lNanos;
			switch (stPrefix)
			{
				case "T": case "TIME":
					if (!TryParseDuration(stBody, false, null, out lNanos) || lNanos < 0 || lNanos / NS_PER_MS > uint.MaxValue)
					{
						return false;
					}
					value = (uint)(lNanos / NS_PER_MS);
					tc = TypeClass.Time;
					return true;
				case "LT": case "LTIME":
					if (!TryParseDuration(stBody, true, null, out lNanos) || lNanos < 0)
					{
						return false;
					}
					value = (ulong)lNanos;
					tc = TypeClass.LTIME;
					return true;
				case "D": case "DATE":
					return TryParseDate(stBody, new[] { "yyyy-M-d" }, TypeClass.Date, out value, out tc);
				case "DT": case "DATE_AND_TIME":
					return TryParseDate(stBody, new[] { "yyyy-M-d-H:m:s", "yyyy-M-d-H:m:s.FFFFFFF" }, TypeClass.Timestamp, out value, out tc);
				case "TOD": case "TIME_OF_DAY":
					return TryParseDate("1970-1-1-" + stBody, new[] { "yyyy-M-d-H:m:s", "yyyy-M-d-H:m:s.FFFFFFF" }, TypeClass.Timeofday, out value, out tc);
				case "LDT": case "LDATE_AND_TIME":
					return TryParseDate(stBody, new[] { "yyyy-M-d-H:m:s", "yyyy-M-d-H:m:s.FFFFFFF" }, TypeClass.LTimestamp, out value, out tc);
				case "LTOD": case "LTIME_OF_DAY":
					return TryParseDate("1970-1-1-" + stBody, new[] { "yyyy-M-d-H:m:s", "yyyy-M-d-H:m:s.FFFFFFF" }, TypeClass.LTimeofday, out value, out tc);
			}
			CompiledType type = ElementaryTypes.FromKeyword(stPrefix);
			if (type == null)
			{
				return false;
			}
			if (ElementaryTypes.IsBool(type.Class))
			{
				bool b;
				if (!TryParseBool(stBody.Trim(), out b))
				{
					if (stBody.Trim() != "0" && stBody.Trim() != "1")
					{
						return false;
					}
					b = stBody.Trim() == "1";
				}
				value = b;
				tc = type.Class;
				return true;
			}
			decimal dInteger;
			double dReal;
			NumberKind kind = ParseNumber(stBody, out dInteger, out dReal);
			if (kind == NumberKind.Integer && ElementaryTypes.IsReal(type.Class))
			{
				kind = NumberKind.Real;
				dReal = (double)dInteger;
			}
			if (kind == NumberKind.Real && ElementaryTypes.IsReal(type.Class))
			{
				if (type.Class == TypeClass.Real && float.IsInfinity((float)dReal))
				{
					return false;
				}
				value = type.Class == TypeClass.Real ? (object)(float)dReal : dReal;
				tc = type.Class;
				return true;
			}
			if (kind != NumberKind.Integer || !ElementaryTypes.FitsInteger(dInteger, type.Class))
			{
				return false;
			}
			value = ToClrInteger(dInteger, type.Class);
			tc = type.Class;
			return true;
		}

		private static object ToClrInteger(decimal d, TypeClass tc)
		{
			switch (tc)
			{
				case TypeClass.SInt: return (sbyte)d;
				case TypeClass.Int: return (short)d;
				case TypeClass.DInt: return (int)d;
				case TypeClass.LInt: return (long)d;
				case TypeClass.USInt: case TypeClass.Byte: return (byte)d;
				case TypeClass.UInt: case TypeClass.Word: return (ushort)d;
				case TypeClass.UDInt: case TypeClass.DWord: return (uint)d;
				default: return (ulong)d;
			}
		}

		private static bool TryParseDate(string stBody, string[] formats, TypeClass tcResult, out object value, out TypeClass tc)
		{
			value = null;
			tc = TypeClass.None;
			DateTime dt;
			if (!DateTime.TryParseExact(stBody.Trim(), formats, CultureInfo.InvariantCulture,
				DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out dt))
			{
				return false;
			}
			long lTicks = (dt - s_epoch).Ticks;
			if (lTicks < 0)
			{
				return false;
			}
			switch (tcResult)
			{
				case TypeClass.Date:
				case TypeClass.Timestamp:
					if (lTicks / TimeSpan.TicksPerSecond > uint.MaxValue)
					{
						return false;
					}
					value = (uint)(lTicks / TimeSpan.TicksPerSecond);
					break;
				case TypeClass.Timeofday:
					value = (uint)(lTicks / TimeSpan.TicksPerMillisecond);
					break;
				default:
					value = (ulong)lTicks * 100;
					break;
			}
			tc = tcResult;
			return true;
		}

		private enum NumberKind
		{
			None,
			Integer,
			Real
		}

		private static bool IsDigits(string st)
		{
			if (string.IsNullOrEmpty(st))
			{
				return false;
			}
			foreach (char c in st)
			{
				if (c < '0' || c > '9')
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>Digits with single underscores between them ("1_000"); the underscores removed, or null.</summary>
		private static string StripUnderscores(string st)
		{
			if (st.Length == 0 || st[0] == '_' || st[st.Length - 1] == '_' || st.Contains("__"))
			{
				return null;
			}
			return st.Replace("_", string.Empty);
		}

		/// <summary>A signed decimal, based (2#, 8#, 16#) or real number.</summary>
		private static NumberKind ParseNumber(string st, out decimal dInteger, out double dReal)
		{
			dInteger = 0;
			dReal = 0;
			st = st.Trim();
			bool bNegative = false;
			if (st.StartsWith("+") || st.StartsWith("-"))
			{
				bNegative = st[0] == '-';
				st = st.Substring(1);
			}
			int iHash = st.IndexOf('#');
			if (iHash > 0)
			{
				int nBase;
				string stDigits = StripUnderscores(st.Substring(iHash + 1));
				if (!int.TryParse(st.Substring(0, iHash), NumberStyles.None, CultureInfo.InvariantCulture, out nBase)
					|| (nBase != 2 && nBase != 8 && nBase != 16) || string.IsNullOrEmpty(stDigits))
				{
					return NumberKind.None;
				}
				foreach (char c in stDigits)
				{
					int nDigit = c >= '0' && c <= '9' ? c - '0' : c >= 'a' && c <= 'f' ? c - 'a' + 10 : c >= 'A' && c <= 'F' ? c - 'A' + 10 : 99;
					if (nDigit >= nBase)
					{
						return NumberKind.None;
					}
					dInteger = dInteger * nBase + nDigit;
					if (dInteger > ulong.MaxValue)
					{
						return NumberKind.None;
					}
				}
				if (bNegative)
				{
					dInteger = -dInteger;
				}
				return NumberKind.Integer;
			}
			string stClean = StripUnderscores(st);
			if (stClean == null || stClean.Length == 0 || !char.IsDigit(stClean[0]))
			{
				return NumberKind.None;
			}
			foreach (char c in stClean)
			{
				if (!(c >= '0' && c <= '9') && c != '.' && c != 'e' && c != 'E' && c != '+' && c != '-')
				{
					return NumberKind.None;
				}
			}
			if (stClean.IndexOfAny(new[] { '.', 'e', 'E' }) < 0)
			{
				if (!decimal.TryParse(stClean, NumberStyles.None, CultureInfo.InvariantCulture, out dInteger) || dInteger > ulong.MaxValue)
				{
					return NumberKind.None;
				}
				if (bNegative)
				{
					dInteger = -dInteger;
				}
				return dInteger < long.MinValue ? NumberKind.None : NumberKind.Integer;
			}
			int iDot = stClean.IndexOf('.');
			if (iDot >= 0 && (iDot + 1 >= stClean.Length || !char.IsDigit(stClean[iDot + 1])))
			{
				return NumberKind.None;
			}
			if (!double.TryParse(stClean, NumberStyles.AllowDecimalPoint | NumberStyles.AllowExponent, CultureInfo.InvariantCulture, out dReal)
				|| double.IsInfinity(dReal))
			{
				return NumberKind.None;
			}
			if (bNegative)
			{
				dReal = -dReal;
			}
			return NumberKind.Real;
		}

		/// <summary>
		/// Parses the body of a duration ("1h2m3s4ms", "-5ms", "1.5s"); bAllowSubMillis admits us and
		/// ns. A plain number counts in stPlainUnit (null: not allowed). The result is in ns.
		/// </summary>
		public static bool TryParseDuration(string stBody, bool bAllowSubMillis, string stPlainUnit, out long lNanos)
		{
			lNanos = 0;
			string st = stBody.Trim();
			bool bNegative = false;
			if (st.StartsWith("-") || st.StartsWith("+"))
			{
				bNegative = st[0] == '-';
				st = st.Substring(1);
			}
			if (st.Length == 0)
			{
				return false;
			}
			decimal dTotal = 0;
			int i = 0;
			bool bAny = false;
			while (i < st.Length)
			{
				int iStart = i;
				while (i < st.Length && (char.IsDigit(st[i]) || st[i] == '_' || st[i] == '.'))
				{
					i++;
				}
				string stNumber = StripUnderscores(st.Substring(iStart, i - iStart));
				decimal dNumber;
				if (string.IsNullOrEmpty(stNumber) || stNumber.StartsWith(".") || stNumber.EndsWith(".")
					|| !decimal.TryParse(stNumber, NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out dNumber))
				{
					return false;
				}
				string stUnit = null;
				if (i == st.Length && !bAny && stPlainUnit != null)
				{
					stUnit = stPlainUnit;
				}
				else
				{
					foreach (string stCandidate in s_units)
					{
						if (string.Compare(st, i, stCandidate, 0, stCandidate.Length, StringComparison.OrdinalIgnoreCase) == 0)
						{
							stUnit = stCandidate;
							i += stCandidate.Length;
							break;
						}
					}
				}
				if (stUnit == null || (!bAllowSubMillis && (stUnit == "us" || stUnit == "ns")))
				{
					return false;
				}
				dTotal += dNumber * s_unitNanos[Array.IndexOf(s_units, stUnit)];
				bAny = true;
				if (i < st.Length && st[i] == '_')
				{
					i++;
				}
			}
			if (dTotal > long.MaxValue)
			{
				return false;
			}
			lNanos = (long)decimal.Truncate(dTotal) * (bNegative ? -1 : 1);
			return true;
		}

		#endregion

		#region Writing

		/// <summary>The value as IEC literal of the type class; numbers are written in decimal.</summary>
		public static string Format(object o, TypeClass tc)
		{
			if (o == null)
			{
				return string.Empty;
			}
			if (ElementaryTypes.IsBool(tc))
			{
				bool b = o is bool ? (bool)o : Convert.ToDouble(o, CultureInfo.InvariantCulture) != 0;
				return b ? "TRUE" : "FALSE";
			}
			if (o is bool)
			{
				o = (bool)o ? 1 : 0;
			}
			switch (tc)
			{
				case TypeClass.Real:
					return RealText(Convert.ToSingle(o, CultureInfo.InvariantCulture).ToString("R", CultureInfo.InvariantCulture));
				case TypeClass.LReal:
				case TypeClass.Double:
					return RealText(Convert.ToDouble(o, CultureInfo.InvariantCulture).ToString("R", CultureInfo.InvariantCulture));
				case TypeClass.Time:
					return FormatDuration("T#", ToLong(o) * NS_PER_MS, NS_PER_MS);
				case TypeClass.LTIME:
					return FormatDuration("LTIME#", ToLong(o), 1);
				case TypeClass.Date:
					return "D#" + s_epoch.AddSeconds(ToLong(o)).ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
				case TypeClass.Timestamp:
					return "DT#" + s_epoch.AddSeconds(ToLong(o)).ToString("yyyy-MM-dd-HH:mm:ss", CultureInfo.InvariantCulture);
				case TypeClass.Timeofday:
					return "TOD#" + TimeOfDayText(ToLong(o) * NS_PER_MS);
				case TypeClass.LTimestamp:
					long lNanos = ToLong(o);
					return "LDT#" + s_epoch.AddTicks(lNanos / 100).ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) + "-"
						+ TimeOfDayText(lNanos % (86400L * 1000000000));
				case TypeClass.LTimeofday:
					return "LTOD#" + TimeOfDayText(ToLong(o));
			}
			if (ElementaryTypes.IsInteger(tc) || ElementaryTypes.IsBitString(tc) || tc == TypeClass.Enum)
			{
				try
				{
					return decimal.Round(Convert.ToDecimal(o, CultureInfo.InvariantCulture)).ToString(CultureInfo.InvariantCulture);
				}
				catch (OverflowException)
				{
					return Convert.ToDouble(o, CultureInfo.InvariantCulture).ToString("R", CultureInfo.InvariantCulture);
				}
			}
			return Convert.ToString(o, CultureInfo.InvariantCulture);
		}

		private static long ToLong(object o)
		{
			return o is ulong ? (long)(ulong)o : Convert.ToInt64(Math.Round(Convert.ToDouble(o, CultureInfo.InvariantCulture)));
		}

		/// <summary>Adds ".0" to a number without decimal point or exponent, so it reads as a real literal.</summary>
		private static string RealText(string st)
		{
			bool bNumber = st.Length > 0 && (char.IsDigit(st[st.Length - 1]));
			return bNumber && st.IndexOfAny(new[] { '.', 'E', 'e' }) < 0 ? st + ".0" : st;
		}

		/// <summary>"hh:mm:ss" with the fraction of the second when it is not 0.</summary>
		private static string TimeOfDayText(long lNanos)
		{
			long lSeconds = lNanos / 1000000000;
			string st = string.Format(CultureInfo.InvariantCulture, "{0:00}:{1:00}:{2:00}", lSeconds / 3600, lSeconds / 60 % 60, lSeconds % 60);
			long lFraction = lNanos % 1000000000;
			if (lFraction != 0)
			{
				st += "." + lFraction.ToString("000000000", CultureInfo.InvariantCulture).TrimEnd('0');
			}
			return st;
		}

		/// <summary>Duration literal, e.g. "T#1s500ms"; units below lSmallestUnitNanos are not written.</summary>
		public static string FormatDuration(string stPrefix, long lNanos, long lSmallestUnitNanos)
		{
			var sb = new StringBuilder(stPrefix);
			decimal dRest = lNanos;
			if (dRest < 0)
			{
				sb.Append('-');
				dRest = -dRest;
			}
			bool bAny = false;
			string stSmallest = "ns";
			for (int i = 0; i < s_formatUnits.Length && s_formatUnitNanos[i] >= lSmallestUnitNanos; i++)
			{
				stSmallest = s_formatUnits[i];
				decimal dCount = decimal.Floor(dRest / s_formatUnitNanos[i]);
				if (dCount > 0)
				{
					sb.Append(dCount.ToString(CultureInfo.InvariantCulture)).Append(s_formatUnits[i]);
					dRest -= dCount * s_formatUnitNanos[i];
					bAny = true;
				}
			}
			if (!bAny)
			{
				sb.Append('0').Append(stSmallest);
			}
			return sb.ToString();
		}

		#endregion
	}
}
