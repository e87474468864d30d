using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Trace.CursorSnapHandling.Implementation;
using PELTELOR.ElreVia.Trace.CursorSnapHandling.ImplementationObsolete;

namespace PELTELOR.ElreVia.Trace
{
	/// <summary>
	/// This factory ensures, that the handling behaviours are applied as follows:
	/// - If the cursor snap behaviour is not configurable, then we simply pass the calls to the FCursor, as in former times.
	/// - If the cursor snap behaviour is configurable AND the option "SnapCursorsToValues" is TRUE, then we use the new algorithm.
	/// - If the cursor snap behaviour is configurable AND the option "SnapCursorsToValues" is FALSE, then we switch off the
	///   snap behaviour and calls to the FCursor are passed directly to the FCursor, as in former times.
	/// </summary>
	internal sealed class CursorSnapHandlingFactory
	{
		/// <summary>
		/// Section and key looked up in the OEM customization; only a value that parses as a
		/// boolean has any effect.
		/// </summary>
		private const string OEM_CUSTOMIZATION_SECTION = "TraceEditor";
		private const string OEM_CUSTOMIZATION_KEY = "CursorSnapBehaviourConfigurable";

		private readonly bool _bCursorSnapBehaviourConfigurable;

		private static CursorSnapHandlingFactory s_Instance;

		/// <summary>
		/// The value is read once, in the constructor, and kept for the process lifetime. An
		/// absent, empty or unparsable entry leaves it false.
		/// </summary>
		private CursorSnapHandlingFactory()
		{
			var oemCustomization = ((IEngine3)APEnvironment.Engine).OEMCustomization;
			if (oemCustomization != null && oemCustomization.HasValue(OEM_CUSTOMIZATION_SECTION, OEM_CUSTOMIZATION_KEY))
			{
				string value = oemCustomization.GetStringValue(OEM_CUSTOMIZATION_SECTION, OEM_CUSTOMIZATION_KEY);
				if (!string.IsNullOrEmpty(value))
				{
					bool.TryParse(value, out _bCursorSnapBehaviourConfigurable);
				}
			}
			// A false result, whether read or defaulted, is overridden to true when the "debug"
			// command-line switch is present.
			if (!_bCursorSnapBehaviourConfigurable)
			{
				_bCursorSnapBehaviourConfigurable = APEnvironment.Engine.CommandLineManager.HasSwitch("debug");
			}
		}

		/// <summary>
		/// Lazily created on first access without locking. The first caller's engine state decides
		/// the setting.
		/// </summary>
		internal static CursorSnapHandlingFactory Instance
		{
			get
			{
				if (s_Instance == null)
				{
					s_Instance = new CursorSnapHandlingFactory();
				}
				return s_Instance;
			}
		}

		internal bool CursorSnapBehaviourConfigurable
		{
			get
			{
				return _bCursorSnapBehaviourConfigurable;
			}
		}

		/// <summary>
		/// True when the behaviour is not configurable. Otherwise it follows the user option, so
		/// the user option is ignored unless configurable.
		/// </summary>
		private bool SnapCursorsToValues
		{
			get
			{
				return !CursorSnapBehaviourConfigurable || UserOptions.SnapCursorsToValues;
			}
		}

		/// <summary>
		/// Each call reads the current option, so handlers created before a toggle keep their old
		/// behaviour until they are recreated.
		/// </summary>
		internal IFCursorSnapHandling CreateFCursorSnapHandling()
		{
			if (SnapCursorsToValues)
			{
				return new FCursorSnapHandling();
			}
			else
			{
				return new FCursorSnapHandlingBeforeV35SP10();
			}
		}

		internal IPlotterSnapHandling CreatePlotterSnapHandling()
		{
			if (SnapCursorsToValues)
			{
				return new PlotterSnapHandling();
			}
			else
			{
				return new PlotterSnapHandlingBeforeV35SP10();
			}
		}

		internal ITraceBufferSnapHandling CreateTraceBufferSnapHandling()
		{
			if (SnapCursorsToValues)
			{
				return new TraceBufferSnapHandling();
			}
			else
			{
				return new TraceBufferSnapHandlingBeforeV35SP10();
			}
		}

		internal ITraceEditorSnapHandling CreateTraceEditorSnapHandling()
		{
			if (SnapCursorsToValues)
			{
				return new TraceEditorSnapHandling();
			}
			else
			{
				return new TraceEditorSnapHandlingBeforeV35SP10();
			}
		}
	}
}
