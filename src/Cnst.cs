namespace PELTELOR.ElreVia.Trace
{
	/// <summary>
	/// Constants used for TraceRecord.
	/// </summary>
	internal static class Cnst
	{
		/// <summary>
		/// The default refresh rate.
		/// </summary>
		public const int DEFAULT_REFRESH_RATE_MILLIS = 500;
		/// <summary>
		/// Two million microseconds, that is 2 seconds.
		/// </summary>
		public const int MINIMUM_TIME_PERIOD_PER_SIGNAL_MICROS = 2000000;
	}

	/// <summary>
	/// Selects which part of the configuration is opened in the editor.
	/// </summary>
	public enum EditAction
	{
		None, // Default value
		AddVariable, 
		AddVariableAndDiagram,
		EditAppearance,
		EditYAxisConfiguration
	};
}
