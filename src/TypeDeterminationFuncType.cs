/*
 * Determines a variable's type, reports problems to the given handler, and returns a pair of type
 * and string.
 */
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.Trace
{
	internal delegate Pair<IType, string> DetermineTypeT(string stVarName, ITypeDeterminationErrorHandler errorHandler);
}
