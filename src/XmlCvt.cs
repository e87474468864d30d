namespace PELTELOR.ElreVia.Trace
{
	internal static class ColH
	{
		/// <summary>
		/// Parameter zur RGB-incl.-sRGB-Kodierung bzw. zur YUV-Kodierung
		/// </summary>
		/// <remarks>
		/// Aus der Wikipedia
		/// </remarks>
		private const double dThresholdLinear = 0.0031308, dThresholdSRGB = 0.04045, dA = 0.055, dF = 12.92,
			dExp = 2.4;

		/// <summary>
		/// Ändert die Leuchtdichte von Farbe col
		/// </summary>
		public static System.Drawing.Color ChangeLuminance(System.Drawing.Color col, double dFactor)
		{
			// A factor of 0 gives black and 1 leaves the colour as it is. Brightness is capped at
			// 1, so large factors move towards white as far as the gamut allows.
			if(dFactor < 0)
				throw new System.ArgumentException("Negative factor");
			var willLin = FromSRGBToLin(col);
			var will = FromRGBToYUV(willLin);
			// Only luma is scaled, while chroma u and v are kept, so the hue stays about the same.
			// Out-of-range RGB is clamped later.
			var colYUV = new ColYUV(System.Math.Min(1, will.y * dFactor), will.u, will.v);
			ColRGBLin colLin = FromYUVToRGB(colYUV);
			return FromLinToSRGB(colLin);
		}

		/// <summary>
		/// Konvertiert einen RGB-Farbwert in einen YUV-Farbwert
		/// </summary>
		public static ColYUV FromRGBToYUV(ColRGBLin col)
		{
			// BT.601 luma weights are applied to linear, not gamma-coded, RGB.
			double
				y = 0.299 * col.r + 0.587 * col.g + 0.114 * col.b,
				u = (col.b - y) * 0.493,
				v = (col.r - y) * 0.877;
			return new ColYUV(y, u, v);
		}

		/// <summary>
		/// Konvertiert einen YUV-Farbwert in einen RGB-Farbwert
		/// </summary>
		public static ColRGBLin FromYUVToRGB(ColYUV col)
		{
			double
				blue = col.y + col.u / 0.493,
				red = col.y + col.v / 0.877,
				green = 1.7 * col.y - 0.509 * red - 0.194 * blue;
			return new ColRGBLin(red, green, blue);
		}
		
		/// <summary>
		/// Liest den linearen RGB- aus dem sRGB-Wert ein
		/// </summary>
		private static ColRGBLin FromSRGBToLin(System.Drawing.Color col)
		{
			return new ColRGBLin(
				FromSRGBToLinComp(col.R / 255.0),
				FromSRGBToLinComp(col.G / 255.0),
				FromSRGBToLinComp(col.B / 255.0)
			);
		}

		/// <summary>
		/// Liest den sRGB- aus dem linearen RGB-Wert ein
		/// </summary>
		private static System.Drawing.Color FromLinToSRGB(ColRGBLin col)
		{
			// Clamping is needed because a scaled luma can push channels outside 0..1. Alpha is
			// dropped, so the result is always opaque.
			return System.Drawing.Color.FromArgb(
				(int)System.Math.Round(255.0 * Clamp(FromLinearToSRGB(col.r))),
				(int)System.Math.Round(255.0 * Clamp(FromLinearToSRGB(col.g))),
				(int)System.Math.Round(255.0 * Clamp(FromLinearToSRGB(col.b)))
			);
		}

		/// <summary>
		/// Clampt d zwischen 0 und 1
		/// </summary>
		private static double Clamp(double d)
		{
			return System.Math.Max(0, System.Math.Min(1, d));
		}

		/// <summary>
		/// Liest einen Magnitudenwert des linearen RGB aus einem Magnitudenwert ein, den eine
		/// CRT-Displayeinheit liefern würde
		/// </summary>
		private static double FromSRGBToLinComp(double dCSRGB)
		{
			// The sRGB decode has a linear part below 0.04045 and a power curve of 2.4 above it.
			// Example: 0.5 gives about 0.214.
			return dCSRGB <= dThresholdSRGB ? dCSRGB / dF : System.Math.Pow((dCSRGB + dA) / 1.055, dExp);
		}

		/// <summary>
		/// s.o.
		/// </summary>
		private static double FromLinearToSRGB(double dCLinear)
		{
			// This is the inverse of the decode; linear 0.214 returns to about 0.5.
			return dCLinear <= dThresholdLinear ? dF * dCLinear : 1.055 * System.Math.Pow(dCLinear, 1/dExp) - dA;
		}
	}

	[System.Diagnostics.DebuggerDisplay("({r}, {g}, {b}")]
	internal struct ColRGBLin
	{
		public ColRGBLin(double r_, double g_, double b_)
		{
			r = r_;		g = g_; b = b_;
		}

		public double r, g, b;
	}

	[System.Diagnostics.DebuggerDisplay("({y}, {u}, {v}")]
	internal struct ColYUV
	{
		public ColYUV(double y_, double u_, double v_)
		{
			y = y_;		u = u_;	 v = v_;
		}
		public double y, u, v;
	}
}
