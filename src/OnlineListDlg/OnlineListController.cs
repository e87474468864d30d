/*
 * Drives the online trace list dialog. It fills a record table from the facade, shows a hint
 * naming the device or application, and enables the delete and upload buttons according to the
 * selected node. Initialize must run before any other call, because it creates the model that
 * Refill fills. NodeSelected stores the selection that DeleteTrace and UploadTrace act on later.
 * Deleting also logs out open editors of that packet and refreshes the table.
 */
using PELTELOR.ElreVia.Trace.Obsolete.TableModel;

namespace PELTELOR.ElreVia.Trace.OnlineListDlg
{
    public class OnlineListController : IOnlineListViewListener
    {
        readonly IOnlineListModelListener _onlineListModelListener;
        readonly IAPEnvironmentFacade _apEnvironmentFacade;
        RecordSetModel _model;
        ITraceNode _selectedNode;

        internal OnlineListController(IOnlineListModelListener onlineListModelListener, IAPEnvironmentFacade apEnvironmentFacade)
        {
            _onlineListModelListener = onlineListModelListener;
            _apEnvironmentFacade = apEnvironmentFacade;
        }

        /// <summary>
        /// Assumes Initialize has created the model. The table is re-set on the listener after
        /// every refill.
        /// </summary>
        private void Refill()
        {
            var records = _apEnvironmentFacade.GetOnlineTraces();
            _model.Refill(records);
            _onlineListModelListener.SetTableModel(_model);
        }

        public void Initialize()
        {
            _model = new RecordSetModel(null); // TreeModel would need an Editor with an editor, but we store the records.

            Refill();

            // The upload button is shown only for device traces.
            _onlineListModelListener.SetVisible(EEditorPosition.Upload, _apEnvironmentFacade.IsDeviceTrace());
            EKindOfOnlineList eKindOfOnlineList;
            string stTargetName;
            if (_apEnvironmentFacade.IsDeviceTrace())
            {
                eKindOfOnlineList = EKindOfOnlineList.DeviceTrace;
                stTargetName = _apEnvironmentFacade.DeviceName;
            }
            else
            {
                eKindOfOnlineList = EKindOfOnlineList.ApplicationTraces;
                stTargetName = _apEnvironmentFacade.ApplicationName;
            }
            _onlineListModelListener.ShowHint(eKindOfOnlineList, stTargetName);
        }

        public void NodeSelected(ITraceNode selectedNode)
        {
            _selectedNode = selectedNode;

            bool bEnableDelete = false;
            bool bEnableUpload = false;
            // Device traces: delete is always allowed and upload only when online. Application
            // traces: delete only for packets carrying the application prefix, and upload never.
            if (selectedNode != null && selectedNode.IsRecord())
            {
                if (_apEnvironmentFacade.IsDeviceTrace())
                {
                    bEnableDelete = true;
                    bEnableUpload = _apEnvironmentFacade.IsOnline();
                }
                else
                {
                    bEnableDelete = ((RecordNode)selectedNode).Record.PacketName.StartsWith(_apEnvironmentFacade.ApplicationPrefix);
                    bEnableUpload = false;
                }
            }
            _onlineListModelListener.SetEnabled(EEditorPosition.DeleteFromRuntime, bEnableDelete);
            _onlineListModelListener.SetEnabled(EEditorPosition.Upload, bEnableUpload);
        }

        /// <summary>
        /// Deletes the selected packet, logs out editors showing it, then refreshes the list. Any
        /// exception is shown as an error message and skips the remaining steps, including the
        /// refresh.
        /// </summary>
        public void DeleteTrace()
        {
            if (_selectedNode == null || !_selectedNode.IsRecord())
                return;

            TraceRec rec = ((RecordNode)_selectedNode).Record;

            try
            {
                _apEnvironmentFacade.DeletePacket(rec.PacketName);

                _apEnvironmentFacade.LogoutFromEditorByPacketName(rec.PacketName);

                Refill();
            }
            catch (System.Exception ex)
            {
                APEnvironment.MessageService.Error(ex.Message, string.Empty);
            }
        }

        /// <summary>
        /// Repeats the device, online and selection checks instead of relying on the button states.
        /// The dialog closes only when requested and after the upload call returned without
        /// throwing.
        /// </summary>
        public void UploadTrace(bool bCloseDialog)
        {
            if (!_apEnvironmentFacade.IsDeviceTrace() || !_apEnvironmentFacade.IsOnline())
                return;
            if (_selectedNode == null || !_selectedNode.IsRecord())
                return;

            if (!(_selectedNode is RecordNode RecordNode))
                return;

            _apEnvironmentFacade.UploadToDeviceTrace(RecordNode.Record);

            if (bCloseDialog)
                _onlineListModelListener.CloseDialog();
        }
    }
}
