/*
 * Static helpers for the trace UI: a purely syntactic file path check, and queries that find out
 * whether a trace editor or an embeddable trace editor owner is showing in the engine frame. The
 * bContextMenu flag picks the frame's ActiveView when true and its EditorViewInFront when false,
 * and each query passes it down unchanged. GetEmbeddableTraceEditorOwnerInFront tries the view
 * itself first. If that fails, it searches the visible control tree of a task configuration
 * editor. IsVisibleForEmbeddableTraceEditorOwnerInFront builds on this and asks the owner found
 * whether a command is visible.
 */
using System;
using System.Diagnostics;
using System.IO;


using System.Windows.Forms;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.TargetSettings;
using PELTELOR.ElreVia.Core.Views;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.OnlineUI;
using PELTELOR.ElreVia.TaskConfig;
using PELTELOR.ElreVia.TraceEditor;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.Trace
{
    public static class CH
    {
        /// <summary>
        /// Returns false for null, empty or whitespace-only input, and for any string holding a
        /// character from Path.GetInvalidPathChars. Otherwise it runs the Path parsers and treats
        /// any exception as invalid. The file system is never touched, so true says nothing about
        /// whether the path exists.
        /// </summary>
        public static bool IsSyntacticallyValidPath(string stFilePath)
        {
            if (stFilePath == null ||
                stFilePath.Trim() == "" ||
                stFilePath.IndexOfAny(Path.GetInvalidPathChars()) != -1)
            {
                return false;
            }
            try
            {
                // The results are discarded; these calls run only for the exceptions they may
                // throw.
                Path.GetExtension(stFilePath);
                Path.GetFileName(stFilePath);
                Path.GetDirectoryName(stFilePath);
                return true;
            }
            catch
            {
                return false;
            }
        }


        #region TraceEditorInFront

        /// <summary>
        /// Returns whether a trace editor is the active view (bContextMenu == true) or the editor view in front (bContextMenu == false).
        /// </summary>
        public static bool TraceInFrontOrActiveForContextMenu(bool bContextMenu)
        {
            // Both branches return false, not throw, when the engine has no frame.
            if (bContextMenu)
            {
                return APEnvironment.Engine.Frame != null &&
                       APEnvironment.Engine.Frame.ActiveView is ITraceEditor;
            }

            return APEnvironment.Engine.Frame != null &&
                   APEnvironment.Engine.Frame.EditorViewInFront is ITraceEditor;
        }


        /// <summary>
        /// Depth-first search that returns the control itself if it implements the owner interface
        /// and is Visible. An invisible owner is skipped, but its children are still searched.
        /// Returns null when nothing in the subtree qualifies.
        /// </summary>
        private static IEmbeddableTraceEditorOwner FindEmbeddableTraceEditorOwner(Control control)
        {
            IEmbeddableTraceEditorOwner ret = control as IEmbeddableTraceEditorOwner;
            if (ret != null && control.Visible)
            {
                return ret;
            }
            // The selected tab page is searched before the general child loop, so an owner on the
            // page being shown is preferred over one on an earlier page in Controls.
            if (control is TabControl tabControl)
            {
                if (tabControl.SelectedTab != null &&
                    (ret = FindEmbeddableTraceEditorOwner(tabControl.SelectedTab)) != null)
                {
                    return ret;
                }
            }
            foreach (Control control1 in control.Controls)
            {
                if ((ret = FindEmbeddableTraceEditorOwner(control1)) != null)
                {
                    return ret;
                }
            }
            return null;
        }


        private static IEmbeddableTraceEditorOwner GetCoreLoadWindowInFront(bool bContextMenu)
        {
            // Only views that are both ITaskConfigEditor and Control are searched; any other view,
            // or a missing frame, gives null.
            IView activeView = bContextMenu
                ? APEnvironment.Engine.Frame?.ActiveView
                : APEnvironment.Engine.Frame?.EditorViewInFront;
            if (activeView is ITaskConfigEditor && activeView is Control)
            {
                return FindEmbeddableTraceEditorOwner((Control) activeView);
            }
            return null;
        }


        /// <summary>
        /// Gets the embeddable trace editor owner of the active view (bContextMenu == true) or of the editor view in front
        /// (bContextMenu == false). Task configuration editors are searched for an embedded owner as well.
        /// </summary>
        internal static IEmbeddableTraceEditorOwner GetEmbeddableTraceEditorOwnerInFront(bool bContextMenu)
        {
            // The "as" cast yields null both when there is no frame and when the view is not an
            // owner itself, and either case leads to the task configuration fallback.
            IEmbeddableTraceEditorOwner embeddableTraceEditorOwner =
                (bContextMenu ? APEnvironment.Engine.Frame?.ActiveView : APEnvironment.Engine.Frame?.EditorViewInFront) as
                    IEmbeddableTraceEditorOwner;

            if (embeddableTraceEditorOwner == null)
            {
                embeddableTraceEditorOwner = GetCoreLoadWindowInFront(bContextMenu);
            }

            return embeddableTraceEditorOwner;
        }


        /// <summary>
        /// Returns whether the command is visible for the embeddable trace editor owner in front,
        /// either for the context menu (bContextMenu == true) or for the command handling (bContextMenu == false).
        /// </summary>
        internal static bool IsVisibleForEmbeddableTraceEditorOwnerInFront(bool bContextMenu,
            ETraceEditorCommand eWhichCommand)
        {
            bool bRet = false;
            IEmbeddableTraceEditorOwner embeddableTraceEditorOwner =
                GetEmbeddableTraceEditorOwnerInFront(bContextMenu);
            // The owner must also report its embedded editor in front; otherwise the result stays
            // false and the command is never asked about.
            if (embeddableTraceEditorOwner != null && embeddableTraceEditorOwner.IsEmbeddableTraceEditorInFront)
            {
                bRet = embeddableTraceEditorOwner.IsCommandVisible(eWhichCommand);
            }

            return bRet;
        }

        #endregion
    }
}
