// Stand-in for the host IDE's trace object model: not the real one. It holds only the members the Trace
// plug-in calls.
using System;
using System.Collections.Generic;
using System.Drawing;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.TaskConfig;

namespace PELTELOR.ElreVia.TraceObject
{
	#region Enums

	/// <summary>
	/// Scale mode of an axis. There are three modes, each known under several names: the whole
	/// recorded range, fixed limits, and a fixed length ending at the newest sample.
	/// </summary>
	public enum EAxisScaleMode
	{
		AXIS_MODE_FULLSCALE = 0,
		Full = AXIS_MODE_FULLSCALE,
		RecordRange = AXIS_MODE_FULLSCALE,
		Auto = AXIS_MODE_FULLSCALE,
		AutoFit = AXIS_MODE_FULLSCALE,
		eAutoOnline = AXIS_MODE_FULLSCALE,
		AXIS_MODE_FIXED = 1,
		Fixed = AXIS_MODE_FIXED,
		Absolute = AXIS_MODE_FIXED,
		Constant = AXIS_MODE_FIXED,
		eManual = AXIS_MODE_FIXED,
		AXIS_MODE_FIXEDRANGE = 2,
		EndToEnd = AXIS_MODE_FIXEDRANGE,
		Relative = AXIS_MODE_FIXEDRANGE,
		eAutoOffline = AXIS_MODE_FIXEDRANGE,
	}

	/// <summary>
	/// How the diagrams of an older record are to be built; None (Standard) means the record
	/// already carries its own diagram configuration.
	/// </summary>
	public enum DiagramCompatibilityOption
	{
		None = 0,
		Standard = None,
		/// <summary>All variables in one diagram (single channel).</summary>
		eAddToAllDiagrams = 1,
		DiagramCompatibilityGroup = eAddToAllDiagrams,
		/// <summary>Each variable in a diagram of its own (multichannel).</summary>
		eAddEachToNewDiagram = 2,
		DiagramCompatibilityMultichannel = eAddEachToNewDiagram,
		/// <summary>
		/// Diagrams mixed freely, a new variable goes into the chosen diagram: the record's own
		/// configuration, so the same value as None (the configuration dialog adds the diagram
		/// entry of a new variable only for 0).
		/// </summary>
		eMixAllAfterNotify = None,
		BackwardsCompatible = 4,
	}

	[Flags]
	public enum EDeviceTraceCreationFlags
	{
		None = 0,
		ECF_Hidden = 0x1,
		ECF_CoreLoad = 0x2,
	}

	#endregion

	#region Trace object

	/// <summary>The trace object stored in the project.</summary>
	public interface ITraceObject : IObject { }

	public interface ITraceObject5 : ITraceObject
	{
		ITraceVariable CreateTraceVariable();
	}

	public interface ITraceObject6 : ITraceObject5
	{
		ITraceRecord Record { get; set; }
		ITraceSettings Settings { get; set; }
	}

	/// <summary>Creates device trace objects.</summary>
	public interface IDeviceTraceObjectFactory
	{
		IObject Create(EDeviceTraceCreationFlags flags);
	}

	#endregion

	#region Record and settings

	/// <summary>A trace record: the packet plus its variables and presentation.</summary>
	public interface ITraceRecord : ITraceMgrPacket
	{
		ITraceVariableList VariableList { get; }
		bool bMicroSeconds { get; set; }
		bool bAutostart { get; set; }
	}

	public interface ITraceRecord3 : ITraceRecord, ITraceMgrPacket3
	{
		/// <summary>Same value as stTriggerLevel.</summary>
		string TriggerLevel { get; set; }
		bool bGenerateVisuCode { get; set; }
	}

	public interface ITraceRecord6 : ITraceRecord3, ICloneable
	{
		string stRecordName { get; set; }
		IAxisSettings2 TimeAxis { get; }
		ITraceDiagramCollection Diagrams { get; }

