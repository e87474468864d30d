/*
 * Round-trips the sample trace through files by running the save, load and export commands in
 * batch form against a main window. It then compares signals, samples, trigger, autostart and
 * messages with what was there before. The constructor makes a temp folder of its own and clones
 * the stored record. Dispose closes the window, restores the engine's frame, writes the cloned
 * record back and deletes the folder. OpenActiveSampleTrace creates the window once per test but
 * reopens the trace on every call, and returns the editor the batch commands will act on.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Messages;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.Core.Views;
using PELTELOR.ElreVia.Ide;
using PELTELOR.ElreVia.TraceObject;
using Xunit;

namespace PELTELOR.ElreVia.Trace.Tests
{
	/// <summary>
	/// Save, load and export through the commands' batch words in the start's main window, as
	/// "--batch trace save FILE" runs them. Loading writes the file's configuration into the sample
	/// trace object, so each test puts the object and the frame back as it found them.
	/// </summary>
	public class FileTests : IDisposable
	{
		/// <summary>
		/// xUnit makes a new instance per test, so each test gets its own folder; Dispose deletes
		/// it with all its files.
		/// </summary>
		readonly string m_stDir = Path.Combine(Path.GetTempPath(), "TraceFileTests_" + Guid.NewGuid().ToString("N"));
		readonly ITraceRecord m_recordBefore;
		/// <summary>
		/// Captured at construction, before MainForm can install a frame of its own.
		/// </summary>
		readonly IFrame m_frameBefore = HostFixture.Host.Engine.Frame;
		MainForm m_mainForm;

		public FileTests()
		{
			Directory.CreateDirectory(m_stDir);
			// Cloned before any test edits the record, so Dispose can put back exactly this state.
			m_recordBefore = (ITraceRecord)((ITraceRecord6)SampleTraceObject().Record).Clone();
		}

		public void Dispose()
		{
			// The form is disposed first, then the frame it replaced is restored.
			m_mainForm?.Dispose();
			HostFixture.Host.Engine.Frame = m_frameBefore;
			IMetaObject mo = APEnvironment.ObjectMgr.GetObjectToModify(HostFixture.Host.ProjectHandle, HostFixture.Host.TraceGuid);
			((ITraceObject6)mo.Object).Record = m_recordBefore;
			APEnvironment.ObjectMgr.SetObject(mo, true, null);
			Directory.Delete(m_stDir, true);
		}

		static ITraceObject6 SampleTraceObject()
		{
			var host = HostFixture.Host;
			return (ITraceObject6)APEnvironment.ObjectMgr.GetObjectToRead(host.ProjectHandle, host.TraceGuid).Object;
		}

		/// <summary>The sample trace in front of the main window of a batch run.</summary>
		TraceEditor OpenActiveSampleTrace()
		{
			// The window is made once per test; CreateControl creates its handle and child
			// controls without showing it.
			if (m_mainForm == null)
			{
				m_mainForm = new MainForm(HostFixture.Host) { Batch = true };
				m_mainForm.CreateControl();
			}
			m_mainForm.OpenTrace();
			// The editor in front is the one the batch commands operate on.
			return (TraceEditor)m_mainForm.EditorViewInFront;
		}

		static double[][] ValuesOf(TraceEditor editor)
		{
			// Sample values per signal, in buffer order; the jagged array allows signals of
			// different lengths.
			return editor.Record.Signals.Select(ts => ts.Buffer.Samples.Select(s => s.Value).ToArray()).ToArray();
		}

		[Fact]
		public void SavedTraceLoadsBackWithTheSameSignalsSamplesAndTrigger()
		{
			TraceEditor editor = OpenActiveSampleTrace();
			editor.Record.TriggerFlags = TriggerFlags.Active;
			editor.Record.TriggerVariable = "GVL.iCounter";
			editor.Record.TriggerLevel = "50";
			double[][] values = ValuesOf(editor);
			ulong[] timestamps = editor.Record.Signals[1].Buffer.Samples.Select(s => s.TimeStamp).ToArray();
			string stFile = Path.Combine(m_stDir, "out.trace");

			new SaveTrace().ExecuteBatch(new[] { stFile });
			TraceEditor loaded = OpenActiveSampleTrace();
			// Clearing the buffers means every value compared below must have come from the file.
			loaded.Record.ClearTraceBuffers();
			new LoadTrace().ExecuteBatch(new[] { stFile });

			Assert.Equal(new[] { "GVL.iCounter", "GVL.rSine" }, loaded.Record.Signals.Select(ts => ts.VariableName));
			Assert.Equal(values, ValuesOf(loaded));
			Assert.Equal(timestamps, loaded.Record.Signals[1].Buffer.Samples.Select(s => s.TimeStamp));
			Assert.Equal("GVL.iCounter", loaded.Record.TriggerVariable);
			Assert.Equal("50", loaded.Record.TriggerLevel);
			Assert.Equal(TriggerFlags.Active, loaded.Record.TriggerFlags);
			// Loading puts a label with the file name into the editor's parent.
			Assert.Contains(loaded.Parent.Controls.OfType<Label>(), l => l.Text == string.Format(Strings.LoadedTrace, stFile));
		}

		[Fact]
		public void CsvExportHoldsTheValuesOfEachSignalAndLoadsBack()
		{
			TraceEditor editor = OpenActiveSampleTrace();
			double[][] values = ValuesOf(editor);
			string stFile = Path.Combine(m_stDir, "out.csv");

			new SaveTrace().ExecuteBatch(new[] { stFile });
			string[] lines = File.ReadAllLines(stFile);
			// "1.Data; " opens the block of signal 1, GVL.rSine; each of its rows starts with ";
			// ", then timestamp and value.
			int iData = Array.IndexOf(lines, "1.Data; ");
			string[] sineLines = lines.Skip(iData + 1).TakeWhile(l => l.StartsWith("; ")).ToArray();
			// The second sine row: timestamp 10000 and the value in round-trip "R" format with
			// invariant culture.
			Assert.Equal("; 10000; " + values[1][1].ToString("R", System.Globalization.CultureInfo.InvariantCulture), sineLines[1]);
			Assert.Equal(values[1].Length, sineLines.Length);
			// The last GVL.iCounter row: sample 99 at 99 × 10000 = 990000.
			Assert.Contains("; 990000; 99", lines);

			TraceEditor loaded = OpenActiveSampleTrace();
			loaded.Record.ClearTraceBuffers();
			Assert.True(loaded.LoadTrace(stFile, out string stError), stError);
			Assert.Equal(values, ValuesOf(loaded));
		}

		[Fact]
		public void CsvLoadKeepsAutostart()
		{
			TraceEditor editor = OpenActiveSampleTrace();
			editor.Record.Autostart = true;
			string stFile = Path.Combine(m_stDir, "autostart.csv");
			new SaveTrace().ExecuteBatch(new[] { stFile });
			// Cleared after saving, so only the load can set it again.
			editor.Record.Autostart = false;

			new LoadTrace().ExecuteBatch(new[] { stFile });

			Assert.True(OpenActiveSampleTrace().Record.Autostart);
			// The load writes autostart into the stored trace object too, not just into the
			// editor.
			Assert.True(SampleTraceObject().Record.bAutostart);
		}

		[Fact]
		public void CsvKeepsMicrosecondTimestampsPast32Bits()
		{
			TraceEditor editor = OpenActiveSampleTrace();
			// 5000000000 is above the uint maximum of 4294967295, so a timestamp cut to 32 bits
			// would read differently.
			editor.Record.Signals[0].Buffer.AddSample(new TraceSample(5000000000UL, 7));
			string stFile = Path.Combine(m_stDir, "long.csv");
			editor.SaveTrace(stFile);

			Assert.Contains("; 5000000000; 7", File.ReadAllLines(stFile));
			Assert.True(editor.LoadTrace(stFile, out string stError), stError);
			Assert.Equal(5000000000UL, editor.Record.Signals[0].Buffer.NewestTimeStamp);
		}

		[Fact]
		public void LoadingAFileThatIsNoTraceShowsTheError()
		{
			TraceEditor editor = OpenActiveSampleTrace();
			string stFile = Path.Combine(m_stDir, "broken.trace");
			// Well-formed XML with an empty TraceData, which the loader rejects.
			File.WriteAllText(stFile, "<Trace><TraceData/></Trace>");
			int nShown = HostFixture.Host.MessageService.Messages.Length;

			new LoadTrace().ExecuteBatch(new[] { stFile });

			var shown = HostFixture.Host.MessageService.Messages.Skip(nShown).Single();
			Assert.Equal(Severity.Error, shown.Severity);
			Assert.Equal(string.Format(Strings.TraceLoadFileInvalid_2, stFile, Strings.TraceLoadError), shown.Text);
			// The failed load leaves the existing 100 samples in place.
			Assert.Equal(100, editor.Record.Signals[0].Buffer.SampleCount);
		}

		[Fact]
		public void CsvLoadErrorNamesTheLineAndTheReason()
		{
			TraceEditor editor = OpenActiveSampleTrace();
			string stFile = Path.Combine(m_stDir, "broken.csv");
			File.WriteAllText(stFile, "[key]; [value]\r\n0.Variable; GVL.iCounter\r\n0.Data; \r\n; 0; 1\r\n; x; 2\r\n");

			Assert.False(editor.LoadTrace(stFile, out string stError));

			Assert.Equal(string.Format(Strings.CSV_ErrorMsg_2, 5, Strings.CSV_InvalidTimestamp), stError);
		}

		/// <summary>The sample trace with the variable GVL.xMissing added, which the application does not declare.</summary>
		TraceEditor OpenSampleTraceWithAnUnknownVariable()
		{
			TraceEditor editor = OpenActiveSampleTrace();
			ITraceVariable unknown = APEnvironment.CreateTraceVariable();
			unknown.stVariableName = "GVL.xMissing";
			var record = (ITraceRecord6)editor.Record.Record.Clone();
			record.VariableList.Add(unknown);
			// Applied through a cloned record, as a configuration change would be.
			editor.ApplyConfigChanges(new TraceRec(record, editor.Record.Settings));
			return editor;
		}

		[Fact]
		public void SymbolicExportOfATraceWithAnUnknownVariableWritesItsWarning()
		{
			TraceEditor editor = OpenSampleTraceWithAnUnknownVariable();
			string stFile = Path.Combine(m_stDir, "out.traceconfig");

			new ExportSymbolicTraceCfg().ExecuteBatch(new[] { stFile });

			string[] lines = File.ReadAllLines(stFile);
			Assert.Contains("2.Variable; GVL.xMissing", lines);
			Assert.Contains("0.Address.AddrFlags; 0x00000101", lines);
			// The warning is searched for across all message categories; Single demands exactly
			// one warning naming the variable.
			IMessage warning = HostFixture.Host.MessageStorage.Categories.SelectMany(c => HostFixture.Host.MessageStorage.GetMessages(c))
				.Single(m => m.Text.Contains("GVL.xMissing"));
			Assert.Equal(Severity.Warning, warning.Severity);
		}

		[Fact]
		public void SymbolicExportGivesTheVariablesAfterAnUnknownTriggerVariableTheirOwnTypes()
		{
			TraceEditor editor = OpenActiveSampleTrace();
			editor.Record.TriggerFlags = TriggerFlags.Active;
			editor.Record.TriggerVariable = "GVL.xMissing";
			string stFile = Path.Combine(m_stDir, "trigger.traceconfig");

			new ExportSymbolicTraceCfg().ExecuteBatch(new[] { stFile });

			string[] lines = File.ReadAllLines(stFile);
			// GVL.rSine, after the unknown trigger variable, keeps its real type and a size of 4.
			Assert.Contains("1.Class; " + (uint)Core.LanguageModel.TypeClass.Real, lines);
			Assert.Contains("1.Size; 4", lines);
		}

		[Fact]
		public void CsvSaveWarnsOfAnUnknownVariableOnceTheFileIsComplete()
		{
			TraceEditor editor = OpenSampleTraceWithAnUnknownVariable();
			string stFile = Path.Combine(m_stDir, "out.csv"), stAtWarning = null;
			// The handler reads the file at the moment the warning is shown.
			EventHandler<MessageShownEventArgs> onShown = (sender, e) => stAtWarning = File.ReadAllText(stFile);
			HostFixture.Host.MessageService.Shown += onShown;
			// The handler is removed in finally, so later tests do not trigger it.
			try { editor.SaveTrace(stFile); }
			finally { HostFixture.Host.MessageService.Shown -= onShown; }

			// The content at warning time equals the final content, so the warning came only after
			// the write finished.
			Assert.Equal(File.ReadAllText(stFile), stAtWarning);
		}
	
		[Fact]
		public void CsvLoadGivesAParameterSignalItsLocationBack()
		{
			TraceEditor editor = OpenActiveSampleTrace();
			ITraceVariable param = APEnvironment.CreateTraceVariable();
			param.stVariableName = "P#1002";
			var record = (ITraceRecord6)editor.Record.Record.Clone();
			record.VariableList.Add(param);
			editor.ApplyConfigChanges(new TraceRec(record, editor.Record.Settings));
			string stFile = Path.Combine(m_stDir, "param.csv");
			editor.SaveTrace(stFile);

			// The file names the parameter signal "Temperature".
			Assert.Contains("2.Variable; Temperature", File.ReadAllLines(stFile));
			Assert.True(editor.LoadTrace(stFile, out string stError), stError);
			// Loading maps "Temperature" back to P#1002.
			Assert.Equal("P#1002", editor.Record.Signals[2].VariableName);
		}
	}
}
