namespace PELTELOR.ElreVia.Trace.Configuration.TableModel
{
    using PELTELOR.ElreVia.Controls.Controls;

    /// <summary>
    /// This interface must be implemented from every inheriter of <see cref="TreeTableNodeImpl"/>
    /// </summary>
    public interface ITraceNode : ITreeTableNode
    {
        /// <summary>
        /// Determines the kind of this node.
        /// </summary>
        EKindOfNode WhichNode { get; }
    }
}
