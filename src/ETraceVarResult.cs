/*
 * Lists the outcomes of checking a trace variable: OK, or a single reason why it cannot be traced.
 */
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Project;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.Trace
{
	internal enum ETraceVarResult
	{
		OK,
		MonitoringNotSupportedByDevice,
		InvalidExpression,
		MonitoringAttributeMissing,
		ParameterNotFound,
		InvalidParameter,
		InvalidParameterType,
		ComplexBitAccessNotSupported
	}
}
