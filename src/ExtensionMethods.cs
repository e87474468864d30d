/*
 * Extension helpers for the trace view. One wraps a blocking device packet read so that it can be
 * awaited. One writes a sequence as separator-joined text into an XmlWriter. Two check a diagram
 * node's visibility and emptiness and treat a missing node or diagram as a fixed answer.
 */
using PELTELOR.ElreVia.Core.Messages;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.Trace.SignalPane;
using PELTELOR.ElreVia.TraceObject;
using System;
using System.Collections.Generic;
using System.Xml;
using PELTELOR.ElreVia.LanguageModelUtilities;
using System.Linq;
using System.Threading.Tasks;

namespace PELTELOR.ElreVia.Trace
{
    static class ExtensionMethods
    {
        /// <summary>
        /// Runs the device read on a worker thread so callers can await it; ConfigureAwait(false)
        /// means the continuation is not tied back to the UI thread.
        /// </summary>
        public static async Task<bool> ReadPacketAsync(this IDeviceTraceManager6 traceMgr, ITraceRecord6 record, ulong ulPacketTimeStamp)
        {
            return await Task.Run(() => traceMgr.ReadPacket3(record, ulPacketTimeStamp)).ConfigureAwait(false);
        }

        /// <summary>
        /// Writes the first value alone and then prefixes each later one with the separator, so [1,
        /// 2, 3] with "," yields "1,2,3" with no trailing separator. An empty sequence writes
        /// nothing.
        /// </summary>
        public static void WriteValues<T>(this XmlWriter w, IEnumerable<T> values, string seperator)
        {
            if (values.Any())
            {
                w.WriteString(values.First().ToString());
                foreach (T v in values.Skip(1))
                {
                    w.WriteString(seperator + v.ToString());
                }
            }
        }

        /// <summary>
        /// A null node or a node without a Diag counts as visible.
        /// </summary>
        public static bool IsDiagramVisible(this DiagramNode diagramNode)
        {
            bool bDiagramVisible = true;
            if (diagramNode?.Diag != null)
            {
                bDiagramVisible = diagramNode.Diag.Visible;
            }

            return bDiagramVisible;
        }

        /// <summary>
        /// A null node or a node without a Diag counts as not empty. Only a present diagram with
        /// zero variables returns true.
        /// </summary>
        public static bool IsDiagramEmpty(this DiagramNode diagramNode)
        {
            bool bIsDiagramEmpty = false;
            if (diagramNode?.Diag != null)
            {
                bIsDiagramEmpty = !diagramNode.Diag.Diagram.Variables.Any();
            }

            return bIsDiagramEmpty;
        }
    }
}
