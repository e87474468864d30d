namespace PELTELOR.ElreVia.Trace.Configuration.Record
{
    /// <summary>
    /// This enum determines the kind of variable to show
    /// </summary>
    public enum EKindOfVariable : byte
    {
        /// <summary>
        /// The value determines that this property is undefined.
        /// </summary>
        Undefined,

        /// <summary>
        /// The value determines a trigger variable.
        /// </summary>
        TriggerVariable,

        /// <summary>
        /// The value determines a trigger level variable.
        /// </summary>
        TriggerLevelVariable,

        /// <summary>
        /// The value determines a record condition.
        /// </summary>
        RecordCondition
    }
}
