/*
 * Builds the input-assistant categories offered when entering trace variables: a variables
 * category whose filter callback accepts every variable, plus, when requested, a parameter
 * category.
 */
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.InputAssistant;
using PELTELOR.ElreVia.LanguageModelUtilities;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.Trace.SignalPane {
	internal static class InputAssistantHelper {
		internal static IInputAssistantCategory[] GetTraceVariableInputAssistant(bool bAllowParams) {
			// The length is 2 when parameters are allowed, so index 1 is always filled; otherwise
			// the array holds only the variables category.
			IInputAssistantCategory[] inputAssistantCategory = new IInputAssistantCategory[bAllowParams ? 2 : 1];

			IVariablesInputAssistantCategory varInputAssistantCategory = APEnvironment.CreateVariablesInputAssistantCategory();
			varInputAssistantCategory.CallbackVariable = OnTraceVariableCallback;
			inputAssistantCategory[0] = varInputAssistantCategory;


			if (bAllowParams) {
				inputAssistantCategory[1] = ConfH.CreateParamInputCategory();
			}
			return inputAssistantCategory;
		}

		/// <summary>
		/// Gives the same result as GetTraceVariableInputAssistant(false): a fresh one-element
		/// array with the variables category.
		/// </summary>
		internal static IInputAssistantCategory[] TraceVariableIntelliSense
		{
			get {
				IInputAssistantCategory[] inputAssistantCategory = new IInputAssistantCategory[1];

				IVariablesInputAssistantCategory varInputAssistantCategory = APEnvironment.CreateVariablesInputAssistantCategory();
				varInputAssistantCategory.CallbackVariable = OnTraceVariableCallback;
				inputAssistantCategory[0] = varInputAssistantCategory;

				return inputAssistantCategory;
			}
		}


		/// <summary>
		/// Returns true for every candidate, so the category lists variables without filtering any
		/// out.
		/// </summary>
		private static bool OnTraceVariableCallback(IPreCompileContext pcc, ISignature signature, IVariable variable, ISignature signTopLevel, ISignature signCurrent) {
			return true;
		}

	}
}
