using System;
using System.Drawing;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.TraceObject;

namespace PELTELOR.ElreVia.Trace.Obsolete.TableModel
{
	/// <summary>
	/// Immutable cell value: text, colour, and whether the colour swatch is drawn.
	/// </summary>
	public class TraceTreeData
	{
		private readonly Color _color; // Traces: Color of the Trace, Variables: Color of the Variable
		private readonly string _stText; // Traces: the Name of the Trace, Variables: the complete Text of the Variable
		private readonly bool _bShowColor;

	

		/// <summary>
		/// Constructor. Initializes the data with the color, the text and whether the color is shown.
		/// </summary>
		/// <param name="color">The color of a record or variable, which is represented by a node.</param>
		/// <param name="stText">The name of the record or the variablename or the complete text to be shown for the record or variable.</param>
		/// <param name="bShowColor">Whether the color is drawn in front of the text.</param>
		public TraceTreeData(Color color, string stText, bool bShowColor)
		{
			_color = color;
			_stText = stText;
			_bShowColor = bShowColor;
		}

		/// <summary>
		/// Gets the color of the node
		/// </summary>
		/// <returns>The color of the node.</returns>
		public Color GetColor()
		{
			return _color;
		}

		public string Text => _stText;

		public bool ShowColor => _bShowColor;

	}
}
