// Stand-in for the host IDE's trace appearance settings: not the real ones. They hold only the members the
// Trace plug-in calls.
using System;
using System.Drawing;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.TraceObject
{
	/// <summary>
	/// Appearance settings here are plain property holders that start from fixed defaults.
	/// AxisSettings.Clone and CopyAxis give the target its own font object when the font is
	/// cloneable, and AppearanceSettings.Clone rebuilds everything through CopyOf, so the copy
	/// shares no axis or diagram object with its source. TraceDefaultConfiguration keeps one static
	/// default per process under a lock: the first Get builds it, and a null Set throws.
	/// </summary>
	public class FontDesc : GenericObject2, IArchivable, IFontDesc2, ICloneable
	{
		public FontDesc()
		{
			Name = "Arial";
			Size = 12;
		}

		public string Name { get; set; }
		public float Size { get; set; }
		public uint Flags { get; set; }

		public object Clone() => MemberwiseClone();
	}

	public class AxisSettings : GenericObject2, IArchivable, IAxisSettings2, ICloneable
	{
		public AxisSettings()
		{
			Mode = EAxisScaleMode.Fixed;
			Color = Color.Black;
			GridColor = Color.Gray;
			DrawGrid = true;
			Font = new FontDesc();
			Description = string.Empty;
			TickMarkFixedDistance = 1;
			TickMarkFixedSubdivisions = 1;
		}

		public EAxisScaleMode Mode { get; set; }
		public double MinVal { get; set; }
		public double MaxVal { get; set; }
		public double Range { get; set; }
		public Color Color { get; set; }
		public bool DrawGrid { get; set; }
		public Color GridColor { get; set; }
		public IFontDesc Font { get; set; }
		public bool DrawDescription { get; set; }
		public string Description { get; set; }
		public bool TickMarkFixedSpacing { get; set; }
		public double TickMarkFixedDistance { get; set; }
		public int TickMarkFixedSubdivisions { get; set; }

		public object Clone()
		{
			var c = (AxisSettings)MemberwiseClone();
			c.Font = Font is ICloneable f ? (IFontDesc)f.Clone() : Font;
			return c;
		}
	}

	public class DiagramSettings : GenericObject2, IArchivable, IDiagramSettings, ICloneable
	{
		public DiagramSettings()
		{
			BgColor = Color.White;
			BgColorSel = Color.White;
		}

		public Color BgColor { get; set; }
		public Color BgColorSel { get; set; }

		public object Clone() => MemberwiseClone();
	}

	public class AppearanceSettings : GenericObject2, IArchivable, IAppearanceSettings, ICloneable
	{
		public AppearanceSettings()
		{
			TimeAxis = new AxisSettings();
			YAxisCommon = new AxisSettings();
			Diagram = new DiagramSettings();
		}

		public IAxisSettings2 TimeAxis { get; private set; }
		public IAxisSettings2 YAxisCommon { get; private set; }
		public IDiagramSettings Diagram { get; private set; }

		/// <summary>Deep copy of any appearance settings.</summary>
		public static AppearanceSettings CopyOf(IAppearanceSettings source)
		{
			var c = new AppearanceSettings();
			CopyAxis(source.TimeAxis, c.TimeAxis);
			CopyAxis(source.YAxisCommon, c.YAxisCommon);
			CopyDiagram(source.Diagram, c.Diagram);
			return c;
		}

		public object Clone() => CopyOf(this);

		internal static void CopyAxis(IAxisSettings2 source, IAxisSettings2 target)
		{
			target.Mode = source.Mode;
			target.MinVal = source.MinVal;
			target.MaxVal = source.MaxVal;
			target.Range = source.Range;
			target.Color = source.Color;
			target.DrawGrid = source.DrawGrid;
			target.GridColor = source.GridColor;
			target.Font = source.Font is ICloneable f ? (IFontDesc)f.Clone() : source.Font;
			target.DrawDescription = source.DrawDescription;
			target.Description = source.Description;
			target.TickMarkFixedSpacing = source.TickMarkFixedSpacing;
			target.TickMarkFixedDistance = source.TickMarkFixedDistance;
			target.TickMarkFixedSubdivisions = source.TickMarkFixedSubdivisions;
		}

		internal static void CopyDiagram(IDiagramSettings source, IDiagramSettings target)
		{
			target.BgColor = source.BgColor;
			target.BgColorSel = source.BgColorSel;
		}
	}

	/// <summary>
	/// The user's default appearance, shared by all instances for the session. Get and Set work
	/// on copies, so changing a returned object does not change the defaults.
	/// </summary>
	public class TraceDefaultConfiguration : ITraceDefaultConfiguration
	{
		private static readonly object s_lock = new object();
		private static AppearanceSettings s_default;

		public IAppearanceSettings GetDefaultAppearance()
		{
			lock (s_lock)
			{
				if (s_default == null)
					s_default = CreateInitialAppearance();
				return AppearanceSettings.CopyOf(s_default);
			}
		}

		public void SetDefaultAppearance(IAppearanceSettings appearance)
		{
			if (appearance == null)
				throw new ArgumentNullException(nameof(appearance));
			lock (s_lock)
			{
				s_default = AppearanceSettings.CopyOf(appearance);
			}
		}

		/// <summary>Time axis 0..10000 with tick distance 1000, Y axis -12..12.</summary>
		private static AppearanceSettings CreateInitialAppearance()
		{
			var a = new AppearanceSettings();
			a.TimeAxis.MinVal = 0;
			a.TimeAxis.MaxVal = 10000;
			a.TimeAxis.Range = 10000;
			a.TimeAxis.TickMarkFixedDistance = 1000;
			a.YAxisCommon.MinVal = -12;
			a.YAxisCommon.MaxVal = 12;
			a.YAxisCommon.Range = 24;
			return a;
		}
	}
}
