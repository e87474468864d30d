// Stand-in for the host IDE's plot library (output drivers): not the real one. It holds only the
// members the Trace plug-in calls.
using System;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace PELTELOR.ElreVia.FPlot
{
	/// <summary>Turns plot configurations into drawing objects of an output device.</summary>
	public interface IDisplayDriver
	{
		Font CreateFont(FontConfig fc);
		Pen CreatePen(PenConfig pc);
	}

	/// <summary>Display driver for System.Drawing output (screen and printer).</summary>
	public class DisplayDriverWinForms : IDisplayDriver
	{
		public Font CreateFont(FontConfig fc)
		{
			if (fc == null || string.IsNullOrEmpty(fc.m_stName))
			{
				return (Font)SystemFonts.DefaultFont.Clone();
			}
			float fSize = fc.m_fSize > 0 ? fc.m_fSize : SystemFonts.DefaultFont.Size;
			return new Font(fc.m_stName, fSize, (FontStyle)(int)fc.m_style);
		}

		public Pen CreatePen(PenConfig pc)
		{
			if (pc == null)
			{
				return new Pen(Color.Black);
			}
			return new Pen(pc.m_color.IsEmpty ? Color.Black : pc.m_color)
			{
				DashStyle = pc.m_dashing == EDashing.Dashed ? DashStyle.Dash : DashStyle.Solid
			};
		}
	}

	/// <summary>
	/// Drawing target over a Graphics. The Graphics state (clip, transform) is saved on creation and
	/// restored on Dispose, so drawing leaves the caller's Graphics as it was.
	/// </summary>
	public class DrawContextWinForms : IDisposable
	{
		private GraphicsState m_state;

		public DrawContextWinForms(Graphics g)
		{
			Graphics = g ?? throw new ArgumentNullException(nameof(g));
			m_state = g.Save();
		}

		internal Graphics Graphics { get; }

		public void Dispose()
		{
			if (m_state != null)
			{
				Graphics.Restore(m_state);
				m_state = null;
			}
		}
	}
}
