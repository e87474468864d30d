/*
 * Connects a trace configuration to an online device's trace manager. It checks the trace record,
 * its variables, trigger and condition, resolves them into address information, and then creates,
 * starts, stops, reads or deletes the packet on the device. The record and packet name come from
 * delegates on every access, so each call sees the current configuration. DownloadTrace runs
 * FillPacketInfo. That step sends each expression through FillMgrInfo, which fills either
 * parameter info or variable info; variable info then takes one of three forms: monitoring-2 byte
 * code, a legacy absolute address, or a monitoring service. Failures are posted as messages
 * against the trace object and stop the download.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Messages;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.Core.TargetSettings;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.TraceObject;
using PELTELOR.ElreVia.Trace.Configuration.Common;
using PELTELOR.ElreVia.Utilities;
using ELREVIA.Cmp.Trace.Monitoring;

namespace PELTELOR.ElreVia.Trace
{
    /// <summary>
    /// Wraps one device trace manager per instance. It is created on first use and reused, together
    /// with logged-in and connected flags that record session state on this side only.
    /// </summary>
    public class TraceManager
    {
        /// <summary>
        /// Messages are posted against this trace object, and the application name and task lookups
        /// read from it. Its Object is cast to ITraceObject5 when the device trace manager is
        /// created.
        /// </summary>
        private readonly IMetaObject _moTrace;
        /// <summary>
        /// Cached device trace manager. It stays null until TraceMgr is read while an online device
        /// exists.
        /// </summary>
        private IDeviceTraceManager6 _dtm;
        /// <summary>
        /// Same object as _onlineDevice, seen through IOnlineDevice15. It is null when that
        /// interface is not implemented or when no device was resolved; the legacy
        /// monitoring-service and monitoring-2 paths call it.
        /// </summary>
        private readonly IOnlineDevice15 _onlineDevice15;
        private readonly IOnlineDevice6 _onlineDevice;
        /// <summary>
        /// The constructor overwrites this value. Only the internal parameterless constructor
        /// leaves both GUIDs empty.
        /// </summary>
        private readonly Guid _guidApplication = Guid.Empty;
        private readonly Guid _guidDevice = Guid.Empty;
        /// <summary>
        /// Both delegates are invoked on every access to Record and PacketName, so the values are
        /// never cached here.
        /// </summary>
        private readonly Fun0<TraceRec> _getRecord;
        private readonly Fun0<String> _getPacketName;
        /// <summary>
        /// Set by DownloadTrace and UpdateHandles and cleared by Logout. It is only read back
        /// through IsLoggedIn.
        /// </summary>
        private bool _bLoggedIn;
        /// <summary>
        /// Lets SharedDisconnect act only after a SharedConnect reached a real device.
        /// </summary>
        private bool _bIsConnected;

        #region construction
        /// <summary>
        /// Every argument is required, and empty GUIDs count as missing. An unknown device GUID
        /// does not throw. Instead the instance becomes ReadOnly with no online device, so
        /// IsPacketOnline returns false, SharedConnect returns early and TraceMgr yields null.
        /// </summary>
        public TraceManager(IMetaObject moTrace, Fun0<TraceRec> getRecord, Fun0<string> getPacketName, Guid gdDevice, Guid gdApplication)
        {
            if (moTrace == null || gdDevice == Guid.Empty || getRecord == null || getPacketName == null || gdApplication == Guid.Empty)
                throw new ArgumentException("TraceManager");

            _moTrace = moTrace;
            try
            {
                // This is a direct cast, so a device that does not implement IOnlineDevice6 raises
                // InvalidCastException; only InvalidObjectGuidException is handled below.
                _onlineDevice = (IOnlineDevice6)APEnvironment.OnlineMgr.GetOnlineDevice(gdDevice);
                _onlineDevice15 = _onlineDevice as IOnlineDevice15;
            }
            catch (InvalidObjectGuidException)
            {
                ReadOnly = true;
            }

            _guidApplication = gdApplication;
            _guidDevice = gdDevice;
            _getRecord = getRecord;
            _getPacketName = getPacketName;
            _bLoggedIn = false;
        }

        /// <summary>
        /// Leaves every field at its default. Only members that touch neither the delegates nor the
        /// device, such as IsLoggedIn, can be used on such an instance.
        /// </summary>
        internal TraceManager()
        {
        }

        #endregion construction

        #region Implementation

        /// <summary>
        /// True only when the constructor could not resolve the device GUID.
        /// </summary>
        internal bool ReadOnly
        {
            get;
            private set;
        }

        internal TraceRec Record
        {
            get { return _getRecord.Invoke(); }
        }

        public String PacketName
        {
            get { return _getPacketName.Invoke(); }
        }

        /// <summary>
        /// Creates the device trace manager on first read and keeps it. While there is no online
        /// device it returns null and tries again on the next read.
        /// </summary>
        private IDeviceTraceManager6 TraceMgr
        {
            get
            {
                if (_dtm == null && _onlineDevice != null)
                {
                    _dtm = APEnvironment.DeviceTraceManagerFactory.CreateDeviceTraceManager(_onlineDevice, _moTrace.Object as ITraceObject5);
                }
                return _dtm;
            }
        }

        /// <summary>
        /// Fetched from the factory on every access rather than cached.
        /// </summary>
        private ITriggerLevelService TriggerLevelService
        {
            get { return APEnvironment.DeviceTraceManagerFactory.GetTriggerLevelService(); }
        }

        public bool IsPacketOnline()
        {
            return IsPacketOnline(PacketName);
        }
        /// <summary>
        /// Without a device, or while it is disconnected, the answer is false and the device is not
        /// queried. Otherwise the name is matched exactly, with ordinal case-sensitive equality,
        /// against the device's packet list.
        /// </summary>
        private bool IsPacketOnline(string stRecordName)
        {
            if (_onlineDevice == null)
            {
                return false;
            }
            if (!_onlineDevice.IsConnected)
            {
                return false;
            }
            List<string> readRecords = TraceMgr.ReadPacketList();
            for (int i = 0; i < readRecords.Count; i++)
            {
                if (readRecords[i] == stRecordName)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// An empty prefix returns the device list unchanged. Otherwise non-matching names are
        /// removed in place, walking backwards so RemoveAt never shifts an unvisited index.
        /// Example: ["TrA","X","TrB"] with prefix "Tr" gives ["TrA","TrB"]. StartsWith(string)
        /// compares using the current culture.
        /// </summary>
        public List<string> ReadRecordList(string stNamePrefix)
        {
            List<string> recordList = TraceMgr.ReadPacketList();

            if (stNamePrefix != string.Empty)
            {
                for (int i = recordList.Count - 1; i >= 0; i--)
                {
                    if (!recordList[i].StartsWith(stNamePrefix))
                    {
                        recordList.RemoveAt(i);
                    }
                }
            }
            return recordList;
        }

        public ITraceRecord UploadRecord()
        {
            return UploadRecord(PacketName);
        }
        /// <summary>
        /// The packet configuration read from the device is cast to ITraceRecord, and its two flags
        /// are decoded into booleans. Example: flags with MicroSeconds set and Autostart clear give
        /// bMicroSeconds true and bAutostart false.
        /// </summary>
        public ITraceRecord UploadRecord(string stRecordName)
        {
            ITraceRecord traceRecord = (ITraceRecord)TraceMgr.ReadPacketConfig(stRecordName);
            traceRecord.bMicroSeconds = (traceRecord.pfPacketFlags & PacketFlags.MicroSeconds) != 0;
            traceRecord.bAutostart = (traceRecord.pfPacketFlags & PacketFlags.Autostart) != 0;
            return traceRecord;
        }

        /// <summary>
        /// Fails early when the application has no compile context or when validation and filling
        /// of the record fail; in the second case messages have already been posted. A packet
        /// already on the device under the same name is deleted first, so CreatePacket sends the
        /// freshly filled record in its place.
        /// </summary>
        public bool DownloadTrace()
        {
            if (Helper.GetCompileContext(_guidApplication) == null)
                return false;
            if (!FillPacketInfo())
                return false;
            if (IsPacketOnline())
                DeletePacket(PacketName);

            TraceMgr.CreatePacket(Record.Record);
            _bLoggedIn = true;
            return true;
        }

        public void DeletePacket(string stPacketName)
        {
            TraceMgr.DeletePacket(stPacketName);
        }

        /// <summary>
        /// The device is only called when a packet handle exists (not -1) and the local state is
        /// not yet Running. The local state is then set without re-reading the device, and the
        /// result reflects that local state.
        /// </summary>
        public bool StartPacket()
        {
            if (Record.PacketHandle != -1 && Record.Status.psPacketState != PacketState.Running)
            {
                TraceMgr.StartPacket(Record.PacketHandle);
                Record.Status.psPacketState = PacketState.Running;
            }
            return Record.Status.psPacketState == PacketState.Running;
        }

        /// <summary>
        /// Mirrors StartPacket: a call is made only with a valid handle and a state other than
        /// Stopped, and the result is the local state.
        /// </summary>
        public bool StopPacket()
        {
            if (Record.PacketHandle != -1 && Record.Status.psPacketState != PacketState.Stopped)
            {
                TraceMgr.StopPacket(Record.PacketHandle);
                Record.Status.psPacketState = PacketState.Stopped;
            }
            return Record.Status.psPacketState == PacketState.Stopped;
        }

        public bool IsRunning()
        {
            return Record.PacketHandle != -1 && Record.Status.psPacketState == PacketState.Running;
        }

        /// <summary>
        /// Acts only with a valid handle and a local trigger state of Triggered. The local trigger
        /// state is not changed here.
        /// </summary>
        public void ResetTrigger()
        {
            if (Record.PacketHandle != -1 && Record.Status.tsTriggerState == TriggerState.Triggered)
            {
                TraceMgr.ResetTrigger(Record.PacketHandle);
            }
        }

        /// <summary>
        /// Asks the device only for samples newer than what every signal already holds. The
        /// smallest of each signal's newest stamp plus one is used, and an empty buffer contributes
        /// 0, so everything is read again. Example: newest stamps 100 and 250 give 101 and 251, so
        /// the request starts at 101. With no signals the value stays UInt64.MaxValue.
        /// </summary>
        public ReadResult ReadPacket(out string stErrorMsg)
        {
            ReadResult rrRet;
            try
            {
                TraceRec rec = Record;
                if (rec.PacketHandle == -1)
                {
                    stErrorMsg = Strings.OnErrInvalidPacketHandle;
                    return ReadResult.Error;
                }
                ulong ulMinStamp = UInt64.MaxValue;
                foreach (TraceSignal ts in rec.Signals)
                {
                    ulong ulStamp = ts.Buffer.Empty ? 0 : ts.Buffer.NewestTimeStamp + 1;
                    ulMinStamp = Math.Min(ulMinStamp, ulStamp);
                }
                // A false result from the device marks the packet Stopped locally and is reported
                // as TraceStopped rather than as an error.
                if (TraceMgr.ReadPacket3(Record.Record, ulMinStamp) == false)
                {
                    Record.Record.tmsStatus.psPacketState = PacketState.Stopped;
                    stErrorMsg = "";
                    return ReadResult.TraceStopped;
                }
                stErrorMsg = "";
                rrRet = ReadResult.OK;
            }
            catch (Exception e)
            {
                stErrorMsg = e.Message;
                rrRet = ReadResult.Error;
            }
            return rrRet;
        }

        /// <summary>
        /// Async counterpart of ReadPacket that also handles a pending overflow. It counts the
        /// overflow, leaves out stamps of 0x7FFFFFFF or more when taking the minimum, maps the
        /// result through ReconstructTimestampOfRuntime and clears the flag. Example: stamps 0x10
        /// and 0x80000000 give 0x10 before reconstruction.
        /// </summary>
        public async Task<ReadResultAndMessage> ReadPacketAsync()
        {
            try
            {
                TraceRec rec = Record;
                if (rec.PacketHandle == -1)
                {
                    return new ReadResultAndMessage(ReadResult.Error, Strings.OnErrInvalidPacketHandle);
                }
                ulong ulMinStamp = UInt64.MaxValue;
                if (rec.Overflow == true)
                {
                    rec.CountOverflows++;
                    foreach (TraceSignal ts in rec.Signals)
                    {
                        ulong ulStamp = ts.Buffer.Empty ? 0 : ts.Buffer.NewestTimeStamp + 1;
                        if (ulStamp < 0x7FFFFFFF)
                        {
                            ulMinStamp = Math.Min(ulMinStamp, ulStamp);
                        }
                    }
                    ulMinStamp = rec.ReconstructTimestampOfRuntime(ulMinStamp);
                    rec.Overflow = false;
                }
                else
                {
                    foreach (TraceSignal ts in rec.Signals)
                    {
                        ulong ulStamp = ts.Buffer.Empty ? 0 : ts.Buffer.NewestTimeStamp + 1;
                        ulMinStamp = Math.Min(ulMinStamp, ulStamp);
                    }
                }
                // Because of ConfigureAwait(false), the code after the await, including the
                // Stopped write below, may run on a thread-pool thread instead of the caller's
                // context.
                if (await TraceMgr.ReadPacketAsync(Record.Record, ulMinStamp).ConfigureAwait(false) == true)
                {
                    return new ReadResultAndMessage(ReadResult.OK, "");
                }
                else
                {
                    Record.Record.tmsStatus.psPacketState = PacketState.Stopped;
                    return new ReadResultAndMessage(ReadResult.TraceStopped, "");
                }
            }
            catch (Exception e)
            {
                return new ReadResultAndMessage(ReadResult.Error, e.Message);
            }
        }

        /// <summary>
        /// Fills packet-level info first and then each enabled signal. idx counts disabled signals
        /// too, so message positions match the signal list index. At least one enabled signal is
        /// required, which means an empty signal list also fails. The diagram check only adds
        /// warnings.
        /// </summary>
        private bool FillPacketInfo()
        {
            if (!AddPacketInfo())
                return false;
            int idx = 0;
            foreach (TraceSignal ts in Record.Signals)
            {
                if (Utils.IsEnabled(ts.Variable) && !AddVariableInfo(ts.Variable, idx))
                    return false;
                idx++;
            }

            bool found = false;
            // The loop ends at the first enabled signal found.
            for (int i = 0; !found && i < Record.Signals.Count; i++)
                found = Utils.IsEnabled(Record.Signals[i].Variable);

            if (!found)
            {
                Helper.AddMessage(_moTrace, Strings.NoDownloadPossibleNoEnabledVariables, 0, 0, "", Severity.Error);
                return false;
            }
            CheckEachVariableDisplayed();
            return true;
        }

        /// <summary>
        /// Checks every signal, disabled ones included, and posts a warning for each one that no
        /// diagram contains. It never fails the download.
        /// </summary>
        private void CheckEachVariableDisplayed()
        {
            for (int i = 0; i < Record.Signals.Count; i++)
            {
                TraceSignal ts = Record.Signals[i];
                bool bRefdByDiag = Record.Diagrams.Any(diag => diag.Signals.Contains(ts));
                if (!bRefdByDiag)
                {
                    string sMessage = String.Format(Strings.Wrn_VariableNotPartOfAnyDiagram, PH.DisplayName(ts.VariableName));
                    Helper.AddMessage(_moTrace, sMessage, Helper.Pos(InputPosition.Variable, i), (short)ts.VariableName.Length, "", Severity.Warning);
                }
            }
        }

        /// <summary>
        /// Resets the status fields to neutral values and sets the packet and application names. It
        /// then validates the task: first its name format, then that it exists. After that come the
        /// packet flags, the trigger and the optional condition, and the first failure returns
        /// false after posting an error.
        /// </summary>
        private bool AddPacketInfo()
        {
            TraceRec rec = Record;
            ITraceMgrPacket rs = rec.Record;
            rs.stPacketName = PacketName;
            rs.tmsStatus.alTriggerTimeStampHistory = null;
            rs.tmsStatus.ulTraceStartTimeStamp = 0;
            rs.tmsStatus.psPacketState = PacketState.Unknown;
            rs.tmsStatus.tsTriggerState = TriggerState.Disabled;
            rs.tmsStatus.dtTriggerStartDate = System.DateTime.MinValue;
            rs.tmsStatus.ulTriggerTimeStamp = 0;
            rs.stApplicationName = Helper.GetApplicationName(_moTrace);
            string taskNameValidationResult = Utils.ValidateTaskName(rs.stTaskName);
            if (!string.IsNullOrEmpty(taskNameValidationResult))
            {
                Helper.AddMessage(_moTrace, taskNameValidationResult, Helper.Pos(InputPosition.Task), 0, "", Severity.Error);
                return false;
            }
            if (!ConfH.IsTaskDefined(_moTrace, rs.stTaskName))
            {
                // An empty task name gets the "not defined" message; any other unknown name gets
                // the "not found" message with the name filled in.
                if (rs.stTaskName == "")
                    Helper.AddMessage(_moTrace, Strings.TaskNotDefined, Helper.Pos(InputPosition.Task), 0, "", Severity.Error);
                else
                    Helper.AddMessage(_moTrace, String.Format(Strings.TaskNotFound_1, rs.stTaskName), Helper.Pos(InputPosition.Task), 0, "", Severity.Error);
                return false;
            }
            // When no interval can be determined for the task, the resolution warning is skipped.
            ulong? taskIntervalInMicros = ConfH.TaskIntervalMicros(_moTrace, rs.stTaskName);
            if (taskIntervalInMicros != null) {
                string strResWarning = ConfH.GetResolutionWarning(taskIntervalInMicros.Value, rec.MicroSeconds);
                if (strResWarning != "")
                {
                    Helper.AddMessage(_moTrace, strResWarning, Helper.Pos(InputPosition.Task), 0, "", Severity.Warning);
                }
            }

            // The packet flags are set before AddTriggerInfo sets the trigger flags from the same
            // record.
            rs.pfPacketFlags = Helper.GetPacketFlags(rec);
            if (!AddTriggerInfo())
                return false;

            // A condition is only processed when it is not blank. It must resolve, have a boolean
            // type class and contain no pointer dereference, checked in that order.
            if (rs.stCondition.Trim() != "")
            {
                TraceVarResult res = FillMgrInfo(rs.stCondition, rs.tmiCondition);
                if (res.Result != ETraceVarResult.OK)
                {
                    string stErrMsg = String.Format("{0} ({1})", Strings.Err_Condition, res.ErrorText);
                    Helper.AddMessage(_moTrace, stErrMsg, Helper.Pos(InputPosition.Condition), (short)rs.stCondition.Length, rs.stCondition, Severity.Error);
                    return false;
                }
                if (!Helper.IsBool(rs.tmiCondition.tcTypeClass))
                {
                    Helper.AddMessage(_moTrace, Strings.UnknownCondition, Helper.Pos(InputPosition.Condition), (short)rs.stCondition.Length, rs.stCondition, Severity.Error);
                    return false;
                }
                if (Helper.ContainsPointerDeref(rs.stCondition))
                {
                    Helper.AddMessage(_moTrace, Strings.RecordConditionContainsPointerDeRef,
                        Helper.Pos(InputPosition.Condition), (short)rs.stCondition.Length, " : " + rs.stCondition, Severity.Error);
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Fills the variable's own tmiVariableInfo in place. On failure the error is posted at the
        /// signal index idx, with the variable name's length.
        /// </summary>
        private bool AddVariableInfo(ITraceVariable tvParam, int idx)
        {
            ITraceMgrVariable tv = tvParam;
            TraceVarResult res = FillMgrInfo(tv.stVariableName, tv.tmiVariableInfo);
            if (res.Result != ETraceVarResult.OK)
            {
                string sErrMsg = String.Format("{0} ({1})", Strings.Err_TraceVar, res.ErrorText);
                Helper.AddMessage(_moTrace, sErrMsg, Helper.Pos(InputPosition.Variable, idx), (short)tv.stVariableName.Length, PH.DisplayName(tv.stVariableName), Severity.Error);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Sets the trigger flags first; when they are disabled, nothing else is checked. Otherwise
        /// the trigger variable must resolve. A boolean trigger must have an empty level; a
        /// non-boolean trigger needs a level that the trigger level service accepts. Example:
        /// boolean with "5" is an error, analog with "" is an error, and analog with "5" goes to
        /// validation.
        /// </summary>
        private bool AddTriggerInfo()
        {
            TraceRec rec = Record;
            ITraceMgrPacket3 ts = rec.Record;
            ts.tfTriggerFlags = Helper.GetTriggerFlags(rec);
            if ((ts.tfTriggerFlags & TriggerFlags.Enabled) == 0)
            {
                return true;
            }

            TraceVarResult res = FillMgrInfo(ts.stTriggerVariable, ts.tmiTrigger);
            if (res.Result != ETraceVarResult.OK)
            {
                string sErrMsg = String.Format("{0} ({1})", Strings.Err_TriggerVar, res.ErrorText);
                Helper.AddMessage(_moTrace, sErrMsg, Helper.Pos(InputPosition.Trigger), (short)ts.stTriggerVariable.Length, ts.stTriggerVariable, Severity.Error);
                return false;
            }

            string stLevel = rec.TriggerLevel.Trim();
            if (stLevel != "" && Helper.IsBool(ts.tmiTrigger.tcTypeClass))
            {
                Helper.AddMessage(_moTrace, Strings.NoTriggerLevelAllowedForBooleanTrigger, Helper.Pos(InputPosition.TriggerLevel), 0, "", Severity.Error);
                return false;
            }

            if (stLevel == "" && Helper.IsBool(ts.tmiTrigger.tcTypeClass) == false)
            {
                Helper.AddMessage(_moTrace, Strings.ExpectedTriggerLevelForAnalogTrigger, Helper.Pos(InputPosition.TriggerLevel), 0, "", Severity.Error);
                return false;
            }
            if (stLevel != "" && IsTriggerLevelValid(rec.TriggerLevel, ts.tmiTrigger.tcTypeClass) == false)
            {
                Helper.AddMessage(_moTrace, Strings.InvalidTriggerLevel, Helper.Pos(InputPosition.TriggerLevel), 0, rec.TriggerLevel, Severity.Error);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Resets the info to sentinel values (VOID, MaxValue, -1, no flags) so no values from an
        /// earlier fill remain. A string that ParamLoc.Parse recognises is treated as a device
        /// parameter; anything else is resolved as an expression.
        /// </summary>
        private TraceVarResult FillMgrInfo(string stVariable, ITraceMgrInfo tmi)
        {
            tmi.tcTypeClass = TypeClass.VOID;
            tmi.uiAddress = UInt32.MaxValue;
            tmi.uiOffset = UInt32.MaxValue;
            tmi.usArea = UInt16.MaxValue;
            tmi.uiSize = UInt32.MaxValue;
            tmi.afAddressFlags = AddressFlags.None;
            tmi.nBitOffset = -1;
            ParamLoc pr = ParamLoc.Parse(stVariable);
            if (pr != null)
                return FillParamInfo(tmi, pr);
            return FillVariableInfo(tmi, stVariable);
        }

        /// <summary>
        /// Resolves the expression and rejects it when it is not an IExpression3 or has no type, or
        /// when no scope can be created. The property-specific path below only applies when the
        /// device lacks MonitorService2.
        /// </summary>
        internal TraceVarResult FillVariableInfo(ITraceMgrInfo tmi, string stExpression)
        {
            IAddressInfo ai;
            IExpression ex;
            TraceVarResult res = Helper.GetAddressInfo(_guidApplication, stExpression, out ai, out ex);
            if (res.Result != ETraceVarResult.OK)
            {
                return res;
            }

            IExpression3 expr = ex as IExpression3;
            if (expr == null)
                return TraceVarResult.Error(ETraceVarResult.InvalidExpression, "");

            //check if literal such as 2#0 is being monitored
            if (expr.Type == null)
                return TraceVarResult.Error(ETraceVarResult.InvalidExpression, "");

            IScope scope = Helper.CreateScope(_guidApplication);
            if (scope == null)
                return TraceVarResult.Error(ETraceVarResult.InvalidExpression, "");
            //check if entity is a property and is marked as such
            IVariable var = GetVariable(scope, expr);
            if (var != null && DoesTraceMgrSupportMonitoring2() == false
                && var.HasAttribute(CompileAttributes.ATTRIBUTE_PROPERTY))
            {
                string strVal = var.GetAttributeValue(CompileAttributes.ATTRIBUTE_MONITORING);
                // A property needs its monitoring attribute to be either the call value or the
                // variable value. The variable value, or the call value without property address
                // info, falls through to the normal address processing.
                if (strVal != CompileAttributes.ATTRIBUTEVALUE_CALL
                    && strVal != CompileAttributes.ATTRIBUTEVALUE_VARIABLE)
                {
                    return TraceVarResult.Error(ETraceVarResult.MonitoringAttributeMissing, "");

                }
                else if (strVal == CompileAttributes.ATTRIBUTEVALUE_CALL
                    && ai is IPropertyAddressInfo)
                {
                    IPropertyAddressInfo pai = (IPropertyAddressInfo)ai;
                    // For call-based tracing, the instance area and offset, the getter offset and
                    // the property area are stored. The property area goes into uiAddress.
                    tmi.afAddressFlags = AddressFlags.TraceFunction;
                    tmi.nBitOffset = -1;
                    // unwrap type until a non derived type is found
                    if (expr.Type.Class == TypeClass.DERIVED)
                    {
                        tmi.tcTypeClass = expr.Type.BaseType.Class;
                    }
                    else
                    {
                        tmi.tcTypeClass = expr.Type.Class;
                    }
                    tmi.uiSize = (uint)pai.Size;
                    tmi.usArea = (ushort)pai.AreaInstance;
                    tmi.uiInstance = (uint)pai.OffsetInstance;
                    tmi.uiOffset = (uint)pai.OffsetGet;
                    tmi.uiAddress = (uint)pai.AreaProperty;
                    return TraceVarResult.OK();
                }
            }
            return ProcessAddrInfo(scope, ai, expr.Type, tmi);
        }

        private byte[] CreateMonitoringService(IAddressInfo ai, out string stErrorMsg)
        {
            return _onlineDevice15.CreateReadMonitoringService2(ai, 0, out stErrorMsg);
        }

        /// <summary>
        /// Monitoring-2 support is read from the online device's target property.
        /// </summary>
        private bool DoesTraceMgrSupportMonitoring2()
        {
            return _onlineDevice.HasProperty(TargetProperties.MonitorService2);
        }

        /// <summary>
        /// Clears uiAddress and, when the info supports it, stores the original type class before
        /// unwrapping a derived type; UpdateHandles later restores that value. It uses monitoring-2
        /// byte code when the device supports it and the info is ITraceMgrInfo3, and the legacy
        /// path otherwise.
        /// </summary>
        private TraceVarResult ProcessAddrInfo(IScope scope, IAddressInfo ai, ICompiledType type,
            ITraceMgrInfo tmi)
        {
            tmi.uiAddress = 0;
            var tmi5 = tmi as ITraceMgrInfo5;
            if (tmi5 != null)
            {
                tmi5.TypeClassOrg = type.Class;
            }
            // unwrap type until a non derived type is found
            tmi.tcTypeClass = type.Class == TypeClass.DERIVED ? type.BaseType.Class : type.Class;

            if (DoesTraceMgrSupportMonitoring2())
            {
                if (tmi is ITraceMgrInfo3)
                {
                    return ProcessAddrInfoCmpMonitor2(ai, (ITraceMgrInfo3)tmi);
                }
            }
            return ProcessAddrInfoLegacy(scope, ai, type, tmi);
        }

        /// <summary>
        /// An empty byte code list is treated as failure, and the text returned by the device layer
        /// is passed on. The size reported with the byte code becomes uiSize.
        /// </summary>
        private TraceVarResult ProcessAddrInfoCmpMonitor2(IAddressInfo ai, ITraceMgrInfo3 tmi)
        {
            tmi.afAddressFlags = AddressFlags.Address |
                                 AddressFlags.CmpMonitoring2Read;

            uint monitoring2ByteCodeSize;
            string strErr;
            // create monitoring service that reads only plain values (at least what we understand)
            IList<byte> list = _onlineDevice15.CreateMonitoring2ReadByteCode2(ai, out monitoring2ByteCodeSize, out strErr);
            if (list.Count == 0)
            {
                return TraceVarResult.Error(ETraceVarResult.InvalidExpression, strErr);
            }
            tmi.uiSize = monitoring2ByteCodeSize;
            tmi.nBitOffset = -1;
            tmi.Monitoring2ByteCode = list;
            return TraceVarResult.OK();
        }

        private TraceVarResult ProcessAddrInfoLegacy(IScope scope, IAddressInfo ai, ICompiledType type,
            ITraceMgrInfo tmi)
        {
            tmi.afAddressFlags = AddressFlags.Address |
                                 AddressFlags.CmpMonitoringRead;
            int nBitOffsetOrg = -1;
            IAbsoluteAddressInfo aa = null;

            IAbsoluteAddressInfo aai = ai as IAbsoluteAddressInfo;
            if (aai != null)
            {
                aa = aai;
            }
            else
            {
                IDeRefAccessInfo drai = ai as IDeRefAccessInfo;
                if (drai != null)
                {
                    IAbsoluteAddressInfo aaiDeref = drai.Base as IAbsoluteAddressInfo;
                    if (aaiDeref != null && HasOffset(drai) == false)
                    {
                        aa = aaiDeref;
                        tmi.afAddressFlags |= AddressFlags.Deref;
                    }
                }
                else
                {
                    IBitAddressInfo bia = ai as IBitAddressInfo;
                    if (bia != null)
                    {
                        IAbsoluteAddressInfo aai2 = bia.Base as IAbsoluteAddressInfo;
                        if (aai2 != null)
                        {
                            aa = aai2;
                            nBitOffsetOrg = bia.BitOffset;
                        }
                    }
                }
            }
            if (aa == null)
            {
                if (!(tmi is ITraceMgrInfo2) || !IsCmpTraceMgrMonitoringSupported(_guidDevice))
                {
                    return TraceVarResult.Error(ETraceVarResult.MonitoringNotSupportedByDevice, "");
                }
                if (ai is IBitAddressInfo)
                {
                    return TraceVarResult.Error(ETraceVarResult.ComplexBitAccessNotSupported, "");
                }
                string strErrorMsg;
                byte[] bytArray = CreateMonitoringService(ai, out strErrorMsg);
                if (bytArray.Length != 0)
                {
                    ITraceMgrInfo2 tmi2 =
                        (ITraceMgrInfo2) tmi;
                    tmi.afAddressFlags = AddressFlags.Address | AddressFlags.MonitoringService;
                    tmi2.MonitoringService = bytArray;
                    // For a monitoring service, the size comes from the compiled type instead of
                    // from address info.
                    tmi.uiSize = (uint) type.Size(scope);
                    tmi.nBitOffset = -1;
                }
                else
                {
                    return TraceVarResult.Error(ETraceVarResult.InvalidExpression, strErrorMsg);
                }
            }
            else
            {
                Debug.Assert(aa != null);

                tmi.usArea = (ushort) aa.Area;
                tmi.uiOffset = (uint) aa.Offset;
                tmi.uiSize = (uint) aa.Size;

                // Any BitOffset other than 0xff in the absolute info is used as the bit position,
                // and the size is then taken from the base type. Otherwise a bit offset from an
                // outer bit access is used, if there was one.
                if (aa.BitOffset != 0xff)
                {
                    tmi.nBitOffset = aa.BitOffset;
                    // potentially the size has been modified
                    tmi.uiSize = (uint) type.BaseType.Size(scope);
                }
                else if (nBitOffsetOrg != -1)
                {
                    tmi.nBitOffset = nBitOffsetOrg;
                }
            }
            // The final check is that the size is between 1 and 8 bytes and any bit offset lies
            // inside it. Example: size 1 with bit 7 passes, while size 1 with bit 8, size 0 or
            // size 9 gives InvalidExpression.
            if (tmi.uiSize > 0 && tmi.uiSize <= 8)
            {
                if (tmi.nBitOffset < 0 ||
                    (uint) tmi.nBitOffset < tmi.uiSize*8)
                    return TraceVarResult.OK();
            }
            return TraceVarResult.Error(ETraceVarResult.InvalidExpression, "");
        }

        private static bool IsCmpTraceMgrMonitoringSupported(Guid gdDevice)
        {
            return GetRuntimeIdentification(gdDevice) >= new Version(3, 4, 4, 0);
        }

        private static Version GetRuntimeIdentification(Guid gdDevice)
        {
            IProject proj = APEnvironment.Engine.Projects.PrimaryProject;
            Debug.Assert(proj != null);
            IDeviceObject dvc =
                (IDeviceObject)
                    APEnvironment.ObjectMgr.GetObjectToRead(proj.Handle, gdDevice)
                        .Object;
            ITargetSettings ts = APEnvironment.TargetSettingsMgr.Settings.GetTargetSettingsById(dvc.DeviceIdentification);
            if (ts != null)
            {
                string ver = LocalTargetSettings.RuntimeVersion.GetStringValue(ts);

                try
                {
                    return new Version(ver);
                }
                catch
                {
                }
            }
            return new Version(0, 0, 0, 0);
        }

        public bool DoesDeviceSupportExtendedRecordConditions()
        {
            return GetRuntimeIdentification(_guidDevice) >= new Version(3, 5, 3, 0);
        }

        /// <summary>
        /// Only an IDeRefAccessInfo2 can report an offset; any other dereference info counts as
        /// having none.
        /// </summary>
        private static bool HasOffset(IDeRefAccessInfo drai)
        {
            IDeRefAccessInfo2 drai2 = drai as IDeRefAccessInfo2;
            return drai2 != null && drai2.Offset != 0;
        }

        /// <summary>
        /// For a component access whose right side is a literal, the variable is taken from the
        /// left side.
        /// </summary>
        private static IVariable GetVariable(IScope scope, IExpression3 expr)
        {
            var ca = expr as ICompoAccessExpression;
            if (ca != null
                && ca.Right is ILiteralExpression)
            {
                //if the right side is a string, it cannot refer another variable
                return ((IExpression3) ca.Left).GetVariable(scope);
            }
            IVariable var = expr.GetVariable(scope);
            return var;
        }

        internal static bool IsSystemRecordParam(IParameter pm)
        {
            var pmSys = pm as IParameter12;
            return pmSys != null && pmSys.TraceSystemRecord;
        }

        /// <summary>
        /// Size is the bit size rounded up to whole bytes, for example 12 bits gives 2 bytes, and
        /// more than 8 bytes is rejected. The bit offset is split into a byte offset and a
        /// remainder, for example 19 gives byte offset 2 and bit 3, while 16 gives byte offset 2
        /// and -1. An enumeration uses its base type, and the type must be a trace type.
        /// </summary>
        private static TraceVarResult FillParamInfo(ITraceMgrInfo tmi, ParamLoc pr)
        {
            ParamInst pi = PH.FindParameter(pr);
            if (pi == null)
                return TraceVarResult.Error(ETraceVarResult.ParameterNotFound, "");
            tmi.afAddressFlags = (IsSystemRecordParam(pi.Parameter)) ? AddressFlags.TraceSystemRecord : AddressFlags.TraceParam;

            uint uiSizeInBits = (uint)pi.Element.GetBitSize();
            tmi.uiSize = uiSizeInBits / 8;
            if (uiSizeInBits % 8 != 0)
                tmi.uiSize += 1;
            if (tmi.uiSize > 8)
                return TraceVarResult.Error(ETraceVarResult.InvalidParameter, "");

            uint uiOffsetOfBitOffset = (uint)pi.Element.GetBitOffset();
            tmi.uiOffset = uiOffsetOfBitOffset / 8;
            if (uiOffsetOfBitOffset % 8 != 0)
                tmi.nBitOffset = (int)(uiOffsetOfBitOffset % 8);
            else
                tmi.nBitOffset = -1;

            tmi.uiParameterId = (uint)pi.Parameter.Id;
            tmi.uiModuleType = pi.ModuleType;
            tmi.uiInstance = pi.Instance;

            string stType = pi.Element.GetTypeString();
            if (pi.Element.IsEnumeration)
                stType = pi.Element.BaseType;
            ICompiledType ct = Helper.ParseType(stType);
            if (!Helper.IsTraceType(ct.Class))
                return TraceVarResult.Error(ETraceVarResult.InvalidParameterType, "");
            tmi.tcTypeClass = ct.Class;
            return TraceVarResult.OK();
        }

        public bool IsTriggerLevelValid(string stLevel, TypeClass tcTrigger)
        {
            return TriggerLevelService.IsTriggerLevelValid(stLevel, tcTrigger, _guidApplication);
        }

        /// <summary>
        /// Used when the packet already exists on the device. It copies the packet handle and name,
        /// then pairs the enabled local variables by position with the uploaded ones. A count or
        /// name mismatch returns false, but the packet fields copied before that check stay
        /// updated. Each variable takes the uploaded handle and info but keeps its local bit offset
        /// and original type class.
        /// </summary>
        public bool UpdateHandles(ITraceRecord tr)
        {
            if (tr == null)
                throw new ArgumentNullException("tr");

            if (!IsPacketOnline())
                return false;

            ITraceRecord r = UploadRecord();
            if (r == null)
                return false;

            tr.nPacketHandle = r.nPacketHandle;
            tr.stPacketName = r.stPacketName;

            List<ITraceVariable> lstEnabled = new List<ITraceVariable>();
            foreach (ITraceVariable tv in tr.VariableList)
            {
                if (Utils.IsEnabled(tv))
                    lstEnabled.Add(tv);
            }
            int cntTv = lstEnabled.Count;
            int cntTvR = r.VariableList.Count;

            if (cntTv != cntTvR)
                return false;

            for (int i = 0; i != cntTv; i++)
            {
                ITraceVariable tvtr = lstEnabled[i];
                ITraceVariable tvr = r.VariableList[i];

                if (tvtr.stVariableName != tvr.stVariableName)
                    return false;
                tvtr.nHandle = tvr.nHandle;

                int nBitOffset = tvtr.tmiVariableInfo.nBitOffset;
                TypeClass tcOrg = TypeClass.VOID;
                var tmiVarInfo5 = tvtr.tmiVariableInfo as ITraceMgrInfo5;
                if (tmiVarInfo5 != null)
                {
                    tcOrg = tmiVarInfo5.TypeClassOrg;
                }
                tvtr.tmiVariableInfo = tvr.tmiVariableInfo;
                tvtr.tmiVariableInfo.nBitOffset = nBitOffset;
                tmiVarInfo5 = tvtr.tmiVariableInfo as ITraceMgrInfo5;
                if (tmiVarInfo5 != null)
                {
                    tmiVarInfo5.TypeClassOrg = tcOrg;
                }
            }
            _bLoggedIn = true;
            return true;
        }

        public bool IsLoggedIn()
        {
            return _bLoggedIn;
        }

        /// <summary>
        /// Only clears the local flag; it neither deletes the packet nor disconnects.
        /// </summary>
        public void Logout()
        {
            _bLoggedIn = false;
        }

        #region IDeviceConnection Members

        /// <summary>
        /// Does nothing without a device. Otherwise it forwards the owner and remembers that a
        /// connection was made.
        /// </summary>
        public void SharedConnect(object owner)
        {
            if (_onlineDevice == null)
                return;
            _onlineDevice.SharedConnect(owner);
            _bIsConnected = true;
        }

        /// <summary>
        /// Forwards the disconnect only after a SharedConnect on this instance. A single flag is
        /// kept, so repeated connects are not counted.
        /// </summary>
        public void SharedDisconnect(object owner)
        {
            if (_onlineDevice == null)
                return;
            if (!_bIsConnected)
                return;
            _onlineDevice.SharedDisconnect(owner);
            _bIsConnected = false;
        }
    }

    #endregion Implementation

    #endregion
}
