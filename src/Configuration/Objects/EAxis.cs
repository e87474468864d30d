namespace PELTELOR.ElreVia.Trace.Configuration.Objects
{
    /// <summary>
    /// Names the axis being configured; only the time axis and one common Y-axis exist.
    /// </summary>
    internal enum EAxis : byte
    {
        /// <summary>
        /// This describes the time axis
        /// </summary>
        TimeAxis,

        /// <summary>
        /// This describes the common Y-axis
        /// </summary>
        YCommon
    }
}
