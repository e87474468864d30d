/*
 * Defines the trace editor commands for saving, loading, stretching, compressing, uploading,
 * showing the online list, adding a variable, exporting a symbolic configuration, opening the
 * configuration and showing statistics, plus the category that groups them. Each command derives
 * from TraceBaseCommand and acts on its static ActiveTrace, which is resolved again every time it
 * is read. IsVisible and Enabled decide how the command appears in the UI. Commands that need a
 * file first collect the path in DoCreateBatchArguments through a dialog, and DoExecuteBatch
 * receives it as its only argument. An empty path makes execution do nothing.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using PELTELOR.ElreVia;
using PELTELOR.ElreVia.Controls.Common;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.Core.OnlineHelp;
using PELTELOR.ElreVia.Core.Views;
using PELTELOR.ElreVia.Trace.OnlineListDlg;
using PELTELOR.ElreVia.TraceEditor;
using ICommand = PELTELOR.ElreVia.Core.Commands.ICommand;


namespace PELTELOR.ElreVia.Trace
{
    #region save trace command

    /// <summary>
    /// Saves the active trace to a file chosen by the user. The command is enabled only while the
    /// active editor reports CanSaveTrace, and scripts reach it as the keyword pair trace save.
    /// </summary>
    [TypeGuid("{28015CFA-91CB-47ad-9E91-22FAD58BD53B}")]
    [AssociatedOnlineHelpTopic("elrevia.chm::/_cds_cmd_trace_save.htm")]
    [AssociatedOnlineHelpTopic("core.traceeditor.trace.chm::/save_trace.htm")]
    public sealed class SaveTrace : TraceBaseCommand, IStandardCommand
    {
        /// <summary>
        /// Declares exactly one argument, the target path. ExecuteBatch rejects any other count, so
        /// a path that was never chosen travels as an empty string rather than being left out.
        /// </summary>
        public SaveTrace()
            : base(Strings.SaveTraceMenueName, Strings.SaveTraceDescription, 1/*one argument is optional*/, null, null)
        {
        }

        /// <summary>
        /// Hidden whenever the command is disabled, so the menu never offers a save that Enabled
        /// would refuse. The second condition depends on whether the request comes from a context
        /// menu.
        /// </summary>
        public bool IsVisible(bool bContextMenu)
        {
            return Enabled && CH.TraceInFrontOrActiveForContextMenu(bContextMenu);
        }

        public bool Enabled
        {
            get
            {
                // The cast assumes the active editor also implements ITraceEditorController. A
                // null ActiveTrace stays null through the cast and yields false.
                var activeTrace = (ITraceEditorController)ActiveTrace;
                
                return (activeTrace != null && activeTrace.CanSaveTrace);
            }
        }

        protected override string[] DoCreateBatchArguments()
        {
            var stFile = "";

            using (var dlg = new SaveFileDialog())
            {
                // The filters come in the order trace, text, CSV. FilterIndex is one-based, so the
                // values 2 and 3 below select text and CSV.
                dlg.Filter = Strings.FileFilterTrace + "|" + Strings.FileFilterTxt + "|" + Strings.FileFilterTraceCSV;
                dlg.Title = Strings.FileSaveTitle;
                dlg.DefaultExt = "trace";
                dlg.CheckFileExists = false;
                // Preselects the last used path. For a known extension the dialog opens on that
                // file with the matching filter: run.csv, for example, sets FilterIndex 3 and
                // DefaultExt csv. For any other extension only the folder is reused, and an
                // invalid path falls back to the user's documents folder.
                var stLastPath = UserOptions.LastTraceFilePath;
                if (CH.IsSyntacticallyValidPath(stLastPath))
                {
                    var stExt = Path.GetExtension(stLastPath);
                    if (stExt == ".trace")
                    {
                        dlg.FileName = stLastPath;
                    }
                    else if (stExt == ".txt")
                    {
                        dlg.FileName = stLastPath;
                        dlg.DefaultExt = "txt";
                        dlg.FilterIndex = 2;
                    }
                    else if (stExt == ".csv")
                    {
                        dlg.FileName = stLastPath;
                        dlg.DefaultExt = "csv";
                        dlg.FilterIndex = 3;
                    }
                    else
                    {
                        dlg.InitialDirectory = Path.GetDirectoryName(stLastPath);
                    }
                }
                else
                {
                    dlg.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                }
                var trace = ActiveTrace;
                // The dialog is owned by the trace view's control, so the active trace is cast to
                // IView for its owner window.
                var view = (IView)trace;
                if (dlg.ShowDialog(view.Control) == DialogResult.OK)
                {
                    stFile = dlg.FileName;
                    // Only a confirmed choice updates the remembered path. A cancel leaves stFile
                    // empty.
                    UserOptions.LastTraceFilePath = stFile;
                }
                
            }
            return new[] { stFile };
        }

        /// <summary>
        /// An empty path, as produced by a cancelled dialog, is ignored. Otherwise the controller's
        /// SaveTrace writes the file.
        /// </summary>
        protected override void DoExecuteBatch(string[] arguments)
        {
            string stFile = arguments[0];
            if (!string.IsNullOrEmpty(stFile))
            {
                var activeTrace = (ITraceEditorController)ActiveTrace;
                activeTrace?.SaveTrace(stFile);
            }
        }

        /// <summary>
        /// The keyword pair under which scripts reach this command. The base class also passes it
        /// into its argument-count exceptions.
        /// </summary>
        public override string[] BatchCommand => new[] { "trace", "save" };

    }
    #endregion

    #region load trace command

    /// <summary>
    /// Loads a trace file into the active editor. The command is disabled while the active trace is
    /// a device trace.
    /// </summary>
    [TypeGuid("{7169B8A8-AFF7-42f4-A23D-B86DE0BCA6D8}")]
    [AssociatedOnlineHelpTopic("elrevia.chm::/_cds_cmd_trace_load.htm")]
    [AssociatedOnlineHelpTopic("core.traceeditor.trace.chm::/load_trace.htm")]
    public sealed class LoadTrace : TraceBaseCommand, IStandardCommand
    {
        public LoadTrace()
            : base(Strings.LoadTraceMenueName, Strings.LoadTraceDescription, 1, null, null)
        {
        }

        public bool IsVisible(bool bContextMenu)
        {
            return (Enabled && CH.TraceInFrontOrActiveForContextMenu(bContextMenu));
        }

        public bool Enabled
        {
            get
            {
                return ActiveTrace != null && !ActiveTrace.IsDeviceTrace();
            }
        }

        protected override string[] DoCreateBatchArguments()
        {
            var stFile = "";
            using (var dlg = new OpenFileDialog())
            {
                // Only two filters are offered, trace and CSV, so a .csv last path selects
                // FilterIndex 2. A .txt path written by SaveTrace contributes only its folder.
                dlg.Filter = Strings.FileFilterTrace + "|" + Strings.FileFilterCSV;
                dlg.Title = Strings.FileOpenTitle;
                dlg.DefaultExt = "trace";
                // Unlike saving, CheckFileExists is true, so the dialog returns only files that
                // exist.
                dlg.CheckFileExists = true;
                var stLastPath = UserOptions.LastTraceFilePath;
                if (CH.IsSyntacticallyValidPath(stLastPath))
                {
                    var stExt = Path.GetExtension(stLastPath);
                    if ((stExt == ".trace") || (stExt == ".csv"))
                    {
                        if (stExt == ".csv")
                        {
                            dlg.FilterIndex = 2;
                        }
                        dlg.FileName = stLastPath;
                    }
                    else
                    {
                        dlg.InitialDirectory = Path.GetDirectoryName(stLastPath);
                    }
                }
                else
                {
                    dlg.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                }
                var trace = ActiveTrace;
                var view = (IView)trace;
                if (dlg.ShowDialog(view.Control) == DialogResult.OK)
                {
                    stFile = dlg.FileName;
                    UserOptions.LastTraceFilePath = stFile;
                }
            }
            return new[] { stFile };
        }

        protected override void DoExecuteBatch(string[] arguments)
        {
            string stFile = arguments[0];
            var trace = ActiveTrace;
            if (trace == null)
            {
                return;
            }
            if (string.IsNullOrEmpty(stFile))
            {
                return;
            }

            // The wait cursor is set inside the try, so the finally restores the default cursor on
            // every exit, including the early returns below.
            try
            {
                var view = (IView)trace;
                var editor = (IEditor)trace;
                view.Control.Cursor = Cursors.WaitCursor;
                // A null object to modify aborts silently before the file is touched.
                var meta = editor.GetObjectToModify();
                if (meta == null)
                {
                    return;
                }
                // invalid way of reading traces, or device access denied (!hasData)
                if (!trace.LoadTrace(stFile, out var stError))
                {
                    // A load that returns false but does not throw reports the file name and the
                    // error text from LoadTrace through the two-placeholder message.
                    var stMsg = string.Format(Strings.TraceLoadFileInvalid_2, stFile, stError);
                    APEnvironment.MessageService.Error(stMsg, "Strings.TraceLoadFileInvalid_2");
                }
                return;
            }
            catch /*fileoperation can fail in several way: filenotfound, outofmemory,...*/
            {
                // Any exception thrown while reading is reduced to one generic error message, and
                // its details are not shown.
                APEnvironment.MessageService.Error(Strings.TraceLoadError, "Strings.TraceLoadError");
            }
            finally
            {
                if (trace != null)
                {
                    var view = (IView)trace;
                    view.Control.Cursor = Cursors.Default;
                }
            }
        }

        public override string[] BatchCommand => new[] { "trace", "load" };
    }
    #endregion

    #region stretch trace command

    /// <summary>
    /// Calls Stretch on the active trace. It takes no arguments and carries small and large icons
    /// for the toolbar.
    /// </summary>
    [TypeGuid("{14B3A241-26E3-449f-95B7-C23A64508063}")]
    [AssociatedOnlineHelpTopic("elrevia.chm::/_cds_cmd_trace_stretch.htm")]
    [AssociatedOnlineHelpTopic("core.traceeditor.trace.chm::/stretch.htm")]
    public sealed class StretchTrace : TraceBaseCommand, IStandardCommand
    {
        /// <summary>
        /// Both icons are resolved from embedded resources by LoadIcon.
        /// </summary>
        public StretchTrace()
            : base(Strings.StretchTraceName, Strings.StretchTraceDescription, 0,
                   LoadIcon("StretchSmall.ico"), LoadIcon("StretchLarge.ico"))
        {
        }

        /// <summary>
        /// Visible through the normal trace check, or when an owner of an embeddable trace editor
        /// is in front and accepts the StretchTrace button.
        /// </summary>
        public bool IsVisible(bool bContextMenu)
        {
            // for embeddable trace editor, always show the toolbar buttons: Stretch & compress
            return (CH.TraceInFrontOrActiveForContextMenu(bContextMenu) ||
                    CH.IsVisibleForEmbeddableTraceEditorOwnerInFront(bContextMenu, ETraceEditorCommand.StretchTrace));
        }

        public bool Enabled
        {
            get
            {
                var trace = ActiveTrace;
                // Requires recorded data and the editor's own CanStretch check, so the button is
                // greyed out on an empty trace.
                return trace != null && trace.HasData() && trace.CanStretch();
            }
        }

        protected override void DoExecuteBatch(string[] arguments)
        {
            var trace = ActiveTrace;
            // If no trace is active at execution time, the null-conditional call does nothing.
            trace?.Stretch();
        }
    }
    #endregion

    #region compress trace command

    /// <summary>
    /// Counterpart of StretchTrace that calls Compress. It uses the same visibility rule and
    /// requires data and CanCompress.
    /// </summary>
    [TypeGuid("{83CF72A4-F49B-471d-B729-E5848575A8B3}")]
    [AssociatedOnlineHelpTopic("elrevia.chm::/_cds_cmd_trace_compress.htm")]
    [AssociatedOnlineHelpTopic("core.traceeditor.trace.chm::/compress.htm")]
    public sealed class CompressTrace : TraceBaseCommand, IStandardCommand
    {
        public CompressTrace()
            : base(Strings.CompressTraceName, Strings.CompressTraceDescription, 0,
                   LoadIcon("CompressSmall.ico"), LoadIcon("CompressLarge.ico"))
        {
        }

        public bool IsVisible(bool bContextMenu)
        {
            // for embeddable trace editor, always show the toolbar buttons: Stretch & compress
            return (CH.TraceInFrontOrActiveForContextMenu(bContextMenu) ||
                    CH.IsVisibleForEmbeddableTraceEditorOwnerInFront(bContextMenu, ETraceEditorCommand.CompressTrace));
        }

        public bool Enabled
        {
            get
            {
                var trace = ActiveTrace;
                return (trace != null && trace.HasData() && trace.CanCompress());
            }
        }

        protected override void DoExecuteBatch(string[] arguments)
        {
            var trace = ActiveTrace;
            trace?.Compress();
        }
    }

    #endregion

    #region upload trace command

    /// <summary>
    /// Uploads the trace. For a device trace it connects and then opens the online list instead of
    /// uploading directly.
    /// </summary>
    [TypeGuid("{9E374088-6236-44fc-B420-2597CC030BB8}")]
    [AssociatedOnlineHelpTopic("elrevia.chm::/_cds_cmd_trace_upload.htm")]
    [AssociatedOnlineHelpTopic("core.traceeditor.trace.chm::/upload_trace.htm")]
    public sealed class UploadTrace : TraceBaseCommand, IStandardCommand
    {
        public UploadTrace()
            : base(Strings.UploadTraceConfigurationName, Strings.UploadTraceConfigurationDescription, 0, null, null)
        {

        }

        /// <summary>
        /// Visible only when the trace has a Manager, and unlike saving, visibility does not depend
        /// on Enabled.
        /// </summary>
        public bool IsVisible(bool bContextMenu)
        {
            var trace = ActiveTrace;
            return (trace != null && trace.Manager != null && CH.TraceInFrontOrActiveForContextMenu(bContextMenu));
        }

        public bool Enabled
        {
            get
            {
                var trace = ActiveTrace;
                if (trace == null)
                {
                    return false;
                }
                // A device trace is enabled even while offline, because execution connects first.
                // Any other trace must already be online.
                return (trace.Manager != null && (trace.IsDeviceTrace() || ((ITraceEditorController)trace).IsOnline()));
            }
        }

        protected override void DoExecuteBatch(string[] arguments)
        {
            try
            {
                ITraceEditor trace = ActiveTrace;
                if (trace != null && trace.IsDeviceTrace())
                {
                    // Connects before checking IsOnline. If the trace is still not online
                    // afterwards, the command ends without a dialog or an error.
                    trace.SharedConnectDeviceTrace();
                    if (((ITraceEditorController)trace).IsOnline())
                    {
                        using (var dlg = new OnlineListDialog(trace))
                        {
                            // The dialog's size and position are restored before it is shown and
                            // stored after it closes. OnlineList uses the same STATE_GUID, so both
                            // commands reopen the dialog where it was left.
                            DialogHelper.RestoreStateWithPosition(dlg, OnlineListDialog.STATE_GUID);
                            dlg.ShowDialog(((IView)trace).Control);
                            DialogHelper.StoreState(dlg, OnlineListDialog.STATE_GUID);
                        }
                    }
                }
                else
                {
                    // Non-device traces upload directly. This branch is also reached with a null
                    // trace, which the null-conditional call ignores.
                    trace?.UploadTrace();
                }
            }
            catch (Exception ex)
            {
                // Exceptions from connecting, from the dialog or from the upload all surface as
                // one error message carrying the exception text.
                APEnvironment.MessageService.Error(ex.Message, "TRACE_UPLOAD_FAILED");
            }
        }
    }
    #endregion

    #region Show Online List

    /// <summary>
    /// Opens the online list dialog for the active trace. The command is enabled only when the
    /// trace has a Manager and is online.
    /// </summary>
    [TypeGuid("{29A319FE-0FD4-4858-89F8-DF002919EE6F}")]
    [AssociatedOnlineHelpTopic("elrevia.chm::/_cds_cmd_trace_online_list.htm")]
    [AssociatedOnlineHelpTopic("core.traceeditor.trace.chm::/online_list.htm")]
    public sealed class OnlineList : TraceBaseCommand, IStandardCommand
    {
        public OnlineList()
            : base(Strings.OnlineListName, Strings.OnlineListDescription, 0, null, null)
        {

        }

        public bool IsVisible(bool bContextMenu)
        {
            var trace = ActiveTrace;
            return (trace != null && trace.Manager != null && CH.TraceInFrontOrActiveForContextMenu(bContextMenu));
        }

        public bool Enabled
        {
            get
            {
                var trace = ActiveTrace;
                if (trace == null)
                {
                    return false;
                }
                return (trace.Manager != null && ((ITraceEditorController)trace).IsOnline());
            }
        }

        protected override void DoExecuteBatch(string[] arguments)
        {
            try
            {
                var trace = ActiveTrace;
                // Unlike UploadTrace there is no connect step here, since Enabled already requires
                // the trace to be online.
                if (trace != null)
                {
                    using (var dlg = new OnlineListDialog(trace))
                    {
                        DialogHelper.RestoreStateWithPosition(dlg, OnlineListDialog.STATE_GUID);
                        dlg.ShowDialog(((IView)trace).Control);
                        DialogHelper.StoreState(dlg, OnlineListDialog.STATE_GUID);
                    }
                }
            }
            catch (Exception ex)
            {
                APEnvironment.MessageService.Error(ex.Message, "TRACE_ONLINE_LIST_FAILED");
            }
        }
    }
    #endregion

    #region command Variable einfügen

    /// <summary>
    /// Adds a variable to the active trace. The command is disabled for device traces.
    /// </summary>
    [TypeGuid("{863FF542-AE52-4596-AFF3-3783F9D69685}")]
    [AssociatedOnlineHelpTopic("elrevia.chm::/_cds_cmd_trace_add_variable.htm")]
    [AssociatedOnlineHelpTopic("core.ITraceEditor.Trace.chm::/add_variable.htm")]
    public sealed class AddTraceVariable : TraceBaseCommand, IStandardCommand
    {
        public AddTraceVariable()
            : base(Strings.Cmd_AddVariable_Name, Strings.Cmd_AddVariable_Description, 0, null, null)
        {
        }

        public bool IsVisible(bool bContextMenu)
        {
            return ActiveTrace != null && CH.TraceInFrontOrActiveForContextMenu(bContextMenu);
        }

        public bool Enabled
        {
            get
            {
                var trace = ActiveTrace;
                return (trace != null && !trace.IsDeviceTrace());
            }
        }

        protected override void DoExecuteBatch(string[] arguments)
        {
            ITraceEditor trace = ActiveTrace;
            // The target is the diagram currently selected in the editor.
            trace.AddVariable(trace.SelectedDiagram);
        }
    }
    #endregion

    #region command Symbolische Konfigurationsdatei exportieren

    /// <summary>
    /// Exports the active trace's configuration as a symbolic trace configuration file. A
    /// confirmation dialog comes first, then a save dialog.
    /// </summary>
    [TypeGuid("{D704ADF2-6117-406E-8841-7C553CB078D9}")]
    [AssociatedOnlineHelpTopic("elrevia.chm::/_cds_cmd_trace_export_symbolic_trace_config.htm")]
    [AssociatedOnlineHelpTopic("core.TraceEditor.Trace.chm::/export_symbolic_trace_config.htm")]
    public sealed class ExportSymbolicTraceCfg : TraceBaseCommand, IStandardCommand
    {
        public ExportSymbolicTraceCfg()
            : base(Strings.Cmd_ExportSymbolicTraceCfg_Name, Strings.Cmd_ExportSymbolicTraceCfg_Desc, 1/*one argument is optional*/, null, null)
        {
        }

        public bool IsVisible(bool bContextMenu)
        {
            return Enabled && CH.TraceInFrontOrActiveForContextMenu(bContextMenu);
        }

        public bool Enabled
        {
            get
            {
                var trace = ActiveTrace;
                // Requires at least one signal in the record, so a trace without signals offers no
                // export.
                return (trace != null && !trace.IsDeviceTrace() && trace.Record.Signals.Count > 0);
            }
        }

        protected override string[] DoCreateBatchArguments()
        {
            // A missing trace yields one empty argument. This keeps the count at one for
            // ExecuteBatch while making execution a no-op.
            ITraceEditor trace = ActiveTrace;
            if (trace == null)
            {
                return new[] { "" };
            }

            // The ExportSymbolicTraceConfig dialog must be confirmed first. Any result other than
            // OK cancels before the file dialog appears.
            using (var questionDlg = new ExportSymbolicTraceConfig())
            {
                if (questionDlg.ShowDialog((IWin32Window)((IView)trace).Control) != DialogResult.OK)
                {
                    return new[] { "" };
                }
            }

            var stFile = "";
            using (var dlg = new SaveFileDialog())
            {
                dlg.Filter = Strings.FileFilterTraceConfig;
                dlg.Title = Strings.FileExportSymbolicTraceConfigTitle;
                dlg.DefaultExt = "traceconfig";
                dlg.CheckFileExists = false;
                // Uses its own remembered path, separate from the trace file path shared by save
                // and load. Only a .traceconfig extension preselects the file itself.
                var stLastPath = UserOptions.LastTraceConfigFilePath;
                if (CH.IsSyntacticallyValidPath(stLastPath))
                {
                    var stExt = Path.GetExtension(stLastPath);
                    if (stExt == ".traceconfig")
                    {
                        dlg.FileName = stLastPath;
                    }
                    else
                    {
                        dlg.InitialDirectory = Path.GetDirectoryName(stLastPath);
                    }
                }
                else
                {
                    dlg.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                }
                if (dlg.ShowDialog(((IView)trace).Control) == DialogResult.OK)
                {
                    stFile = dlg.FileName;
                    UserOptions.LastTraceConfigFilePath = stFile;
                }
            }
            return new[] { stFile };
        }

        protected override void DoExecuteBatch(string[] arguments)
        {
            string stFile = arguments[0];
            var trace = ActiveTrace;
            // The empty string left by either cancelled dialog skips the export.
            if (trace != null && stFile != "")
            {
                try
                {
                    var view = (IView)trace;
                    // Shows a wait cursor during the export. The finally restores the default
                    // cursor even if the export throws, and the exception then propagates to the
                    // caller.
                    view.Control.Cursor = Cursors.WaitCursor;

                    trace.ExportSymbolicTraceConfig(stFile);
                }
                finally
                {
                    var view = (IView)trace;
                    view.Control.Cursor = Cursors.Default;
                }
            }
        }

        /// <summary>
        /// The keyword pair under which scripts reach the export.
        /// </summary>
        public override string[] BatchCommand => new[] { "trace", "ExportSymbolicConfig" };
    }

    #endregion

    #region command Configuration

    /// <summary>
    /// Opens the configuration of the active trace, passing EditAction.None and null. The command
    /// is enabled whenever a trace is active.
    /// </summary>
    [TypeGuid("{AAD586D7-8313-431D-A91C-052E5310B96F}")]
    [AssociatedOnlineHelpTopic("elrevia.chm::/_cds_cmd_trace_configuration.htm")]
    public sealed class TraceConfiguration : TraceBaseCommand, IStandardCommand
    {
        public TraceConfiguration()
            : base(Strings.Cmd_Configuration_Name, Strings.Cmd_Configuration_Description, 0, null, null)
        {
        }

        public bool IsVisible(bool bContextMenu)
        {
            var traceInFront = ActiveTrace;
            return (traceInFront != null && CH.TraceInFrontOrActiveForContextMenu(bContextMenu));
        }

        public bool Enabled
        {
            get
            {
                var traceInFront = ActiveTrace;
                return traceInFront != null;
            }
        }

        protected override void DoExecuteBatch(string[] arguments)
        {
            ActiveTrace.OpenConfiguration(EditAction.None, null);
        }
    }

    #endregion

    #region command Statistics

    /// <summary>
    /// Shows statistics for the active trace and is enabled only when the trace has data. It is
    /// also visible when an embeddable trace editor owner in front accepts the TraceStatistics
    /// button.
    /// </summary>
    [TypeGuid("{4B20A9FA-177B-4BC6-BA10-59EF28B9A7CA}")]
    [AssociatedOnlineHelpTopic("elrevia.chm::/_cds_cmd_trace_statistics.htm")]
    public sealed class TraceStatistics : TraceBaseCommand, IStandardCommand
    {
        public TraceStatistics()
            : base(Strings.Cmd_Statistics_Name, Strings.Cmd_Statistics_Description, 0, null, null)
        {
        }

        public bool IsVisible(bool bContextMenu)
        {
            return (CH.TraceInFrontOrActiveForContextMenu(bContextMenu) ||
                    CH.IsVisibleForEmbeddableTraceEditorOwnerInFront(bContextMenu, ETraceEditorCommand.TraceStatistics));
        }

        public bool Enabled
        {
            get
            {
                var traceInFront = ActiveTrace;
                return traceInFront != null && traceInFront.HasData();
            }
        }

        protected override void DoExecuteBatch(string[] arguments)
        {
            ActiveTrace.Statistics();
        }
    }

    #endregion

    #region Command category

    /// <summary>
    /// Groups all trace commands. TraceBaseCommand.Category returns this TypeGuid, which is read
    /// from the class's TypeGuid attribute.
    /// </summary>
    [TypeGuid("{935C8124-71B3-4956-AC90-0A9B2624DCB6}")]
    public class TraceCommandCategory : ICommandCategory
    {
        /// <summary>Returns the descriptive text of the command.</summary> 
        public string Description => Strings.Trace;

        /// <summary>Returns the display text of the command.</summary> 
        public string Text => Strings.TraceMenu;

        /// <summary>
        /// Returns the TypeGuid of the category.
        /// </summary>
        /// <value>Guid of this CommandCategory</value>
        public static Guid TypeGuid => TypeGuidAttribute.FromType(typeof(TraceCommandCategory)).Guid;
    }
    #endregion
}
