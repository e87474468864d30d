/*
 * Saves the editor's current trace to a file and loads one back into it. SaveTrace picks the
 * format by extension: ".txt" and ".csv" go through CsvWriter, and every other name is written by
 * WriteTraceXml. That method embeds the archived trace record and stores the status and each
 * signal's timestamps and values as ';'-separated lists. LoadTrace reads ".csv" with CsvReader and
 * every other file with ReadTraceXml. Only after parsing succeeds does it stop monitoring, apply
 * the loaded configuration to m_tr and refill its buffers, status and views. Archive and Unarchive
 * turn the record into the archive's XML and back.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.TraceObject;

namespace PELTELOR.ElreVia.Trace
{
    /// <summary>
    /// Saving and loading of traces: ".trace" files hold the configuration and the samples as XML
    /// (tags of TraceXmlConstants), ".txt" and ".csv" files are written by the CsvWriter.
    /// </summary>
    public partial class TraceEditor
    {
        /// <summary>
        /// Written into the root element's version attribute of every ".trace" file.
        /// </summary>
        const string FILE_VERSION = "3.5.0.0";

        /// <summary>
        /// Saving needs a trace that has at least one signal.
        /// </summary>
        public bool CanSaveTrace => m_tr != null && m_tr.Signals.Count > 0;

        public void SaveTrace(string stFileName)
        {
            // The extension is compared in lower case, so "TRACE.CSV" is written as CSV as well.
            string stExt = Path.GetExtension(stFileName).ToLowerInvariant();
            if (stExt == ".txt" || stExt == ".csv")
            {
                Helper.ClearMessages();
                string stWarning;
                // The false argument makes the writer overwrite an existing file instead of
                // appending to it.
                using (var sw = new StreamWriter(stFileName, false, Encoding.UTF8))
                {
                    var writer = new CsvWriter(m_moTrace, sw, Helper.GetApplicationName(m_moTrace), PacketName, m_tr,
                        new TypeDetermination(m_moTrace).DetermineType);
                    stWarning = writer.SaveDummyConfigWithValues();
                }
                // The warning is shown only after the using block has closed the file. An empty
                // text means there is nothing to report.
                if (stWarning != string.Empty)
                    APEnvironment.MessageService.Information(stWarning, "Strings.Wrn_Creating_TraceCSV");
            }
            else
            {
                using (XmlWriter w = XmlWriter.Create(stFileName, new XmlWriterSettings { Indent = true }))
                {
                    WriteTraceXml(w);
                }
            }
        }

        void WriteTraceXml(XmlWriter w)
        {
            w.WriteStartElement(TraceXmlConstants.TAG_ROOT);
            w.WriteAttributeString(TraceXmlConstants.ATTR_VERSION, FILE_VERSION);
            w.WriteAttributeString(TraceXmlConstants.ATTR_TRACENAME, m_moTrace.Name);

            w.WriteStartElement(TraceXmlConstants.TAG_TRACECONFIGURATION);
            w.WriteStartElement(TraceXmlConstants.TAG_TRACERECORD);
            // WriteRaw inserts the text unchanged, so Archive must return exactly one element and
            // no XML declaration.
            w.WriteRaw(Archive((IArchivable)m_tr.Record));
            w.WriteEndElement();
            w.WriteEndElement();

            w.WriteStartElement(TraceXmlConstants.TAG_TRACEDATA);
            ITraceMgrStatus status = m_tr.Status;
            w.WriteElementString(TraceXmlConstants.TAG_TRIGGERSTATE, ((int)status.tsTriggerState).ToString(CultureInfo.InvariantCulture));
            w.WriteElementString(TraceXmlConstants.TAG_STARTTIME, status.ulTraceStartTimeStamp.ToString(CultureInfo.InvariantCulture));
            // The "o" format keeps the full precision and the kind of the date; ReadTraceXml
            // parses it back with DateTimeStyles.RoundtripKind.
            w.WriteElementString(TraceXmlConstants.TAG_TRIGGERSTARTDATE, status.dtTriggerStartDate.ToString("o", CultureInfo.InvariantCulture));
            w.WriteElementString(TraceXmlConstants.TAG_TRIGGERTIMESTAMP, status.ulTriggerTimeStamp.ToString(CultureInfo.InvariantCulture));
            w.WriteStartElement(TraceXmlConstants.TAG_TRIGGERHISTORY);
            // A null history is written as an empty element, which SplitValues reads back as an
            // empty list.
            w.WriteValues(status.alTriggerTimeStampHistory ?? new List<ulong>(), ";");
            w.WriteEndElement();
            for (int i = 0; i < m_tr.Signals.Count; i++)
            {
                TraceSignal ts = m_tr.Signals[i];
                w.WriteStartElement(TraceXmlConstants.TAG_TRACEVARIABLE);
                w.WriteAttributeString(TraceXmlConstants.ATTR_VARNAME, ts.VariableName);
                // On load, this index attribute, not the element order, decides which signal
                // receives the samples.
                w.WriteAttributeString(TraceXmlConstants.ATTR_VARIABLEINDEX, i.ToString(CultureInfo.InvariantCulture));
                w.WriteStartElement(TraceXmlConstants.TAG_TIMESTAMPS);
                w.WriteValues(ts.Buffer.Samples.Select(s => s.TimeStamp), ";");
                w.WriteEndElement();
                w.WriteStartElement(TraceXmlConstants.TAG_VALUES);
                // The "R" format gives a text that parses back to the same double.
                w.WriteValues(ts.Buffer.Samples.Select(s => s.Value.ToString("R", CultureInfo.InvariantCulture)), ";");
                w.WriteEndElement();
                w.WriteEndElement();
            }
            w.WriteEndElement();
            w.WriteEndElement();
        }

        /// <summary>
        /// The object as the XML of the archive, without XML declaration.
        /// </summary>
        static string Archive(IArchivable obj)
        {
            using (var stream = new MemoryStream())
            {
                IArchiveWriter writer = APEnvironment.CreateXmlArchiveWriter();
                // No byte order mark is written, so the decoded text starts with the XML itself.
                // TrimEnd('\0') strips NUL characters at the end of the stream's text before it is
                // parsed.
                writer.Initialize(stream, new UTF8Encoding(false));
                writer.Save(obj);
                var doc = new XmlDocument();
                doc.LoadXml(Encoding.UTF8.GetString(stream.ToArray()).TrimEnd('\0'));
                // Returning the root's OuterXml drops the declaration that the archive writer put
                // in front.
                return doc.DocumentElement.OuterXml;
            }
        }

        static IArchivable Unarchive(string stXml)
        {
            IArchiveReader reader = APEnvironment.CreateXmlArchiveReader();
            // The reader gets the UTF-8 bytes of the text that Archive produced, taken from the
            // inner XML of the record element.
            reader.Initialize(new MemoryStream(Encoding.UTF8.GetBytes(stXml)));
            return reader.Load();
        }

        /// <summary>
        /// Loads a ".trace" or ".csv" file into the editor; the trace object takes over its
        /// configuration. False, with the reason in stErrMsg, if the file is no trace.
        /// </summary>
        public bool LoadTrace(string stFileName, out string stErrMsg)
        {
            stErrMsg = string.Empty;
            TraceRec trLoaded;
            try
            {
                // Only ".csv" goes to CsvReader. Every other extension, ".txt" included, is parsed
                // as a ".trace" XML file. Both readers build the trace with the editor's current
                // settings.
                trLoaded = Path.GetExtension(stFileName).ToLowerInvariant() == ".csv"
                    ? new CsvReader(File.ReadAllText(stFileName), m_tr.Settings).Read()
                    : ReadTraceXml(stFileName);
            }
            catch (Exception e) when (e is XmlException || e is FormatException || e is OverflowException || e is InvalidDataException || e is InvalidCastException)
            {
                // Only the listed exception types become a false result carrying their message.
                // Other exceptions, such as one for a missing file, reach the caller.
                stErrMsg = e.Message;
                return false;
            }
            // Nothing in the editor's trace has changed up to here, so a file that fails to parse
            // leaves the open trace as it was.
            StopMonitoring();
            // The loaded record takes the current record name, so the trace object keeps its own
            // name.
            trLoaded.Record.stRecordName = m_tr.RecordName;
            // The loaded samples are copied into plain lists before ApplyConfigChanges runs. They
            // are then refilled into m_tr.Signals by index, and the loop stops at the smaller of
            // the two signal counts.
            var samples = trLoaded.Signals.Select(ts => ts.Buffer.Samples.ToList()).ToList();
            ApplyConfigChanges(trLoaded);
            for (int i = 0; i < samples.Count && i < m_tr.Signals.Count; i++)
            {
                // Clearing and refilling through AddSample applies the capacity and ordering of
                // the editor's buffers. With a smaller capacity, only the newest samples remain.
                m_tr.Signals[i].Buffer.Clear();
                foreach (TraceSample sample in samples[i])
                    m_tr.Signals[i].Buffer.AddSample(sample);
            }
            // The status is copied field by field into the editor's existing status object.
            m_tr.Status.psPacketState = trLoaded.Status.psPacketState;
            m_tr.Status.tsTriggerState = trLoaded.Status.tsTriggerState;
            m_tr.Status.ulTraceStartTimeStamp = trLoaded.Status.ulTraceStartTimeStamp;
            m_tr.Status.ulTriggerTimeStamp = trLoaded.Status.ulTriggerTimeStamp;
            m_tr.Status.dtTriggerStartDate = trLoaded.Status.dtTriggerStartDate;
            m_tr.Status.alTriggerTimeStampHistory = trLoaded.Status.alTriggerTimeStampHistory;
            // The views are rebuilt only after the samples and status are in place.
            m_plotter.ResetViewSettings();
            m_plotter.RefillFPlot();
            RefillSignalPane();
            LoadedTraceInfoPanel.Display(this, stFileName);
            return true;
        }

        TraceRec ReadTraceXml(string stFileName)
        {
            var doc = new XmlDocument();
            doc.Load(stFileName);
            XmlElement root = doc.DocumentElement;
            // A file whose root element is missing or carries another name is no trace.
            if (root == null || root.Name != TraceXmlConstants.TAG_ROOT)
                throw new InvalidDataException(Strings.TraceLoadError);
            XmlNode xmlRecord = root[TraceXmlConstants.TAG_TRACECONFIGURATION]?[TraceXmlConstants.TAG_TRACERECORD];
            XmlNode data = root[TraceXmlConstants.TAG_TRACEDATA];
            if (xmlRecord == null || data == null)
                throw new InvalidDataException(Strings.TraceLoadError);
            // If the archive holds another type, the cast throws an InvalidCastException, which
            // LoadTrace turns into an error message.
            var record = (ITraceRecord6)Unarchive(xmlRecord.InnerXml);
            // The number of signals comes from the variables of the unarchived record, and the
            // sample elements must fit it.
            var tr = new TraceRec(record, m_tr.Settings);

            ITraceMgrStatus status = tr.Status;
            // A malformed number throws a FormatException or OverflowException, both of which
            // LoadTrace catches.
            status.tsTriggerState = (TriggerState)int.Parse(TextOf(data, TraceXmlConstants.TAG_TRIGGERSTATE), CultureInfo.InvariantCulture);
            status.ulTraceStartTimeStamp = ulong.Parse(TextOf(data, TraceXmlConstants.TAG_STARTTIME), CultureInfo.InvariantCulture);
            status.dtTriggerStartDate = DateTime.Parse(TextOf(data, TraceXmlConstants.TAG_TRIGGERSTARTDATE), CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
            status.ulTriggerTimeStamp = ulong.Parse(TextOf(data, TraceXmlConstants.TAG_TRIGGERTIMESTAMP), CultureInfo.InvariantCulture);
            status.alTriggerTimeStampHistory = SplitValues(TextOf(data, TraceXmlConstants.TAG_TRIGGERHISTORY))
                .Select(st => ulong.Parse(st, CultureInfo.InvariantCulture)).ToList();

            foreach (XmlElement elem in data.SelectNodes(TraceXmlConstants.TAG_TRACEVARIABLE))
            {
                int i = int.Parse(elem.GetAttribute(TraceXmlConstants.ATTR_VARIABLEINDEX), CultureInfo.InvariantCulture);
                var timestamps = SplitValues(TextOf(elem, TraceXmlConstants.TAG_TIMESTAMPS));
                var values = SplitValues(TextOf(elem, TraceXmlConstants.TAG_VALUES));
                // The index must name an existing signal, and the two lists must have the same
                // length. With 2 signals, index 2 is rejected, and so are 3 timestamps with 2
                // values.
                if (i < 0 || i >= tr.Signals.Count || timestamps.Length != values.Length)
                    throw new InvalidDataException(Strings.TraceLoadError);
                for (int j = 0; j < timestamps.Length; j++)
                {
                    // Several elements with the same index append to the same buffer, where
                    // AddSample drops any sample older than the newest.
                    tr.Signals[i].Buffer.AddSample(new TraceSample(ulong.Parse(timestamps[j], CultureInfo.InvariantCulture),
                        double.Parse(values[j], CultureInfo.InvariantCulture)));
                }
            }
            return tr;
        }

        /// <summary>
        /// The text of the child element; a missing element makes the file no trace.
        /// </summary>
        static string TextOf(XmlNode parent, string stTag)
        {
            // The indexer returns the first child element with this name, or null if there is
            // none.
            XmlElement elem = parent[stTag];
            if (elem == null)
                throw new InvalidDataException(Strings.TraceLoadError);
            return elem.InnerText;
        }

        static string[] SplitValues(string st)
        {
            // Empty entries are removed, so "" gives an empty array and "1;;2;" gives "1" and "2".
            return st.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
        }

        /// <summary>
        /// Writes the configuration with symbolic addresses, for a controller to read.
        /// </summary>
        public void ExportSymbolicTraceConfig(string stFileName)
        {
            Helper.ClearMessages();
            string stError;
            using (var sw = new StreamWriter(stFileName, false, Encoding.UTF8))
            {
                var writer = new CsvWriter(m_moTrace, sw, Helper.GetApplicationName(m_moTrace), PacketName, m_tr,
                    new TypeDetermination(m_moTrace).DetermineType);
                // A non-empty returned text is an error. The file has already been written by the
                // time it is reported.
                stError = writer.SaveSymbolicConfig();
            }
            if (stError != string.Empty)
            {
                // The error is added to the trace object's messages at no particular input
                // position.
                Helper.AddError(m_moTrace, string.Format(Strings.Err_Creating_Symbolic_TraceCfg_1, stError), Helper.Pos(InputPosition.None), 0);
            }
        }
    }
}
