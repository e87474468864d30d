namespace PELTELOR.ElreVia.Trace.Configuration.Variable
{
    /// <summary>
    /// This enum determines the different kinds of <see cref="EPointType"/>
    /// </summary>
    public enum EPointType : byte
    {
        /// <summary>
        /// Use a dot marker
        /// </summary>
        Dot,

        /// <summary>
        /// Use a cross marker
        /// </summary>
        Cross,

        /// <summary>
        /// Use no marker
        /// </summary>
        None,

        /// <summary>
        /// There is no information about the marker
        /// </summary>
        Unknown
    }
}
