/*
 * Groups the parameter lookups that the configuration needs: input assistant items for a project
 * and application, existence and display-name queries, and a location search by display path.
 */
using System;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.InputAssistant;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.Core.Objects;
using System.Windows.Forms;

namespace PELTELOR.ElreVia.Trace.Configuration
{
	internal interface IAPEnvironmentFacade
	{
		IInputAssistantItem[] DetermineParamInputAssistantItems(int nProj, Guid gdApp);
		bool ParameterExists(string stVariable);
		string GetParameterDisplayName(string stParameter);
		ParamLoc FindParamLocByDisplayPath(IInputAssistantItem[] paramInputAssistantItems, string stDisplayPath);
	}
}
