using System.Collections.Generic;
using PELTELOR.ElreVia.Core.Project;
using PELTELOR.ElreVia.Trace.Configuration.TableModel;
using PELTELOR.ElreVia.TraceObject;

namespace PELTELOR.ElreVia.Trace.Configuration
{
    /// <summary>
    /// Callbacks the trace configuration dialog uses to update its view.
    /// </summary>
    internal interface ITraceConfigDialogModelListener
    {
        void SetVisible(EditorPosition editorPosition, bool bVisible);
        void SetEnabled(EditorPosition editorPosition, bool bEnable);
        void ShowErrorMessage(string stErrorMessage);
        void SetTableModel(RecordSetTreeTableModel tableModel, ITraceNode traceNode);
        void SetTableModel(TracePresentationTreeTableModel tableModel);
        void TraceNodesSelected(EditorPosition eInWhichControl, ITraceNode[] selectedNodes, EKindOfNode eKindOfNode);
        /// <summary>set diagrams which can have new variables assigned</summary>
        void SetAssignableDiagrams(ICollection<ITraceDiagram> diagrams);
        /// <summary>set variables which can be assigned to a diagram</summary>
        void SetAssignableVariables(ICollection<ITraceVariable> variables);
        /// <summary>control if variable is selected</summary>
        void TraceVariableSelected(bool bEnabled);
    }
}
