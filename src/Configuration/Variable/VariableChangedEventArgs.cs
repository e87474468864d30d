/*
 * Event data that hands a handler the trace variable that changed, passed in once and read back
 * without change.
 */
using System;

using PELTELOR.ElreVia.TraceObject;

namespace PELTELOR.ElreVia.Trace.Configuration.Variable
{
    public class VariableChangedEventArgs : EventArgs
    {
        private readonly ITraceVariable _traceVariable;

        public VariableChangedEventArgs(ITraceVariable traceVariable)
        {
            _traceVariable = traceVariable;
        }

        public ITraceVariable TraceVariable
        {
            get
            {
                return _traceVariable;
            }
        }
    }
}