		/// <summary>
		/// Builds the diagram configuration if the record has none or still carries a
		/// compatibility option. Returns true if the diagrams changed.
		/// </summary>
		bool AssureDiagramConfiguration();
	}

	public interface ITraceRecord7 : ITraceRecord6
	{
		/// <summary>Same setting as bMicroSeconds.</summary>
		EResolution Resolution { get; set; }
	}

	public interface ITraceSettings
	{
		/// <summary>Samples kept per variable in the editor.</summary>
		uint uiBufferPerVariable { get; set; }
	}

	public interface ITraceSettings2 : ITraceSettings, ICloneable
	{
		/// <summary>True if the user set the runtime buffer size instead of having it computed.</summary>
		bool bOverrideRTSBufferSize { get; set; }
	}

	#endregion

	#region Variables

	public interface ITraceVariable : ITraceMgrVariable
	{
		/// <summary>Identifies the variable within its record; diagrams refer to it.</summary>
		Guid guid { get; set; }
		string stGraphName { get; set; }
		/// <summary>ARGB colour of the graph.</summary>
		int nGraphColor { get; set; }
		/// <summary>Line and point style code; 0 hides the graph.</summary>
		int nGraphType { get; set; }
		int nMinColor { get; set; }
		int nMaxColor { get; set; }
		float fMinWarningArea { get; set; }
		float fMaxWarningArea { get; set; }
		bool bActivateMinWarning { get; set; }
		bool bActivateMaxWarning { get; set; }
	}

	public interface ITraceVariable2 : ITraceVariable
	{
		bool bVisible { get; set; }
	}

	public interface ITraceVariable3 : ITraceVariable2 { }

	public interface ITraceVariable4 : ITraceVariable3
	{
		/// <summary>Disabled variables are not recorded.</summary>
		bool Enabled { get; set; }
	}

	public interface ITraceVariableList : IEnumerable<ITraceVariable>
	{
		int Count { get; }
		ITraceVariable this[int index] { get; }
		int Add(ITraceVariable variable);
		bool Remove(ITraceVariable variable);
		void Clear();
	}

	/// <summary>Decides whether an expression may be traced.</summary>
	public interface ITraceVariableFilter
	{
		bool IsVariableTraceable(string stVariable, out string stMessage);
	}

	#endregion

	#region Diagrams

	public interface ITraceDiagram : ICloneable
	{
		string Name { get; set; }
		bool CanRename { get; }
		ITraceDiagramAppearance Appearance { get; }
		ITraceDiagramVariableCollection Variables { get; }
	}

	public interface ITraceDiagram2 : ITraceDiagram
	{
		bool Visible { get; set; }
	}

	public interface ITraceDiagram3 : ITraceDiagram2
	{
		/// <summary>Gives the diagram a new identification, so it no longer equals the diagram it was cloned from.</summary>
		void EnsureUniqueDiagramIdentification();
	}

	/// <summary>Presentation settings of one diagram.</summary>
	public interface ITraceDiagramAppearance : IArchivable
	{
		IDiagramSettings DiagramSettings { get; }
		IAxisSettings2 YAxisDefault { get; }
	}

	public interface ITraceDiagramCollection : IEnumerable<ITraceDiagram>
	{
		DiagramCompatibilityOption CompatibilityOption { get; }
		int Count { get; }
		ITraceDiagram this[int index] { get; }
		int Add(ITraceDiagram diagram);
		void Insert(int index, ITraceDiagram diagram);
		bool Remove(ITraceDiagram diagram);
		void RemoveAt(int index);
		void Clear();
		int IndexOf(ITraceDiagram diagram);
		/// <summary>Creates a diagram with default appearance; it is not added to the collection.</summary>
		ITraceDiagram CreateDiagram();
	}

	/// <summary>Reference from a diagram to a record variable.</summary>
	public interface ITraceDiagramVariable
	{
		/// <summary>The guid of the referenced variable.</summary>
		Guid RelatedVariableIdentification { get; }
		/// <summary>The referenced variable in the record, or null if it is not there.</summary>
		ITraceVariable GetVariable(ITraceRecord6 record);
	}

