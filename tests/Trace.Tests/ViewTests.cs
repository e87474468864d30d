/*
 * Runs the trace editor's view commands and signal pane editing against a sample trace. Each test
 * works inside a Session, which opens a fresh editor and makes itself the host engine's frame so
 * the commands find that editor. When the Session is disposed, it puts back the previous frame and
 * the cloned record and settings of the trace object. Helpers simulate input by calling the
 * protected OnKeyDown through reflection and answer modal dialogs from a timer. Another helper
 * paints the first print page into a bitmap whose pixels the print tests inspect.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.Core.Printing;
using PELTELOR.ElreVia.Core.Views;
using PELTELOR.ElreVia.FPlot;
using PELTELOR.ElreVia.Trace.Configuration.Appearance;
using PELTELOR.ElreVia.Trace.CursorSnapHandling.Implementation;
using PELTELOR.ElreVia.TraceObject;
using Xunit;

namespace PELTELOR.ElreVia.Trace.Tests
{
	/// <summary>
	/// The view jobs of the editor on the sample trace: zoom, auto fit, cursors, status bar,
	/// statistics, channels, signal pane editing and print.
	/// </summary>
	public class ViewTests
	{
		/// <summary>
		/// A fresh editor of the sample trace in front of a frame, as the commands find it; the trace
		/// object and the frame are restored afterwards.
		/// </summary>
		sealed class Session : IDisposable, IFrame
		{
			/// <summary>
			/// Frame that was installed before this session; Dispose puts it back so later tests
			/// see the host as it was.
			/// </summary>
			readonly IFrame m_frameBefore;
			/// <summary>
			/// Clones of the trace object's record and settings, taken before the editor opens,
			/// which Dispose writes back whatever the test changed.
			/// </summary>
			readonly ITraceRecord m_record;
			readonly ITraceSettings m_settings;

			public Session()
			{
				// The trace object is read and its parts cloned before the editor is opened, so
				// the saved state precedes every change the session makes.
				var to = (ITraceObject6)Host.ObjectManager.GetObjectToRead(Host.ProjectHandle, Host.TraceGuid).Object;
				m_record = (ITraceRecord)((ITraceRecord6)to.Record).Clone();
				m_settings = (ITraceSettings)((ITraceSettings2)to.Settings).Clone();
				Editor = TraceEditorTests.OpenSampleTrace();
				// A fixed size gives the plot and the tree a definite layout, which the drop
				// helper and the print and cursor checks work within.
				Editor.Size = new Size(1000, 500);
				// Commands reach their target through the engine's frame, so the session installs
				// itself there and answers with its editor as the active and front view.
				m_frameBefore = Host.Engine.Frame;
				Host.Engine.Frame = this;
			}

			public static Ide.Host Host => HostFixture.Host;

			public TraceEditor Editor { get; }

			public SignalPane.SignalPane Pane => TraceEditorTests.SignalPaneOf(Editor);

			/// <summary>
			/// The pane's view control is expected to be a TreeTableView; the cast throws
			/// otherwise.
			/// </summary>
			public TreeTableView Tree => (TreeTableView)Pane.ViewControl;

			/// <summary>The signal nodes of the pane, at the top or in a diagram node.</summary>
			public IEnumerable<SignalPane.SignalNode> Nodes
			{
				get
				{
					// The sentinel is the model's root; its children are the top rows of the tree.
					ITreeTableNode root = Tree.Model.Sentinel;
					IEnumerable<ITreeTableNode> top = Enumerable.Range(0, root.ChildCount).Select(root.GetChild);
					// A top row with children is taken as a diagram and replaced by its children,
					// while a childless row stands for itself, so signals of a flat list and of
					// diagrams are both found. Only one level below the top is searched, and rows
					// that are not signal nodes, such as an empty diagram, are dropped by OfType.
					return top.SelectMany(n => n.HasChildren ? Enumerable.Range(0, n.ChildCount).Select(n.GetChild) : new[] { n })
						.OfType<SignalPane.SignalNode>();
				}
			}

			public SignalPane.SignalNode Node(string stVariable)
			{
				// First throws when no node has that variable name; after a paste with duplicate
				// names, the earliest node in tree order is returned.
				return Nodes.First(sn => sn.Signal.VariableName == stVariable);
			}

			public void Select(string stVariable)
			{
				// Clearing the selection first leaves exactly this one row selected.
				Tree.DeselectAll();
				Tree.GetViewNode(Node(stVariable)).Selected = true;
			}

			/// <summary>Drops the signal node on the row of target, with Ctrl held (a copy) or without (a move).</summary>
			public void Drop(SignalPane.SignalNode sn, ITreeTableNode target, bool bCtrl)
			{
				// The payload names the trace, the signal, its signal index, the parent's position
				// among the top rows and the node's position within its parent.
				var dragged = new SignalPane.DragAndDropSignalId(Host.TraceGuid, sn.Signal, sn.SignalIndex, Tree.Model.Sentinel.GetIndex(sn.Parent), sn.Parent.GetIndex(sn));
				// Data in this named format stands for a dragged signal node, whereas the other
				// drops in this class pass plain strings as expressions.
				Drop(new DataObject("AP_Trace_SignalNode_Id", dragged), target, bCtrl);
			}

			/// <summary>Drops the data on the row of target, with Ctrl held (a copy) or without (a move).</summary>
			public void Drop(DataObject data, ITreeTableNode target, bool bCtrl)
			{
				// Reading Handle creates the tree's window if needed, which the bounds and
				// PointToScreen below rely on.
				IntPtr hTree = Tree.Handle;
				// The row is scrolled into view before its bounds are taken, so the computed point
				// lands on it.
				Tree.GetViewNode(target).EnsureVisible();
				Rectangle rcTarget = Tree.GetViewNode(target).GetBounds(0, CellBoundsPortion.Cell);
				// The point is 5 pixels into the first cell and halfway down the row, e.g. a row
				// at top 40 with height 20 gives y 50; it is converted to screen coordinates as
				// DragEventArgs carries them.
				Point ptTarget = Tree.PointToScreen(new Point(rcTarget.Left + 5, rcTarget.Top + rcTarget.Height / 2));
				// Key state 8 is the Ctrl flag; both effects are allowed, and the chosen effect is
				// Copy with Ctrl and Move without.
				Pane.OnDragDropTest(new DragEventArgs(data, bCtrl ? 8 : 0, ptTarget.X, ptTarget.Y,
					DragDropEffects.Copy | DragDropEffects.Move, bCtrl ? DragDropEffects.Copy : DragDropEffects.Move));
			}

			public string[] DiagramVariables(int iDiagram = 0)
			{
				// ElementAt throws when there are fewer than iDiagram + 1 diagrams; names come out
				// in the diagram's signal order.
				return Editor.Record.Diagrams.ElementAt(iDiagram).Signals.Select(ts => ts.VariableName).ToArray();
			}

			public void Dispose()
			{
				// The prompt answer is cleared as well, so an answer preset by one test does not
				// answer prompts in later tests.
				Host.Engine.Frame = m_frameBefore;
				Host.MessageService.PromptAnswer = null;
				// The saved record and settings are written back through a modify handle and
				// committed with SetObject before the editor is disposed.
				IMetaObject mo = Host.ObjectManager.GetObjectToModify(Host.ProjectHandle, Host.TraceGuid);
				((ITraceObject6)mo.Object).Record = m_record;
				((ITraceObject6)mo.Object).Settings = m_settings;
				Host.ObjectManager.SetObject(mo, true, null);
				Editor.Dispose();
			}

			/// <summary>
			/// Every IFrame member points at this session's editor as the only view.
			/// </summary>
			public IView ActiveView => Editor;

			public IEditorView EditorViewInFront => Editor;

			public IView[] GetViews() => new IView[] { Editor };

			/// <summary>
			/// No context menu is shown; the call does nothing.
			/// </summary>
			public void DisplayContextMenu(Guid menuGuid, object context, ContextMenuFilterCallback filter, Control control, Point point)
			{
			}

			public Icon GetIconForObject(IMetaObjectStub metaObjectStub, bool bLarge) => null;
		}

		/// <summary>
		/// Shared empty argument list for ExecuteBatch of commands that take no arguments.
		/// </summary>
		static readonly string[] NoArguments = new string[0];

		static void KeyDown(Control control, Keys keys)
		{
			// OnKeyDown is protected, so reflection invokes it directly, running the control's key
			// handling without focus or a window message.
			typeof(Control).GetMethod("OnKeyDown", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(control, new object[] { new KeyEventArgs(keys) });
		}

		/// <summary>Runs show while a timer reads and then closes the modal dialog it opens.</summary>
		static T WhileModal<T>(Action show, Func<Form, T> read)
		{
			// Stays default(T) if show returns before any modal form is seen, e.g. when the
			// command opens no dialog.
			T result = default(T);
			using (var timer = new Timer { Interval = 50 })
			{
				timer.Tick += (sender, e) =>
				{
					// The last open modal form is taken as the one show opened; until one exists,
					// the tick returns and the timer keeps polling every 50 ms.
					Form form = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Modal);
					if (form == null)
						return;
					// Stopped first, so the form is read and closed only once.
					timer.Stop();
					result = read(form);
					// Closing the form ends its modal loop, which lets show return.
					form.Close();
				};
				timer.Start();
				// show blocks inside the dialog's modal loop, and the timer ticks are dispatched
				// by that loop.
				show();
			}
			return result;
		}

		/// <summary>Pixels of the page painted by the editor's print painter, and whether more pages follow.</summary>
		static int[] PrintFirstPage(TraceEditor editor, Size szPage, out bool bMorePages)
		{
			// A 32-bit ARGB bitmap, so each pixel copies to one int in the same form as
			// Color.ToArgb.
			using (var page = new Bitmap(szPage.Width, szPage.Height, PixelFormat.Format32bppArgb))
			{
				var painter = (TracePrintPainter)editor.CreatePrintPainterEx();
				using (Graphics g = Graphics.FromImage(page))
				{
					g.Clear(Color.White);
					// The printable area is inset by 50 pixels on each side, e.g. 727 by 1069 for
					// an 827 by 1169 page.
					var rc = new Rectangle(50, 50, szPage.Width - 100, szPage.Height - 100);
					// Only the first page is painted; the return value tells whether another page
					// follows.
					bMorePages = painter.PrintPage(new PrintContext(g, rc, PrintType.File), out int nConsumed);
				}
				painter.Dispose();
				// The locked bits are copied as one block of width times height ints, which
				// matches the rows because 32-bit pixels leave no padding at the row ends.
				BitmapData data = page.LockBits(new Rectangle(Point.Empty, page.Size), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
				var pixels = new int[szPage.Width * szPage.Height];
				Marshal.Copy(data.Scan0, pixels, 0, pixels.Length);
				page.UnlockBits(data);
				return pixels;
			}
		}

		#region jobs

		[Fact]
		public void StretchNarrowsTheVisibleTimeRangeByTheStretchFactorAndCompressWidensItAgain()
		{
			using (var s = new Session())
			{
				// vs is read again after each command, so the checks rely on it being the record's
				// live time axis settings.
				AxisViewSettings vs = s.Editor.Record.ViewSettingsTime;
				double dRange = vs.dTMax - vs.dTMin;

				new StretchTrace().ExecuteBatch(NoArguments);
				// Stretch divides the visible range by 1.2, e.g. a range of 1200 becomes 1000, and
				// the upper end is expected at 990000 afterwards.
				Assert.Equal(dRange / 1.2, vs.dTMax - vs.dTMin, 3);
				Assert.Equal(990000.0, vs.dTMax);

				new CompressTrace().ExecuteBatch(NoArguments);
				// Compress brings back the original range, compared to three decimal places.
				Assert.Equal(dRange, vs.dTMax - vs.dTMin, 3);
			}
		}

		[Fact]
		public void AutoFitAndAutoScrollAreSwitchedOffAndResetViewSwitchesThemOnAgain()
		{
			using (var s = new Session())
			{
				var autoFit = new AutoFitMenuCommand();
				var autoScroll = new ToggleAutoScroll();
				// Both toggles start on for a freshly opened sample trace.
				Assert.True(autoFit.Checked);
				Assert.True(autoScroll.Checked);

				autoFit.ExecuteBatch(NoArguments);
				autoScroll.ExecuteBatch(NoArguments);
				Assert.False(autoFit.Checked);
				Assert.False(autoScroll.Checked);
				// Reset view is expected to be enabled only while the view differs from its
				// default.
				Assert.True(new ResetView().Enabled);

				new ResetView().ExecuteBatch(NoArguments);
				Assert.True(autoFit.Checked);
				Assert.True(autoScroll.Checked);
				Assert.False(new ResetView().Enabled);
			}
		}

		[Fact]
		public void EachCommandTheHostRegistersHasATypeGuidOfItsOwn()
		{
			// Every non-abstract command type of the assembly is collected, and types without a
			// type guid attribute are dropped by the null filter.
			var guids = typeof(AutoFit).Assembly.GetTypes()
				.Where(t => typeof(Core.Commands.ICommand).IsAssignableFrom(t) && !t.IsAbstract)
				.Select(t => Core.Components.TypeGuidAttribute.FromType(t)?.Guid).Where(g => g != null);
			// Grouping by guid and keeping groups larger than one lists each guid used twice; no
			// such group may exist.
			Assert.Empty(guids.GroupBy(g => g).Where(g => g.Count() > 1).Select(g => g.Key));
		}

		[Fact]
		public void AddCursorTwiceGivesTwoCursorsWhoseSamplesAndDeltaTheSignalPaneShows()
		{
			using (var s = new Session())
			{
				var addCursor = new AddCursor();
				addCursor.ExecuteBatch(NoArguments);
				// Two adds give two cursors; a third add, below, is expected to remove both.
				addCursor.ExecuteBatch(NoArguments);

				Assert.Equal(2, s.Editor.FCursors.Count);
				TraceBuffer buffer = s.Editor.Record.Signals[0].Buffer;
				// Each cursor's x value is rounded to a time stamp and mapped to a sample with
				// GLB; the values are sorted so the smaller one is compared with column 1.
				short[] values = s.Editor.FCursors.Select(fc => (short)buffer.GetSample(buffer.GLB((ulong)Math.Round(fc.GetXValue()))).Value).OrderBy(v => v).ToArray();
				Assert.NotEqual(values[0], values[1]);
				SignalPane.SignalNode node = s.Node("GVL.iCounter");
				// Columns 1 and 2 of the row show the two cursor samples, and column 3 shows their
				// difference after a Greek delta, e.g. samples 12 and 30 give Δ18.
				Assert.Equal(values[0].ToString(), node.GetValue(1));
				Assert.Equal(values[1].ToString(), node.GetValue(2));
				Assert.Equal("\u0394" + (values[1] - values[0]), node.GetValue(3));

				addCursor.ExecuteBatch(NoArguments);
				Assert.Empty(s.Editor.FCursors);
			}
		}

		[Fact]
		public void StatusBarShowsTheCursorTimesThenWaitingForTriggerStoppedAndTriggerReached()
		{
			using (var s = new Session())
			{
				var field = new CoordinateStatusBar();
				// With one cursor, the status field starts with the time label.
				s.Editor.AddFCursor();
				Assert.StartsWith(Strings.Time, field.Text);

				TraceRec tr = s.Editor.Record;
				// A trigger on the sine variable at level 20 with Use set, so a started trace
				// waits for the trigger.
				tr.TriggerVariable = "GVL.rSine";
				tr.TriggerLevel = "20";
				tr.TriggerFlags = Core.Online.TriggerFlags.Use;
				// Logout is in finally so that a failing assertion does not leave the device
				// logged in for later tests.
				Session.Host.OnlineDevice.Login();
				try
				{
					s.Editor.DownloadTrace();
					s.Editor.Start();
					Assert.EndsWith(Strings.WaitingForTrigger, field.Text);
					s.Editor.Stop();
					Assert.EndsWith(Strings.TraceStopped, field.Text);
				}
				finally
				{
					Session.Host.OnlineDevice.Logout();
				}

				// Setting the trigger state directly, without the device, is enough for the field
				// to report the trigger as reached.
				tr.Status.tsTriggerState = TriggerState.TriggerReached;
				Assert.Contains(Strings.TriggerReached, field.Text);
			}
		}

		[Fact]
		public void StatisticsShowMinimumMaximumAndAverageOfEachSignal()
		{
			using (var s = new Session())
			{
				// Each call runs the statistics command, reads every row of the dialog's only
				// ListView as an array of subitem texts, and closes the dialog.
				Func<string[][]> statistics = () => WhileModal(() => new TraceStatistics().ExecuteBatch(NoArguments),
					form => form.Controls.OfType<ListView>().Single().Items.Cast<ListViewItem>()
						.Select(item => item.SubItems.Cast<ListViewItem.ListViewSubItem>().Select(sub => sub.Text).ToArray()).ToArray());

				string[][] rows = statistics();
				Assert.Equal(2, rows.Length);
				// Row layout is index, variable, minimum, maximum and average; 49.5 is formatted
				// with the current culture to match the dialog's text.
				Assert.Equal(new[] { "0", "GVL.iCounter", "0", "99", 49.5.ToString() }, rows[0].Take(5));
				Assert.Equal("GVL.rSine", rows[1][1]);

				// between two cursors only the samples from the first to the second count
				s.Editor.AddFCursor();
				s.Editor.AddFCursor();
				s.Editor.FCursors[0].MoveXValue(30000);
				s.Editor.FCursors[1].MoveXValue(90000);
				// Cursors at 30000 and 90000 limit the counter's minimum, maximum and average to
				// 3, 9 and 6.
				Assert.Equal(new[] { "3", "9", "6" }, statistics()[0].Skip(2).Take(3));
			}
		}

		[Fact]
		public void ConvertToMultiChannelGivesOneDiagramPerVariableAndSingleChannelPutsThemBackIntoTheFirst()
		{
			using (var s = new Session())
			{
				new ConvertToMultiChannel().ExecuteBatch(NoArguments);
				Assert.Equal(new[] { "GVL.iCounter" }, s.DiagramVariables(0));
				Assert.Equal(new[] { "GVL.rSine" }, s.DiagramVariables(1));
				// The plot control follows the record with one plotted diagram per record diagram.
				Assert.Equal(2, s.Editor.Plotter.FPlotControl.NumDiagrams);

				var single = new ConvertToSingleChannel();
				// Comparing the message count before and after shows that no prompt is raised
				// here, unlike when the diagram appearances differ.
				int nMessages = Session.Host.MessageService.Messages.Length;
				// CreateBatchArguments is the step that may prompt; its result goes straight to
				// ExecuteBatch.
				single.ExecuteBatch(single.CreateBatchArguments());
				Assert.Equal(nMessages, Session.Host.MessageService.Messages.Length);
				Assert.Equal(new[] { "GVL.iCounter", "GVL.rSine" }, s.DiagramVariables(0));
				Assert.Single(s.Editor.Record.Diagrams);
			}
		}

		[Fact]
		public void PasteOfACopiedSignalAddsItAndDeleteRemovesItAgain()
		{
			using (var s = new Session())
			{
				s.Select("GVL.iCounter");
				s.Editor.CopySignal();
				s.Editor.PasteSignal();

				// The copy keeps the variable name, so the diagram holds the counter twice;
				// sorting makes the check independent of where the paste lands.
				Assert.Equal(new[] { "GVL.iCounter", "GVL.iCounter", "GVL.rSine" }, s.DiagramVariables().OrderBy(st => st));
				// The copy is found as the only signal guid that belongs to neither original node;
				// Node returns the first match, which is taken as the original.
				Guid gdCopy = s.Editor.Record.Signals.Select(ts => ts.guid).Except(new[] { s.Node("GVL.iCounter").Signal.guid, s.Node("GVL.rSine").Signal.guid }).Single();
				s.Tree.DeselectAll();
				s.Tree.GetViewNode(s.Nodes.Single(sn => sn.Signal.guid == gdCopy)).Selected = true;
				// The pasted signal is expected to carry the copied samples.
				Assert.NotEmpty(s.Editor.Record.Signals.Single(ts => ts.guid == gdCopy).Buffer.Samples);
				s.Editor.DeleteSignal();
				Assert.Equal(new[] { "GVL.iCounter", "GVL.rSine" }, s.DiagramVariables());
			}
		}

		[Fact]
		public void DeleteOfTheOnlySignalOfADiagramNextToACollapsedDiagramSelectsThatDiagram()
		{
			using (var s = new Session())
			{
				new ConvertToMultiChannel().ExecuteBatch(NoArguments);
				// Diagram row 1 is selected, and the Left key collapses it before the counter's
				// diagram is emptied.
				s.Tree.GetViewNode(s.Tree.Model.Sentinel.GetChild(1)).Selected = true;
				KeyDown(s.Tree, Keys.Left);
				s.Select("GVL.iCounter");
				s.Editor.DeleteSignal();

				Assert.Equal(new[] { "GVL.rSine" }, s.Editor.Record.Signals.Select(ts => ts.VariableName));
				// After the delete, the one selected row is expected to be the collapsed diagram.
				Assert.IsType<SignalPane.DiagramNode>(s.Tree.GetModelNode(s.Tree.SelectedNodes.Single()));
			}
		}

		[Fact]
		public void PrintPaintsBothCurvesOnOnePage()
		{
			using (var s = new Session())
			{
				// Both curves are expected in pure blue and red on a single page.
				int[] pixels = PrintFirstPage(s.Editor, new Size(827, 1169), out bool bMorePages);

				Assert.False(bMorePages);
				Assert.Contains(Color.Blue.ToArgb(), pixels);
				Assert.Contains(Color.Red.ToArgb(), pixels);
			}
		}

		#endregion

		#region rules

		[Fact]
		public void CursorReadsThePreviousSampleButSnapsToTheNearestOne()
		{
			using (var s = new Session())
			{
				PlotAxis axis = s.Editor.Plotter.FPlotControl.XAxis;
				// A separate cursor at axis value 128000, converted to a global x position; the
				// empty callback ignores its moves.
				var fc = new FCursor(axis.AxisToGlobal(128000).x, axis, () => { }, new FCursorSnapHandling());
				TraceSignal ts = s.Editor.Record.Signals[0];

				// Between samples the cursor reads the sample at or before it, 12 here, while
				// snapping goes to the nearer time stamp, 130000.
				Assert.Equal(12.0, fc.GetPrevSample(ts).Value.Value);
				Assert.Equal(130000.0, fc.GetSnappedAxisX(ts).Value);
				// a cursor on a sample reads that sample, wherever the pixel grid puts it
				Assert.All(ts.Buffer.Samples, sample =>
				{
					// A cursor placed exactly on each time stamp must read that sample and not the
					// one before, however the position rounds to pixels.
					fc.MoveXValue(sample.TimeStamp);
					Assert.Equal(sample.Value, fc.GetPrevSample(ts).Value.Value);
				});
			}
		}

		[Fact]
		public void RightArrowOnThePlotMovesTheSelectedCursorToTheNextSample()
		{
			using (var s = new Session())
			{
				s.Editor.AddFCursor();
				FCursor fc = s.Editor.FCursors.Single();
				double dBefore = fc.GetXValue();

				// Right on the plot moves the only cursor one sample step, 10000 later.
				KeyDown(s.Editor.Plotter.FPlotControl, Keys.Right);

				Assert.Equal(dBefore + 10000, fc.GetXValue(), 3);
			}
		}

		[Fact]
		public void RealReadingWithoutDecimalPlacesInTheOptionsIsTheFullValue()
		{
			using (var s = new Session())
			{
				// With no options passed, a real value keeps all its decimals.
				Assert.Equal("8.25", s.Editor.GetDisplayValueString(8.25, Core.LanguageModel.TypeClass.Real, null));
			}
		}

		[Theory]
		[InlineData(10, 30, 9, 31)]
		[InlineData(4, 4, 2, 6)]
		[InlineData(0, 0, -1, 1)]
		public void AutoFitRangeHasAMarginOfFivePercentOrOfHalfAFlatValue(double dFirst, double dSecond, double dMin, double dMax)
		{
			// A minimal plot of two samples at x 0 and 10, on a fixed 0 to 10 x axis and an auto
			// fit y axis, built without an editor.
			var ts = new TraceSignal(new TraceObject.TraceVariable(), 10, true);
			ts.Buffer.AddSample(new TraceSample(0, dFirst));
			ts.Buffer.AddSample(new TraceSample(10, dSecond));
			var driver = new DisplayDriverWinForms();
			var viewY = new AxisViewSettings(EAxisScaleMode.AutoFit, 0, 1, 1, false);
			var axisX = new PlotAxis(new PlotAxisConfig(PlotAxisConfig.EType.X) { tag = new AxisViewSettings(EAxisScaleMode.Fixed, 0, 10, 10, false) }, new Vector2(0, 100), 100, driver);
			var axisY = new PlotAxis(new PlotAxisConfig(PlotAxisConfig.EType.Y) { tag = viewY }, new Vector2(0, 100), 100, driver);
			var diagram = new PlotDiagram(new PlotDiagramConfig(Color.White, Color.White), axisX, axisY, driver, false);
			diagram.AddPlot(ts.PlotConfig);

			// The scaler writes the fitted y range into viewY through the y axis config tag.
			new FPlotScaler().SetAxisRanges(new[] { axisX, axisY }, new[] { diagram });

			// For example, 10 and 30 span 20, so a 5 percent margin of 1 gives 9 to 31; a flat 4
			// widens by half of 4 to 2 to 6, and a flat 0 gives -1 to 1.
			Assert.Equal(dMin, viewY.dTMin, 9);
			Assert.Equal(dMax, viewY.dTMax, 9);
		}

		[Fact]
		public void SingleChannelConversionAsksWhenAppearancesDifferAndNoKeepsTheDiagrams()
		{
			using (var s = new Session())
			{
				new ConvertToMultiChannel().ExecuteBatch(NoArguments);
				// A description on the second diagram's y axis only makes the two appearances
				// differ.
				s.Editor.Record.Record.Diagrams[1].Appearance.YAxisDefault.Description = "Sine";
				// The prompt is preset to No; Session.Dispose clears it again.
				Session.Host.MessageService.PromptAnswer = PromptResult.No;

				// Null arguments stand for a cancelled conversion: the last message is the prompt,
				// and both diagrams remain.
				Assert.Null(new ConvertToSingleChannel().CreateBatchArguments());
				Assert.Equal(Strings.PromptConvertToSinglechannelLoosingInformation, Session.Host.MessageService.Messages.Last().Text);
				Assert.Equal(2, s.Editor.Record.Diagrams.Count());
			}
		}

		[Fact]
		public void RenamingASignalOfTheFlatListReplacesItInTheDiagram()
		{
			using (var s = new Session())
			{
				// Column 0 of a signal row is its variable name; setting it renames the signal in
				// place, keeping its position.
				s.Node("GVL.rSine").SetValue(0, "GVL.bRunning");

				Assert.Equal(new[] { "GVL.iCounter", "GVL.bRunning" }, s.DiagramVariables());
			}
		}

		[Fact]
		public void DroppedExpressionIsAddedOnlyWhenItNamesATraceVariable()
		{
			using (var s = new Session())
			{
				// Coordinates far off screen give a drop with no target row; the unknown name is
				// expected to be ignored and the known one added.
				s.Pane.OnDragDropTest(new DragEventArgs(new DataObject("GVL.nothing"), 0, -9999, -9999, DragDropEffects.Copy, DragDropEffects.Copy));
				s.Pane.OnDragDropTest(new DragEventArgs(new DataObject("GVL.bRunning"), 0, -9999, -9999, DragDropEffects.Copy, DragDropEffects.Copy));

				Assert.Equal(new[] { "GVL.bRunning", "GVL.iCounter", "GVL.rSine" }, s.DiagramVariables().OrderBy(st => st));
			}
		}

		[Fact]
		public void SignalDroppedWithCtrlOnAnotherDiagramIsCopiedThere()
		{
			using (var s = new Session())
			{
				new ConvertToMultiChannel().ExecuteBatch(NoArguments);
				// A Ctrl drop of the sine signal onto diagram row 0, which holds the counter.
				s.Drop(s.Node("GVL.rSine"), s.Tree.Model.Sentinel.GetChild(0), true);

				Assert.Equal(new[] { "GVL.iCounter", "GVL.rSine" }, s.DiagramVariables(0).OrderBy(st => st));
				Assert.Equal(new[] { "GVL.rSine" }, s.DiagramVariables(1));
			}
		}

		[Fact]
		public void SignalDroppedWithCtrlOnASignalRowOfAnotherDiagramIsCopiedIntoThatDiagram()
		{
			using (var s = new Session())
			{
				new ConvertToMultiChannel().ExecuteBatch(NoArguments);
				// The dropped expression ends up in a third diagram, and a Ctrl drop of the
				// counter onto its row copies the counter there.
				s.Pane.OnDragDropTest(new DragEventArgs(new DataObject("GVL.bRunning"), 0, -9999, -9999, DragDropEffects.Copy, DragDropEffects.Copy));
				s.Drop(s.Node("GVL.iCounter"), s.Node("GVL.bRunning"), true);

				Assert.Equal(new[] { "GVL.bRunning", "GVL.iCounter" }, s.DiagramVariables(2).OrderBy(st => st));
			}
		}

		[Fact]
		public void SignalDroppedOnTheHeaderOfItsOwnDiagramMovesToTheTop()
		{
			using (var s = new Session())
			{
				// Reads the signal names of diagram row 1 in tree order, anew at each call.
				Func<string[]> secondDiagram = () => ((SignalPane.DiagramNode)s.Tree.Model.Sentinel.GetChild(1)).Children
					.Cast<SignalPane.SignalNode>().Select(sn => sn.Signal.VariableName).ToArray();
				new ConvertToMultiChannel().ExecuteBatch(NoArguments);
				// Moving the counter onto the sine row places it after the sine; dropping it on
				// the diagram header then moves it to the front.
				s.Drop(s.Node("GVL.iCounter"), s.Node("GVL.rSine"), false);
				Assert.Equal(new[] { "GVL.rSine", "GVL.iCounter" }, secondDiagram());

				s.Drop(s.Node("GVL.iCounter"), s.Tree.Model.Sentinel.GetChild(1), false);

				Assert.Equal(new[] { "GVL.iCounter", "GVL.rSine" }, secondDiagram());
			}
		}

		[Fact]
		public void WithHiddenDiagramsAPastedSignalGetsANewDiagramAndADroppedExpressionGoesAfterTheRowInItsDiagram()
		{
			using (var s = new Session())
			{
				// The option is toggled again in finally, so it is as before for later tests even
				// when an assertion fails.
				UserProjectOptions.ToggleHideDiagrams(Session.Host.TraceGuid);
				try
				{
					// The editor is told of the changed option before its pane is used.
					s.Editor.ConfigChanged();
					s.Select("GVL.iCounter");
					s.Editor.CopySignal();
					s.Editor.PasteSignal();
					// With diagrams hidden, the paste creates a new diagram at index 1, and the
					// last listed node is the pasted signal.
					Assert.Equal(new[] { "GVL.iCounter" }, s.DiagramVariables(1));

					SignalPane.SignalNode pasted = s.Nodes.Last();
					s.Drop(new DataObject("GVL.bRunning"), pasted, false);
					// An expression dropped on that row is inserted after it in the same diagram.
					Assert.Equal(new[] { "GVL.iCounter", "GVL.bRunning" }, s.DiagramVariables(1));
				}
				finally
				{
					UserProjectOptions.ToggleHideDiagrams(Session.Host.TraceGuid);
				}
			}
		}

		[Fact]
		public void DiagramCopiedInAnotherEditorIsPastedWithoutThisPanesSignals()
		{
			using (var s = new Session())
			{
				new ConvertToMultiChannel().ExecuteBatch(NoArguments);
				s.Select("GVL.iCounter");
				s.Editor.CopySignal();
				// The second editor copies its diagram row 1 after this editor's copy, so the
				// paste below takes the diagram copy.
				using (TraceEditor other = TraceEditorTests.OpenSampleTrace())
				{
					var tree = (TreeTableView)TraceEditorTests.SignalPaneOf(other).ViewControl;
					tree.GetViewNode(tree.Model.Sentinel.GetChild(1)).Selected = true;
					other.CopySignal();
				}
				s.Editor.PasteSignal();

				Assert.Equal(3, s.Editor.Record.Diagrams.Count());
				// The pasted diagram brings no signals of its own into this pane.
				Assert.Equal(new[] { "GVL.iCounter", "GVL.rSine" }, s.Editor.Record.Signals.Select(ts => ts.VariableName));
			}
		}

		[Fact]
		public void DeleteWithACursorShownSelectsTheNextSignal()
		{
			using (var s = new Session())
			{
				// A third signal is added and a cursor shown before the counter is deleted; the
				// sine, which follows it, should be selected.
				s.Pane.OnDragDropTest(new DragEventArgs(new DataObject("GVL.bRunning"), 0, -9999, -9999, DragDropEffects.Copy, DragDropEffects.Copy));
				s.Editor.AddFCursor();
				s.Select("GVL.iCounter");
				s.Editor.DeleteSignal();

				Assert.Equal("GVL.rSine", ((SignalPane.SignalNode)s.Tree.GetModelNode(s.Tree.SelectedNodes.Single())).Signal.VariableName);
			}
		}

		[Fact]
		public void VariableNameBecomesTheYAxisLabelOfItsDiagramInTheTraceObject()
		{
			using (var s = new Session())
			{
				s.Select("GVL.rSine");
				s.Editor.UseVariableNameAsYAxisLabel();

				// The trace object is read again to check that the label reached the stored
				// record, not only the editor.
				var to = (ITraceObject6)Session.Host.ObjectManager.GetObjectToRead(Session.Host.ProjectHandle, Session.Host.TraceGuid).Object;
				IAxisSettings yAxis = ((ITraceRecord6)to.Record).Diagrams[0].Appearance.YAxisDefault;
				Assert.True(yAxis.DrawDescription);
				Assert.Equal("GVL.rSine", yAxis.Description);
			}
		}

		[Fact]
		public void PrintMovesTheDescriptionToASecondPageWhenItDoesNotFitBelowThePlot()
		{
			using (var s = new Session())
			{
				// A page only 500 pixels high leaves no room below the plot for the description.
				PrintFirstPage(s.Editor, new Size(827, 500), out bool bMorePages);

				Assert.True(bMorePages);
			}
		}

		[Fact]
		public void PrintOfAMillisecondTraceDrawsTheTriggerLineAtItsTimeOnTheMicrosecondAxis()
		{
			using (var s = new Session())
			{
				var szPage = new Size(827, 1169);
				// The trace is switched to milliseconds, and a trigger time stamp of 500 is set
				// between two prints, so the pixels that differ belong to the trigger line.
				s.Editor.Record.MicroSeconds = false;
				int[] before = PrintFirstPage(s.Editor, szPage, out bool bMorePages);
				s.Editor.Record.Status.alTriggerTimeStampHistory = new List<ulong> { 500 };
				int[] after = PrintFirstPage(s.Editor, szPage, out bMorePages);

				// 500 ms of the 0..990 ms axis, which runs from x 190 to 777
				Assert.InRange(Enumerable.Range(0, after.Length).Where(i => after[i] != before[i]).Average(i => i % szPage.Width), 470, 500);
			}
		}

		[Fact]
		public void WithTheFirstDiagramHiddenTheSelectedDiagramAndItsAutoFitOffRangeAreThoseOfTheShownOne()
		{
			using (var s = new Session())
			{
				new ConvertToMultiChannel().ExecuteBatch(NoArguments);
				((SignalPane.DiagramNode)s.Tree.Model.Sentinel.GetChild(0)).ToggleDiagramAndChildrenVisibilityState();
				// Hiding diagram 0 and refilling the pane leaves record diagram 1 as the plotted
				// diagram 0.
				s.Editor.RefillSignalPaneAndModifyObject();
				IAxisSettings yAxis = s.Editor.Record.Record.Diagrams[1].Appearance.YAxisDefault;
				// Fixed limits of 5 and 50 on the shown diagram, which switching auto fit off is
				// expected to apply.
				yAxis.MinVal = 5;
				yAxis.MaxVal = 50;
				s.Editor.Plotter.FPlotControl.SelectDiagram(0);

				Assert.Same(s.Editor.Record.Record.Diagrams[1], s.Editor.SelectedDiagram);
				new AutoFitMenuCommand().ExecuteBatch(NoArguments);
				// Y axis 0 of the plot holds its view settings in the config tag.
				var vs = (AxisViewSettings)s.Editor.Plotter.FPlotControl.GetYAxis(0).Config.tag;
				Assert.Equal(new[] { 5.0, 50.0 }, new[] { vs.dTMin, vs.dTMax });
			}
		}

		[Fact]
		public void CursorTimesOfAMicrosecondTraceAreShownInMicroseconds()
		{
			using (var s = new Session())
			{
				s.Editor.AddFCursor();
				s.Editor.AddFCursor();
				s.Editor.FCursors[0].MoveXValue(10000);
				s.Editor.FCursors[1].MoveXValue(12500);

				// At 10000 and 12500 microseconds, the text shows 10ms, 12ms500us and their
				// difference of 2ms500us.
				Assert.Equal(Strings.Time + "10ms  " + Strings.Time + "12ms500us  \u0394 2ms500us", s.Editor.GetCursorTimeString());
			}
		}

		[Fact]
		public void GraphTypeStepsDrawsAStairLineNoShorterThanTheStraightLine()
		{
			using (var s = new Session())
			{
				Func<int, int> bluePixels = nGraphType =>
				{
					// The first signal's graph type is set before a full page is printed. Pixels
					// with blue above 200 and red below 128 are counted, because the ARGB int
					// keeps blue in its low byte and red in bits 16 to 23.
					s.Editor.Record.Signals[0].nGraphType = nGraphType;
					return PrintFirstPage(s.Editor, new Size(827, 1169), out bool bMorePages).Count(p => (p & 0xFF) > 200 && (p >> 16 & 0xFF) < 128);
				};

				// 9 is Steps; 8, Lines, is its straight line, while dots would be far fewer pixels
				Assert.True(bluePixels(9) > bluePixels(8));
			}
		}

		#endregion
	}
}
