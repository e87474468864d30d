/*
 * Writes a trace configuration as "key; value" lines to a stream. The output holds packet header
 * data, trigger, condition and packet settings, then one numbered block per enabled signal,
 * optionally followed by its sample values. The writer passes itself as the type determination
 * error handler, so unknown variables and parameters are turned into warning texts instead of
 * aborting the export. These warnings use the best-fitting type of the signal being written, which
 * is stored in a field before the signal's variable is resolved. SaveConfig clears the collected
 * warnings at its start, and the public save methods report them to the message storage
 * afterwards.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Diagnostics.CodeAnalysis;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Messages;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.LanguageModelUtilities;
using PELTELOR.ElreVia.Trace.Configuration.Common;
using PELTELOR.ElreVia.TraceEditor;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.Trace {

    /// <summary>
    /// Instances are single-use per save call in practice, because the warning lists and the
    /// current-signal state are fields shared by all writing methods.
    /// </summary>
    [SuppressMessage("Major Code Smell", "S1200:Classes should not be coupled to too many other classes (Single Responsibility Principle)", Justification = "Further reduction of class coupling will lead to unreasonably splitting this class.")]
    class CsvWriter : ITypeDeterminationErrorHandler {

        private readonly     IMetaObject   _moTrace;
        private readonly     StreamWriter  _sw;
        private readonly     string        _stApplicationName;
        private readonly     string        _stPacketName;
        private readonly     TraceRec      _tr;
        private readonly     DetermineTypeT _detType;
        /// <summary>
        /// Set to Int before the trigger and condition are written, then replaced for each signal
        /// before its variable is resolved. It is used in warning texts, for substitute parameters
        /// and for the simple type returned by HandleValidTraceVar.
        /// </summary>
        private              TypeClass     _tcBestFittingTypeOfCurrentSignal;
        /// <summary>
        /// Set when the variable being written is found not to be a trace variable. It makes
        /// HandleValidTraceVar return the best-fitting type instead of the expression's type, and
        /// is cleared before the next variable's type is determined.
        /// </summary>
        private              bool          _bNotATraceVariableFound;
        /// <summary>
        /// Warning texts for unknown variables and unknown parameters, filled during SaveConfig and
        /// reported as warnings once writing has finished.
        /// </summary>
        private readonly     List<string>  _lstInvalidVariables;
        private readonly     List<string>  _lstInvalidParameters;

        internal CsvWriter(IMetaObject moTrace, StreamWriter sw, string stApplicationName, string stPacketName, TraceRec tr, DetermineTypeT detType) {
            _moTrace = moTrace;
            _sw      = sw;
            _stApplicationName = stApplicationName;
            _stPacketName = stPacketName;
            _tr = tr;
            _detType = detType;
            _lstInvalidVariables = new List<string>();
            _lstInvalidParameters = new List<string>();
        }

        /// <summary>
        /// Without this, a second save on the same writer would report the warnings of the first
        /// save again.
        /// </summary>
        void ResetTypeDeterminationErrorHandlerResults()
        {
            _bNotATraceVariableFound = false;
            _lstInvalidVariables.Clear();
            _lstInvalidParameters.Clear();
        }

        /// <summary>
        /// Writes the configuration without sample values. The returned text holds the errors from
        /// the trigger, condition and signals, while unknown names only become warnings in the
        /// message storage.
        /// </summary>
        internal string SaveSymbolicConfig() {
            string stError = SaveConfig("0x00000101", false);
            ReportErrors(_lstInvalidVariables);
            ReportErrors(_lstInvalidParameters);
            return stError;
        }

        /// <summary>
        /// Writes the configuration with all sample values and zero address flags. Error text from
        /// SaveConfig is discarded, and a single warning string is returned if any unknown variable
        /// or parameter was met.
        /// </summary>
        internal string SaveDummyConfigWithValues() {
            SaveConfig("0x00000000", true);
            ReportErrors(_lstInvalidVariables);
            ReportErrors(_lstInvalidParameters);
            if(_lstInvalidVariables.Any() || _lstInvalidParameters.Any())
            {
                return Strings.Wrn_Creating_TraceCSV;
            }
            return string.Empty;
        }

        /// <summary>
        /// The cast truncates toward zero, so -3.0 becomes "-3". The invariant culture keeps the
        /// output independent of the machine's locale.
        /// </summary>
        string SignedIntValueToString(double v) {
            Int64 l = (Int64)v;
            return l.ToString(NumberFormatInfo.InvariantInfo);
        }

        string UnsignedIntValueToString(double v) {
            UInt64 ul = (UInt64)v;
            return ul.ToString(NumberFormatInfo.InvariantInfo);
        }

        /// <summary>
        /// The "R" format keeps enough digits for the text to parse back to the same double.
        /// </summary>
        string FloatValueToString(double v) {
            return v.ToString("R", NumberFormatInfo.InvariantInfo);
        }

        /// <summary>
        /// Writes the whole file in a fixed order: header, trigger, condition, packet settings,
        /// then the signals. It returns all error messages joined in the order they occurred.
        /// </summary>
        string SaveConfig(string stAddressFlags, bool bWriteValues) {
            ResetTypeDeterminationErrorHandlerResults();
            StringBuilder sbError = new StringBuilder();

            WriteLine("[key]",   "[value]");
            WriteLine("Version", "0x03050000");

            WriteLine(@"Name", _stPacketName);
            WriteLine(@"ApplicationName", _stApplicationName);
            WriteLine(@"ApplicationDataGuid", System.Guid.Empty.ToString("D", NumberFormatInfo.InvariantInfo));
            WriteLine(@"IecTaskName", _tr.TaskName);
            ITraceMgrPacket3 record = _tr.Record;
            WriteLine(@"Comment", record.stComment);
            // The trigger and condition are written before any signal, so their warnings and
            // substitute types use Int.
            _tcBestFittingTypeOfCurrentSignal = TypeClass.Int;
            WriteTrigger(stAddressFlags, sbError);
            WriteCondition(stAddressFlags, sbError);
            WriteLine("EveryNCycles", UintToDecStr(record.uiEveryNCycles));
            WriteLine("BufferEntries", UintToDecStr(record.uiBufferEntries));

            WriteLine("Flags", UintToDecStr((uint)Helper.GetPacketFlags(_tr)));
            // Only enabled signals advance the index, so numbering stays contiguous. For example,
            // with three signals of which the second is disabled, the written prefixes are 0 and
            // 1.
            uint uidx = 0;
            foreach (TraceSignal ts in _tr.Signals) {
                if (!Utils.IsEnabled(ts.Variable))
                    continue;
                WriteSignal(uidx, ts, stAddressFlags, bWriteValues, sbError);
                ++uidx;
            }
            return sbError.ToString();
        }

        private void ReportErrors(IEnumerable<string> messages)
        {
            // Each text becomes a separate warning on the trace object, with position 0, 0.
            IMessageCategory messageCategory = TraceMessageCategory.Singleton;

            foreach (string message in messages)
            {
                TraceMessage traceMessage = new TraceMessage(_moTrace.ProjectHandle, _moTrace.ObjectGuid, message, 0, 0, Severity.Warning);

                APEnvironment.MessageStorage.AddMessage(messageCategory, traceMessage);
            }
        }

        /// <summary>
        /// Writes one signal block under the numeric prefix. For a parameter reference, the
        /// ".Variable" line comes from WriteVariable using the parameter's visible name. For a
        /// plain variable it is written here.
        /// </summary>
        void WriteSignal(uint uidx, TraceSignal ts, string stAddressFlags, bool bWriteValues, StringBuilder sbError) {
            string stPrefix = UintToDecStr(uidx);
            ParamLoc pr = ParamLoc.Parse(ts.VariableName);
            if (null == pr)
                WriteLine(stPrefix + ".Variable", ts.VariableName);
            // This must run before WriteVariable, because the unknown-name messages and substitute
            // types read this field.
            _tcBestFittingTypeOfCurrentSignal = BestFittingTypeDetermination.DetermineBestFittingType(ts, _detType);
            string stSignalError = WriteVariable(stPrefix, stPrefix + ".Address", ts.VariableName, stAddressFlags, pr, false);
            if (stSignalError != "")
                sbError.AppendFormat(Strings.Err_In_Trace_Var_1, stSignalError);
            WriteLine(stPrefix + ".GraphColor", (uint)ts.nGraphColor);
            WriteLine(stPrefix + ".GraphType", (uint)ts.nGraphType);
            WriteLine(stPrefix + ".MinWarningColor", (uint) ts.nMinColor);
            WriteLine(stPrefix + ".MaxWarningColor", (uint) ts.nMaxColor);
            WriteLine(stPrefix + ".CriticalLowerLimit", FloatToDecStr(ts.fMinWarningArea));
            WriteLine(stPrefix + ".CriticalUpperLimit", FloatToDecStr(ts.fMaxWarningArea));
            WriteLine(stPrefix + ".ActivateMinWarning", BoolTo10(ts.bActivateMinWarning));
            WriteLine(stPrefix + ".ActivateMaxWarning", BoolTo10(ts.bActivateMaxWarning));
            WriteLine(stPrefix + ".YAxis", "0");
            // Data is always empty. In value mode, the sample lines follow directly after it.
            WriteLine(stPrefix + ".Data", "");
            if (bWriteValues)
                WriteSignalValues(ts);
        }

        /// <summary>
        /// Chooses the value format from the type that the determination reports for the variable.
        /// No type or a non-integer class gives round-trip floating text, and integer classes use
        /// signed or unsigned integer text.
        /// </summary>
        private void WriteSignalValues(TraceSignal ts) {
            Pair<IType, string> pointerTypeAndItsInternalString = _detType(ts.VariableName, this);
            Func<double, string> ValueConverter;
            ITypeInfo ti = APEnvironment.LanguageModelMgr.TypeInfo;
            if (null == pointerTypeAndItsInternalString.first || !ti.IsInteger(pointerTypeAndItsInternalString.first.Class)) {
                ValueConverter = FloatValueToString;
            } else if (ti.IsSigned(pointerTypeAndItsInternalString.first.Class)) {
                ValueConverter = SignedIntValueToString;
            } else {
                ValueConverter = UnsignedIntValueToString;
            }

            foreach (TraceSample sample in ts.Buffer.Samples) {
                // The empty key makes each line start with "; ". For example, a sample at time
                // 1000 with value 42 under an unsigned type writes "; 1000; 42".
                WriteLine("; " + sample.TimeStamp.ToString(NumberFormatInfo.InvariantInfo), ValueConverter(sample.Value));
            }
        }

        /// <summary>
        /// The edge, position, post-trigger count, variable and level are written only when the
        /// Active flag is set. The position is always written as 0.
        /// </summary>
        void WriteTrigger(string stAddressFlags, StringBuilder sbError) {
            TriggerFlags TriggerFlags = Helper.GetTriggerFlags(_tr);
            WriteLine("Trigger.Flags", (uint)TriggerFlags);
            if ((TriggerFlags.Active & TriggerFlags) != 0) {
                WriteLine("Trigger.Edge",  (uint) _tr.TriggerEdge);
                WriteLine("Trigger.Position", 0);
                WriteLine("Trigger.UpdatesAfterTrigger", _tr.Record.uiPostTriggerSamples);
                ParamLoc pr = ParamLoc.Parse(_tr.TriggerVariable);
                // For a parameter trigger, the name line is written later by WriteVariable through
                // its bTriggerVar branch.
                if (null == pr) {
                    WriteLine("Trigger.Variable.Name", _tr.TriggerVariable);
                }
                string stTriggerError = WriteVariable("Trigger.Variable", "Trigger.Variable", _tr.TriggerVariable, stAddressFlags, pr, true);
                if (stTriggerError != "")
                    sbError.AppendFormat(Strings.Err_In_Trigger_Var_1, stTriggerError);
                WriteLine("Trigger.Level", _tr.TriggerLevel);
            }
        }

        /// <summary>
        /// The name line is written even for an empty condition. WriteVariable then adds zero
        /// flags, class and size.
        /// </summary>
        void WriteCondition(string stAddressFlags, StringBuilder sbError) {
            WriteLine("Condition.Name", _tr.Condition);
            string stConditionError = WriteVariable("Condition", "Condition", _tr.Condition, stAddressFlags);
            if (stConditionError != "")
                sbError.AppendFormat(Strings.Err_In_Condition_Var_1, stConditionError);
        }

        string WriteVariable(string stVarPrefix, string stAddrPrefix, string stName, string stAddressFlags) {
            return WriteVariable(stVarPrefix, stAddrPrefix, stName, stAddressFlags, null, false);
        }

        /// <summary>
        /// Handles three cases. A blank name writes zero entries. A parameter reference is looked
        /// up and described by module type, instance and parameter id. Any other name is resolved
        /// through the type determination with this writer as handler. The result is "" or the
        /// not-a-trace-variable text for a parameter whose type is not a trace type.
        /// </summary>
        string WriteVariable(string stVarPrefix, string stAddrPrefix, string stName, string stAddressFlags, ParamLoc pr, bool bTriggerVar) {
            if (stName.Trim() == "") {
                WriteLine(stAddrPrefix + ".AddrFlags", "0x00000000");
                WriteLine(stVarPrefix + ".Class", 0);
                WriteLine(stVarPrefix + ".Size", 0);
                return "";
            }
            if (null != pr) {
                ParamInst pi = PH.FindParameter(pr);
                if (null == pi) {
                    string stParameterName = PH.VisibleName(pr, false, false);
                    string stUnknownParamMessage = string.Format(Strings.CsvExportUnknownParMessage, stParameterName, _tcBestFittingTypeOfCurrentSignal.ToString().ToUpperInvariant());
                    _lstInvalidParameters.Add(stUnknownParamMessage);
                    // An unknown parameter is replaced by a dummy of the current best-fitting
                    // class, so the export continues after recording a warning.
                    pi = new DummyParamInst(pr.ToString(), _tcBestFittingTypeOfCurrentSignal);
                }
                PELTELOR.ElreVia.Core.LanguageModel.ICompiledType ct = Helper.ParseType(pi.GetTypeString());
                if (!Helper.IsTraceType(ct.Class))
                    return Strings.NotATraceVariable;
                string stVarName = pi.GetVisibleName();
                if (bTriggerVar)
                    WriteLine(@"Trigger.Variable.Name", stVarName);
                else
                    WriteLine(stVarPrefix + @".Variable", stVarName);
                // Formats to "0x00000002", the flag value written for parameter addresses.
                string stAddrFlags = String.Format("0x{0:X8}", 2);
                WriteLine(stAddrPrefix + ".AddrFlags", stAddrFlags);
                WriteLine(stAddrPrefix + ".ParameterID", pr.ParameterId);
                WriteLine(stAddrPrefix + ".ModuleType", pi.ModuleType);
                WriteLine(stAddrPrefix + ".Instance", pi.Instance);
                WriteLine(stAddrPrefix + ".ByteOffset", stAddressFlags);
                WriteLine(stVarPrefix + ".Class", (uint)ct.Class);
                WriteLine(stVarPrefix + ".Size", Helper.GetTypeSize(ct));
            } else {
                // Cleared before resolving, so HandleValidTraceVar reacts only to a failure of
                // this name.
                _bNotATraceVariableFound = false;
                Pair<IType, string> tlmPointerTypeAndItsInternalString = _detType(stName, this);
                // When no type is determined, no address, class or size lines are written for this
                // name.
                if (null != tlmPointerTypeAndItsInternalString.first) {
                    WriteLine(stAddrPrefix + ".AddrFlags", stAddressFlags);
                    WriteLine(stVarPrefix + ".Class", (uint)tlmPointerTypeAndItsInternalString.first.Class);
                    WriteLine(stVarPrefix + ".Size", Helper.GetTypeSize(tlmPointerTypeAndItsInternalString.first));
                }
            }
            return "";
        }

        string UintToDecStr(uint ui) {
            return ui.ToString(NumberFormatInfo.InvariantInfo);
        }

        string FloatToDecStr(float f) {
            return f.ToString("R", NumberFormatInfo.InvariantInfo);
        }

        string BoolTo10(bool b) {
            return b ? "1" : "0";
        }

        void WriteLine(string stKey, uint uiValue) {
            WriteLine(stKey, UintToDecStr(uiValue));
        }

        void WriteLine(string stKey, string stValue) {
            // Lines always end with CRLF, as in "Version; 0x03050000\r\n".
            _sw.Write("{0}; {1}\r\n", stKey, stValue);
        }

        /// <summary>
        /// The default handler is asked first. Only if it does not handle the case is a warning
        /// recorded with the current best-fitting type and the flag set that makes
        /// HandleValidTraceVar return a substitute type. The method returns true in every case.
        /// </summary>
        public bool HandleNotATraceVariable(IIECExprInfo ei, string stVariableName)
        {
            bool bHandled = DefaultDeterminationErrorHandler.Instance.HandleNotATraceVariable(ei, stVariableName);

            if(!bHandled)
            {
                string stUnknownVarMessage = string.Format(Strings.CsvExportUnknownVarMessage, stVariableName, _tcBestFittingTypeOfCurrentSignal.ToString().ToUpperInvariant());
                _lstInvalidVariables.Add(stUnknownVarMessage);
                _bNotATraceVariableFound = true;
            }

            return true;
        }

        /// <summary>
        /// Always returns true and takes no other action.
        /// </summary>
        public bool HandleMonitoringAttributeMissing(IIECExprInfo ei, bool bTraceManagerUsed)
        {
            return true;
        }

        public IType HandleValidTraceVar(IIECExprInfo ei)
        {
            // When the current variable has failed, a simple type of the current best-fitting class is
            // returned instead of the expression's type.
            if(_bNotATraceVariableFound)
            {
                return APEnvironment.LanguageModelMgr.CreateLanguageModelBuilder().CreateSimpleType(_tcBestFittingTypeOfCurrentSignal);
            }
            // A null expression info yields null.
            return ei?.Type;
        }

        /// <summary>
        /// Has no body, so parameters in a symbolic configuration cause no action here.
        /// </summary>
        public void HandleParamInSymbolicTraceConfiguration()
        {
        }
    }
}
