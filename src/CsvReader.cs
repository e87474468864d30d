/*
 * Parses the semicolon-separated text of a saved trace into a TraceRec, one line at a time, and
 * stops at the first bad line with an InvalidDataException that names that line. Read drives the
 * loop. NextLine yields trimmed key and value pairs. Lines with an empty key carry samples, keys
 * that start with a digit go to ReadSignalField for the signal opened last, and all other keys go
 * to ReadRecordField. The Parse helpers and Error share the line counter _iLine. Samples are
 * collected per signal and are only moved into the buffers once the TraceRec has been built from
 * the completed record.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.TraceObject;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.Trace
{
    /// <summary>
    /// Reads a trace from the "key; value" lines that CsvWriter writes: the packet settings, the
    /// trigger, the condition and for each signal its variable, its appearance and the samples
    /// that follow its ".Data" key as "; timestamp; value" lines.
    /// </summary>
    class CsvReader
    {
        /// <summary>
        /// The text is split into lines after each "\r\n" has been turned into "\n", so Windows and
        /// Unix line ends give the same lines.
        /// </summary>
        private readonly string[] _lines;
        private readonly ITraceSettings2 _settings;
        /// <summary>
        /// Index of the next line to read. After NextLine has returned a line, this equals that
        /// line's 1-based number, which Error reports.
        /// </summary>
        private int _iLine;

        internal CsvReader(string stText, ITraceSettings2 settings)
        {
            _lines = stText.Replace("\r\n", "\n").Split('\n');
            // Read builds its TraceRec with this clone, not with the object the caller passed in.
            _settings = (ITraceSettings2)settings.Clone();
        }

        /// <summary>
        /// Throws InvalidDataException with the line and the reason if the text is no trace.
        /// </summary>
        internal TraceRec Read()
        {
            // The first non-empty line must be the header "[key];[value]". Spaces around either
            // part are allowed because NextLine trims both.
            if (NextLine(out string stKey, out string stValue) == false || stKey != "[key]" || stValue != "[value]")
                throw Error(Strings.CSV_InvalidHeader);

            ITraceRecord6 record = APEnvironment.CreateTraceRecord();
            // Holds one sample list per "Variable" field, in the same order as
            // record.VariableList, so list i is later filled into tr.Signals[i].
            var samples = new List<List<TraceSample>>();
            ITraceVariable variable = null;
            while (NextLine(out stKey, out stValue))
            {
                // A line ";123;4.5" splits at its first ';' into an empty key and the value
                // "123;4.5", which gives timestamp 123 and value 4.5. A sample before any
                // variable, or with other than two parts, is rejected.
                if (stKey == string.Empty)
                {
                    // "; timestamp; value" of the signal read last
                    string[] parts = stValue.Split(';');
                    if (variable == null || parts.Length != 2)
                        throw Error(Strings.CSV_InvalidVariableData);
                    // NumberStyles.None accepts digits only, so "-5", "+5", "1e3" and anything
                    // above ulong.MaxValue fail.
                    if (!ulong.TryParse(parts[0].Trim(), NumberStyles.None, CultureInfo.InvariantCulture, out ulong ulTime))
                        throw Error(Strings.CSV_InvalidTimestamp);
                    samples[samples.Count - 1].Add(new TraceSample(ulTime, ParseDouble("Data", parts[1].Trim())));
                    continue;
                }
                int iDot = stKey.IndexOf('.');
                // A signal key starts with a digit and has a dot after its first character, e.g.
                // "3.GraphType" gives the field "GraphType". The number before the dot is not
                // read: each "Variable" field opens a new signal, and every later field goes to
                // that signal.
                if (iDot > 0 && char.IsDigit(stKey[0]))
                {
                    string stField = stKey.Substring(iDot + 1);
                    if (stField == "Variable")
                    {
                        variable = APEnvironment.CreateTraceVariable();
                        variable.stVariableName = stValue;
                        record.VariableList.Add(variable);
                        samples.Add(new List<TraceSample>());
                    }
                    else if (variable == null)
                    {
                        // A signal field that comes before the first "Variable" field has no
                        // signal to go to.
                        throw Error(string.Format(Strings.CSV_UnexpectedInputExpectedKey_1, "0.Variable"));
                    }
                    else
                    {
                        ReadSignalField(variable, stField, stValue);
                    }
                    continue;
                }
                // Keys that match no case in ReadRecordField are skipped without an error.
                ReadRecordField(record, stKey, stValue);
            }
            // At least one signal is required. Here _iLine equals the line count, so the error
            // points at the end of the text.
            if (record.VariableList.Count == 0)
                throw Error(string.Format(Strings.CSV_UnexpectedEOI_1, "0.Variable"));

            // The record is completed from its packet flags and given a diagram configuration
            // before the TraceRec is built from it.
            Helper.SetPropertiesAccordingPacketFlags(record);
            record.AssureDiagramConfiguration();
            var tr = new TraceRec(record, _settings);
            for (int i = 0; i < samples.Count; i++)
            {
                foreach (TraceSample sample in samples[i])
                    tr.Signals[i].Buffer.AddSample(sample);
            }
            return tr;
        }

        /// <summary>
        /// Both "Trigger.Variable.Name" and "Trigger.Variable.ParameterID" set stTriggerVariable,
        /// so whichever appears later in the text wins.
        /// </summary>
        void ReadRecordField(ITraceRecord6 record, string stKey, string stValue)
        {
            switch (stKey)
            {
                case "Name":
                    record.stPacketName = stValue;
                    break;
                case "ApplicationName":
                    record.stApplicationName = stValue;
                    break;
                case "IecTaskName":
                    record.stTaskName = stValue;
                    break;
                case "Comment":
                    record.stComment = stValue;
                    break;
                case "Trigger.Flags":
                    record.tfTriggerFlags = (TriggerFlags)ParseUInt(stKey, stValue);
                    break;
                case "Trigger.Edge":
                    record.teTriggerEdge = (TriggerEdge)ParseUInt(stKey, stValue);
                    // The number is cast first and then checked, so a value that names no member
                    // of TriggerEdge is rejected.
                    if (!Enum.IsDefined(typeof(TriggerEdge), record.teTriggerEdge))
                        throw Error(Strings.CSV_InvalidTriggerEdge);
                    break;
                case "Trigger.UpdatesAfterTrigger":
                    record.uiPostTriggerSamples = ParseUInt(stKey, stValue);
                    break;
                case "Trigger.Variable.Name":
                    record.stTriggerVariable = stValue;
                    break;
                case "Trigger.Variable.ParameterID":
                    record.stTriggerVariable = ParamLocText(stKey, stValue);
                    break;
                case "Trigger.Level":
                    record.TriggerLevel = stValue;
                    break;
                case "Condition.Name":
                    record.stCondition = stValue;
                    break;
                case "EveryNCycles":
                    record.uiEveryNCycles = ParseUInt(stKey, stValue);
                    // A cycle count of 0 is rejected, as is a buffer size of 0 below.
                    if (record.uiEveryNCycles == 0)
                        throw Error(Strings.CSV_InvalidNCycles);
                    break;
                case "BufferEntries":
                    record.uiBufferEntries = ParseUInt(stKey, stValue);
                    if (record.uiBufferEntries == 0)
                        throw Error(Strings.CSV_InvalidBufferEntries);
                    break;
                case "Flags":
                    record.pfPacketFlags = (PacketFlags)ParseUInt(stKey, stValue);
                    break;
            }
        }

        void ReadSignalField(ITraceVariable variable, string stField, string stValue)
        {
            switch (stField)
            {
                case "Address.ParameterID":
                    // This replaces the name taken from the "Variable" field with the parameter's
                    // location text, provided the field comes after it.
                    variable.stVariableName = ParamLocText(stField, stValue);
                    break;
                case "GraphColor":
                    // Colors are stored as unsigned numbers. The unchecked cast keeps all 32 bits,
                    // so 4294967295 becomes -1 instead of failing.
                    variable.nGraphColor = unchecked((int)ParseUInt(stField, stValue));
                    break;
                case "GraphType":
                    variable.nGraphType = (int)ParseUInt(stField, stValue);
                    break;
                case "MinWarningColor":
                    variable.nMinColor = unchecked((int)ParseUInt(stField, stValue));
                    break;
                case "MaxWarningColor":
                    variable.nMaxColor = unchecked((int)ParseUInt(stField, stValue));
                    break;
                case "CriticalLowerLimit":
                    // The limit is parsed as a double and then narrowed to float, so digits beyond
                    // float precision are lost.
                    variable.fMinWarningArea = (float)ParseDouble(stField, stValue);
                    break;
                case "CriticalUpperLimit":
                    variable.fMaxWarningArea = (float)ParseDouble(stField, stValue);
                    break;
                case "ActivateMinWarning":
                    variable.bActivateMinWarning = ParseBool(stField, stValue);
                    break;
                case "ActivateMaxWarning":
                    variable.bActivateMaxWarning = ParseBool(stField, stValue);
                    break;
            }
        }

        /// <summary>
        /// A parameter is written under its visible name, followed by its id; the id gives back
        /// the location the trace names it by.
        /// </summary>
        string ParamLocText(string stKey, string stValue)
        {
            return new ParamLoc(ParseUInt(stKey, stValue), null).ToString();
        }

        /// <summary>
        /// The next line that is not empty, split at its first ';' into key and value.
        /// </summary>
        bool NextLine(out string stKey, out string stValue)
        {
            // Both out values are null when no line is left and the method returns false.
            stKey = stValue = null;
            while (_iLine < _lines.Length)
            {
                string stLine = _lines[_iLine++];
                if (stLine.Trim().Length == 0)
                    continue;
                // The line is split at the first ';', so the value keeps any further semicolons,
                // which sample lines rely on. A non-empty line without ';' is an error.
                int iSep = stLine.IndexOf(';');
                if (iSep < 0)
                    throw Error(string.Format(Strings.CSV_UnexpectedInputExpectedValue_1, stLine.Trim()));
                stKey = stLine.Substring(0, iSep).Trim();
                stValue = stLine.Substring(iSep + 1).Trim();
                return true;
            }
            return false;
        }

        uint ParseUInt(string stKey, string stValue)
        {
            // Only plain digits pass. "007" gives 7, while "", "-1" and "4294967296" throw.
            if (!uint.TryParse(stValue, NumberStyles.None, CultureInfo.InvariantCulture, out uint ui))
                throw Error(string.Format(Strings.CSV_InvalidUInt_2, stKey, stValue));
            return ui;
        }

        double ParseDouble(string stKey, string stValue)
        {
            // NumberStyles.Float with the invariant culture accepts a sign, '.' as decimal point
            // and an exponent. For example, "-1.5e3" gives -1500, while "1,5" fails.
            if (!double.TryParse(stValue, NumberStyles.Float, CultureInfo.InvariantCulture, out double d))
                throw Error(string.Format(Strings.CSV_InvalidDouble_2, stKey, stValue));
            return d;
        }

        bool ParseBool(string stKey, string stValue)
        {
            // Only the exact texts "0" and "1" are accepted; "true" or "yes" throw.
            if (stValue != "0" && stValue != "1")
                throw Error(string.Format(Strings.CSV_InvalidBool_2, stKey, stValue));
            return stValue == "1";
        }

        /// <summary>
        /// The exception is returned rather than thrown, so call sites read "throw Error(...)" and
        /// the compiler sees that the path ends.
        /// </summary>
        InvalidDataException Error(string stReason)
        {
            return new InvalidDataException(string.Format(Strings.CSV_ErrorMsg_2, _iLine, stReason));
        }
    }
}
