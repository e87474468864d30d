/*
 * Declares the control positions and list kinds used by the online trace list dialog, plus the
 * environment it works against.
 */
namespace PELTELOR.ElreVia.Trace.OnlineListDlg
{
using PELTELOR.ElreVia.Trace.Obsolete.TableModel;
using System.Collections.Generic;

    public enum EEditorPosition
    {
        Undefined,
        Upload,
        DeleteFromRuntime
    }

    public enum EKindOfOnlineList
    {
        Undefined,
        ApplicationTraces,
        DeviceTrace
    }

    /// <summary>
    /// Lists online traces, reports online and device-trace state, and deletes, logs out from or
    /// uploads packets by name.
    /// </summary>
    public interface IAPEnvironmentFacade
    {
        IEnumerable<TraceRec> GetOnlineTraces();
        bool IsDeviceTrace();
        bool IsOnline();
        string ApplicationPrefix { get; }
        void DeletePacket(string stPacketName);
        void LogoutFromEditorByPacketName(string stPacketName);
        void UploadToDeviceTrace(TraceRec tr);
        string DeviceName { get; }
        string ApplicationName { get; }
    }
}
