// Stand-in for the host IDE's internal language model interfaces: not the real one. It holds only the
// members the Trace plug-in calls.
using PELTELOR.ElreVia.Core.LanguageModel;

namespace PELTELOR.ElreVia.LanguageModelManager.InternalInterfaces
{
	public interface _IVariable : IVariable
	{
		bool IsProperty { get; }
	}
}
