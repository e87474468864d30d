/*
 * Routes parameter queries through one shared instance to the environment's parameter helpers, and
 * builds diagram names made of a prefix plus a number. DiagramUniqueIdGenerator's Initialize
 * should run on the current diagram collection before GetUniqueName, so that numbers already used
 * in existing diagram names are reserved first.
 */
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.InputAssistant;
using PELTELOR.ElreVia.TraceObject;
using PELTELOR.ElreVia.Utilities;
using System;

namespace PELTELOR.ElreVia.Trace.Configuration
{
    class APEnvironmentFacade : IAPEnvironmentFacade
    {
        /// <summary>
        /// Single shared instance; the private constructor leaves this property as the only way to
        /// obtain one.
        /// </summary>
        internal static APEnvironmentFacade Singleton { get; } = new APEnvironmentFacade();
        private APEnvironmentFacade()
        {
        }

        public IInputAssistantItem[] DetermineParamInputAssistantItems(int nProj, Guid gdApp)
        {
            return PH.DetermineParamInputAssistantItems(nProj, gdApp);
        }

        public bool ParameterExists(string stVariable)
        {
            return APEnvironment.ParamHelper.ParameterExists(stVariable);
        }

        public string GetParameterDisplayName(string stParameter)
        {
            return APEnvironment.ParamHelper.VisibleName(stParameter, false);
        }

        public ParamLoc FindParamLocByDisplayPath(IInputAssistantItem[] paramInputAssistantItems, string stDisplayPath)
        {
            return PH.FindParamLocByDisplayPath(paramInputAssistantItems, stDisplayPath);
        }
    }

    internal sealed class DiagramUniqueIdGenerator : DefaultUniqueIdGenerator, IUniqueIdGenerator
    {
        internal void Initialize(PELTELOR.ElreVia.TraceObject.ITraceDiagramCollection diagrams)
        {
            // A null collection reserves nothing, so numbering then starts from whatever the base
            // generator hands out first.
            if (null != diagrams)
            {
                foreach (ITraceDiagram diag in diagrams)
                {
                    // Only a name made of the prefix followed by text that parses as an unsigned
                    // 32-bit number reserves that number; prefix plus "7" reserves 7, while prefix
                    // plus "7a" or an empty remainder is skipped.
                    if (diag.Name.StartsWith(Strings.DiagramPrefix))
                    {
                        string index = diag.Name.Substring(Strings.DiagramPrefix.Length);
                        uint uid = 0;

                        if (UInt32.TryParse(index, out uid))
                        {
                            this.Use(uid);
                        }
                    }
                }
            }
        }

        internal string GetUniqueName()
        {
            // The number comes from the base generator, which Initialize has already told about
            // the numbers taken by existing diagram names.
            return Strings.DiagramPrefix + this.GetNext(true).ToString();
        }
    }

}
