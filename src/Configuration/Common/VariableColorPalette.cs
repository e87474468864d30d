using System;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;

namespace PELTELOR.ElreVia.Trace.Configuration.Common
{
	/// <summary>
	/// Controller and registerer for ITraceVariableColorPalette.
	/// </summary>
	[TypeGuid("3A1D15C2-8C68-4D54-B226-26AD743C7854")]
	public class VariableColorPalette : PELTELOR.ElreVia.TraceEditor.ITraceVariableColorPalette
	{
		/// <summary>
		/// Get a random color of the color palette.<br></br>
		/// If there are more variable than colors in the color palette, then <br></br>
		/// they will get the same color.<br></br>
		/// </summary>
		/// <returns>A c# Color (System.Drawing.Color) as ARGB integer.</returns>
		public int GetRandomColor()
		{
			//get a random color that was not the last one
			int randomNo;
			// The same colour is never returned twice in a row. The first call can return any
			// colour, because _lastColorUsed starts at -1.
			do
			{
				randomNo = _rndColor.Next(s_variableGraphColorPalette.Length);
			} while (randomNo == _lastColorUsed);
			_lastColorUsed = randomNo;
			// The colour is returned as an ARGB int, so callers rebuild it with Color.FromArgb.
			return s_variableGraphColorPalette[randomNo].ToArgb();
		}

		public VariableColorPalette()
		{
			this._lastColorUsed = -1;
			// Each instance has its own Random, so instances created at nearly the same moment may
			// share a seed and give the same sequence.
			this._rndColor = new Random();
		}

		private readonly Random _rndColor;
		private int _lastColorUsed;
		private static readonly System.Drawing.Color[] s_variableGraphColorPalette = new[]
		{
			System.Drawing.Color.Blue,
			System.Drawing.Color.Green,
			System.Drawing.Color.Brown,
			System.Drawing.Color.Gray,
			System.Drawing.Color.SkyBlue,
			System.Drawing.Color.Tomato,
			System.Drawing.Color.Goldenrod,
			System.Drawing.Color.LawnGreen,
			System.Drawing.Color.Cyan,
			System.Drawing.Color.Gold,
			System.Drawing.Color.Violet,
			System.Drawing.Color.Olive,
			System.Drawing.Color.CadetBlue,
			System.Drawing.Color.Fuchsia,
			System.Drawing.Color.Orange,
			System.Drawing.Color.Lime,
			System.Drawing.Color.DarkKhaki,
			System.Drawing.Color.DeepSkyBlue,
			System.Drawing.Color.MediumSpringGreen,
			System.Drawing.Color.HotPink,
			System.Drawing.Color.LightCoral
		};
	}
}
