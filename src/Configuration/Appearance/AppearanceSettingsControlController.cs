/*
 * Holds the appearance working copies behind the settings page and reacts to its events.
 * Initialize must run first: it caches the diagram settings, the default Y axis and a FixedScaler
 * built from the time axis. It then pushes both colours and a preview to the view. Colour edits
 * are written straight into the working copy's diagram settings and the preview is rebuilt. Reset
 * and UseAsDefault copy only the two background colours, in opposite directions, through CopyTo.
 */
using PELTELOR.ElreVia.FPlot;
using PELTELOR.ElreVia.Trace.Configuration.Common;
using PELTELOR.ElreVia.TraceObject;

namespace PELTELOR.ElreVia.Trace.Configuration.Appearance
{
	internal sealed class AppearanceSettingsControlController : IAppearanceSettingsControlViewListener
	{
		private readonly IAppearanceSettingsControlModelListener _appearanceSettingsControlModelListener;
		/// <summary>
		/// Cast from the ITraceRecord6 passed to Initialize. An object that does not implement
		/// ITraceRecord7 makes Initialize throw InvalidCastException.
		/// </summary>
		private ITraceRecord7 _traceRecordWorkingCopy;

		private IDiagramSettings _diagramSettingsWorkingCopy;
		private ITraceDiagram _traceDiagram;

		private IAxisSettings2 _yAxisSettings;
		private FixedScaler _scaler;

		private readonly int _iProjectHandle;

		internal AppearanceSettingsControlController(IAppearanceSettingsControlModelListener appearanceSettingsControlModelListener, int iProjectHandle)
		{
			_appearanceSettingsControlModelListener = appearanceSettingsControlModelListener;
			_iProjectHandle = iProjectHandle;
		}

		/// <summary>
		/// Every other public member reads the fields set here, so this must be called before them.
		/// Reset calls it again to refresh the view.
		/// </summary>
		public void Initialize(ITraceRecord6 traceRecordWorkingCopy, ITraceDiagram traceDiagram)
		{
			_traceRecordWorkingCopy = (ITraceRecord7)traceRecordWorkingCopy;
			_diagramSettingsWorkingCopy = traceDiagram.Appearance.DiagramSettings;
			_traceDiagram = traceDiagram;
			_yAxisSettings = traceDiagram.Appearance.YAxisDefault;
			// A new scaler is created on every call, so a Reset also rebuilds it from the current
			// axis settings.
			_scaler = new FixedScaler(traceRecordWorkingCopy.TimeAxis, _yAxisSettings);

			// The ToArgb/FromArgb round trip hands the view a colour built only from its ARGB
			// value, without any known-colour name.
			int iColor = _diagramSettingsWorkingCopy.BgColor.ToArgb();
			_appearanceSettingsControlModelListener.ShowBackColor(System.Drawing.Color.FromArgb(iColor));
			iColor = _diagramSettingsWorkingCopy.BgColorSel.ToArgb();
			_appearanceSettingsControlModelListener.ShowBackColorOnSelection(System.Drawing.Color.FromArgb(iColor));

			UpdatePreview();
		}
		public void BackColorChanged(System.Drawing.Color color)
		{
			_diagramSettingsWorkingCopy.BgColor = color;
			UpdatePreview();
		}
		public void BackColorOnSelectionChanged(System.Drawing.Color color)
		{
			_diagramSettingsWorkingCopy.BgColorSel = color;
			UpdatePreview();
		}

		public void Reset()
		{
			// Defaults overwrite the working copy first. Initialize then shows the restored
			// colours in the pickers and redraws the preview.
			CopyTo(Utils.GetDefaultAppearanceSettings().Diagram, _diagramSettingsWorkingCopy);
			Initialize(_traceRecordWorkingCopy, _traceDiagram);
		}
		public void UseAsDefault()
		{
			IAppearanceSettings appsetDef = Utils.GetDefaultAppearanceSettings();
			IDiagramSettings diagDef = appsetDef.Diagram;
			// Opposite direction to Reset: the working copy's colours are written into the default
			// settings object, which is then stored as the new default appearance.
			CopyTo(_diagramSettingsWorkingCopy, diagDef);
			APEnvironment.CreateTraceDefaultConfiguration().SetDefaultAppearance(appsetDef);
			APEnvironment.MessageService.Information(PELTELOR.ElreVia.Trace.Strings.AppearanceSavedAsDefault, string.Empty);
		}

		private void UpdatePreview()
		{
			_appearanceSettingsControlModelListener.UpdatePreview(_scaler, DiagramConfig, XAxisConfig, YAxisConfig);
		}
		/// <summary>
		/// Rebuilt on every read from the working copy's current colours, so the preview reflects
		/// the latest edit.
		/// </summary>
		private PlotDiagramConfig DiagramConfig
		{
			get
			{
				System.Drawing.Color colDiagram = _diagramSettingsWorkingCopy.BgColor;
				System.Drawing.Color colDiagramSel = _diagramSettingsWorkingCopy.BgColorSel;
				return new PlotDiagramConfig(colDiagram, colDiagramSel);
			}
		}
		private PlotAxisConfig XAxisConfig
		{
			get
			{
				// The tag is made with the unscaled CreateViewSettings overload, so its limits are
				// the raw axis values.
				return CnfH.CnvtAxisSettings(_traceRecordWorkingCopy.TimeAxis, PlotAxisConfig.EType.X, CnfH.CreateViewSettings(_traceRecordWorkingCopy.TimeAxis), Utils.IsResolutionMicroseconds(_traceRecordWorkingCopy));
			}
		}
		private PlotAxisConfig YAxisConfig
		{
			get
			{
				// The microsecond flag has no effect for a Y axis, because CnvtAxisSettings uses
				// it only for X scaling and X label formatting.
				return CnfH.CnvtAxisSettings(_yAxisSettings, PlotAxisConfig.EType.Y, CnfH.CreateViewSettings(_yAxisSettings), Utils.IsResolutionMicroseconds(_traceRecordWorkingCopy));
			}
		}

		/// <summary>
		/// Copies only BgColor and BgColorSel. Other diagram settings in target are left untouched.
		/// </summary>
		internal static void CopyTo(IDiagramSettings source, IDiagramSettings target)
		{
			target.BgColor = source.BgColor;
			target.BgColorSel = source.BgColorSel;
		}
	}
}
