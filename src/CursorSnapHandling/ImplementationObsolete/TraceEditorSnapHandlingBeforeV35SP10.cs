/*
 * Trace editor handling with no cursor snapping. Mouse-up selects a signal on the plotter and, on
 * a right click, opens the context menu at the scroll-adjusted point. Cursor draw info looks up a
 * sample for each cursor's x value, formats it, and adds a difference string when two samples
 * exist. A new cursor goes to the plotter's centre, or 20 pixels right of the first cursor.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.Core.LanguageModel;
using System.Linq;

namespace PELTELOR.ElreVia.Trace.CursorSnapHandling.ImplementationObsolete
{
    class TraceEditorSnapHandlingBeforeV35SP10 : ITraceEditorSnapHandling
    {
        public void HandleSelectedSignalChanged(TraceSignal selectedSignal, TraceEditor traceEditor)
        {
            // do nothing
        }

        public void Trace_MouseUp(object sender, MouseEventArgs e, TraceEditor traceEditor)
        {
            Plotter plotter = sender as Plotter;    // can be null

            // Falls back to the record's first signal when none is selected, and yields null when
            // the record or its signals are missing.
            TraceSignal selectedSignal = traceEditor.GetSelectedSignal() 
                                      ?? traceEditor.Record?.Signals?.FirstOrDefault();

            if (plotter != null)
            {
                plotter.SelectedSignal = selectedSignal;
            }

            if (e.Button == MouseButtons.Right)
            {
                int iXOffsetScrolled = 0;
                int iYOffsetScrolled = 0;
                if (plotter != null)
                {
                    Point p = plotter.AutoScrollPosition;
                    iXOffsetScrolled = p.X;
                    iYOffsetScrolled = p.Y;
                }
                // sender is cast to Control, so it must be one. AutoScrollPosition is negative
                // once scrolled, so a click at x=100 with the view scrolled 30 pixels places the
                // menu at 100 + (-30) = 70.
                APEnvironment.Engine.Frame.DisplayContextMenu(Guid.Empty, null, traceEditor.ContextMenuCallback, (Control)sender, new System.Drawing.Point(e.X + iXOffsetScrolled, e.Y + iYOffsetScrolled));
            }
        }
       
        public FCursorsDrawInfo GetCursorsDrawInfo(TraceSignal ts, TraceEditor traceEditor)
        {
            TraceBuffer buffer = ts.Buffer;
            Pair<FCursor, FCursor> mfcCursorsSorted = traceEditor.GetCursorsSorted();

            // Without any cursor there is nothing to draw, and the caller receives null.
            if (mfcCursorsSorted.first == null)
            {
                return null;
            }
             
            TraceSample? prevSample = null;
            TraceSample? prevSecondSample = null;
            // With two cursors, each one's x value is looked up separately; otherwise only the
            // first cursor is looked up.
            if (mfcCursorsSorted.first != null && mfcCursorsSorted.second != null)
            {
                prevSample = TraceEditor.FindPrevSampleByTime(buffer, mfcCursorsSorted.first.GetXValue());
                prevSecondSample = TraceEditor.FindPrevSampleByTime(buffer, mfcCursorsSorted.second.GetXValue());

            }
            else
            {
                prevSample = TraceEditor.FindPrevSampleByTime(buffer, mfcCursorsSorted.first.GetXValue());
            }

            // When only the second lookup found a sample, that sample moves into the first slot,
            // so one value is shown as first-cursor info.
            if (prevSecondSample.HasValue && !prevSample.HasValue)
            {
                prevSample = prevSecondSample;
                prevSecondSample = null;
            }

            FCursorDrawInfo firstCursorInfo = null;
            FCursorDrawInfo secondCursorInfo = null;
            string diffString = null;

            // The variable's type class drives the formatting of both values and of the
            // difference.
            TypeClass typeClass = ts.Variable.tmiVariableInfo.tcTypeClass;
            if (prevSample != null)
            {
                firstCursorInfo = new FCursorDrawInfo(
                    traceEditor.GetDisplayValueString(prevSample.Value.Value, typeClass, ts.EnumSignature),
                    mfcCursorsSorted.first.Selected);
            }

            // Second-cursor info and the difference exist only when both samples were found;
            // GetDiffString receives the second value before the first.
            if (prevSample != null && prevSecondSample != null)
            {
                secondCursorInfo = new FCursorDrawInfo(
                    traceEditor.GetDisplayValueString(prevSecondSample.Value.Value, typeClass, ts.EnumSignature),
                    mfcCursorsSorted.second.Selected);

                diffString = traceEditor.GetDiffString(prevSecondSample.Value.Value, prevSample.Value.Value, typeClass);
            }

            return new FCursorsDrawInfo(new Pair<FCursorDrawInfo, FCursorDrawInfo>(firstCursorInfo, secondCursorInfo), diffString);
        }

        public void AddFCursor(TraceEditor traceEditor)
        {
            // The first cursor goes to half the plotter's client width, so an 800-pixel plotter
            // gets x=400; later cursors go 20 pixels right of FCursors[0], so 400 becomes 420.
            if (traceEditor.GetNumFCursors() == 0)
            {
                //center position
                traceEditor.Plotter.AddFCursor(traceEditor.Plotter.ClientSize.Width / 2);
            }
            else
            {
                //new position on the right of the existing fcursor
                traceEditor.Plotter.AddFCursor(traceEditor.Plotter.FCursors[0].GetXCoord() + 20);
            }
        }
    }
}
