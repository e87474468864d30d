// Stand-in for the host IDE's trace object, trace record and trace settings: not the real ones. They hold only
// the members the Trace plug-in calls.
using System;
using System.Collections.Generic;
using System.Linq;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Online;

namespace PELTELOR.ElreVia.TraceObject
{
	/// <summary>The trace object of a project: holds the record and the editor settings.</summary>
	public class TraceObject : ObjectBase, IArchivable, ITraceObject6
	{
		public TraceObject()
		{
			Record = new TraceRecord();
			Settings = new TraceSettings();
		}

		public ITraceRecord Record { get; set; }
		public ITraceSettings Settings { get; set; }

		public ITraceVariable CreateTraceVariable()
		{
			return new TraceVariable();
		}
	}

	public class TraceSettings : GenericObject2, IArchivable, ITraceSettings2
	{
		public uint uiBufferPerVariable { get; set; }
		public bool bOverrideRTSBufferSize { get; set; }

		public object Clone()
		{
			return new TraceSettings { uiBufferPerVariable = uiBufferPerVariable, bOverrideRTSBufferSize = bOverrideRTSBufferSize };
		}
	}

	/// <summary>A trace record; it is also the packet handed to the trace manager.</summary>
	public class TraceRecord : GenericObject2, IArchivable, ITraceRecord7
	{
		public TraceRecord()
		{
			stPacketName = string.Empty;
			stApplicationName = string.Empty;
			stTaskName = string.Empty;
			stComment = string.Empty;
			stCondition = string.Empty;
			stTriggerVariable = string.Empty;
			stTriggerLevel = string.Empty;
			stRecordName = string.Empty;
			nPacketHandle = -1;
			tmiCondition = new TraceMgrInfo();
			tmiTrigger = new TraceMgrInfo();
			tmsStatus = new TraceMgrStatus();
			VariableList = new TraceVariableList();
			Diagrams = new TraceDiagramCollection();
			TimeAxis = new AxisSettings();
			AppearanceSettings.CopyAxis(new TraceDefaultConfiguration().GetDefaultAppearance().TimeAxis, TimeAxis);
		}

		#region Packet

		public string stPacketName { get; set; }
		public string stApplicationName { get; set; }
		public string stTaskName { get; set; }
		public string stComment { get; set; }
		public string stCondition { get; set; }
		public ITraceMgrInfo tmiCondition { get; set; }
		public PacketFlags pfPacketFlags { get; set; }
		public int nPacketHandle { get; set; }
		public uint uiEveryNCycles { get; set; }
		public uint uiBufferEntries { get; set; }
		public ITraceMgrStatus tmsStatus { get; set; }
		public IEnumerable<ITraceMgrVariable> Variables => VariableList.Cast<ITraceMgrVariable>();

		public TriggerFlags tfTriggerFlags { get; set; }
		public TriggerEdge teTriggerEdge { get; set; }
		public string stTriggerVariable { get; set; }
		public string stTriggerLevel { get; set; }
		public ITraceMgrInfo tmiTrigger { get; set; }
		public uint uiPostTriggerSamples { get; set; }

		#endregion

		#region Record

		public ITraceVariableList VariableList { get; private set; }
		public bool bMicroSeconds { get; set; }
		public bool bAutostart { get; set; }
		public bool bGenerateVisuCode { get; set; }
		public string stRecordName { get; set; }
		public IAxisSettings2 TimeAxis { get; private set; }
		public ITraceDiagramCollection Diagrams { get; private set; }

		public string TriggerLevel
		{
			get { return stTriggerLevel; }
			set { stTriggerLevel = value; }
		}

		public EResolution Resolution
		{
			get { return bMicroSeconds ? EResolution.Micro : EResolution.Milli; }
			set { bMicroSeconds = value == EResolution.Micro; }
		}

		public bool AssureDiagramConfiguration()
		{
			var diagrams = (TraceDiagramCollection)Diagrams;
			DiagramCompatibilityOption option = diagrams.CompatibilityOption;
			if (option == DiagramCompatibilityOption.None && diagrams.Count > 0)
				return false;

			if (diagrams.Count == 0)
				diagrams.Add(diagrams.CreateDiagram());

			if (option == DiagramCompatibilityOption.eAddEachToNewDiagram)
			{
				// One diagram per variable; a diagram that already shows the variable is reused.
				var old = diagrams.ToList();
				diagrams.Clear();
				foreach (ITraceVariable v in VariableList)
				{
					ITraceDiagram d = old.FirstOrDefault(o => !diagrams.Contains(o) && o.Variables.Any(dv => dv.RelatedVariableIdentification == v.guid));
					if (d == null)
					{
						d = diagrams.CreateDiagram();
					}
					else
					{
						d.Variables.Clear();
					}
					d.Variables.Add(d.Variables.CreateVar(v));
					diagrams.Add(d);
				}
				if (diagrams.Count == 0)
					diagrams.Add(old[0]);
			}
			else
			{
				// Every variable must be shown: single-channel records show each variable in every
				// diagram, all others in the first diagram when no diagram shows it yet.
				bool bAll = option == DiagramCompatibilityOption.eAddToAllDiagrams;
				foreach (ITraceVariable v in VariableList)
				{
					IEnumerable<ITraceDiagram> targets = bAll ? diagrams.ToList() : Enumerable.Repeat(diagrams[0], 1);
					if (!bAll && diagrams.Any(d => d.Variables.Any(dv => dv.RelatedVariableIdentification == v.guid)))
						continue;
					foreach (ITraceDiagram d in targets)
					{
						if (!d.Variables.Any(dv => dv.RelatedVariableIdentification == v.guid))
							d.Variables.Add(d.Variables.CreateVar(v));
					}
				}
			}
			diagrams.CompatibilityOption = DiagramCompatibilityOption.None;
			return true;
		}

		#endregion

		/// <summary>Deep copy: variables, diagrams, axis, status and address infos are copied too.</summary>
		public object Clone()
		{
			var c = (TraceRecord)MemberwiseClone();
			c.tmiCondition = CloneInfo(tmiCondition);
			c.tmiTrigger = CloneInfo(tmiTrigger);
			c.tmsStatus = tmsStatus is ICloneable st ? (ITraceMgrStatus)st.Clone() : tmsStatus;
			c.VariableList = (ITraceVariableList)((ICloneable)VariableList).Clone();
			c.Diagrams = (ITraceDiagramCollection)((ICloneable)Diagrams).Clone();
			c.TimeAxis = (IAxisSettings2)((ICloneable)TimeAxis).Clone();
			return c;
		}

		internal static ITraceMgrInfo CloneInfo(ITraceMgrInfo info)
		{
			return info is ICloneable c ? (ITraceMgrInfo)c.Clone() : info;
		}
	}
}
