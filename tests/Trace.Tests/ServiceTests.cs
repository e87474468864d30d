/*
 * Checks that the plug-in environment's services answer for the sample device, through the
 * parameter helper and the trace variable colour palette; each test first takes the shared host,
 * which builds the environment and gives the project and application handles.
 */
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.Trace.Configuration.Common;
using Xunit;

namespace PELTELOR.ElreVia.Trace.Tests
{
	public class ServiceTests
	{
		[Fact]
		public void ParamHelperAnswersForTheParametersOfTheSampleDevice()
		{
			var host = HostFixture.Host;
			IParamHelper ph = APEnvironment.ParamHelper;

			Assert.IsType<ParamHelper>(ph);
			// P#1002 exists on the sample device and P#4711 does not; a GVL variable is not a
			// parameter location.
			Assert.True(ph.ParameterExists("P#1002"));
			Assert.False(ph.ParameterExists("P#4711"));
			Assert.False(ph.IsParamLoc("GVL.iCounter"));
			Assert.Equal("Temperature", ph.VisibleName("P#1002", false));
			Assert.Equal("P#1001", ph.FindParamLocByDisplayPath(host.ProjectHandle, host.ApplicationGuid, "Device.Cycle counter"));
			Assert.Equal(TypeClass.Real, ph.GetParamType("P#1002").Class);

			// P#1001 gives a full info, an unknown number gives NonExistent, and a visible name
			// instead of a P# location gives InvalidFormat.
			IParamInfo info = ph.GetParamInfo("P#1001");
			Assert.Equal(EParamState.Success, info.State);
			Assert.Equal(4u, info.Size);
			Assert.Equal(1001u, info.ParameterId);
			Assert.Equal(0x1000u, info.ModuleType);
			Assert.Equal(EParamState.NonExistent, ph.GetParamInfo("P#4711").State);
			Assert.Equal(EParamState.InvalidFormat, ph.GetParamInfo("Temperature").State);
		}

		[Fact]
		public void NewTraceVariableGetsItsColourFromThePluginPalette()
		{
			var host = HostFixture.Host;
			var tr = new TraceRec((TraceObject.ITraceRecord6)new TraceObject.TraceRecord(), new TraceObject.TraceSettings());

			// Two signals created for the same record get different colours, and the first differs
			// from a plain TraceVariable's default.
			TraceSignal first = ConfH.CreateNewTraceSignal(APEnvironment.CreateTraceVariable(), tr);
			TraceSignal second = ConfH.CreateNewTraceSignal(APEnvironment.CreateTraceVariable(), tr);

			Assert.IsType<VariableColorPalette>(APEnvironment.TraceVariableColorPalette);
			Assert.NotEqual(new TraceObject.TraceVariable().nGraphColor, first.nGraphColor);
			Assert.NotEqual(first.nGraphColor, second.nGraphColor);
		}
	}
}
