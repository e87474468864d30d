/*
 * Provides an IFCursorSnapHandling in which cursors neither snap nor step. GetSnappedAxisX returns
 * the raw X value, both move methods do nothing and GetPrevSample always returns null. Only
 * GetRepresentedSample reads the buffer, reusing FCursorSnapHandling.GetPrevSampleIndex.
 */
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Utilities;
using System.Windows.Forms;
using ImplementationNew = PELTELOR.ElreVia.Trace.CursorSnapHandling.Implementation;

namespace PELTELOR.ElreVia.Trace.CursorSnapHandling.ImplementationObsolete
{
    /// <summary>
    /// Implements the cursor snap handling for versions before V3.5 SP10
    /// </summary>
    internal class FCursorSnapHandlingBeforeV35SP10 : IFCursorSnapHandling
    {
        public TraceSample? GetPrevSample(FCursor cursor, TraceSignal signal)
        {
            return null;
        }

        public TraceSample? GetRepresentedSample(FCursor cursor, TraceSignal signal)
        {
            if (signal?.Buffer == null)
            {
                return null;
            }

            // Same index rule as the snapping handler: the GLB index when there is one, otherwise
            // LUB, and null for a missing buffer.
            int? prevSample = ImplementationNew.FCursorSnapHandling.GetPrevSampleIndex(cursor.GetTimestamp(signal), signal.Buffer);
            if (prevSample != null)
            {
                int i = (int)prevSample;
                return signal.Buffer.Samples[i];
            }
            return null;
        }

        public double? GetSnappedAxisX(FCursor cursor, TraceSignal signal)
        {
            return cursor.GetXValue();
        }
        public void MoveToNextSample(FCursor cursor, TraceSignal signal)
        {
        }

        public void MoveToPrevSample(FCursor cursor, TraceSignal signal)
        {
        }
    }
}
