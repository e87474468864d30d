// Stand-in for the host IDE's online help: not the real one. It holds only the members the Trace
// plug-in calls, and those its classes implement for the host.
using System;

namespace PELTELOR.ElreVia.Core.OnlineHelp
{
	/// <summary>A help topic of a class, e.g. "file.chm::/topic.htm"; a class may have several.</summary>
	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface, AllowMultiple = true)]
	public sealed class AssociatedOnlineHelpTopicAttribute : Attribute
	{
		public AssociatedOnlineHelpTopicAttribute(string stTopic)
		{
			Topic = stTopic;
		}

		public string Topic { get; }
	}

	/// <summary>A window that chooses its help topic at run time.</summary>
	public interface IHasAssociatedOnlineHelpTopic
	{
		/// <summary>A help index keyword; null when the URL is used.</summary>
		string GetOnlineHelpKeyword();

		string GetOnlineHelpUrl();
	}
}
