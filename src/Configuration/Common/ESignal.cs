/*
 * Classifies a trace signal as variable, parameter or unknown.
 */
namespace PELTELOR.ElreVia.Trace.Configuration.Common
{
    public enum ESignal : byte
    {
        Variable,

        Parameter,

        Unknown
    }
}
