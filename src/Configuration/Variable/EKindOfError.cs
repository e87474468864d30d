namespace PELTELOR.ElreVia.Trace.Configuration.Variable
{
    /// <summary>
    /// The kind of problem found in a variable configuration; NoError must stay the first value so
    /// it is also the default of zero.
    /// </summary>
    public enum EKindOfError : byte
    {
        /// <summary>
        /// this is no error but a valid configuration
        /// </summary>
        NoError,

        /// <summary>
        /// the variable has a name with non-ascii characters
        /// </summary>
        NonASCIICharacters,

        /// <summary>
        /// the variable is not displayable in the trace configuration
        /// </summary>
        NotATraceVariable,

        /// <summary>
        /// the variable is not displayable in the trace configuration for unicode variants
        /// </summary>
        NotATraceVariableUnicode,
        
        /// <summary>
        /// the variable is not a known trace parameter
        /// </summary>
        UnknownTraceParameter,
        
        /// <summary>
        /// this error is optional and so it depends wether it will be displayed or not
        /// </summary>
        OptionalError,

        /// <summary>
        /// a numeric value is expected for the setting of minimum or maximum warning value
        /// </summary>
        NumericValueExpected,

        /// <summary>
        /// the lower limit is set below the upper limit
        /// </summary>
        LowerLimitGTUpperLimit,

        /// <summary>
        /// the monitoring variable is missing if optional signals are used
        /// </summary>
        MonitoringAttributeMissing
    }
}
