// Stand-in for the host IDE's project compare: not the real one. It holds only the members the Trace
// plug-in calls (none yet: the plug-in only obtains these components).

namespace PELTELOR.ElreVia.ProjectCompare
{
	public interface IDiffGenericViewer
	{
	}

	public interface IDiffGenericModificationsTable
	{
	}

	public interface IDiffGenericListModificationAlgorithm
	{
	}

	public class DiffGenericViewer : IDiffGenericViewer
	{
	}

	public class DiffGenericModificationsTable : IDiffGenericModificationsTable
	{
	}

	public class DiffGenericListModificationAlgorithm : IDiffGenericListModificationAlgorithm
	{
	}
}
