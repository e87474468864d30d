/*
 * Callback that supplies cursor drawing information for a trace signal.
 */
namespace PELTELOR.ElreVia.Trace.SignalPane
{
    internal delegate FCursorsDrawInfo GetCursorsDrawInfo(TraceSignal ts);
}
