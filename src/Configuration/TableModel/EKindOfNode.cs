namespace PELTELOR.ElreVia.Trace.Configuration.TableModel
{
    /// <summary>
    /// This enum determines the kind of node within the trace configuration tree table.
    /// </summary>
    public enum EKindOfNode
    {
        /// <summary>
        /// The order sets each value from Record upwards to 0, 1 and so on, so do not reorder these
        /// entries; Undefined is pinned to -1.
        /// </summary>
        Record,
        Variable,
        TimeAxis,
        Diagram,
        YAxis,
        ShownVariables,
        Undefined = -1
    }
}
