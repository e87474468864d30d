/*
 * Base class for trace configuration controllers. It checks variable names typed by the user,
 * opens the variables input assistant for them and reads editor state through the ITraceEditor
 * given at construction. A derived controller builds its categories with CreateVarInputCategory,
 * passing OnInputAssistantVariable as the callback. It must also set AllowPointers, because the
 * callback reads that flag and not the out value. The project handle and application guid from the
 * constructor scope the expression lookup and the assistant.
 */
using System;
using System.Diagnostics;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.InputAssistant;
using PELTELOR.ElreVia.LanguageModelManager.InternalInterfaces;
using PELTELOR.ElreVia.LanguageModelUtilities;
using PELTELOR.ElreVia.Trace.Configuration.Variable;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.Trace.Configuration.Common
{
	internal abstract class AbstractTraceConfigController
	{
		/// <summary>
		/// Pointer is not in this list, so a category built from it reports bAllowPointers as
		/// false.
		/// </summary>
		protected static readonly TypeClass[] s_PrimitiveTypeClasses = new TypeClass[] 
		{
			TypeClass.Bit,
			TypeClass.Any,
			TypeClass.AnyBit,
			TypeClass.AnyInt,
			TypeClass.AnyNum,
			TypeClass.AnyReal,
			TypeClass.Bool,
			TypeClass.Byte,
			TypeClass.DT,
			TypeClass.Date,
			TypeClass.DInt,
			TypeClass.Double,
			TypeClass.DWord,
			TypeClass.Int,
			TypeClass.LInt,
			TypeClass.LReal,
			TypeClass.LTIME,
			TypeClass.LWord,
			TypeClass.Real,
			TypeClass.SInt,
			TypeClass.Time,
			TypeClass.TIME_OF_DAY,
			TypeClass.TOD,
			TypeClass.UDInt,
			TypeClass.UInt,
			TypeClass.ULInt,
			TypeClass.USInt,
			TypeClass.Word
		};
		/// <summary>
		/// Conditions accept only BOOL variables in the assistant.
		/// </summary>
		protected static readonly TypeClass[] s_AllowedConditionTypeClasses = new TypeClass[]
		{
			TypeClass.Bool
		};
		/// <summary>
		/// These defaults are always overwritten by the constructor.
		/// </summary>
		protected int _iProjectHandle = -1;
		protected Guid _gdApplication = Guid.Empty;

		private bool _bAllowPointers = false;
		private readonly ITraceEditor _traceEditor;

		protected AbstractTraceConfigController(int iProjectHandle, Guid gdApplication, ITraceEditor traceEditor)
		{
			_iProjectHandle = iProjectHandle;
			_gdApplication = gdApplication;
			_traceEditor = traceEditor;
		}

		protected IVariablesInputAssistantCategory CreateVarInputCategory
			(string stCategoryName, TypeClass[] allowedTypeClasses, 
				AcceptVariableEventHandler eventHandler, out bool bAllowPointers)
		{
			// Any result other than -1 means Pointer is in the list. The result is only returned
			// through the out parameter; the filter uses whatever AllowPointers was last set to.
			bAllowPointers = (-1 != Fun.FindFirstEqIdx(TypeClass.Pointer, allowedTypeClasses));

			IVariablesInputAssistantCategory ivaCategory = APEnvironment.CreateVariablesInputAssistantCategory();
			ivaCategory.Name = stCategoryName;
			ivaCategory.SetFlag(CategoryFlags.Grid, false);
			ivaCategory.CallbackVariable = eventHandler;
			ivaCategory.typeClasses = allowedTypeClasses;
			ivaCategory.SetFlag(CategoryFlags.SystemVariables, false);

			return ivaCategory;
		}

		protected bool AllowPointers { set { _bAllowPointers = value; } }

		/// <summary>
		/// Filter callback for the assistant; returning false hides the variable. The pointer check
		/// runs first, so a Unicode-named pointer is hidden when pointers are off, whatever the
		/// compile options say.
		/// </summary>
		protected bool OnInputAssistantVariable(IPreCompileContext pcc, ISignature signature,
			IVariable variable, ISignature signTopLevel, ISignature signCurrent)
		{
			if (!IsValidPointerType(variable))
				return false;
			else if (!variable.GetFlag(VarFlag.UnicodeName))
				return true;
			else
				return APEnvironment.CompileOptions.UnicodeIdentifiers;
		}

		private bool IsValidPointerType(IVariable variable)
		{
			if (_bAllowPointers)
				return true;

			// With pointers disabled, only variables whose type is an IPointerType are rejected.
			return !(variable.Type is IPointerType);
		}

		/// <summary>
		/// Returns the string produced by the input assistant service, scoped to this controller's
		/// project and application. All five argument formatters are passed as null.
		/// </summary>
		protected string LauchInputAssistant(IWin32Window owner, IInputAssistantCategory[] inputAssistantCategories)
		{
			return APEnvironment.CreateInputAssistantService().Invoke(inputAssistantCategories,
				(IInputAssistantArgumentsFormatter)null,
				(IInputAssistantArgumentsFormatter)null,
				(IInputAssistantArgumentsFormatter)null,
				(IInputAssistantArgumentsFormatter)null,
				(IInputAssistantArgumentsFormatter)null,
				_iProjectHandle, _gdApplication, owner);
		}

		/// <summary>
		/// Each failure returns false with t left null and a message and error kind set.
		/// bUnicodeIdentifier becomes true only for the Unicode-name failure. The expression is
		/// looked up before the empty check runs, so an empty name still reaches GetIECExprInfo.
		/// </summary>
		protected bool IsTraceVariable(string stVarName, out IType t, out EKindOfError eKindOfError, out string stErrorMsg, out bool bUnicodeIdentifier)
		{
			t = null;
			bUnicodeIdentifier = false;
			IIECExprInfo expression = APEnvironment.TypeHelper.GetIECExprInfo(stVarName, _gdApplication);

			if (string.IsNullOrEmpty(stVarName))
			{
				stErrorMsg = Strings.PleaseEnterVariable;
				eKindOfError = EKindOfError.NotATraceVariable;
				return false;
			}

			// Names that do not resolve to a variable, or that resolve to a reference type, are
			// rejected.
			if ((expression == null) || (expression.Var == null) || (expression.Type is IReferenceType))
			{
				stErrorMsg = Strings.NotATraceVariable;
				eKindOfError = EKindOfError.NotATraceVariable;
				return false;
			}

			if (expression.Var.GetFlag(VarFlag.UnicodeName)
				&& (!APEnvironment.CompileOptions.UnicodeIdentifiers))
			{
				stErrorMsg = Strings.NotATraceVariableUnicode;
				eKindOfError = EKindOfError.NotATraceVariableUnicode;
				bUnicodeIdentifier = true;
				return false;
			}


			string stMonitoring = CompileAttributes.ATTRIBUTE_MONITORING;
			string stVariable = CompileAttributes.ATTRIBUTEVALUE_VARIABLE;
			string stCall = CompileAttributes.ATTRIBUTEVALUE_CALL;

			// A property passes only if its monitoring attribute equals the variable value or the
			// call value. A missing attribute fails, and so does any other value.
			if (expression.IsProperty)
			{
				if (!expression.Var.HasAttribute(stMonitoring)
					|| ((expression.Var.GetAttributeValue(stMonitoring) != stVariable) && ((expression.Var.GetAttributeValue(stMonitoring)) != stCall)))
				{
					stErrorMsg = Strings.MonitoringAttributeMissing;
					eKindOfError = EKindOfError.MonitoringAttributeMissing;
					return false;
				}
			}

			t = expression.Type;
			stErrorMsg = string.Empty;
			eKindOfError = EKindOfError.NoError;
			return true;
		}

		/// <summary>
		/// Yields Parameter when ParamHelper recognises the item as a parameter location, otherwise
		/// Variable.
		/// </summary>
		protected ESignal DetermineSignal(string stItem)
		{
			ESignal eSignal = ESignal.Variable;
			if (APEnvironment.ParamHelper.IsParamLoc(stItem))
			{
				eSignal = ESignal.Parameter;
			}
			return eSignal;
		}

		/// <summary>
		/// Returns the editor's manager as it is now and may be null; IsTraceManagerUsed checks for
		/// that.
		/// </summary>
		protected TraceManager TraceManager { get { return _traceEditor.Manager; } } 

		protected bool IsTraceManagerUsed { get { return _traceEditor.Manager != null; } } 

		protected bool IsDeviceTrace { get { return _traceEditor.IsDeviceTrace();	} }

		protected abstract IInputAssistantCategory[] IntellisenseCategories { get; }

		protected IMetaObject MetaObject { get { return _traceEditor.MetaObject; } }
	}
}