	public interface ITraceDiagramVariable2 : ITraceDiagramVariable
	{
		bool Visible { get; set; }
	}

	public interface ITraceDiagramVariableCollection : IEnumerable<ITraceDiagramVariable>
	{
		int Count { get; }
		ITraceDiagramVariable this[int index] { get; }
		int Add(ITraceDiagramVariable variable);
		void Insert(int index, ITraceDiagramVariable variable);
		bool Remove(ITraceDiagramVariable variable);
		void RemoveAt(int index);
		void Clear();
		/// <summary>Creates a reference to the variable; it is not added to the collection.</summary>
		ITraceDiagramVariable CreateVar(ITraceVariable variable);
	}

	#endregion

	#region Appearance

	public interface IFontDesc
	{
		string Name { get; set; }
		float Size { get; set; }
	}

	public interface IFontDesc2 : IFontDesc
	{
		/// <summary>Font style bits.</summary>
		uint Flags { get; set; }
	}

	public interface IAxisSettings
	{
		EAxisScaleMode Mode { get; set; }
		double MinVal { get; set; }
		double MaxVal { get; set; }
		/// <summary>Length of the axis in fixed-range mode.</summary>
		double Range { get; set; }
		Color Color { get; set; }
		bool DrawGrid { get; set; }
		Color GridColor { get; set; }
		IFontDesc Font { get; set; }
		bool DrawDescription { get; set; }
		string Description { get; set; }
	}

	public interface IAxisSettings2 : IAxisSettings
	{
		bool TickMarkFixedSpacing { get; set; }
		double TickMarkFixedDistance { get; set; }
		int TickMarkFixedSubdivisions { get; set; }
	}

	public interface IDiagramSettings
	{
		Color BgColor { get; set; }
		/// <summary>Background of the selected diagram.</summary>
		Color BgColorSel { get; set; }
	}

	/// <summary>A complete set of appearance settings, as used for the defaults.</summary>
	public interface IAppearanceSettings
	{
		IAxisSettings2 TimeAxis { get; }
		IAxisSettings2 YAxisCommon { get; }
		IDiagramSettings Diagram { get; }
	}

	/// <summary>Access to the user's default trace appearance.</summary>
	public interface ITraceDefaultConfiguration
	{
		/// <summary>Returns a copy of the stored defaults.</summary>
		IAppearanceSettings GetDefaultAppearance();
		void SetDefaultAppearance(IAppearanceSettings appearance);
	}

	#endregion

	#region Services

	public interface ITraceConfigurationUtilities2
	{
		/// <summary>Duration covered by the given number of samples, in microseconds.</summary>
		double BufferDurationMicros(uint uiSamples, uint uiEveryNCycles, ulong ulTaskIntervalMicros);
		ulong? TaskCycleTimeMicros2(int nProjectHandle, Guid gdApplication, string stTaskName, ITaskObject taskObject);
		/// <summary>Formats a TIME value; the time is given in microseconds.</summary>
		string TimeToStr(double dTMicros, double dTickDist);
		/// <summary>Formats an LTIME value; the time is given in microseconds.</summary>
		string LTimeToStr(double dTMicros, double dTickDist);
		/// <summary>Parses a duration literal; the result is in microseconds.</summary>
		bool ParseDuration(string stDuration, bool bAllowLTime, out double dDurationMicros);
		bool ParseIECToDouble(string stValue, out double dValue);
		string ConvertToIEC(object value, TypeClass typeClass);
	}

	/// <summary>Cycle time of system tasks that are not application tasks.</summary>
	public interface ISystemTaskCycleTimeProvider
	{
		ulong? GetCycleTimeMicros(int nProjectHandle, Guid gdTrace, string stTaskName);
	}

	/// <summary>Tells whether a trace needs a generated trace POU.</summary>
	public interface ITracePouCodeGenerationRequirement
	{
		bool RequiresTracePou(int nProjectHandle, Guid gdTrace);
	}

	#endregion
}
