namespace PELTELOR.ElreVia.Trace.OnlineListDlg
{
using PELTELOR.ElreVia.Trace.Obsolete.TableModel;

    /// <summary>
    /// This interface determines for what is needed in the online view dialog.
    /// </summary>
    public interface IOnlineListViewListener
    {
        /// <summary>
        /// The window is created, everything shall be initialized.
        /// </summary>
        void Initialize();

        /// <summary>
        /// A node in the tree table is selected.
        /// </summary>
        /// <param name="selectedNode">the selected node in the tree table</param>
        void NodeSelected(ITraceNode selectedNode);
        
        /// <summary>
        /// The function will be called when the delete button is pressed by user.
        /// </summary>
        void DeleteTrace();

        /// <summary>
        /// The function will be called when the upload button is pressed by user.
        /// </summary>
        void UploadTrace(bool bCloseDialog);
    }
}
