// Stand-in for the host IDE's utility library (number formatting): not the real one. It holds only the
// members the Trace plug-in calls.
using System;
using System.Globalization;

namespace PELTELOR.ElreVia.Utilities
{
	/// <summary>What FloatFormat needs to know about a floating point type.</summary>
	public interface IFPTraits<T>
	{
		double ToDouble(T value);

		/// <summary>Significant decimal digits the type holds reliably.</summary>
		int SignificantDigits { get; }
	}

	public sealed class FPTraitsDouble : IFPTraits<double>
	{
		public static readonly FPTraitsDouble Inst = new FPTraitsDouble();

		private FPTraitsDouble()
		{
		}

		public double ToDouble(double value)
		{
			return value;
		}

		public int SignificantDigits
		{
			get { return 15; }
		}
	}

	/// <summary>How FloatFormat writes numbers: base, which exponent to show, exponent symbols.</summary>
	public interface IFormatTraits
	{
		int OutputBase { get; }

		/// <summary>Exponent to write for a number whose own exponent is iExp; 0 writes none.</summary>
		int GetOutputExponent(int iExp);

		string NegativeExponentSymbol { get; }
		string PositiveExponentSymbol { get; }
	}

	/// <summary>Formats floating point numbers in positional notation with an optional exponent.</summary>
	public static class FloatFormat
	{
		private const int MAX_DECIMALS = 30;

		/// <summary>
		/// Writes the value rounded to the digit at absolute position iAbsDigitPos (base^pos), e.g.
		/// 3.14159 at -2 gives "3.14", 1234 at 2 gives "1200".
		/// </summary>
		public static string FixedAbs<T>(IFPTraits<T> traits, IFormatTraits ft, T value, int iAbsDigitPos)
		{
			double d = traits.ToDouble(value);
			if (double.IsNaN(d) || double.IsInfinity(d))
			{
				return d.ToString(CultureInfo.InvariantCulture);
			}
			int iBase = CheckBase(ft);
			int iOutExp = ft.GetOutputExponent(OwnExponent(d, iBase));
			double m = d / Math.Pow(iBase, iOutExp);
			long lRelPos = (long)iAbsDigitPos - iOutExp;
			string st;
			if (lRelPos >= 0)
			{
				double dUnit = Math.Pow(iBase, lRelPos);
				double dRounded = Math.Round(m / dUnit) * dUnit;
				st = (dRounded == 0 ? 0.0 : dRounded).ToString("F0", CultureInfo.InvariantCulture);
			}
			else
			{
				int iDecimals = (int)Math.Min(MAX_DECIMALS, -lRelPos);
				double dRounded = Math.Round(m, Math.Min(iDecimals, 15), MidpointRounding.AwayFromZero);
				st = (dRounded == 0 ? 0.0 : dRounded).ToString("F" + iDecimals, CultureInfo.InvariantCulture);
			}
			return st + ExponentSuffix(ft, iOutExp);
		}

		/// <summary>
		/// Writes the value with as many significant digits as the type holds, trailing zeros
		/// dropped, e.g. 0.1 gives "0.1" and 2.5e-5 gives "0.000025".
		/// </summary>
		public static string Free<T>(IFPTraits<T> traits, IFormatTraits ft, T value)
		{
			double d = traits.ToDouble(value);
			if (double.IsNaN(d) || double.IsInfinity(d))
			{
				return d.ToString(CultureInfo.InvariantCulture);
			}
			if (d == 0)
			{
				return "0";
			}
			int iBase = CheckBase(ft);
			int iOutExp = ft.GetOutputExponent(OwnExponent(d, iBase));
			double m = d / Math.Pow(iBase, iOutExp);
			int iDigits = Math.Max(1, traits.SignificantDigits);
			int iDecimals = iDigits - 1 - OwnExponent(m, iBase);
			string st;
			if (iDecimals > 0)
			{
				st = m.ToString("F" + Math.Min(MAX_DECIMALS, iDecimals), CultureInfo.InvariantCulture);
				st = st.TrimEnd('0').TrimEnd('.');
			}
			else
			{
				double dUnit = Math.Pow(iBase, -iDecimals);
				st = (Math.Round(m / dUnit) * dUnit).ToString("F0", CultureInfo.InvariantCulture);
			}
			if (st == "-0")
			{
				st = "0";
			}
			return st + ExponentSuffix(ft, iOutExp);
		}

		private static int CheckBase(IFormatTraits ft)
		{
			if (ft.OutputBase != 10)
			{
				throw new NotSupportedException("Only base 10 output is supported");
			}
			return ft.OutputBase;
		}

		/// <summary>Exponent of the leading digit: 123 gives 2, 0.05 gives -2, 0 gives 0.</summary>
		private static int OwnExponent(double d, int iBase)
		{
			if (d == 0)
			{
				return 0;
			}
			return (int)Math.Floor(Math.Log(Math.Abs(d), iBase) + 1e-12);
		}

		private static string ExponentSuffix(IFormatTraits ft, int iOutExp)
		{
			if (iOutExp > 0)
			{
				return ft.PositiveExponentSymbol + iOutExp.ToString(CultureInfo.InvariantCulture);
			}
			if (iOutExp < 0)
			{
				return ft.NegativeExponentSymbol + (-iOutExp).ToString(CultureInfo.InvariantCulture);
			}
			return "";
		}
	}
}
