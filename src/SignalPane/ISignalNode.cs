namespace PELTELOR.ElreVia.Trace.SignalPane
{
    using PELTELOR.ElreVia.Controls.Controls;

    /// <summary>
    /// Representation of a signal node in the signal pane
    /// </summary>
    internal interface ISignalNode : ITreeTableNode
    {
        /// <summary>
        /// Gets the traced signal.
        /// </summary>
        TraceSignal Signal { get; }

        /// <summary>
        /// Gets the traced signal index in the signal list of the repository.
        /// </summary>
        int SignalIndex { get; }
    }
}
