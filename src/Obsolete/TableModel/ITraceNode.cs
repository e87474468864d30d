namespace PELTELOR.ElreVia.Trace.Obsolete.TableModel
{
    using PELTELOR.ElreVia.Controls.Controls;

    /// <summary>
    /// This interface must be implemented from every inheriter of <see cref="TreeTableNodeImpl"/>
    /// </summary>
    public interface ITraceNode : ITreeTableNode
    {
        /// <summary>
        /// Determines whether this node is a record.
        /// </summary>
        bool IsRecord();
    }
}
