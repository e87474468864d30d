namespace PELTELOR.ElreVia.Trace.Configuration.Appearance
{
    using System.Drawing;

    using PELTELOR.ElreVia.FPlot;

    /// <summary>
    /// This interface defines what the appearance model wants from views.
    /// </summary>
    interface IAppearanceSettingsControlModelListener
    {
        /// <summary>
        /// Shows the background color the plot area uses on screen.
        /// </summary>
        void ShowBackColor(Color color);

        /// <summary>
        /// Shows the background color the graph uses on a screenshot, kept apart from the on-screen
        /// color.
        /// </summary>
        void ShowBackColorOnSelection(Color color);

        /// <summary>
        /// Redraws the preview with the scaler and with the diagram and both axis configurations
        /// passed together, so one refresh shows them all.
        /// </summary>
        void UpdatePreview(IAxisScaler scaler, PlotDiagramConfig diagramConfig, PlotAxisConfig xAxisConfig, PlotAxisConfig yAxisConfig);
    }
}
