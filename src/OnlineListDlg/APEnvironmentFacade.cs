/*
 * Gives the online trace list dialog a narrow interface to one trace editor and the global
 * environment. Most members forward to the editor. Others read device or application names from
 * the object manager, or log out every open trace editor that shows a given packet.
 */
using System.Collections.Generic;
using System.Linq;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Online;

namespace PELTELOR.ElreVia.Trace.OnlineListDlg
{
    class APEnvironmentFacade : IAPEnvironmentFacade
    {
        readonly ITraceEditor _editor;

        internal APEnvironmentFacade(ITraceEditor editor)
        {
            _editor = editor;
        }

        /// <summary>
        /// Records are uploaded lazily as the sequence is enumerated, and again on each new
        /// enumeration. Device traces pass unfiltered, while application traces are kept only if
        /// the packet name starts with the editor's application prefix.
        /// </summary>
        public IEnumerable<TraceRec> GetOnlineTraces()
        {
            IList<string> records = _editor.GetOnlineTraces();

            foreach (string strRecord in records)
            {
                // The cast to the concrete TraceEditor is needed because UploadRecord is used
                // through that class.
                TraceRec record = ((TraceEditor)_editor).UploadRecord(strRecord);
                if (_editor.IsDeviceTrace() || record.PacketName.StartsWith(_editor.ApplicationPrefix))
                {
                    yield return record;
                }
            }
        }

        public bool IsDeviceTrace()
        {
            return _editor.IsDeviceTrace();
        }

        public bool IsOnline()
        {
            return _editor.IsOnline();
        }

        public string ApplicationPrefix
        {
            get
            {
                return _editor.ApplicationPrefix;
            }
        }

        public void DeletePacket(string stPacketName)
        {
            _editor.Manager.DeletePacket(stPacketName);
        }

        /// <summary>
        /// Goes through every open trace editor, not only the wrapped one, and logs out each one
        /// whose manager's packet name matches exactly, with case-sensitive ordinal comparison.
        /// </summary>
        public void LogoutFromEditorByPacketName(string stPacketName)
        {
            foreach(var editor in APEnvironment.Engine.EditorManager.GetEditors().OfType<ITraceEditor>().Select(editor => editor.Manager))
            {
                if(string.Equals(editor.PacketName, stPacketName))
                {
                    editor.Logout();
                }
            }
        }

        public void UploadToDeviceTrace(TraceRec tr)
        {
            _editor.UploadToDeviceTrace(tr);
        }

        public string DeviceName
        {
            get
            {
                // The device is read through the editor's DeviceGuid.
                IObjectToRead readDevice = APEnvironment.ObjectMgr.GetObjectToRead(_editor.ProjectHandle, _editor.DeviceGuid);
                return readDevice.Object.MetaObject.Name;
            }
        }

        public string ApplicationName
        {
            get
            {
                // The application is taken to be the parent object of the editor's own object.
                IObjectToRead readApplication = APEnvironment.ObjectMgr.GetObjectToRead(_editor.ProjectHandle, _editor.MetaObject.ParentObjectGuid);
                return readApplication.Object.MetaObject.Name;
            }
        }
    }
}
