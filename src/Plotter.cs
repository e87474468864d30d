/*
 * A Windows Forms user control that wraps an FPlotControl. It shows the diagrams and signals of a
 * trace record, and it turns mouse, wheel and key input into scrolling, zooming and moves of
 * measurement cursors. The record is read through the delegate passed to Init, so Init must run
 * before any member that reads Record. RefillFPlot rebuilds diagrams and plots from the record.
 * View changes are first written into AxisViewSettings objects (the record's time view, or the tag
 * of a Y axis config), and ScaleAxes or UpdatePlotScales then applies them. A drag state set in
 * MouseDown is carried through MouseMove to MouseUp, and the Paint handler draws the zoom
 * rectangle, trigger lines and cursors on the plot; cursor snapping and left/right keys are left
 * to a snap handling object from a factory.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.FPlot;
using PELTELOR.ElreVia.Trace.Configuration.Appearance;
using PELTELOR.ElreVia.Trace.SignalPane;
using PELTELOR.ElreVia.TraceObject;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.Trace
{
    /// <summary>
    /// Also acts as a selection listener itself: DiagramSelected selects a diagram and scrolls it
    /// into view.
    /// </summary>
    public class Plotter : UserControl, ISelectionChangeListener
    {
        #region member variables

        // parameters
        Guid m_gdObj;

        // data
        Fun0<TraceRec> m_getRec;

        // div
        readonly FPlotScaler m_scaler = new FPlotScaler();
        /// <summary>
        /// Decides what a left-button drag on empty plot area does: scroll the view or draw a zoom
        /// rectangle.
        /// </summary>
        EMode m_mode;
        /// <summary>
        /// The cursor being dragged; set only when MouseDown starts a cursor drag, and cleared
        /// again on MouseUp.
        /// </summary>
        FCursor m_fcCursorCaptured;
        /// <summary>
        /// Recomputed on every mouse move; it outranks the drag state when the mouse pointer is
        /// chosen, and MouseDown uses it to start a cursor drag.
        /// </summary>
        bool m_bOverCursor;
        /// <summary>
        /// Set by MouseDown, read by MouseMove and the Paint handler, and reset to None on every
        /// left-button release.
        /// </summary>
        EDragState m_dragState;  
        /// <summary>
        /// While true, a scroll drag moves the Y axis of the selected diagram instead of the time
        /// axis; Ctrl at press time or Ctrl key events during the drag set it.
        /// </summary>
        bool m_bVScroll;
        /// <summary>
        /// Drag anchor: for a zoom rectangle it stays at the corner where the drag began, while a
        /// scroll drag moves it after every event so each move scrolls only by the step since the
        /// last one.
        /// </summary>
        Point m_pLastMousePos;
        /// <summary>
        /// Moving corner of the zoom rectangle, clamped to the Y extent of the diagram where the
        /// drag began.
        /// </summary>
        Point m_pCurMousePos;
        /// <summary>
        /// Kept so the parameterless UpdateMousePositionString can rebuild the text without a mouse
        /// event.
        /// </summary>
        Point m_pLastMouseMove;
        Pen m_penTriggerLine;
        string m_stMousePosition;
        /// <summary>
        /// Zoom ratio of one step: a zoom in divides the visible range by 1.2, a zoom out
        /// multiplies it by 1.2.
        /// </summary>
        const double STRETCH_FACTOR = 1.2;
        /// <summary>
        /// Pixels scrolled per Up or Down key press without Ctrl.
        /// </summary>
        internal const int SCROLL_OFFSET = 10;
        /// <summary>
        /// Order matters: after a removal the first remaining cursor is selected, and a press on
        /// overlapping cursors drags the first one found.
        /// </summary>
        private readonly List<FCursor> m_cursors;
        private Pen m_penCursor;

        /// <summary>
        /// Rebuilt by CursorSnapBehaviourChanged; adding cursors without a position, snapping,
        /// left/right keys and the selected signal all pass through it.
        /// </summary>
        private IPlotterSnapHandling _plotterSnapHandling;

        /// <summary>
        /// Listeners get diagram indices in the record's numbering, which counts hidden diagrams,
        /// after mapping through SkipHiddenDiagrams.
        /// </summary>
        private readonly List<ISelectionChangeListener> _lstSelectionChangeListeners;    // Allows classes that inherit from Plotter to listen to select-, doubleclick- and keydown-events

        /// <summary>
        /// IsToDisplay asks it whether a signal is visible, so it is needed before RefillFPlot
        /// runs.
        /// </summary>
        private SignalPane.SignalPane m_signalPane;

        #endregion


        /// <summary>
        /// InitializeComponent must come first because it creates m_fplot, which the following
        /// lines configure and subscribe to.
        /// </summary>
        public Plotter()
        {
            // This call is required by the Windows.Forms Designer.
            InitializeComponent();
            m_getRec = null;
            m_mode = EMode.Scroll;
            m_fcCursorCaptured = null;
            m_bOverCursor = false;
            m_dragState = EDragState.None;
            m_bVScroll = false;
            m_pLastMousePos = new Point(0, 0);
            m_pCurMousePos = new Point(0, 0);
            m_pLastMouseMove = new Point(0, 0);
            m_penTriggerLine = new Pen(Color.Black, 2);
            m_stMousePosition = "";

            // Wheel events of the inner plot come here; its other mouse, key and paint events are
            // wired in InitializeComponent.
            m_fplot.MouseWheel += Trace_MouseWheel;
            m_fplot.SetLeftBorder(105);
            m_penCursor = new Pen(Color.Black);
            m_cursors = new List<FCursor>();
            // The handling object follows the factory's current setting; it is fixed until
            // CursorSnapBehaviourChanged asks again.
            _plotterSnapHandling = CursorSnapHandlingFactory.Instance.CreatePlotterSnapHandling();
            _lstSelectionChangeListeners = new List<ISelectionChangeListener>();
        }

        /// <summary>
        /// Only the handling object is swapped; the cursors already in the list are left where they
        /// are.
        /// </summary>
        internal void CursorSnapBehaviourChanged()
        {
            _plotterSnapHandling = CursorSnapHandlingFactory.Instance.CreatePlotterSnapHandling();
        }

        /// <summary>
        /// No duplicate check: a listener added twice is notified twice per change.
        /// </summary>
        internal void AddSelectionChangeListener(ISelectionChangeListener selectionChangeListener)
        {
            _lstSelectionChangeListeners.Add(selectionChangeListener);
        }

        /// <summary>
        /// Skips hidden diagrams in the diagram checkbox list to get the "real" selected diagram.
        /// </summary>
        /// <param name="iSelectedDiagram">The already selected diagram, that will not be redrawn but the value will be changed to the "real" selected diagram</param>
        /// <returns> Returns the selected diagram of the diagram checkbox list</returns>
        private int SkipHiddenDiagrams(int iSelectedDiagram)
        {
            // Each hidden diagram at or before the current index pushes the index one step on, and
            // the loop bound moves with it. With [visible, hidden, visible] and shown index 1, i=1
            // is hidden so the index becomes 2, and the method returns 2. An index of -1 skips the
            // loop and stays -1.
            var arrDiagrams = Record.Diagrams.ToArray();

            for (var i = 0; i <= iSelectedDiagram && i < arrDiagrams.Length; i++)
            {
                if (!arrDiagrams[i].Visible)
                {
                    ++iSelectedDiagram;
                }
            }
            
            return iSelectedDiagram;
        }

        /// <summary>
        /// Listeners are called in the order they were added.
        /// </summary>
        private void NotifySelectionChangeListeners(int iSelectedDiagram)
        {
            foreach (var selectionChangeListener in _lstSelectionChangeListeners)
            {
                selectionChangeListener.DiagramSelected(iSelectedDiagram);
            }
        }

        internal FPlotControl FPlotControl
        {
            get
            {
                return m_fplot;
            }
        }

        internal double XAxisMinVal
        {
            get
            {
                return m_fplot.XAxis.MinVal;
            }
        }

        /// <summary>
        /// The event arguments carry the cursor count before and after the change.
        /// </summary>
        public event EventHandlerFCursor FCursorsChanged;

        /// <summary>
        /// Raised only by DoAddCursor and DoRemoveCursor; AddCursor and RemoveCursor alone do not
        /// raise it.
        /// </summary>
        void RaiseFCursorsChanged(int iNumBefore, int iNumNow)
        {
            if (FCursorsChanged != null)
            {
                FCursorsChanged(this, new EventArgsFCursor(iNumBefore, iNumNow));
            }
        }

        #region plotter control
        /// <summary>
        /// Both pens are released inside the trigger pen's null check, so a second Dispose call
        /// skips both.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (m_penTriggerLine != null)
                {
                    m_penTriggerLine.Dispose();
                    m_penTriggerLine = null;

                    m_penCursor.Dispose();
                    m_penCursor = null;
                }

                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// getRec is required; signalPane is stored as given.
        /// </summary>
        internal void Init(Fun0<TraceRec> getRec, SignalPane.SignalPane signalPane)
        {
            if (getRec == null)
                throw new ArgumentNullException("getRec");
            m_getRec = getRec;
            m_signalPane = signalPane;
        }

        public void SetObjectGuid(Guid gdObj)
        {
            m_gdObj = gdObj;
        }

        /// <summary>
        /// The inner plot takes the client height but never less than its own minimum, so a short
        /// control leaves the plot taller than the visible area.
        /// </summary>
        public void HeightChanged()
        {
            m_fplot.Height = Math.Max(ClientSize.Height, m_fplot.MinimumHeight);
        }

        /// <summary>
        /// Each access calls the delegate again; methods that read the record several times copy it
        /// into a local first.
        /// </summary>
        internal TraceRec Record
        {
            get
            {
                return m_getRec();
            }
        }

        /// <summary>
        /// Setting the mode updates the mouse pointer at once, without waiting for the next mouse
        /// move.
        /// </summary>
        public EMode InteractionMode
        {
            get
            {
                return m_mode;
            }
            set
            {
                m_mode = value;
                UpdateMouseCursor();
            }
        }

        public void SetVScroll(bool bVScroll)
        {
            m_bVScroll = bVScroll;
            UpdateMouseCursor();
        }

        private void UpdateMouseCursor()
        {
            m_fplot.Cursor = DetermineMouseCursor();
        }

        /// <summary>
        /// Order of precedence: hovering over a cursor, then the active drag, then the interaction
        /// mode. The zoom pointer is loaded from resources on every call.
        /// </summary>
        private Cursor DetermineMouseCursor()
        {
            if (m_bOverCursor)
            {
                return Cursors.Default;
            }

            if (m_dragState != EDragState.None)
            {
                switch (m_dragState)
                {
                    case EDragState.Cursor:
                        return Cursors.Default;
                    case EDragState.Scroll:
                        return m_bVScroll ? Cursors.NoMoveVert : Cursors.NoMoveHoriz;
                    case EDragState.ZoomRect:
                        return APEnvironment.Engine.ResourceManager.GetCursor(GetType(), "PELTELOR.ElreVia.Trace.Resources.TraceZoomCursor.cur");
                    default:
                        Debug.Fail("Internal error");
                        return Cursors.Default;
                }
            }

            switch (InteractionMode)
            {
                case EMode.Zoom:
                    return APEnvironment.Engine.ResourceManager.GetCursor(GetType(), "PELTELOR.ElreVia.Trace.Resources.TraceZoomCursor.cur");
                case EMode.Scroll:
                    return Cursors.Hand;
                default:
                    Debug.Fail("Internal error");
                    return Cursors.Default;
            }
        }

        /// <summary>
        /// Returns true at the first signal whose buffer holds a sample; a record with no signals
        /// gives false.
        /// </summary>
        public bool HasData()
        {
            foreach (var b in Record.Signals)
            {
                if (b.Buffer.SampleCount > 0)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Restores the record's view settings and applies them; Backspace triggers this.
        /// </summary>
        public void ResetViewSettings()
        {
            Record.ResetViewSettings();
            UpdatePlotScales();
        }

        /// <summary>Completely rebuilds the contents of the plot window</summary>
        public void RefillFPlot()
        {
            try
            {
                SuspendLayout();

                // Saved before the plots are removed, so the same selection can be restored
                // afterwards if it is still in range.
                var iPrevSelDiagram = m_fplot.GetSelectedDiagram();

                // Paired with EndUpdate and ResumeLayout in the finally block, so an exception
                // while rebuilding still ends the update.
                m_fplot.BeginUpdate();     // avoid redundant screen updates
                m_fplot.RemoveAllPlots();
                TraceRec rec = Record;
                m_fplot.ChangeScaler(m_scaler);
                m_fplot.SetCommonXAxisConfig(rec.TAxisConfig);
                m_fplot.MixedChannel = true;
                foreach (TraceDiag td in rec.Diagrams)
                {
                    if (td.Visible)
                    {
                        // -1 means no plot diagram has been created yet for this record diagram;
                        // it is created with the first displayable signal. A visible diagram
                        // without displayable signals therefore gets no plot diagram.
                        int iDiag = -1;

                        foreach (TraceSignal ts in td.Signals)
                        {
                            if (IsToDisplay(ts, td))
                            {
                                if (iDiag == -1)
                                {
                                    iDiag = m_fplot.AddDiagram(td.YAxisConfig, td.PlotDiagramConfig);
                                }

                                m_fplot.AddPlot(ts.PlotConfig, iDiag);
                            }
                        }
                    }
                }

                // Ensures that at least one diagram exists, so selection, Y axis lookups and key
                // handling always have a diagram to work on.
                if (m_fplot.NumDiagrams == 0)
                {
                    AddFallbackDiagram(rec);
                    Debug.Assert(m_fplot.NumDiagrams == 1, "m_fplot.NumDiagrams == 1");
                }

                if (iPrevSelDiagram >= 0 && iPrevSelDiagram < m_fplot.NumDiagrams)
                {
                    m_fplot.SelectDiagram(Math.Max(0, Math.Min(m_fplot.NumDiagrams - 1, iPrevSelDiagram)));
                }
                else
                {
                    // -1 leaves no diagram selected.
                    m_fplot.SelectDiagram(-1);
                }

                UpdatePlotScales();
            }
            finally
            {
                m_fplot.EndUpdate();
                ResumeLayout(true);
            }
        }

        /// <summary>
        /// A signal is shown only if the signal pane reports it visible in its diagram and its
        /// variable, when that is an ITraceVariable4, is enabled; other variable types count as
        /// enabled.
        /// </summary>
        private bool IsToDisplay(TraceSignal signal, TraceDiag diag)
        {
            Debug.Assert(signal != null, "signal != null");
            if (!signal.IsVisible(m_signalPane.GetDiagram(diag.Diagram)))
            {
                return false;
            }

            var variable = signal.Variable as ITraceVariable4;
            if (variable != null && !variable.Enabled)
            {
                return false;
            }

            return true;
        }

        void AddFallbackDiagram(TraceRec tr)
        {
            Debug.Assert(tr != null, "tr != null");
            if (tr.Diagrams.Any())	// copy some settings from a potential default diagram in the new settings file
            {
                m_fplot.AddDiagram(tr.Diagrams.First().YAxisConfig, tr.Diagrams.First().PlotDiagramConfig);
                return;
            }

            // With no diagram definitions at all, the default appearance is used with its common Y
            // range fixed to -12 to 12.
            IAppearanceSettings s = APEnvironment.CreateTraceDefaultConfiguration().GetDefaultAppearance();
            s.YAxisCommon.MinVal = -12;
            s.YAxisCommon.MaxVal = 12;
            AxisViewSettings vs = CnfH.CreateViewSettings(s.YAxisCommon, false, false);
            m_fplot.AddDiagram(CnfH.CnvtAxisSettings(s.YAxisCommon, PlotAxisConfig.EType.Left, vs, false), CnfH.CnvtDiagSettings(s.Diagram));
        }

        /// <summary>Adapts the plot scales according to the settings in the viewport.</summary>
        public void UpdatePlotScales()
        {
            // The record's time view is changed in place; the Y axis settings are not touched
            // here.
            var vs = Record.ViewSettingsTime;
            switch (vs.mode)
            {
                // In Full mode a nonempty time range over all buffered entries becomes the view
                // bounds.
                case EAxisScaleMode.Full:
                    Interval r = Record.GetTimeRange((int)Record.BufferEntries);
                    if (r.Length == 0)
                    {
                        IAxisSettings a = Record.TimeAxis;
                        r = new Interval(a.MinVal * 1000, Math.Max(a.MinVal, a.MaxVal) * 1000);
                    }
                    else
                    {
                        vs.dTMin = r.Min;
                        vs.dTMax = r.Max;
                    }
                    break;
                // EndToEnd keeps a window of width dTRange that ends at the newest time: newest
                // time 5000 with dTRange 1000 gives 4000 to 5000. Without data the window runs
                // from 0 to dTRange, or stays empty if dTRange is negative.
                case EAxisScaleMode.EndToEnd:
                    Interval rt = Record.GetTimeRange();
                    if (rt.Length == 0)
                    {
                        rt = new Interval(0, Math.Max(0, vs.dTRange));
                    }
                    else
                    {
                        double dTMin = rt.Max - vs.dTRange;
                        // Math.Max keeps the interval from turning over when dTRange is negative;
                        // it collapses to zero width instead.
                        rt = new Interval(dTMin, Math.Max(dTMin, rt.Max));
                    }
                    vs.dTMin = rt.Min;
                    vs.dTMax = rt.Max;
                    break;
            }
            // Recomputed for every mode, Fixed included, so dTRange always matches the bounds that
            // ScaleAxes then applies.
            vs.dTRange = vs.dTMax - vs.dTMin;
            m_fplot.ScaleAxes();
        }

        /// <summary>
        /// Adds a cursor.
        /// </summary>
        /// <returns>The added cursor.</returns>
        public FCursor AddCursor(int iX)
        {
            // The cursor is placed at a pixel x on the shared time axis and invalidates the plot
            // itself when it changes.
            var cursor = new FCursor(iX, m_fplot.XAxis, m_fplot.Invalidate);

            cursor.SnapToNearestSample(SelectedSignal);

            m_cursors.Add(cursor);

            // Only a cursor that is the only one in the list starts out selected; others keep the
            // existing selection.
            cursor.Selected = m_cursors.Count == 1;
            m_fplot.Invalidate();
            return cursor;
        }

        /// <summary>
        /// Removing a cursor that is not in the list changes nothing but still repaints; no event
        /// is raised here.
        /// </summary>
        public void RemoveCursor(FCursor fc)
        {
            m_cursors.Remove(fc);
            m_fplot.Invalidate();
        }

        /// <summary>
        /// Select the given cursor "only".
        /// </summary>
        public void SelectCursor(FCursor fc)
        {
            foreach(FCursor cursor in m_cursors) {
                cursor.Selected = (cursor == fc);
            }
        }

        public IList<FCursor> FCursors
        {
            // A read-only wrapper over the list, so callers cannot add or remove cursors past the
            // event logic.
            get { return m_cursors.AsReadOnly(); }
        }

        internal FCursor DoAddCursor(int iX)
        {
            FCursor cursor = AddCursor(iX);
            // The counts are derived after the add: with two cursors present the event reports 2
            // before and 3 now.
            RaiseFCursorsChanged(FCursors.Count - 1, FCursors.Count);
            return cursor;
        }

        void DoRemoveCursor(FCursor fc)
        {
            RemoveCursor(fc);
            // Derived after the removal: going from 3 to 2 cursors reports 3 before and 2 now.
            RaiseFCursorsChanged(FCursors.Count + 1, FCursors.Count);
        }

        internal void AddFCursor()
        {
            // The snap handling object picks the position and adds the cursor through this
            // control.
            _plotterSnapHandling.AddFCursor(this);
        }

        public void AddFCursor(int iX)
        {
            FCursor fc = DoAddCursor(iX);

            // Snapped again after the event handlers have run, and then SelectCursor overrides the
            // selection AddCursor set.
            fc.SnapToNearestSample(SelectedSignal);

            // The cursor that was just added gets selected
            SelectCursor(fc);
        }

        public void RemoveFCursor(FCursor fc)
        {
            DoRemoveCursor(fc);

            //The first cursor gets selected
            var cursors = FCursors;
            // With no cursors left, nothing is selected.
            if (cursors.Count > 0)
            {
                SelectCursor(cursors[0]);
            }
        }

        /// <summary>
        /// Text for the last mouse position, or empty while the pointer is outside all diagrams.
        /// </summary>
        public string MousePositionString
        {
            get
            {
                return m_stMousePosition;
            }
        }

        public void UpdateMousePositionString()
        {
            UpdateMousePositionString(m_pLastMouseMove);
        }

        private void UpdateMousePositionString(Point pos)
        {
            // The diagram under the pointer supplies the Y axis; the time axis is shared by all
            // diagrams.
            int iYAxis = m_fplot.GetDiagramAt(pos.X, pos.Y);
            if (iYAxis != -1)
            {
                PlotAxis pax = m_fplot.XAxis;
                PlotAxis pay = m_fplot.GetYAxis(iYAxis);
                var pGlobalPos = new Vector2(pos.X, pos.Y);
                Vector2 p = new Vector2(pax.GlobalToAxis(pGlobalPos),
                    pay.GlobalToAxis(pGlobalPos));
                // Both pixel coordinates are turned into axis values and formatted by each axis's
                // own config.
                m_stMousePosition = Strings.Time + pax.Config.tValueToStr(p.x, 1) + Strings.Value + pay.Config.tValueToStr(p.y, 1);
            }
            else
            {
                m_stMousePosition = "";
            }
        }

        /// <summary>
        /// Reads the mode from the view settings kept in the tag of the selected diagram's Y axis
        /// config.
        /// </summary>
        internal EAxisScaleMode YAxisScaleMode
        {
            get
            {
                return GetSelectedYAxisSettings().mode;
            }
        }

        /// <summary>
        /// Full switches to Fixed and any other mode switches to Full. Going to Full saves the
        /// current bounds, and going back restores them: fixed 0 to 10, toggled twice, ends at 0 to
        /// 10 again. Without saved bounds the diagram's default Y range is used.
        /// </summary>
        internal void ToggleAutoFitMode()
        {
            AxisViewSettings vs = GetSelectedYAxisSettings();
            EAxisScaleMode t = (vs.mode == EAxisScaleMode.Full ? EAxisScaleMode.Fixed : EAxisScaleMode.Full);
            vs.mode = t;
            if (t == EAxisScaleMode.Fixed)
            {
                if (vs.bCurrentValuesAvailable)
                {
                    vs.dTMin = vs.dTMinCurrent;
                    vs.dTMax = vs.dTMaxCurrent;
                }
                else
                {
                    // The fplot diagram index counts only shown diagrams. It is mapped to the
                    // index in Record.Record.Diagrams, which also counts hidden diagrams.
                    int iSelDiag = SkipHiddenDiagrams(m_fplot.GetSelectedDiagram());
                    if (0 <= iSelDiag && iSelDiag < Record.Record.Diagrams.Count)
                    {
                        ITraceDiagram iTraceDiagram = Record.Record.Diagrams[iSelDiag];
                        vs.dTMin = iTraceDiagram.Appearance.YAxisDefault.MinVal;
                        vs.dTMax = iTraceDiagram.Appearance.YAxisDefault.MaxVal;
                    }
                }
            }
            else
            {
                vs.dTMinCurrent = vs.dTMin;
                vs.dTMaxCurrent = vs.dTMax;
                vs.bCurrentValuesAvailable = true;
            }
            UpdatePlotScales();
        }

        /// <summary>
        /// The tag of each Y axis config holds its AxisViewSettings; the cast fails with an
        /// InvalidCastException if it holds anything else.
        /// </summary>
        private AxisViewSettings GetSelectedYAxisSettings()
        {
            int iDiag = m_fplot.GetSelectedDiagram();
            return (AxisViewSettings)m_fplot.GetYAxis(iDiag).Config.tag;
        }

        /// <summary>
        /// Converts the plot's index, which counts only shown diagrams, into the record's
        /// numbering.
        /// </summary>
        internal int GetSelectedDiagram()
        {
            return SkipHiddenDiagrams(m_fplot.GetSelectedDiagram());
        }

        #endregion

        #region event handling

        private void Trace_MouseDown(object sender, MouseEventArgs e)
        {
            // Any button can change the selected plot; only the left button starts a drag.
            int iClickedPlot = m_fplot.GetPlotAt(e.X, e.Y);
            NotifySelectionChangeListenersAfterMouseDown(e, iClickedPlot);

            #region left button down?
            if (e.Button == MouseButtons.Left)
            {
                m_pLastMousePos = e.Location;
                // Start order: a cursor under the pointer, then scroll mode, then zoom mode, which
                // starts only when the press is inside a diagram.
                if (m_bOverCursor)
                {
                    foreach (var cursor in FCursors)
                    {
                        // -AutoScrollPosition.Y is the vertical scroll offset, since WinForms
                        // reports scrolled positions as negative.
                        if (cursor.Contains(-AutoScrollPosition.Y, e.X, e.Y))
                        {
                            cursor.StartDrag();
                            SelectCursor(cursor);
                            m_fcCursorCaptured = cursor;
                            m_dragState = EDragState.Cursor;
                            break;
                        }
                    }
                }
                else if (InteractionMode == EMode.Scroll)
                {   // scrolling
                    m_dragState = EDragState.Scroll;
                    // Only Ctrl alone selects vertical scrolling; KeyDown and KeyUp can still
                    // switch it during the drag.
                    SetVScroll((ModifierKeys == Keys.Control));
                }
                else if(InteractionMode == EMode.Zoom && m_fplot.GetDiagramAt(e.X, e.Y) >= 0)    // zoom window
                {
                    m_dragState = EDragState.ZoomRect;
                    // The zoom rectangle starts with zero size at the press point.
                    m_pCurMousePos = m_pLastMousePos;
                }
            }
            #endregion

            // Forwards the inner plot's event, so subscribers of this control's MouseDown also see
            // it, in plot coordinates.
            OnMouseDown(e);
        }

        private void NotifySelectionChangeListenersAfterMouseDown(MouseEventArgs e, int iClickedPlot)
        {
            // Listeners are told only when a plot was hit and it differs from the current
            // selection; the index they get is the diagram under the pointer in record numbering.
            if (iClickedPlot != -1 && iClickedPlot != m_fplot.GetSelectedPlot())
            {
                m_fplot.SelectPlot(iClickedPlot);
                NotifySelectionChangeListeners(SkipHiddenDiagrams(m_fplot.GetDiagramAt(e.X, e.Y)));
            }
        }

        void Trace_MouseMove(object sender, MouseEventArgs e)
        {
            m_pLastMouseMove = e.Location;

            // Hover is worked out again before the pointer is updated, so the pointer follows
            // cursors even while no drag is active.
            m_bOverCursor = false;

            foreach (var cursor in FCursors)
            {
                if (cursor.Contains(-AutoScrollPosition.Y, e.X, e.Y))
                {
                    m_bOverCursor = true;
                    break;
                }
            }

            UpdateMouseCursor();

            #region drag active?
            if (m_dragState != EDragState.None)
            {
                if (m_dragState == EDragState.Cursor)
                {   // update new x position
                    m_fcCursorCaptured.MoveCursor(e.X);
                }
                else if (m_dragState == EDragState.Scroll && HasData())
                {   // adjust range
                    if (m_bVScroll)
                    {   // adjust y axis
                        ScrollVertical(e.Location, m_pLastMousePos);
                    }
                    else
                    {   // adjust time axis
                        ScrollHorizontal(e.Location, m_pLastMousePos);
                        // Horizontal scrolling shifts the time view, so the cursors are snapped
                        // again to the samples under them.
                        SnapCursors();
                    }
                    m_pLastMousePos = e.Location;
                }
                else if (m_dragState == EDragState.ZoomRect)
                {
                    // The diagram is taken from the drag's start point, so the rectangle stays
                    // inside that diagram's height.
                    int iDiagIndex = m_fplot.GetDiagramAt(m_pLastMousePos.X, m_pLastMousePos.Y);
                    Debug.Assert(iDiagIndex >= 0, "diagIndex >= 0");
                    PlotDiagram pd = m_fplot.GetDiagram(iDiagIndex);
                    Debug.Assert(pd != null && pd.AxisY != null, "pd != null && pd.AxisY != null");
                    m_pCurMousePos = LimitPointVertically(e.Location, pd.AxisY);
                    m_fplot.Invalidate();       // redraw
                }
            }
            #endregion

            UpdateMousePositionString(e.Location);
            OnMouseMove(e);
        }

        /// <summary>
        /// Pos.y is the bottom of the axis in screen pixels and Pos.y - Length its top. With Pos.y
        /// 300 and Length 200, y 50 becomes 100 and y 350 becomes 300; fractional bounds are
        /// truncated.
        /// </summary>
        private Point LimitPointVertically(Point pt, PlotAxis axis)
        {
            Debug.Assert(axis != null, "axis != null");
            double dMin = axis.Pos.y - axis.Length;
            double dMax = axis.Pos.y;
            int iY;
            if (pt.Y < dMin)
            {
                iY = (int)dMin;
            }
            else if (pt.Y > dMax)
            {
                iY = (int)dMax;
            }
            else
            {
                iY = pt.Y;
            }
            return new Point(pt.X, iY);
        }

        /// <summary>
        /// Turns any two corners into top-left, width and height: (50,80) and (20,100) give x 20, y
        /// 80, w 30, h 20.
        /// </summary>
        void GetNormalizedCoords(Point pt1, Point pt2, out int x, out int y, out int w, out int h)
        {
            x = Math.Min(pt1.X, pt2.X);
            y = Math.Min(pt1.Y, pt2.Y);
            w = Math.Abs(pt1.X - pt2.X);
            h = Math.Abs(pt1.Y - pt2.Y);
        }

        void Trace_MouseUp(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                // StopDrag receives the selected signal, so the released cursor can settle on one
                // of its samples.
                if (m_dragState == EDragState.Cursor)
                {
                    m_fcCursorCaptured.StopDrag(SelectedSignal);
                    m_fcCursorCaptured = null;
                }
                else if (m_dragState == EDragState.ZoomRect)
                {
                    int x, y, w, h;
                    // The size test uses the unclamped end point; the rectangle is then computed
                    // again from the clamped point.
                    GetNormalizedCoords(m_pLastMousePos, e.Location, out x, out y, out w, out h);
                    int iDiagIndex = m_fplot.GetDiagramAt(m_pLastMousePos.X, m_pLastMousePos.Y);
                    Debug.Assert(iDiagIndex >= 0, "diagIndex >= 0");
                    if (h >= 5 && w >= 5)	// mind. 5x5 Pixel nehmen beim Zoomrechteck 
                    {
                        PlotDiagram pd = m_fplot.GetDiagram(iDiagIndex);
                        Debug.Assert(pd != null, "diag != null");
                        PlotAxis pax = m_fplot.XAxis;
                        PlotAxis pay = pd.AxisY;
                        Point ptEnd = LimitPointVertically(e.Location, pay);
                        GetNormalizedCoords(m_pLastMousePos, ptEnd, out x, out y, out w, out h);
                        
                        double dX1 = pax.GlobalToAxis(new Vector2(x, y));
                        double dX2 = pax.GlobalToAxis(new Vector2(x + w, y));
                        // Screen Y grows downward, so the bottom edge y+h gives the lower Y bound
                        // and the top edge y the upper one.
                        double dY1 = pay.GlobalToAxis(new Vector2(x, y + h));
                        double dY2 = pay.GlobalToAxis(new Vector2(x, y));

                        AxisViewSettings configX = (AxisViewSettings)pax.Config.tag;
                        AxisViewSettings configY = (AxisViewSettings)pay.Config.tag;

                        // Both axes switch to Fixed, so automatic fitting or end-to-end following
                        // stops after a zoom rectangle.
                        configX.mode = EAxisScaleMode.Fixed;
                        configX.dTMin = dX1;
                        configX.dTMax = dX2;
                        configX.dTRange = dX2 - dX1;
                        configX.bTickMarkFixedDistance = false;

                        configY.mode = EAxisScaleMode.Fixed;
                        configY.dTMin = dY1;
                        configY.dTMax = dY2;
                        configY.dTRange = dY2 - dY1;
                        configY.bTickMarkFixedDistance = false;

                        m_fplot.ScaleAxes();

                    }
                }
                // Runs after every left-button release, whichever drag ended.
                SnapCursors();
                m_dragState = EDragState.None;
                UpdateMouseCursor();
            }

            OnMouseUp(e);
        }

        private void Trace_MouseWheel(object sender, MouseEventArgs e)
        {
            // Integer division: a notch of +120 gives exponent -1 and factor 1/1.2 (zoom in), -120
            // gives 1.2 (zoom out), and any delta below 120 in size gives exponent 0 and factor 1.
            double dFactor = Math.Pow(STRETCH_FACTOR, -e.Delta / 120);
            Zoom(dFactor, (ModifierKeys == Keys.Control));
            OnMouseWheel(e);
        }

        public void SnapCursors()
        {
            _plotterSnapHandling.SnapCursors(this);
        }

        /// <summary>
        /// The axis-unit difference between two pixel positions is subtracted from both bounds, and
        /// the axis switches to Fixed. The test refuses steps whose bounds would pass the double
        /// range.
        /// </summary>
        private void ScrollVertical(Point pCur, Point pLast)
        {
            int iSelDiag = m_fplot.GetSelectedDiagram();
            PlotAxis axY = m_fplot.GetYAxis(iSelDiag);
            double dYDiffInYUnits = axY.GlobalToAxis(P2V(pCur)) - axY.GlobalToAxis(P2V(pLast));

            AxisViewSettings vs = (AxisViewSettings)axY.Config.tag;
            if ((dYDiffInYUnits > 0 && vs.dTMin >= Double.MinValue + dYDiffInYUnits)
                || (dYDiffInYUnits <= 0 && vs.dTMax <= Double.MaxValue + dYDiffInYUnits))
            {
                // scroll
                vs.mode = EAxisScaleMode.Fixed;
                vs.dTMin -= dYDiffInYUnits;
                vs.dTMax -= dYDiffInYUnits;
                m_fplot.ScaleAxes();
            }
        }
        internal void ScrollHorizontal(Point pCur, Point pLast)
        {
            // Same scheme on the shared time axis, with the long range as the limit.
            double dXDiffInXUnits = m_fplot.XAxis.GlobalToAxis(P2V(pCur)) - m_fplot.XAxis.GlobalToAxis(P2V(pLast));
            AxisViewSettings vs = Record.ViewSettingsTime;

            if ((dXDiffInXUnits > 0 && vs.dTMin >= long.MinValue + dXDiffInXUnits)
                || (dXDiffInXUnits <= 0 && vs.dTMax <= long.MaxValue + dXDiffInXUnits))
            {
                vs.mode = EAxisScaleMode.Fixed;
                vs.dTMin -= dXDiffInXUnits;
                vs.dTMax -= dXDiffInXUnits;
                m_fplot.ScaleAxes();
                // Each cursor's x value is shifted by the same axis-unit difference.
                foreach(FCursor cursor in m_cursors) {
                    cursor.MoveXValue(cursor.GetXValue() + dXDiffInXUnits);
                }
            }
        }

        /// <summary>
        /// Full or EndToEnd becomes Fixed, and Fixed becomes EndToEnd; the plot is not rescaled
        /// here.
        /// </summary>
        public void ToggleHorizontalAutoScrolling()
        {
            if (HorizontalAutoScrollingActive)
            {
                Record.ViewSettingsTime.mode = EAxisScaleMode.Fixed;
            }
            else
            {
                Record.ViewSettingsTime.mode = EAxisScaleMode.EndToEnd;
            }
        }

        public bool HorizontalAutoScrollingActive
        {
            get
            {
                return ((Record.ViewSettingsTime.mode == EAxisScaleMode.Full)
                    || (Record.ViewSettingsTime.mode == EAxisScaleMode.EndToEnd));
            }
        }

        static Vector2 P2V(Point p)
        {
            return new Vector2(p.X, p.Y);
        }

        /// <summary>
        /// One zoom-in step on the time axis; CompressTime is the matching zoom-out step.
        /// </summary>
        public void StretchTime()
        {
            Zoom(1 / STRETCH_FACTOR, false);
        }

        public void CompressTime()
        {
            Zoom(STRETCH_FACTOR, false);
        }

        /// <summary>
        /// Is it possible to zoom in the diagram?
        /// </summary>
        /// <returns></returns>
        public bool CanStretchTime()
        {
            TraceRec tr = Record;

            // Only the current range is checked, so a step can end below 10: a range of 11 becomes
            // about 9.17, and further steps are refused.
            return tr.ViewSettingsTime.dTRange >= 10; // Minimum expansion of 10 microseconds
        }

        /// <summary>
        /// Is it possible to compress the time axis in the diagram?
        /// (certain lower limit for the axis range has been reached) 
        /// </summary>
        public bool CanCompressTime()
        {
            TraceRec tr = Record;
            Interval ivTotal = tr.GetTimeRange();
            IAxisSettings xa = tr.TimeAxis;
            // The limit is the larger of ten times the recorded span and the configured axis span
            // times 1000. With a span of 2000 and an axis range of 5, the limit is max(20000,
            // 5000) = 20000.
            double dTMin = xa.Mode == EAxisScaleMode.Fixed ? xa.MaxVal - xa.MinVal : xa.Range;
            return tr.ViewSettingsTime.dTRange <= Math.Max(10 * ivTotal.Length,
                dTMin * 1000);
        }

        static bool CanZoomY(double dFactor, AxisViewSettings vs)
        {
            // Zooming in is allowed while the new range is not too small relative to the lower
            // bound.
            if (dFactor < 1)    // zoom in
            {
                return Math.Abs(dFactor * (vs.dTRange / vs.dTMin)) >= 1e-14;
            }
            else                // zoom out
            {
                // The midpoint is built from halves, so adding the bounds cannot overflow; the
                // checks keep the new bounds and range finite.
                double dMiddle = (vs.dTMin / 2 + vs.dTMax / 2);
                double d = (vs.dTRange / 2) * dFactor;
                return dMiddle + d <= double.MaxValue
                    && dMiddle - d >= Double.MinValue
                    && vs.dTRange <= Double.MaxValue / dFactor;
            }
        }

        private void Zoom(double dFactor, bool bOnlyYAxis)
        {
            // Stored before the zoom factor is checked, so that
            // SnapCursorsAfterZoomToStoredSampleBeforeZoom can put each cursor back on its sample.
            foreach (var cursor in FCursors)
            {
                cursor.SampleBeforeZoom = cursor.GetRepresentedSample(SelectedSignal);
            }

            if (dFactor <= 0)
            {
                throw new ArgumentException("Invalid zoom factor");
            }

            AxisViewSettings axisViewSettings = null;
            bool bZoomAllowed = true;
            if (bOnlyYAxis)
            {
                int iDiagram = m_fplot.GetSelectedDiagram();
                axisViewSettings = (AxisViewSettings)m_fplot.GetYAxis(iDiagram).Config.tag;
                bZoomAllowed = CanZoomY(dFactor, axisViewSettings);
            }
            else if (!bOnlyYAxis)
            {
                axisViewSettings = Record.ViewSettingsTime;
                // Zooming in is checked by CanStretchTime and zooming out by CanCompressTime;
                // factor 1 passes both.
                bZoomAllowed = (dFactor >= 1 || CanStretchTime()) && (dFactor <= 1 || CanCompressTime());
            }
            if (bZoomAllowed)
            {
                Debug.Assert(axisViewSettings != null);
                double dWidth = axisViewSettings.dTMax - axisViewSettings.dTMin;
                double dTargetWidth = Math.Min(Double.MaxValue, dWidth * dFactor);

                // Fixed axes, and a Y axis in Full mode, zoom around their middle: 100 to 200 with
                // factor 1.2 gives width 120 around 150, so 90 to 210.
                if (axisViewSettings.mode == EAxisScaleMode.Fixed
                    || (axisViewSettings.mode == EAxisScaleMode.Full && bOnlyYAxis))
                {
                    axisViewSettings.mode = EAxisScaleMode.Fixed;
                    double mid = axisViewSettings.dTMin / 2 + axisViewSettings.dTMax / 2;
                    axisViewSettings.dTMin = Math.Max(double.MinValue, mid - dTargetWidth / 2);
                    axisViewSettings.dTMax = Math.Min(Double.MaxValue, mid + dTargetWidth / 2);
                    axisViewSettings.dTRange = dTargetWidth;
                    axisViewSettings.bTickMarkFixedDistance = false;
                }
                else if (axisViewSettings.mode == EAxisScaleMode.EndToEnd
                    || (axisViewSettings.mode == EAxisScaleMode.Full && !bOnlyYAxis))
                {
                    axisViewSettings.mode = EAxisScaleMode.EndToEnd;
                    axisViewSettings.dTMin = Math.Max(double.MinValue, axisViewSettings.dTMax - dTargetWidth);

                    axisViewSettings.dTRange = dTargetWidth;
                    axisViewSettings.bTickMarkFixedDistance = false;
                }
                // Used for both axes; it finishes with ScaleAxes, which applies the changed
                // settings.
                UpdatePlotScales();
                SnapCursorsAfterZoomToStoredSampleBeforeZoom();
            }
        }

        /// <summary>
        /// Moves every cursor back to the sample of the selected signal it showed before the zoom.
        /// </summary>
        private void SnapCursorsAfterZoomToStoredSampleBeforeZoom()
        {
            foreach (var cursor in FCursors)
            {
                cursor.SnapCursorAfterZoomToStoredSampleBeforeZoom(SelectedSignal);
            }
        }

        #endregion

        #region paint-event

        protected override void OnMouseWheel(MouseEventArgs e)
        {
            // Suppress the generic re-positioning of the scroll bars.
            // Otherwise the mouse wheel event handler would be called twice.
        }

        protected override Point ScrollToControl(Control c)
        {
            // Don't let the plotter window change the AutoScrollPosition.
            // Otherwise opening a new diagram page would change the viewport
            // (without using a zoom factor).
            return DisplayRectangle.Location;
        }

        /// <summary>
        /// The overlays are drawn using the scroll offset, so the plot must repaint when the view
        /// scrolls.
        /// </summary>
        protected override void OnScroll(ScrollEventArgs se)
        {
            m_fplot.Invalidate();
            base.OnScroll(se);
        }
        #endregion

        private void Trace_KeyDown(object sender, KeyEventArgs e)
        {
            // Pressing Ctrl during a scroll drag switches it to vertical scrolling.
            if (e.Control && m_dragState == EDragState.Scroll)
            {
                SetVScroll(true);
            }

            Keys k = e.KeyCode;

            // The CH interface does not seem to be aware of Keys.Subtract 
            if (k == Keys.Oemplus)
            {
                k = Keys.Add;
            }
            else if (k == Keys.OemMinus)
            {
                k = Keys.Subtract;
            }

            switch (k)
            {
                case Keys.Tab:
                    // Tab moves forward and Shift+Tab back, with wrap-around: with 3 diagrams, Tab
                    // from 2 gives 0 and Shift+Tab from 0 gives 2. With no selection (-1), Tab
                    // gives 0 and Shift+Tab gives -2, which wraps to 2.
                    int iDiag = m_fplot.GetSelectedDiagram() + (e.Shift ? -1 : +1);

                    // wrap
                    if (iDiag < 0)
                    {
                        iDiag = m_fplot.NumDiagrams - 1;
                    }
                    else if (iDiag >= m_fplot.NumDiagrams)
                    {
                        iDiag = 0;
                    }

                    m_fplot.SelectDiagram(iDiag);
                    // The plot index is mapped to record numbering before listeners see it.
                    NotifySelectionChangeListeners(SkipHiddenDiagrams(iDiag));
                    return;
                case Keys.Back:
                    ResetViewSettings();
                    return;
                case Keys.Up:
                {
                    // Scrolling moves by the pixel distance between two points 10 pixels apart, or
                    // 20 with Ctrl.
                    int iDy = e.Control ? 20 : SCROLL_OFFSET;   // scroll faster while ctrl key is pressed
                    ScrollVertical(new Point(0, 0), new Point(0, -iDy));
                    return;
                }
                case Keys.Down:
                {
                    int iDy = e.Control ? 20 : SCROLL_OFFSET;
                    ScrollVertical(new Point(0, 0), new Point(0, iDy));
                    return;
                }
                case Keys.Left:
                case Keys.Right:
                    {
                        HandleLeftRight(e);
                        return;
                    }
                case Keys.Add:
                case Keys.Subtract:
                    {
                        // Plus zooms in and minus zooms out; only Ctrl alone limits the zoom to
                        // the selected Y axis.
                        double d = k == Keys.Add ? 1.0 / STRETCH_FACTOR : STRETCH_FACTOR;
                        Zoom(d, (ModifierKeys == Keys.Control));
                        return;
                    }
            }
        }

        private void HandleLeftRight(KeyEventArgs e)
        {
            _plotterSnapHandling.HandleLeftRight(e, this);
        }

        private void Trace_KeyUp(object sender, KeyEventArgs e)
        {
            // Releasing Ctrl during a scroll drag returns it to horizontal scrolling.
            if (e.KeyValue == (char)Keys.ControlKey && m_dragState == EDragState.Scroll)
            {
                SetVScroll(false);
            }
        }

        #region paint-event

        private void OnPaint(object sender, PaintEventArgs e)
        {
            #region Zoom-Window

            // The rectangle is drawn dashed and gray between the anchor and the clamped current
            // point.
            if (m_dragState == EDragState.ZoomRect)
            {
                int x, y, w, h;
                GetNormalizedCoords(m_pLastMousePos, m_pCurMousePos, out x, out y, out w, out h);
                using (var p = new Pen(Color.Gray, 1))
                {
                    p.DashStyle = DashStyle.Dash;
                    e.Graphics.DrawRectangle(p, x, y, w, h);
                }
            }
            #endregion

            #region CursorLine
            TraceRec rec = Record;
            var arTimestamps = rec.Status.alTriggerTimeStampHistory;
            if (arTimestamps != null)  // Draw trigger lines
            {
                foreach (ulong ts in arTimestamps)
                {
                    // When the record's MicroSeconds flag is false, timestamps are multiplied by
                    // 1000, the same factor used for time axis settings elsewhere here.
                    double dT = rec.MicroSeconds ? ts : ts * 1000;
                    m_fplot.DrawVLine(e.Graphics, m_penTriggerLine, dT);
                }
            }
            #endregion

            foreach (var cursor in m_cursors)
            {
                // Each cursor gets the scroll offset and client height, so it can draw the line
                // over the visible part of the plot.
                cursor.Draw(e.Graphics, m_penCursor, -AutoScrollPosition.Y, ClientSize.Height);
            }
        }
        #endregion

        internal TraceSignal SelectedSignal
        {
            // The selection is kept by the snap handling object; after CursorSnapBehaviourChanged
            // the new object answers.
            get { return _plotterSnapHandling.GetSelectedSignal(this); }
            set { _plotterSnapHandling.SetSelectedSignal(value); }

        }

        public void DiagramSelected(int iWhichDiagram)
        {
            // -1 clears the selection and skips scrolling.
            m_fplot.SelectDiagram(iWhichDiagram);

            // adapt scroll position so that the selected diagram is at least partially visible
            if (iWhichDiagram >= 0)
            {
                int diags = m_fplot.NumDiagrams;
                // Assumes all diagrams are equally tall: 600 pixels for 3 diagrams gives 200 each,
                // so diagram 2 covers 400 to 600. A view at 0 with height 300 does not show all of
                // it, so it scrolls to 400.
                int iDiagHeight = m_fplot.Size.Height / diags;
                int iDiagMinY = iDiagHeight * iWhichDiagram;
                int iDiagMaxY = iDiagMinY + iDiagHeight;
                int iScrollMin = Math.Abs(AutoScrollPosition.Y);
                int iScrollMax = iScrollMin + Size.Height;
                if (iScrollMin > iDiagMinY || iDiagMaxY > iScrollMax)
                {
                    int iX = AutoScrollPosition.X;
                    AutoScrollPosition = new Point(iX, iDiagMinY);
                }
            }
        }

        #region Windows Form Designer generated code

        private IContainer components;
        /// <summary>
        /// Every input event handled here comes from this inner control, so event coordinates are
        /// relative to it.
        /// </summary>
        private FPlotControl m_fplot;

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            var resources = new System.ComponentModel.ComponentResourceManager(typeof(Plotter));
            this.m_fplot = new FPlotControl();
            this.SuspendLayout();
            // 
            // m_fplot
            // 
            resources.ApplyResources(this.m_fplot, "m_fplot");
            this.m_fplot.MultiChannel = false;
            this.m_fplot.Name = "m_fplot";
            this.m_fplot.Paint += new PaintEventHandler(OnPaint);
            this.m_fplot.KeyDown += new KeyEventHandler(Trace_KeyDown);
            this.m_fplot.KeyUp += new KeyEventHandler(Trace_KeyUp);
            this.m_fplot.MouseDown += new MouseEventHandler(Trace_MouseDown);
            this.m_fplot.MouseMove += new MouseEventHandler(Trace_MouseMove);
            this.m_fplot.MouseUp += new MouseEventHandler(Trace_MouseUp);
            // 
            // Plotter
            // 
            this.AutoScaleMode = AutoScaleMode.Inherit;
            this.Controls.Add(this.m_fplot);
            this.Name = "Plotter";
            resources.ApplyResources(this, "$this");
            this.ResumeLayout(false);
        }

        /// <summary>
        /// None means idle; the other values name what the current left-button drag moves: a
        /// cursor, the zoom rectangle or the view.
        /// </summary>
        public enum EDragState
        {
            None,
            Cursor,
            ZoomRect,
            Scroll
        }

        /// <summary>
        /// Chooses what a left drag on empty plot area does.
        /// </summary>
        public enum EMode
        {
            Zoom,
            Scroll
        }
        #endregion

    }
}
