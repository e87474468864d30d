/*
 * Shows or removes an informational banner on a trace editor that names the loaded trace file,
 * through the frame's editor view decoration handler. A single static instance serves as the
 * panel's owner key. This lets Display replace its earlier panel instead of adding another, and
 * lets Remove delete only that panel. Both methods do nothing when the engine frame is not an
 * IFrame13 or has no decoration handler.
 */
using PELTELOR.ElreVia.Core.Messages;
using PELTELOR.ElreVia.Core.Views;

namespace PELTELOR.ElreVia.Trace
{
    class LoadedTraceInfoPanel
    {
        public static void Display(ITraceEditor editor, string stFileName)
        {
            IFrame13 frame = APEnvironment.Engine.Frame as IFrame13;

            if (frame == null)
            {
                return;
            }

            IEditorViewDecorationHandler decorationHandler = frame.EditorViewDecorationHandler;

            if (decorationHandler == null)
            {
                return;
            }

            // Removing first keeps at most one loaded-trace panel per editor.
            if (decorationHandler.ExistsInfoPanel(editor, Instance))
            {
                decorationHandler.RemoveInfoPanel(editor, Instance);
            }

            // The resource text is a format string filled with the file name.
            string stNewText = string.Format(Strings.LoadedTrace, stFileName);
            decorationHandler.AddInfoPanel(editor, stNewText, Severity.Information, null, Instance);
        }

        public static void Remove(ITraceEditor editor)
        {
            IFrame13 frame = APEnvironment.Engine.Frame as IFrame13;

            if (frame == null)
            {
                return;
            }

            IEditorViewDecorationHandler decorationHandler = frame.EditorViewDecorationHandler;

            if (decorationHandler == null)
            {
                return;
            }

            if (decorationHandler.ExistsInfoPanel(editor, Instance))
            {
                decorationHandler.RemoveInfoPanel(editor, Instance);
            }
        }

        /// <summary>
        /// Has no state of its own. It is only passed as the owner identity in every handler call.
        /// </summary>
        private static readonly LoadedTraceInfoPanel Instance = new LoadedTraceInfoPanel();
    }
}
