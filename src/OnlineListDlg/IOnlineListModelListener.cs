namespace PELTELOR.ElreVia.Trace.OnlineListDlg
{
using PELTELOR.ElreVia.Trace.Obsolete.TableModel;

    /// <summary>
    /// This interface defines what the online list model wants from views.
    /// </summary>
    interface IOnlineListModelListener
    {
        /// <summary>
        /// Shows the optional hint for items location.
        /// </summary>
        /// <param name="eKindOfOnlineList">The kind of online list to get the hint from</param>
        /// <param name="stObjectName">The optional object name to show as a hint</param>
        void ShowHint(EKindOfOnlineList eKindOfOnlineList, string stObjectName);

        /// <summary>
        /// Starts the list view with the items filled from the given table model.
        /// </summary>
        /// <param name="tableModel">The table model to fill the table view with the items</param>
        void SetTableModel(RecordSetModel tableModel);

        /// <summary>
        /// Makes the given control visible or invisible.
        /// </summary>
        /// <param name="eEditorPosition">The control to be handled</param>
        /// <param name="bVisible">The flag determines if the given control shall be visible or invisible</param>
        void SetVisible(EEditorPosition eEditorPosition, bool bVisible);

        /// <summary>
        /// Enables or disables the given control.
        /// </summary>
        /// <param name="eEditorPosition">The control to be handled</param>
        /// <param name="bEnable">The flag determines if the given control shall be enabled (<c>true</c>) or disabled (<c>false</c>)</param>
        void SetEnabled(EEditorPosition eEditorPosition, bool bEnable);

        /// <summary>
        /// Closes the dialog, for example after an upload when the view asked for it.
        /// </summary>
        void CloseDialog();
    }
}
