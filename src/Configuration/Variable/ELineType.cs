namespace PELTELOR.ElreVia.Trace.Configuration.Variable
{
    /// <summary>
    /// This enum determines the line type of a graph. A line type will be displayed within the signal node in <see cref="TraceConfigDialog"/>
    /// </summary>
    public enum ELineType : byte
    {
        /// <summary>
        /// Use a single homogeneous line
        /// </summary>
        Line,

        /// <summary>
        /// Use a step line
        /// </summary>
        Step,

        /// <summary>
        /// Use no line
        /// </summary>
        None,

        /// <summary>
        /// There is no information about the line
        /// </summary>
        Unknown
    }
}
