/*
 * A drag and drop payload that carries a trace node together with the editor position the drag
 * started from, both fixed at construction and readable only within the assembly.
 */
using PELTELOR.ElreVia.Trace.Configuration.TableModel;
using System.Windows.Forms;

namespace PELTELOR.ElreVia.Trace.Configuration
{
    public sealed class TraceDragDropDataObject : DataObject
    {
        private readonly ITraceNode _traceNode;

        private readonly EditorPosition _eEditorPositionOrigin;

        internal TraceDragDropDataObject(ITraceNode traceNode, EditorPosition eEditorPositionOrigin)
        {
            _traceNode = traceNode;

            _eEditorPositionOrigin = eEditorPositionOrigin;
        }

        internal ITraceNode TraceNode
        {
            get
            {
                return _traceNode;
            }
        }

        internal EditorPosition Origin
        {
            get
            {
                return _eEditorPositionOrigin;
            }
        }
    }
}
