/*
 * Callbacks used while determining a trace variable's type, with one method for each outcome,
 * including a valid variable whose type is returned.
 */
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.LanguageModelUtilities;

namespace PELTELOR.ElreVia.Trace
{
	internal interface ITypeDeterminationErrorHandler
	{
		bool HandleNotATraceVariable(IIECExprInfo ei, string stVariableName);
		bool HandleMonitoringAttributeMissing(IIECExprInfo ei, bool bTraceManagerUsed);
		IType HandleValidTraceVar(IIECExprInfo ei);
		void HandleParamInSymbolicTraceConfiguration();
	}
}
