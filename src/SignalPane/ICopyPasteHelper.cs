/*
 * Copies signal or diagram nodes and pastes the clipboard content back as an untyped object.
 */
namespace PELTELOR.ElreVia.Trace.SignalPane
{
    using System.Collections.Generic;

    internal interface ICopyPasteHelper
    {
        void Copy(ISignalNode node);
        void Copy(DiagramNode node);
        List<TraceSignal> GetAdditionalClipboardDataForDiagramNode();
        object Paste();
        bool CanPaste { get; }
    }
}
