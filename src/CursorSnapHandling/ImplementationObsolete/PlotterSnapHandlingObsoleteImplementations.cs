/*
 * Plotter and trace-buffer cursor handling with no snapping. Adding a cursor and snapping do
 * nothing here. Arrow keys either scroll the plotter or move the selected cursor a few pixels. The
 * selected signal is just a stored field.
 */
using System.Windows.Forms;
using System.Drawing;
using PELTELOR.ElreVia.Utilities;
using System.Collections.Generic;

namespace PELTELOR.ElreVia.Trace.CursorSnapHandling.ImplementationObsolete
{
    class PlotterSnapHandlingBeforeV35SP10 : IPlotterSnapHandling
    {
        private TraceSignal m_selectedSignal;

        public void AddFCursor(Plotter plotter)
        {
            // do nothing
        }

        public void SnapCursors(Plotter plotter)
        {
            // not supported
        }

        public void HandleLeftRight(KeyEventArgs e, Plotter plotter)
        {
            // Any key other than Left counts as moving right.
            int iDirection = ((e.KeyCode == Keys.Left) ? -1 : +1);
            IList<FCursor> fcursors = plotter.FCursors;
            // Alt, or a plotter without cursors, scrolls instead: 10 pixels, or 20 with Control,
            // so Left with Control scrolls by -20.
            if ((e.Alt == true) || (fcursors.Count == 0))
            {
                // scroll mode
                int val = iDirection*((e.Control == true) ? 20 : 10);
                plotter.ScrollHorizontal(new Point(0, 0), new Point(val, 0));
                return;
            }
            // Without a selected cursor the key press is ignored.
            FCursor fc = Fun.Find<FCursor>(fc_ => fc_.Selected == true, fcursors);
            if (fc == null)
            {
                return;
            }
            // Shift with exactly two cursors moves the unselected cursor instead of the selected
            // one.
            if (e.Shift == true && fcursors.Count == 2)
            {
                fc = (fc == fcursors[0]) ? fcursors[1] : fcursors[0];
            }
            // Right with Control moves the cursor 10 pixels; plain Left moves it -1 pixel.
            int iDelta = iDirection * ((e.Control == true) ? 10 : 1);
            fc.MoveCursor(fc.GetXCoord() + iDelta);
        }

        public TraceSignal GetSelectedSignal(Plotter plotter)
        {
            // Returns whatever SetSelectedSignal last stored, or null before any call.
            return m_selectedSignal;
        }

        public void SetSelectedSignal(TraceSignal signal)
        {
            m_selectedSignal = signal;
        }
    }

    class TraceBufferSnapHandlingBeforeV35SP10 : ITraceBufferSnapHandling
    {
        public TraceSample? FindItem(ulong ulTime, bool bSearchUp, bool bSkipOne, TraceBuffer traceBuffer)
        {
            // An index of -1 means GLB found no sample, and the result is null.
            int index = traceBuffer.GLB(ulTime);
            TraceSample sample = (index != -1) ? traceBuffer.GetSample(index) : new TraceSample();
            // The sample is returned unless it is the buffer's last one and its timestamp lies
            // before ulTime; in that case the result is null.
            if (index != -1 && (index != (traceBuffer.SampleCount - 1) || sample.TimeStamp >= ulTime))
            {
                return sample;
            }
            return null;
        }
    }

}
