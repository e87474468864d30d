/*
 * Resolves a trace Guid to its application Guid and application prefix.
 */
namespace PELTELOR.ElreVia.Trace.SignalPane
{
    using System;

    public interface IAPEnvironmentFacade
    {
        string GetAppPrefix(Guid anyObjectInApp);
        Guid GetAppOf(Guid gdTrace);
    }
}
