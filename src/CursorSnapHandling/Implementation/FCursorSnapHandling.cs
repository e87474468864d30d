/*
 * Links cursors in a trace plot to the samples of a signal's buffer. FCursorSnapHandling turns a
 * cursor timestamp into a sample index through the buffer's GLB and LUB lookups. It then either
 * returns that sample, snaps the X value to the nearest sample time scaled by TimeScale, or steps
 * the cursor one sample. PlotterSnapHandling picks the signal for these calls, which is an
 * explicitly set one or else the record's first, and routes arrow keys and new cursors through it.
 * TraceBufferSnapHandling searches a buffer up or down from a time. TraceEditorSnapHandling builds
 * per-signal cursor value text and keeps the last right-click X between the mouse-up handler and
 * AddFCursor.
 */
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Utilities;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace PELTELOR.ElreVia.Trace.CursorSnapHandling.Implementation
{
    internal class FCursorSnapHandling : IFCursorSnapHandling
    {
        /// <summary>
        /// Takes both the GLB and the LUB index. When both are in range it returns the one whose
        /// TimeStamp is closer to time, and a tie goes to LUB. If GLB gives a sample at 10 and LUB
        /// one at 20, time 14 gives deltas 4 and 6 and picks GLB, while time 15 gives 5 and 5 and
        /// picks LUB. If only one index is in range it returns that one. A null buffer, or neither
        /// index in range, gives null.
        /// </summary>
        private static int? GetNearestSampleIndex(UInt64 time, TraceBuffer buffer)
        {
            if (buffer != null)
            {
                int glb = buffer.GLB(time);
                int lub = buffer.LUB(time);
                if (0 <= glb && lub < buffer.SampleCount)
                {
                    // Casting time to double makes the subtraction floating-point, so a timestamp
                    // below time gives a negative value for Math.Abs instead of an unsigned wrap.
                    var deltaGlb = Math.Abs(buffer.Samples[glb].TimeStamp - (double)time);
                    var deltaLub = Math.Abs(buffer.Samples[lub].TimeStamp - (double)time);
                    return (deltaGlb < deltaLub) ? glb : lub;
                }
                else if (0 <= glb)
                {
                    return glb;
                }
                else if (lub < buffer.SampleCount)
                {
                    return lub;
                }
            }

            return null;
        }
        /// <summary>
        /// Prefers the GLB index whenever it is non-negative and falls back to LUB only when there
        /// is none, so a time before every sample maps to the LUB sample. It is internal static so
        /// other snap handlers can reuse the same rule.
        /// </summary>
        internal static int? GetPrevSampleIndex(UInt64 time, TraceBuffer buffer)
        {
            if (buffer != null)
            {
                int glb = buffer.GLB(time);
                int lub = buffer.LUB(time);
                if (0 <= glb)
                {
                    return glb;
                }
                else if (lub < buffer.SampleCount)
                {
                    return lub;
                }
            }

            return null;
        }

        /// <summary>
        /// Returns null when the signal, its buffer or a matching index is missing; otherwise it
        /// returns the sample chosen by GetPrevSampleIndex.
        /// </summary>
        public TraceSample? GetPrevSample(FCursor cursor, TraceSignal signal)
        {
            if (signal?.Buffer == null)
            {
                return null;
            }

            int? prevSample = GetPrevSampleIndex(cursor.GetTimestamp(signal), signal.Buffer);
            if (prevSample != null)
            {
                int i = (int)prevSample;
                return signal.Buffer.Samples[i];
            }
            return null;
        }

        /// <summary>
        /// In this handler the represented sample is exactly the sample at or before the cursor.
        /// </summary>
        public TraceSample? GetRepresentedSample(FCursor cursor, TraceSignal signal)
        {
            return GetPrevSample(cursor, signal);
        }

        /// <summary>
        /// Without a buffer this returns the cursor's unsnapped X value. Otherwise it swaps the
        /// cursor timestamp for the nearest sample's timestamp and multiplies by TimeScale to get
        /// axis units; for example, TimeStamp 200 with TimeScale 0.5 gives 100.0. If no sample is
        /// found, the cursor's own timestamp is still scaled and returned.
        /// </summary>
        public double? GetSnappedAxisX(FCursor cursor, TraceSignal signal)
        {
            if (signal?.Buffer == null)
            {
                return cursor.GetXValue();
            }
            else
            {
                UInt64 uiTimeStamp = cursor.GetTimestamp(signal);

                int? nearestSample = GetNearestSampleIndex(uiTimeStamp, signal.Buffer);
                if (nearestSample != null)
                {
                    int i = (int)nearestSample;

                    uiTimeStamp = (UInt64)signal.Buffer.Samples[i].TimeStamp;
                }
                return (double)(uiTimeStamp * signal.Buffer.TimeScale);
            }
        }
        /// <summary>
        /// The target is the nearest sample's index plus one, not the first sample after the cursor
        /// time. A cursor lying between samples 4 and 5 but closer to 5 lands on 6.
        /// </summary>
        public void MoveToNextSample(FCursor cursor, TraceSignal signal)
        {
            if (signal?.Buffer == null)
            {
                return;
            }
            int? i = GetNearestSampleIndex(cursor.GetTimestamp(signal), signal.Buffer);
            // Keeps null as null, so a buffer with no usable index leaves the cursor where it is.
            i = (i == null) ? null : i + 1;
            if (i != null)
            {
                int n = (int)i;
                // At the last sample, n equals SampleCount, so the cursor stays put instead of
                // indexing past the end.
                if (n >= 0 && n < signal.Buffer.SampleCount)
                {
                    cursor.MoveXValue((double)(signal.Buffer.Samples[n].TimeStamp * signal.Buffer.TimeScale));
                }
            }
        }

        /// <summary>
        /// Mirrors MoveToNextSample with nearest index minus one. At the first sample n becomes -1,
        /// which fails the range check, so the cursor does not move.
        /// </summary>
        public void MoveToPrevSample(FCursor cursor, TraceSignal signal)
        {
            if (signal?.Buffer == null)
            {
                return;
            }
            int? i = GetNearestSampleIndex(cursor.GetTimestamp(signal), signal.Buffer);
            i = (i == null) ? null : i - 1;
            if (i != null)
            {
                int n = (int)i;
                if (n >= 0 && n < signal.Buffer.SampleCount)
                {
                    cursor.MoveXValue((double)(signal.Buffer.Samples[n].TimeStamp * signal.Buffer.TimeScale));
                }
            }
        }
    }

    /// <summary>
    /// Holds the explicitly selected signal, and each method here resolves its target signal
    /// through GetSelectedSignal.
    /// </summary>
    internal class PlotterSnapHandling : IPlotterSnapHandling
    {
        /// <summary>
        /// When a cursor exists, the new one goes 20 pixels right of the first cursor's snapped
        /// position, is stepped to a sample and is then selected. For example, a first cursor at
        /// global pixel 300 gives a new cursor at 320. It falls back to half the client width, such
        /// as 400 for width 800, when there are no cursors, no snapped position, or the pixel is
        /// not strictly inside the client rectangle.
        /// </summary>
        public void AddFCursor(Plotter plotter)
        {
            if (plotter.FCursors.Count > 0)
            {
                double? pos = plotter.FCursors[0].GetSnappedAxisX(GetSelectedSignal(plotter));
                if (pos != null)
                {
                    double position = (double)pos;
                    int cursorPixel = (int)plotter.FPlotControl.XAxis.AxisToGlobal(position).x + 20;
                    if (plotter.ClientRectangle.Left < cursorPixel && cursorPixel < plotter.ClientRectangle.Right)
                    {
                        FCursor fc = plotter.DoAddCursor(cursorPixel);
                        fc.MoveToNextSample(GetSelectedSignal(plotter));
                        plotter.SelectCursor(fc);
                        return;
                    }
                }
            }
            plotter.AddFCursor(plotter.ClientSize.Width / 2);
        }

        /// <summary>
        /// Re-resolves the selected signal for each cursor and snaps every cursor onto its nearest
        /// sample of that signal.
        /// </summary>
        public void SnapCursors(Plotter plotter)
        {
            foreach (FCursor fc in plotter.FCursors)
            {
                fc.SnapToNearestSample(GetSelectedSignal(plotter));
            }
        }

        /// <summary>
        /// Left gives direction -1 and any other key +1. With Alt held, or with no cursors, the
        /// view scrolls by 10 pixels, or 20 with Control, so Ctrl+Left scrolls by -20. Otherwise
        /// the selected cursor steps one sample, and nothing happens if no cursor is selected.
        /// </summary>
        public void HandleLeftRight(KeyEventArgs e, Plotter plotter)
        {
            int dir = (e.KeyCode == Keys.Left) ? -1 : 1;
            IList<FCursor> curs = plotter.FCursors;
            if (e.Alt || curs.Count == 0)
            {
                int steps = dir * ((e.Control) ? 20 : 10);
                plotter.ScrollHorizontal(new Point(0, 0), new Point(steps, 0));
            }
            else
            {
                FCursor selected = Fun.Find(fc_ => fc_.Selected, curs);
                if (selected == null)
                    return;

                // Only the cursor being moved changes; SelectCursor is not called, so the
                // selection stays on the original cursor.
                if (e.Shift && curs.Count == 2) // jump to next fc
                    selected = (selected == curs[0]) ? curs[1] : curs[0];

                if (dir == 1)
                {
                    selected.MoveToNextSample(GetSelectedSignal(plotter));
                }
                else
                {
                    selected.MoveToPrevSample(GetSelectedSignal(plotter));
                }
            }
        }

        /// <summary>
        /// An explicit selection wins. Otherwise this yields the record's first signal, or null
        /// when there is no record, no signal list or an empty list.
        /// </summary>
        public TraceSignal GetSelectedSignal(Plotter plotter)
        {
            return m_selectedSignal ?? plotter.Record?.Signals?.FirstOrDefault();
        }

        /// <summary>
        /// Passing null restores the first-signal fallback in GetSelectedSignal.
        /// </summary>
        public void SetSelectedSignal(TraceSignal signal)
        {
            m_selectedSignal = signal;
        }

        private TraceSignal m_selectedSignal;
    }

    internal class TraceBufferSnapHandling : ITraceBufferSnapHandling
    {
        /// <summary>
        /// Searches with the LUB index when bSearchUp is set and with the GLB index otherwise. With
        /// bSkipOne, a sample whose timestamp equals ulTime exactly is passed over one step further
        /// in the search direction. With samples at 10, 20 and 30, time 20 searching up with skip
        /// yields 30, if LUB lands on 20. An index outside 0..SampleCount-1 gives null.
        /// </summary>
        public TraceSample? FindItem(UInt64 ulTime, bool bSearchUp, bool bSkipOne, TraceBuffer traceBuffer)
        {
            int nIndex = bSearchUp ? traceBuffer.LUB(ulTime) : traceBuffer.GLB(ulTime);
            if (bSkipOne && nIndex >= 0 && nIndex < traceBuffer.SampleCount && traceBuffer.Samples[nIndex].TimeStamp == ulTime)
            {
                nIndex = bSearchUp ? nIndex + 1 : nIndex - 1;
            }

            if (nIndex >= 0 && nIndex < traceBuffer.SampleCount)
            {
                return traceBuffer.GetSample(nIndex);
            }

            return null;
        }
    }

    internal class TraceEditorSnapHandling : ITraceEditorSnapHandling
    {
        /// <summary>
        /// Redraws every cursor before handing the new signal to the plotter.
        /// </summary>
        public void HandleSelectedSignalChanged(TraceSignal selectedSignal, TraceEditor traceEditor)
        {
            foreach (FCursor fc in traceEditor.FCursors)
            {
                fc.Redraw();
            }

            traceEditor.Plotter.SelectedSignal = selectedSignal;
        }

        /// <summary>
        /// Resolves the signal with the same first-signal fallback as the plotter, redraws all
        /// cursors and passes the signal on when the sender is a Plotter.
        /// </summary>
        public void Trace_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e, TraceEditor traceEditor)
        {
            TraceSignal selectedSignal = traceEditor.GetSelectedSignal() ?? traceEditor.Record?.Signals?.FirstOrDefault();

            foreach (FCursor fc in traceEditor.FCursors)
            {
                fc.Redraw();
            }

            Plotter plotter = sender as Plotter;
            if (plotter != null)
            {
                plotter.SelectedSignal = selectedSignal;
            }

            if (e.Button == System.Windows.Forms.MouseButtons.Right)
            {
                // remember click position for menu entry add fcursor
                this.m_currRightMouseClickXCoord = e.X;

                // WinForms reports AutoScrollPosition as non-positive offsets, so adding them
                // turns the click position into the menu's display point inside a scrolled
                // control.
                int scrollX = 0;
                int scrollY = 0;
                if (plotter != null)
                {
                    Point scroll = plotter.AutoScrollPosition;
                    scrollX = scroll.X;
                    scrollY = scroll.Y;
                }
                // The remembered X is set only for the span of this call, so an AddFCursor that
                // runs outside it sees -1 and uses the plotter's default placement.
                APEnvironment.Engine.Frame.DisplayContextMenu(System.Guid.Empty, null, new PELTELOR.ElreVia.Core.Views.ContextMenuFilterCallback(traceEditor.ContextMenuCallback), (Control)sender, new Point(e.X + scrollX, e.Y + scrollY));

                // reset right mouse click position
                this.m_currRightMouseClickXCoord = -1;
            }
        }
        /// <summary>
        /// Returns null when there is no first cursor. Each cursor's value is the sample at or
        /// before it. Second-cursor text and the diff string are produced only when both cursors
        /// yield a sample, and GetDiffString receives the second value before the first.
        /// </summary>
        public FCursorsDrawInfo GetCursorsDrawInfo(TraceSignal ts, TraceEditor traceEditor)
        {
            var buffer = ts.Buffer;

            Pair<FCursor, FCursor> curs = traceEditor.GetCursorsSorted();
            if (curs.first == null)
                return null;

            TraceSample? sample;
            TraceSample? secondSample;
            FCursorDrawInfo firstFcDrawInfo = null;
            FCursorDrawInfo secondFcDrawInfo = null;
            String stDiff = null;

            sample = curs.first?.GetPrevSample(ts);
            secondSample = curs.second?.GetPrevSample(ts);
            // After the swap, the second slot is empty, so only one value is shown.
            if (secondSample != null && sample == null) // map second visible cursor to first pos
            {
                sample = secondSample;
                secondSample = null;
            }

            // Reads the type class once and uses it for both value strings and the diff.
            TypeClass tcTypeClass = ts.Variable.tmiVariableInfo.tcTypeClass;
            if (sample != null)
            {
                firstFcDrawInfo = new FCursorDrawInfo(traceEditor.GetDisplayValueString(((TraceSample)sample).Value, tcTypeClass, ts.EnumSignature), curs.first.Selected);
            }
            if (sample != null && secondSample != null)
            {
                secondFcDrawInfo = new FCursorDrawInfo(traceEditor.GetDisplayValueString(((TraceSample)secondSample).Value, tcTypeClass, ts.EnumSignature), curs.second.Selected);
                stDiff = traceEditor.GetDiffString(((TraceSample)secondSample).Value, ((TraceSample)sample).Value, tcTypeClass);
            }

            return new FCursorsDrawInfo(new Pair<FCursorDrawInfo, FCursorDrawInfo>(firstFcDrawInfo, secondFcDrawInfo), stDiff);
        }

        /// <summary>
        /// A pending right-click X places the cursor at the click; otherwise the plotter's
        /// parameterless AddFCursor decides the position.
        /// </summary>
        public void AddFCursor(TraceEditor traceEditor)
        {
            if (m_currRightMouseClickXCoord != -1)
            {
                // add fcursor at mouse position
                traceEditor.Plotter.AddFCursor(m_currRightMouseClickXCoord);
            }
            else
            {
                traceEditor.Plotter.AddFCursor();
            }
        }

        /// <summary>
        /// -1 means no right-click is pending; Trace_MouseUp sets the real X only while the context
        /// menu is shown.
        /// </summary>
        private int m_currRightMouseClickXCoord = -1;
    }
}
