/*
 * Resolves the type of a trace variable name, looked up under the trace object's parent, and
 * reports problems through a handler that the caller chooses. TypeDetermination rejects
 * parameter-location names itself and hands every other name, together with the handler, to
 * ConfH.IsTraceVariable. The existence handler only records whether a variable was found. The
 * shared default handler rejects pointers, references and unmonitored properties and keeps an
 * error message.
 */
using System;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.TraceObject;
using PELTELOR.ElreVia.Core.Online;

using PELTELOR.ElreVia.LanguageModelUtilities;
using System.Diagnostics;

namespace PELTELOR.ElreVia.Trace
{
    /// <summary>
    /// A lenient handler: it fails only when there is no expression info or variable, and it
    /// accepts a missing monitoring attribute.
    /// </summary>
    internal class VariableExistenceTypeDeterminationErrorHandler : ITypeDeterminationErrorHandler
    {
        public IType HandleValidTraceVar(IIECExprInfo ei)
        {
            // Set to true even when ei is null, in which case the returned type is null.
            this.VariableExists = true;
            if (ei == null)
            {
                return null;
            }
            return ei.Type;
        }

        internal bool VariableExists { get; set; }

        /// <summary>
        /// Does nothing, so VariableExists keeps whatever value it held before.
        /// </summary>
        public void HandleParamInSymbolicTraceConfiguration()
        {
        }

        public bool HandleNotATraceVariable(IIECExprInfo ei, string stVariableName)
        {
            if (ei == null || ei.Var == null)
            {
                this.VariableExists = false;
                return false;
            }
            return true;
        }

        public bool HandleMonitoringAttributeMissing(IIECExprInfo ei, bool bTraceManagerUsed)
        {
            return true;
        }
    }


    /// <summary>
    /// There is a single shared instance, so ErrorMessage holds the result of the most recent call
    /// from any caller and should be read right after that call.
    /// </summary>
    internal class DefaultDeterminationErrorHandler : ITypeDeterminationErrorHandler
    {
        private DefaultDeterminationErrorHandler() { }
        internal static DefaultDeterminationErrorHandler Instance { get; } = new DefaultDeterminationErrorHandler();
        internal string ErrorMessage { get; set; }


        public bool HandleNotATraceVariable(PELTELOR.ElreVia.LanguageModelUtilities.IIECExprInfo ei, string stVariableName)
		{
			// Besides missing expression info or variable, pointer and reference types are
			// rejected as trace variables.
			if (ei == null || ei.Var == null || ei.Type is PELTELOR.ElreVia.Core.LanguageModel.IPointerType || ei.Type is PELTELOR.ElreVia.Core.LanguageModel.IReferenceType)
			{
				this.ErrorMessage = Strings.NotATraceVariable;
				return false;
			}
			return true;
		}

		public bool HandleMonitoringAttributeMissing(PELTELOR.ElreVia.LanguageModelUtilities.IIECExprInfo ei, bool bTraceManagerUsed)
		{
			string stMonitoringAttribute = PELTELOR.ElreVia.Core.LanguageModel.CompileAttributes.ATTRIBUTE_MONITORING;
			string stMonitoringVariable = PELTELOR.ElreVia.Core.LanguageModel.CompileAttributes.ATTRIBUTEVALUE_VARIABLE;
			string stMonitoringCall = PELTELOR.ElreVia.Core.LanguageModel.CompileAttributes.ATTRIBUTEVALUE_CALL;
			// The check applies only to properties when the trace manager is used. An attribute
			// that is absent, or whose value is neither the variable value nor the call value, is
			// an error.
			if (bTraceManagerUsed && ei.IsProperty)
			{
				//die globale Variable muß das entsprechende Monitoring-Attribut aufweisen
				if (!ei.Var.HasAttribute(stMonitoringAttribute) || ei.Var.GetAttributeValue(stMonitoringAttribute) != stMonitoringVariable && ei.Var.GetAttributeValue(stMonitoringAttribute) != stMonitoringCall)
				{
					this.ErrorMessage = Strings.MonitoringAttributeMissing;
					return false;
				}
			}
			return true;
		}

		public IType HandleValidTraceVar(IIECExprInfo ei)
		{
			// Clears any message left from an earlier failure on this shared instance.
			ErrorMessage = string.Empty;
			return ei.Type;
		}

        public void HandleParamInSymbolicTraceConfiguration()
        {
            ErrorMessage = Strings.Err_Param_In_Symbolic_TraceCfg;
        }
    }

    /// <summary>
    /// Type of Variable may not exist. Type may not exist in context of this trace.
    /// </summary>
    internal class TypeDetermination
    {
        private readonly IMetaObject _moTrace;

        internal TypeDetermination(IMetaObject moTrace)
        {
            this._moTrace = moTrace;
        }

        /// <summary>
        /// The string in the returned pair is never assigned and stays empty; error text is kept by
        /// the handler, for example DefaultDeterminationErrorHandler.ErrorMessage.
        /// </summary>
        internal Pair<IType, string> DetermineType(string stVarName, ITypeDeterminationErrorHandler errorHandler)
        {
            string stErrorMessage = string.Empty;
            return Fun.Pair(DetermineTypeS(this._moTrace, stVarName, errorHandler), stErrorMessage);
        }

        static IType DetermineTypeS(IMetaObject moTrace, string stVarName, ITypeDeterminationErrorHandler errorHandler)
        {
            // param loc cannot be resolved here: Thus we do not handle it as valid type
            if (ParamLoc.Parse(stVarName) != null)
            {
                errorHandler.HandleParamInSymbolicTraceConfiguration();
                return null;
            }
            // The parent object's guid gives the scope for the lookup, and the handler is passed
            // through so its callbacks can accept or reject the name.
            if (!ConfH.IsTraceVariable(moTrace.ParentObjectGuid, stVarName, true, out IType type, errorHandler))
            {
                return null;
            }
            // The assertion runs only in debug builds.
            Debug.Assert(type != null);
            return type;
        }
    }
}
