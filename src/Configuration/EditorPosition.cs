/*
 * Names the editor controls in the configuration dialog that listeners show, enable or flag, with
 * Undefined as the first member.
 */
namespace PELTELOR.ElreVia.Trace.Configuration
{
    public enum EditorPosition
    {
        Undefined,
        TraceRecord,
        Diagrams,
        Variables,
        AddVariable,
        DeleteVariable,
        AddNewVariable,
        AddExistingVariable,
        AssignToDiagram,
        Delete,
        Cut,
        Copy,
        Paste,
        AddDiagram,
        DeleteDiagram,
        ResetAppearance,
        Enable
    }
}
