using System;
using PELTELOR.ElreVia.Ide;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PELTELOR.ElreVia.Trace.Tests
{
	/// <summary>
	/// The host start's services over the sample project, built once: the component model and the
	/// plug-in's APEnvironment live as long as the process.
	/// </summary>
	static class HostFixture
	{
		static readonly Lazy<Host> s_host = new Lazy<Host>(() => new Host(new string[0]));

		internal static Host Host => s_host.Value;
	}
}
