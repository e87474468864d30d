/*
 * Runs the online commands in batch on the sample trace in the main form's front editor, against
 * the host shared by every test class, so each test must leave the controller and the project as
 * it found them. The constructor logs in, opens the trace and keeps a clone of its record;
 * Configure changes the record; the commands create and start the packet; PumpUntil waits for the
 * monitoring to fill the signal buffers. Dispose undoes these steps in reverse: it stops and
 * deletes the packet, logs out, writes the cloned record back into the trace object and restores
 * the engine's frame.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.Core.Messages;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.Ide;
using PELTELOR.ElreVia.Trace.Configuration;
using PELTELOR.ElreVia.Trace.Configuration.TableModel;
using PELTELOR.ElreVia.Trace.CoreLoad;
using PELTELOR.ElreVia.Trace.OnlineListDlg;
using PELTELOR.ElreVia.TraceObject;
using Xunit;

namespace PELTELOR.ElreVia.Trace.Tests
{
	/// <summary>
	/// The online jobs on the sample trace, logged in to the simulated controller, through the
	/// commands with the trace in front of the start's main window. The controller runs in real
	/// time (MainTask every 10 ms) and the editor monitors on its WinForms timer, so the tests pump
	/// messages until a condition holds. Dispose stops the trace, deletes its packet, logs out and
	/// puts the sample trace object back.
	/// </summary>
	public sealed class OnlineTests : IDisposable
	{
		/// <summary>
		/// Packet name looked up in the controller's record list, both to delete a leftover packet
		/// and to check that a failed download made none.
		/// </summary>
		const string PACKET = "Application.Trace";
		readonly Host m_host = HostFixture.Host;
		/// <summary>
		/// Clone taken before any test calls Configure, so Dispose can write the unchanged record
		/// back into the shared project.
		/// </summary>
		readonly ITraceRecord m_recordBefore;
		/// <summary>
		/// Engine frame from before the main form was made; Dispose puts it back after disposing
		/// the form.
		/// </summary>
		readonly Core.Views.IFrame m_frameBefore;
		readonly MainForm m_mainForm;
		readonly TraceEditor m_editor;

		public OnlineTests()
		{
			// Logged in before the form opens the trace, so the tests start online.
			m_host.OnlineDevice.Login();
			m_frameBefore = m_host.Engine.Frame;
			m_mainForm = new MainForm(m_host) { Batch = true };
			// Creates the form's controls without showing it, before OpenTrace puts the trace
			// editor in front.
			m_mainForm.CreateControl();
			m_mainForm.OpenTrace();
			// The parameterless commands below act on this front editor.
			m_editor = (TraceEditor)m_mainForm.EditorViewInFront;
			// The record is cloned through its ITraceRecord6 view and stored as ITraceRecord.
			m_recordBefore = (ITraceRecord)((ITraceRecord6)((ITraceObject6)m_editor.MetaObject.Object).Record).Clone();
		}

		public void Dispose()
		{
			// Logs in again because a test may end logged out or with the editor not logged in,
			// and stopping and deleting the packet need the controller.
			m_host.OnlineDevice.Login();
			if (m_editor.CanStop)
				m_editor.Stop();
			// The packet is deleted only if it is listed, since a failed download or the delete
			// test leaves none.
			if (m_editor.Manager.ReadRecordList(string.Empty).Contains(PACKET))
				m_editor.Manager.DeletePacket(PACKET);
			m_host.OnlineDevice.Logout();
			// The restored record goes back through the object manager: get the object to modify,
			// set its Record, then SetObject.
			var mo = m_host.ObjectManager.GetObjectToModify(m_host.ProjectHandle, m_host.TraceGuid);
			((ITraceObject6)mo.Object).Record = m_recordBefore;
			m_host.ObjectManager.SetObject(mo, true, null);
			m_mainForm.Dispose();
			m_host.Engine.Frame = m_frameBefore;
		}

		/// <summary>
		/// Runs the message loop (the monitoring timer) until the condition holds, at most 5 s. The
		/// loop has the UI thread's synchronization context, as in the program, so that the
		/// monitoring continues on this thread after its await.
		/// </summary>
		static bool PumpUntil(Func<bool> condition)
		{
			// The previous context is put back in the finally, also when the 5 s limit returns
			// false.
			SynchronizationContext previous = SynchronizationContext.Current;
			SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
			try
			{
				var watch = Stopwatch.StartNew();
				while (!condition())
				{
					// Returns false after 5000 ms, so an Assert.True on the result fails instead
					// of hanging.
					if (watch.ElapsedMilliseconds > 5000)
						return false;
					// DoEvents runs the monitoring timer's ticks and its continuations; the 10 ms
					// sleep keeps the loop from spinning between checks.
					Application.DoEvents();
					Thread.Sleep(10);
				}
				return true;
			}
			finally
			{
				SynchronizationContext.SetSynchronizationContext(previous);
			}
		}

		/// <summary>Runs the message loop for the time.</summary>
		static void Pump(int nMillis)
		{
			var watch = Stopwatch.StartNew();
			// The result is ignored; a time above 5000 ms still stops at about 5 s.
			PumpUntil(() => watch.ElapsedMilliseconds >= nMillis);
		}

		/// <summary>
		/// One sample count per signal, in the record's signal order.
		/// </summary>
		int[] SampleCounts => m_editor.Record.Signals.Select(ts => ts.Buffer.SampleCount).ToArray();

		IMessage[] TraceMessages => m_host.MessageStorage.GetMessages(TraceMessageCategory.Singleton);

		void DownloadAndStart()
		{
			new DownloadTrace().ExecuteBatch(new string[0]);
			// Start runs only after a download without errors; an unknown variable would fail here
			// first.
			Assert.DoesNotContain(TraceMessages, m => m.Severity == Severity.Error);
			new StartTrace().ExecuteBatch(new string[0]);
		}

		/// <summary>Changes the record as the configuration dialog's OK would.</summary>
		void Configure(Action<ITraceRecord6> change)
		{
			// A clone is changed so that ApplyConfigChanges receives a new TraceRec built with the
			// editor's current settings.
			var record = (ITraceRecord6)m_editor.Record.Record.Clone();
			change(record);
			m_editor.ApplyConfigChanges(new TraceRec(record, m_editor.Record.Settings));
		}

		[Fact]
		public void DownloadThenStartGivesSamplesOfBothVariables()
		{
			DownloadAndStart();

			Assert.True(m_editor.IsRunning());
			// Waits for at least 20 samples in each signal; the message shows the counts if it
			// times out.
			Assert.True(PumpUntil(() => SampleCounts.All(n => n >= 20)), "samples: " + string.Join(",", SampleCounts));
			// Samples 10 and 11 of the counter: the value rises by 1 per sample, and 10000 between
			// time stamps matches the 10 ms MainTask in microseconds.
			TraceSample[] counter = m_editor.Record.Signals[0].Buffer.Samples.Skip(10).Take(2).ToArray();
			Assert.Equal(1.0, counter[1].Value - counter[0].Value);
			Assert.Equal(10000ul, counter[1].TimeStamp - counter[0].TimeStamp);
			Assert.InRange(m_editor.Record.Signals[1].Buffer.Samples.Last().Value, -10.0, 10.0);
		}

		[Fact]
		public void StopFreezesTheSampleCount()
		{
			DownloadAndStart();
			Assert.True(PumpUntil(() => SampleCounts.All(n => n > 0)));

			new StopTrace().ExecuteBatch(new string[0]);
			// Waits 300 ms, then takes the counts, then waits 400 ms more; the counts must not
			// change in that time.
			Pump(300); // a read under way is taken over
			int[] counts = SampleCounts;
			Pump(400);

			Assert.False(m_editor.IsRunning());
			Assert.Equal(counts, SampleCounts);
			// The packet state read back from the controller must also be Stopped.
			Assert.Equal(PacketState.Stopped, ((Core.Online.ITraceMgrPacket)m_editor.Manager.UploadRecord(PACKET)).tmsStatus.psPacketState);
		}

		[Fact]
		public void ResetTriggerRearmsAStoppedTriggeredTrace()
		{
			// Triggers on GVL.rSine at level 5 with 5 post-trigger samples, so the trace stops by
			// itself after the trigger.
			Configure(r =>
			{
				r.tfTriggerFlags = Core.Online.TriggerFlags.Active;
				r.stTriggerVariable = "GVL.rSine";
				r.stTriggerLevel = "5";
				r.uiPostTriggerSamples = 5;
			});
			DownloadAndStart();
			Assert.True(PumpUntil(() => m_editor.Record.Status.tsTriggerState == TriggerState.TriggerReached && !m_editor.IsRunning()),
				m_editor.Record.Status.tsTriggerState + " " + m_editor.Record.Status.psPacketState);
			Pump(300); // the monitoring takes over the last read and ends
			Assert.True(new ResetTrigger().Enabled, "reset enabled");

			int nBefore = SampleCounts[0];

			new ResetTrigger().ExecuteBatch(new string[0]);

			// A history of two trigger time stamps means the re-armed trace triggered a second
			// time; the ?. keeps a null history from throwing while waiting.
			Assert.True(PumpUntil(() => m_editor.Record.Status.alTriggerTimeStampHistory?.Count == 2 && !m_editor.IsRunning()
				&& SampleCounts[0] > nBefore), "the trace runs and triggers again");
			Assert.Equal(TriggerState.TriggerReached, m_editor.Record.Status.tsTriggerState);
		}

		[Fact]
		public void StartWaitsForADownloadAfterTheConfigurationChanged()
		{
			new DownloadTrace().ExecuteBatch(new string[0]);
			Assert.True(new StartTrace().Enabled);

			// A changed configuration disables Start until a download, and a download of the
			// unknown GVL.rSinus fails and leaves it disabled.
			Configure(r => r.VariableList[1].stVariableName = "GVL.rSinus");
			Assert.False(new StartTrace().Enabled, "changed configuration");
			new DownloadTrace().ExecuteBatch(new string[0]);
			Assert.False(new StartTrace().Enabled, "failed download");

			// Going back to GVL.rSine and downloading again enables Start.
			Configure(r => r.VariableList[1].stVariableName = "GVL.rSine");
			new DownloadTrace().ExecuteBatch(new string[0]);
			Assert.True(new StartTrace().Enabled);
		}

		[Fact]
		public void OnlineListShowsTheDownloadedPacketAndDeletesIt()
		{
			DownloadAndStart();
			Assert.True(PumpUntil(() => SampleCounts[0] > 0));

			using (var dlg = new OnlineListDialog(m_editor))
			{
				// The dialog's controls are read through private fields by name, see Field.
				var view = Field<TreeTableView>(dlg, "_treeTableView");
				var model = (Obsolete.TableModel.RecordSetModel)view.Model;
				// Single: the controller must list only the one packet.
				var record = model.GetAllRootNodes().Single();
				Assert.Equal(PACKET, record.Record.RecordName);
				Assert.Equal(new[] { "GVL.iCounter", "GVL.rSine" }, record.Record.Signals.Select(ts => ts.VariableName));
				Assert.True(Field<ToolStripButton>(dlg, "_btnDeleteOnline").Enabled);

				// Deletes through the controller, as the dialog's delete button would.
				Field<OnlineListController>(dlg, "_onlineListViewListener").DeleteTrace();

				Assert.Empty(model.GetAllRootNodes());
			}
			Assert.DoesNotContain(PACKET, m_editor.Manager.ReadRecordList(string.Empty));
			// After the delete the editor is no longer logged in to a packet.
			Assert.False(m_editor.IsLoggedIn());
			// After 400 ms of monitoring the editor must not have logged a message about the
			// missing packet.
			Pump(400); // the editor stops reading the deleted packet
			Assert.Empty(TraceMessages);
			Assert.False(new StopTrace().Enabled);
			Assert.True(new DownloadTrace().Enabled);
		}

		[Fact]
		public void UploadIntoADeviceTraceShowsTheRunningPacketAndGoesOnReadingIt()
		{
			DownloadAndStart();
			Assert.True(PumpUntil(() => SampleCounts[0] > 0));
			// A second editor, opened by the host as a device trace, uploads the packet that is
			// already running.
			var device = (TraceEditor)m_host.OpenDeviceTrace();
			try
			{
				using (var dlg = new OnlineListDialog(device))
				{
					var model = (Obsolete.TableModel.RecordSetModel)Field<TreeTableView>(dlg, "_treeTableView").Model;
					var controller = Field<OnlineListController>(dlg, "_onlineListViewListener");
					// Selects the node by packet name, since the device trace may list more than
					// one packet.
					controller.NodeSelected(model.GetAllRootNodes().Single(rn => rn.Record.PacketName == PACKET));
					Assert.True(Field<ToolStripButton>(dlg, "_btnUpload").Enabled);

					controller.UploadTrace(false);
				}

				Assert.Equal(new[] { "GVL.iCounter", "GVL.rSine" }, device.Record.Signals.Select(ts => ts.VariableName));
				int nUploaded = device.Record.Signals[0].Buffer.SampleCount;
				// The upload brings existing samples; each signal must then grow past the uploaded
				// count, so the device trace goes on reading.
				Assert.True(nUploaded > 0);
				Assert.True(PumpUntil(() => device.Record.Signals.All(ts => ts.Buffer.SampleCount > nUploaded)));
			}
			finally
			{
				device.Dispose();
			}
		}

		[Fact]
		public void CoreLoadTabBuildsItsDeviceTraceAndReadsTheLoad()
		{
			using (var view = new TaskConfigView(m_host))
			{
				// Exactly one CoreLoadWindow is expected across all tab pages of the view's one
				// tab control.
				CoreLoadWindow window = view.Controls.OfType<TabControl>().Single().TabPages.Cast<TabPage>()
					.SelectMany(p => p.Controls.OfType<CoreLoadWindow>()).Single();
				var coreLoad = (TraceEditor)window.EmbeddableTraceEditor;

				Assert.True(coreLoad.IsDeviceTrace());
				Assert.Equal("__CoreLoadDeviceTrace", coreLoad.MetaObject.Name);
				Assert.Equal(new[] { "CpuLoad.Core-1", "CpuLoad.Core-2", "CpuLoad-Average" }, coreLoad.Record.Signals.Select(ts => ts.VariableName));
				// Every diagram of the core load trace has a default Y axis from 0 to 100.
				Assert.All(coreLoad.Record.Record.Diagrams, d => Assert.Equal(new[] { 0.0, 100.0 },
					new[] { d.Appearance.YAxisDefault.MinVal, d.Appearance.YAxisDefault.MaxVal }));
				Assert.True(PumpUntil(() => coreLoad.Record.Signals.All(ts => ts.Buffer.SampleCount >= 3)));
				Assert.All(coreLoad.Record.Signals, ts => Assert.InRange(ts.Buffer.Samples.Last().Value, 0.0, 100.0));
				// Stops the core load trace before the view is disposed.
				coreLoad.Stop();
			}
		}

		[Fact]
		public void DownloadWithAnUnknownVariableGivesAMessageAtTheVariable()
		{
			Configure(r => r.VariableList[1].stVariableName = "GVL.xUnknown");

			new DownloadTrace().ExecuteBatch(new string[0]);

			IMessage message = TraceMessages.Single();
			Assert.Equal(Severity.Error, message.Severity);
			Assert.Contains("GVL.xUnknown", message.Text);
			// The message position names the variable at index 1, the one changed above.
			Assert.Equal(Helper.Pos(InputPosition.Variable, 1), message.Position);
			Assert.False(m_editor.IsLoggedIn());
		}

		[Fact]
		public void TheMessagePositionOpensTheConfigurationAtItsVariable()
		{
			Configure(r => r.VariableList[1].stVariableName = "GVL.xUnknown");
			new DownloadTrace().ExecuteBatch(new string[0]);
			IMessage message = TraceMessages.Single();

			// Opens the configuration dialog on a working copy at the message's position and
			// length, then checks that exactly one node is selected and that it is the unknown
			// variable.
			var trWorking = new TraceRec(m_editor.Record);
			using (TraceConfigDialog dlg = m_editor.CreateConfigDialogAtError(trWorking.Record, trWorking.Settings, message.Position, message.Length))
			{
				var editor = Field<TraceConfigEditor>(dlg, "_panelTraceConfigEditor");
				var model = Field<RecordSetTreeTableModel>(Field<TraceConfigDialogController>(editor, "_traceConfigDialogViewListener"), "_recordSetTreeTableModel");
				var view = Field<TreeTableView>(model, "_treeTableView");
				var selected = (VariableNode)view.GetModelNode(view.SelectedNodes.Cast<TreeTableViewNode>().Single());
				Assert.Equal("GVL.xUnknown", selected.Variable.stVariableName);
			}
		}

		[Theory]
		[InlineData("NoSuchTask", null, InputPosition.Task)]
		[InlineData("MainTask", "40000", InputPosition.TriggerLevel)]
		public void DownloadOfAWrongRecordGivesAMessageAtItsPlace(string stTask, string stTriggerLevel, InputPosition ip)
		{
			Configure(r =>
			{
				r.stTaskName = stTask;
				if (stTriggerLevel != null)
				{
					r.tfTriggerFlags = Core.Online.TriggerFlags.Active;
					r.stTriggerVariable = "GVL.iCounter";
					r.stTriggerLevel = stTriggerLevel;
				}
			});
			// Removes a packet left by an earlier test so the last assertion shows that the failed
			// download created none.
			if (m_editor.Manager.ReadRecordList(string.Empty).Contains(PACKET))
				m_editor.Manager.DeletePacket(PACKET);

			new DownloadTrace().ExecuteBatch(new string[0]);

			// Only one error is expected; messages of other severities are allowed.
			IMessage message = TraceMessages.Single(m => m.Severity == Severity.Error);
			Assert.Equal(Helper.Pos(ip), message.Position);
			Assert.DoesNotContain(PACKET, m_editor.Manager.ReadRecordList(string.Empty));
		}

		[Fact]
		public void LogoutPausesTheMonitoringWithoutAnErrorAndLoginResumesIt()
		{
			DownloadAndStart();
			Assert.True(PumpUntil(() => SampleCounts[0] > 0));

			m_host.OnlineDevice.Logout();
			// Same timing as in the stop test: wait 300 ms, take the count, then wait 400 ms with
			// no change and no message.
			Pump(300); // a read under way is taken over
			int nBefore = SampleCounts[0];
			Pump(400);
			Assert.Empty(TraceMessages);
			Assert.Equal(nBefore, SampleCounts[0]);

			m_host.OnlineDevice.Login();
			// After logging in again the count must grow past the paused one.
			Assert.True(PumpUntil(() => SampleCounts[0] > nBefore));
		}

		static T Field<T>(object o, string stName)
		{
			// Reads a non-public instance field by name; a wrong name makes GetField return null
			// and the call throw.
			return (T)o.GetType().GetField(stName, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);
		}
	}
}
