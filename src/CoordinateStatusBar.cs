using System.Drawing;
using System.Text;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.Core.Views;
using PELTELOR.ElreVia.TraceEditor;

namespace PELTELOR.ElreVia.Trace
{
    /// <summary>
    /// The status bar, showing coordinates in the ElreVia programming system status bar.
    /// </summary>
    [TypeGuid("{E19803AF-AB5F-461e-A1F7-5E29D4214219}")]
    public class CoordinateStatusBar : ITextStatusField
    {
        #region IStatusField implementation

        /// <summary>
        /// The width of the status item
        /// </summary>
        /// <value>always 400</value>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Minor Code Smell", "S3400:Methods should not return constants", Justification = "False positive! Cannot be declared as constant, because property Width is declared in interface IStatusField")]
        public int Width => 400;

        /// <summary>
        /// override double click default action by executing a command
        /// </summary>
        /// <value>always null</value>
        public ICommand DoubleClickCommand => null;

        /// <summary>
        /// Background color of the status item
        /// </summary>
        /// <value>always transparent</value>
        public Color BackColor => Color.Transparent;

        /// <summary>
        /// The foreground color of the status bar item
        /// </summary>
        public Color ForeColor => Color.Black;

        /// <summary>
        /// Flags, whether the status item will be displayed at the moment or not
        /// </summary>
        public bool Visible
        {
            get
            {
                // The field is shown whenever any trace resolves as active, which includes
                // embedded ones.
                return (TraceBaseCommand.ActiveTrace != null);
            }
        }

        /// <summary>
        /// The text displayed in the status item
        /// </summary>
        public string Text
        {
            get
            {
                try
                {
                    ITraceEditor trace = TraceBaseCommand.ActiveTrace;
                    if (trace == null || trace.MetaObject == null)
                    {
                        return null;
                    }

                    StringBuilder output = new StringBuilder();
                    // Shows the cursor time. When no cursor time is available, it falls back to
                    // the mouse position text.
                    output.Append(trace.GetCursorTimeString());
                    if (output.Length == 0)
                    {
                        output.Append(trace.MousePositionString);
                    }

                    ITraceEditorController control = (ITraceEditorController)trace;
                    // Read once so the stop text and the waiting-for-trigger text use the same
                    // value.
                    bool running = control.IsRunning();

                    // "Stopped" is shown only when logged in. Offline, a trace that is not running
                    // is normal and gets no text.
                    if (!running && control.IsLoggedIn())
                    {
                        output.Append("  ");
                        output.Append(Strings.TraceStopped);
                    }

                    if (trace.Record.Status.tsTriggerState == TriggerState.TriggerReached)
                    {
                        output.Append("  ");
                        output.Append(Strings.TriggerReached);
                        output.Append(" ");
                        // The trigger time is converted to local time for display.
                        output.Append(trace.GetTriggerStartTime().ToLocalTime());
                    }
                    else if (running && ((int)trace.Record.TriggerFlags & 1) != 0)
                    {
                        output.Append("  ");
                        output.Append(Strings.WaitingForTrigger);
                    }
                    return output.ToString();
                }
                catch
                {
                    return null;
                }
            }
        }
        #endregion //IStatusField Implementation
    }
}
