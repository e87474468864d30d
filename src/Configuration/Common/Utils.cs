/*
 * Shared helpers for the trace configuration. Static tables map trigger edges, line types and
 * point types to localized names and icon resource names, and integer graph-type codes are split
 * into a line type and a point type. Task helpers gather the tasks that an application and its
 * device offer into ITaskWrapper arrays, then find one by name to query its cycle time. Other
 * helpers build a single-line IEC editor and wire it into a panel, create default diagram and axis
 * settings, and check task names and identifiers against ASCII and the compile options.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.Globalization;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.TraceObject;
using PELTELOR.ElreVia.IECTextEditor;
using PELTELOR.ElreVia.InputAssistant;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.TaskConfig;
using PELTELOR.ElreVia.Trace.Configuration.Variable;
using PELTELOR.ElreVia.Trace.Configuration.Common.Task;
using PELTELOR.ElreVia.Trace.Configuration.Objects;
using PELTELOR.ElreVia.Core.TargetSettings;
using PELTELOR.ElreVia.Trace.Configuration.Appearance;
using PELTELOR.ElreVia.Core.LanguageModel;



namespace PELTELOR.ElreVia.Trace.Configuration.Common
{
	/// <summary>
	/// Utilities for Configuration
	/// </summary>
	internal static class Utils
	{
		/// <summary>
		/// Each name table is paired with an icon table below it; all are filled once in the static
		/// constructor and afterwards only read.
		/// </summary>
		private static readonly System.Collections.Generic.Dictionary<TriggerEdge, string> s_htTriggerEdgeNames;
		private static readonly System.Collections.Generic.Dictionary<TriggerEdge, string> s_htTriggerEdgeIconNames;
		private static readonly System.Collections.Generic.Dictionary<ELineType, string> s_htLineTypeNames;
		private static readonly System.Collections.Generic.Dictionary<ELineType, string> s_htLineTypeIconNames;
		private static readonly System.Collections.Generic.Dictionary<EPointType, string> s_htPointTypeNames;
		private static readonly System.Collections.Generic.Dictionary<EPointType, string> s_htPointTypeIconNames;
		
		static Utils()
		{
			s_htTriggerEdgeNames = new System.Collections.Generic.Dictionary<TriggerEdge, string>();
			s_htTriggerEdgeIconNames = new System.Collections.Generic.Dictionary<TriggerEdge, string>();
			s_htTriggerEdgeNames.Add(TriggerEdge.Positive, Strings.TriggerEdgePositive);
			s_htTriggerEdgeNames.Add(TriggerEdge.Negative, Strings.TriggerEdgeNegative);
			s_htTriggerEdgeNames.Add(TriggerEdge.Both, Strings.TriggerEdgeBoth);
			s_htTriggerEdgeIconNames.Add(TriggerEdge.Positive, "PELTELOR.ElreVia.Trace.Resources.EdgeRaising.ico");
			s_htTriggerEdgeIconNames.Add(TriggerEdge.Negative, "PELTELOR.ElreVia.Trace.Resources.EdgeFalling.ico");
			s_htTriggerEdgeIconNames.Add(TriggerEdge.Both, "PELTELOR.ElreVia.Trace.Resources.EdgeBoth.ico");

			s_htLineTypeNames = new System.Collections.Generic.Dictionary<ELineType, string>();
			s_htLineTypeIconNames = new System.Collections.Generic.Dictionary<ELineType, string>();
			s_htLineTypeNames.Add(ELineType.Line, Strings.LineTypeLine);
			s_htLineTypeNames.Add(ELineType.Step, Strings.LineTypeStep);
			s_htLineTypeNames.Add(ELineType.None, Strings.LineTypeNone);
			// Unknown gets an empty name but, like None, the None icon, so lookups for it return
			// "" and still an icon.
			s_htLineTypeNames.Add(ELineType.Unknown, "");
			s_htLineTypeIconNames.Add(ELineType.Line, "PELTELOR.ElreVia.Trace.Resources.LineLine.ico");
			s_htLineTypeIconNames.Add(ELineType.Step, "PELTELOR.ElreVia.Trace.Resources.LineStep.ico");
			s_htLineTypeIconNames.Add(ELineType.None, "PELTELOR.ElreVia.Trace.Resources.None.ico");
			s_htLineTypeIconNames.Add(ELineType.Unknown, "PELTELOR.ElreVia.Trace.Resources.None.ico");

			s_htPointTypeNames = new System.Collections.Generic.Dictionary<EPointType, string>();
			s_htPointTypeIconNames = new System.Collections.Generic.Dictionary<EPointType, string>();
			s_htPointTypeNames.Add(EPointType.Dot, Strings.PointTypeDot);
			s_htPointTypeNames.Add(EPointType.Cross, Strings.PointTypeCross);
			s_htPointTypeNames.Add(EPointType.None, Strings.PointTypeNone);
			s_htPointTypeNames.Add(EPointType.Unknown, "");
			s_htPointTypeIconNames.Add(EPointType.Dot, "PELTELOR.ElreVia.Trace.Resources.PointDot.ico");
			s_htPointTypeIconNames.Add(EPointType.Cross, "PELTELOR.ElreVia.Trace.Resources.PointCross.ico");
			s_htPointTypeIconNames.Add(EPointType.None, "PELTELOR.ElreVia.Trace.Resources.None.ico");
			s_htPointTypeIconNames.Add(EPointType.Unknown, "PELTELOR.ElreVia.Trace.Resources.None.ico");
		}

		/// <summary>
		/// TryGetValue leaves stResult null for a value missing from the table, so callers get null
		/// rather than an exception.
		/// </summary>
		internal static string GetLocalizedName(TriggerEdge eTriggerEdge)
		{
			string stResult = null;
			s_htTriggerEdgeNames.TryGetValue(eTriggerEdge, out stResult);
			return stResult;
		}
		internal static string GetLocalizedName(EPointType ePointType)
		{
			string stResult = null;
			s_htPointTypeNames.TryGetValue(ePointType, out stResult);
			return stResult;
		}
		internal static string GetLocalizedName(ELineType eLineType)
		{
			string stResult = null;
			s_htLineTypeNames.TryGetValue(eLineType, out stResult);
			return stResult;
		}
		internal static Icon GetIcon(TriggerEdge eTriggerEdge)
		{
			Icon icon = null;
			string stFilename = null;
			s_htTriggerEdgeIconNames.TryGetValue(eTriggerEdge, out stFilename);
			// A missing or empty entry yields a null icon without asking the resource manager.
			if(!string.IsNullOrEmpty(stFilename))
			{
				// The icon is loaded relative to this type, using the full embedded resource name
				// from the table.
				icon = APEnvironment.Engine.ResourceManager.GetIcon(typeof(Configuration.Common.Utils), stFilename);
			}
			return icon;
		}
		internal static Icon GetIcon(ELineType eLineType)
		{
			Icon icon = null;
			string stFilename = null;
			s_htLineTypeIconNames.TryGetValue(eLineType, out stFilename);
			if(!string.IsNullOrEmpty(stFilename))
			{
				icon = APEnvironment.Engine.ResourceManager.GetIcon(typeof(Configuration.Common.Utils), stFilename);
			}
			return icon;
		}
		internal static Icon GetIcon(EPointType ePointType)
		{
			Icon icon = null;
			string stFilename = null;
			s_htPointTypeIconNames.TryGetValue(ePointType, out stFilename);
			if(!string.IsNullOrEmpty(stFilename))
			{
				icon = APEnvironment.Engine.ResourceManager.GetIcon(typeof(Configuration.Common.Utils), stFilename);
			}
			return icon;
		}		
		/// <summary>
		/// Extension on the integer graph-type code, whose meaning per value is given in the case
		/// comments. Example: 4 gives Step here and Dot in ConvertToPointType, while an unlisted
		/// code such as 3 gives Line here and None there.
		/// </summary>
		internal static ELineType ConvertToLineType(this int iGraphType)
		{
			ELineType eResult = ELineType.None;
			switch(iGraphType)
			{
				case 1:					// Lines|Dots
				case 8:					// Lines
				case 10:				// Lines|Crosses
					eResult = ELineType.Line;
					break;
				case 4:					// Steps|Dots
				case 9:					// Steps
				case 11:				// Steps|Crosses
					eResult = ELineType.Step;
					break;
				case 2:					// Crosses
				case 5:					// Dots
					// Point-only codes draw no connecting line.
					eResult = ELineType.None;
					break;
				// Any unlisted code falls back to a plain line.
				default:
					eResult = ELineType.Line;
					break;
			}
			return eResult;
		}
		internal static EPointType ConvertToPointType(this int iGraphType)
		{
			EPointType eResult = EPointType.None;
			switch(iGraphType)
			{
				case 1:					// Lines|Dots
				case 4:					// Steps|Dots
				case 5:					// Dots
					eResult = EPointType.Dot;
					break;
				case 2:					// Crosses
				case 10:				// Lines|Crosses
				case 11:				// Steps|Crosses
					eResult = EPointType.Cross;
					break;
				case 8:					// Lines
				case 9:					// Steps
				// Codes 8, 9 and any unlisted code get no point markers.
				default:
					eResult = EPointType.None;
					break;
			}
			return eResult;
		}		
		
		
		internal static ISingleLineIECTextEditor6 CreateIECEditor(Panel panel, EventHandler textChanged, bool bEnableIntelliSense, IInputAssistantCategory[] inputAssistantCategories, IntelliSenseItemsCallback callback)
		{
			ISingleLineIECTextEditor6 editor = APEnvironment.CreateSingleLineIECTextEditor();			
			editor.AcceptsEnter = false;
			editor.AcceptsTab = false;
			editor.AcceptsEscape = false;

			editor.InputAssistantCategories = inputAssistantCategories;
			editor.Font = panel.Font;
			editor.BackColor = panel.BackColor;
			editor.ForeColor = panel.ForeColor;
			// Text is cleared before textChanged is subscribed, so this first assignment does not
			// call the handler.
			editor.Text = string.Empty;

			if(bEnableIntelliSense)
			{
				// The callback is registered only when IntelliSense is enabled; otherwise it is
				// not used.
				editor.SetIntelliSenseItemsCallback(callback);
			}

			editor.Control.Dock = DockStyle.Fill;
			editor.TextChanged += textChanged;

			// The panel turns white only after its original BackColor was copied into the editor;
			// with one pixel of top padding, the white panel shows as a thin strip above the
			// docked editor.
			panel.BackColor = Color.White;
			panel.DockPadding.Top = 1;
			panel.Controls.Add(editor.Control);

			return editor;
		}
		/// <summary>
		/// NumberStyles.None allows digits only: "42" parses, while " 42", "+42", "1,000" and
		/// values above uint.MaxValue return false.
		/// </summary>
		internal static bool ParseUInt(string stValue, out uint ui)
		{
			return uint.TryParse(stValue, NumberStyles.None, NumberFormatInfo.InvariantInfo, out ui);
		}		
		
		internal static bool IsResolutionMicroseconds(ITraceRecord7 traceRecord)
		{			
			return EResolution.MicroSec == traceRecord.Resolution;
		}
		
		/// <summary>
		/// Builds the list in a fixed order: task objects of the application (skipped when
		/// gdApplication is Guid.Empty), then system task names from the device's target settings,
		/// then stConfiguredTaskInCaseOfDeviceTrace if it is not null. Names are not de-duplicated,
		/// so FindTaskByName returns the earliest entry with a given name.
		/// </summary>
		internal static ITaskWrapper[] DetermineAllTasksOfApplication(int iProjectHandle, Guid gdApplication, IMetaObject moTrace, string stConfiguredTaskInCaseOfDeviceTrace)		
		{
			ITaskWrapper[] resultAllTasks = null;
			
			System.Collections.Generic.IEnumerable<ITaskObject> dicAllTasksOfApplication = null;	
			if(Guid.Empty != gdApplication)
			{
				dicAllTasksOfApplication = ConfH.ApplicationTasks(iProjectHandle, gdApplication);
			}
			
			//All configured tasks of the connected device:
			System.Collections.Generic.List<string> allConfiguredTaskNames = new System.Collections.Generic.List<string>();
			
			IDeviceObject deviceObject = ConfH.GetDeviceObject(moTrace); 
			if(null != deviceObject)
			{	
				// System tasks come from the target settings of the device found for moTrace, and
				// only when its Tracemanager setting is true.
				Core.TargetSettings.ITargetSettings targetSetting = APEnvironment.TargetSettingsMgr.Settings.GetTargetSettingsById(deviceObject.DeviceIdentification);
				if(PELTELOR.ElreVia.Trace.Configuration.Common.LocalTargetSettings.Tracemanager.GetBoolValue(targetSetting))	
				{
					string stSystemTasks = LocalTargetSettings.SystemTasks.GetStringValue(targetSetting);
					if(string.Empty != stSystemTasks)
					{
						// The setting is a comma-separated list; "Main, Fast" becomes the names
						// "Main" and "Fast" after trimming.
						string[] stSystemTasksAll = stSystemTasks.Split(',');
						foreach(string stSystemTask in stSystemTasksAll)
						{
							allConfiguredTaskNames.Add(stSystemTask.Trim());
						}
					}
				}	
			}
			if(null != stConfiguredTaskInCaseOfDeviceTrace)
			{
				allConfiguredTaskNames.Add(stConfiguredTaskInCaseOfDeviceTrace);
			}
						
			System.Collections.Generic.List<ITaskWrapper> temporaryListWithAllTasks = new System.Collections.Generic.List<ITaskWrapper>();
			if(null != dicAllTasksOfApplication)			
			{
				foreach(ITaskObject taskObj in dicAllTasksOfApplication)
				{
					// Application tasks become object wrappers, while each configured name becomes
					// a name-only wrapper.
					temporaryListWithAllTasks.Add(TaskWrapperFactory.Instance.CreateInstance(taskObj));
				}
			}
			
			foreach(string tsName in allConfiguredTaskNames)
			{
				temporaryListWithAllTasks.Add(TaskWrapperFactory.Instance.CreateInstance(tsName));
			}
			
			resultAllTasks = temporaryListWithAllTasks.ToArray();
			
			if(resultAllTasks == null)
			{
				resultAllTasks = new ITaskWrapper[0];	
			}
			
			return resultAllTasks;			
		}
		
		/// <summary>
		/// Linear search that stops at the first entry whose Name equals stTaskName under an
		/// ordinal, case-sensitive comparison; returns null when allTasks is null or nothing
		/// matches.
		/// </summary>
		internal static ITaskWrapper FindTaskByName(string stTaskName, ITaskWrapper[] allTasks)
		{
			ITaskWrapper foundTask = null;
			if(allTasks != null)
			{
				bool bFound = false;
				for(int i = 0; i < allTasks.Length && !bFound; i++)
				{
					if(allTasks[i].Name.Equals(stTaskName))
					{
						bFound = true;
						foundTask = allTasks[i];
					}				
				}				
			}
			return foundTask;			
		}
		
		/// <summary>
		/// Returns null when no task of that name is in allTasks; otherwise the found wrapper's own
		/// cycle-time lookup gives the result.
		/// </summary>
		internal static ulong? GetTaskCycleTimeMicros(string stTaskName, ITaskWrapper[] allTasks, int iProjectHandle, Guid gdApplication)
		{
			ITaskWrapper taskFound = FindTaskByName(stTaskName, allTasks);	
			if(null == taskFound)
			{
				return null;
			}
			
			return taskFound.GetTaskCycleTimeMicros(iProjectHandle, gdApplication);
		}
		
		/// <summary>
		/// Scales the value by 1000 before formatting with a precision of 1; for example, 2.5
		/// becomes 2500, which is passed to CnfH.TimeToStr.
		/// </summary>
		internal static string MillisToStr(double dTMillis)
		{			
			const int iPrecision = 1;
			const double dfactor = 1000;

			double dtime = dfactor * dTMillis;

			return CnfH.TimeToStr(dtime, iPrecision);
		}
		/// <summary>
		/// Diagram defaults are a white background and beige when selected.
		/// </summary>
		internal static IDiagramSettings CreateDefaultDiagramSettings()
		{
			var diagramSettings = APEnvironment.CreateDiagramSettings();
			diagramSettings.BgColor = Color.White;
			diagramSettings.BgColorSel = Color.Beige;
			return diagramSettings;
		}

		/// <summary>
		/// Both axes get fixed scaling with a grid, 12 pt Arial, black text, gray grid lines and no
		/// description. The time axis spans 0 to 10000 with ticks every 1000; any other axis spans
		/// -12 to 12 with ticks every 1.
		/// </summary>
		internal static IAxisSettings CreateDefaultAxisSettings(EAxis eForWhichAxis)
		{
			var axisSettings = APEnvironment.CreateAxisSettings();
			
			axisSettings.Mode = EAxisScaleMode.Fixed;		
			if(EAxis.TimeAxis == eForWhichAxis)
			{				
				axisSettings.MinVal = 0;
				axisSettings.MaxVal = 10000;
			}
			else
			{
				axisSettings.MinVal = -12;
				axisSettings.MaxVal = 12;
			}
			// Range is computed after MinVal and MaxVal are set, giving 10000 for the time axis
			// and 24 for others.
			axisSettings.Range = axisSettings.MaxVal - axisSettings.MinVal;
			axisSettings.DrawGrid = true;

			var fontDesc = APEnvironment.CreateFontDesc();
			fontDesc.Name = "Arial";
			fontDesc.Size = 12;
			axisSettings.Font = fontDesc;
			axisSettings.Color = Color.Black;
			axisSettings.GridColor = Color.Gray;

			axisSettings.DrawDescription = false;
			axisSettings.Description = string.Empty;
						
			axisSettings.TickMarkFixedSpacing = false;
			axisSettings.TickMarkFixedDistance = 1;
			if(EAxis.TimeAxis == eForWhichAxis)
			{
				axisSettings.TickMarkFixedDistance = 1000;
			}
			
			axisSettings.TickMarkFixedSubdivisions = 1;

			return axisSettings;
		}
		
		/// <summary>
		/// A string is ASCII exactly when each char encodes to one UTF-8 byte: "Task1" has 5 bytes
		/// for 5 chars and passes, while "Tüsk" has 5 bytes for 4 chars and fails.
		/// </summary>
		internal static bool IsASCII(string st)
		{
			return (global::System.Text.Encoding.UTF8.GetByteCount(st) == st.Length);
		}
		
		/// <summary>
		/// Plain ASCII always passes; any other text passes only when the compile options allow
		/// Unicode identifiers.
		/// </summary>
		internal static bool ContainsIdentifierOnlyValidCharacters(this string st)
		{
			if(true == IsASCII(st))
			{
				return true;
			}
			
			return APEnvironment.CompileOptions.UnicodeIdentifiers;		
		}		
		
		internal static IAppearanceSettings GetDefaultAppearanceSettings()
		{
			return APEnvironment.CreateTraceDefaultConfiguration().GetDefaultAppearance();
		}

		/// <summary>
		/// Variables that do not implement ITraceVariable4 carry no Enabled flag and count as
		/// enabled.
		/// </summary>
		internal static bool IsEnabled(ITraceVariable variable)
		{
			bool bIsEnabled = true;
			var variable4 = variable as ITraceVariable4;
			if (null != variable4)
			{
				bIsEnabled = variable4.Enabled;
			}
			return bIsEnabled;
		}
		
		
		/// <summary>
		/// Reads UTF8Encoding by reflection on the runtime type of the compile options, so a
		/// missing property is reported instead of failing. bOptionNotAvailable is true only when
		/// the property is missing; a property whose value is not a bool yields false with the
		/// option counted as available.
		/// </summary>
		private static bool IsCompileOptionsUTF8EncodingActive(out bool bOptionNotAvailable)
		{
			bOptionNotAvailable = true;
			
			ILMCompileOptions options = APEnvironment.CompileOptions;
			System.Reflection.PropertyInfo pi = options.GetType().GetProperty("UTF8Encoding");
			if(null == pi)
			{
				return false;	
			}
			
			bOptionNotAvailable = false;
			bool result;
			object utf8Encoding = pi.GetValue(options, null);
			if(utf8Encoding is bool)
			{
				result = (bool)utf8Encoding;
			}	
			else
			{
				return false;
			}
			
			return result;
		}		
		
		
		/// <summary>
		/// Returns string.Empty for an acceptable name, otherwise a message. Because of the
		/// &amp;&amp; short-circuit, the compile options are consulted only when the name is not
		/// plain ASCII, and bOptionNotAvailable is read only inside that branch, after the call has
		/// set it.
		/// </summary>
		internal static string ValidateTaskName(string stTaskName)
		{
			string stErrorMsg = string.Empty;		
			
			bool bOptionNotAvailable = true;
			//Task names contains no plain ASCII characters => UTF-8 encoding was not activated:
			if(false == IsASCII(stTaskName) && false == IsCompileOptionsUTF8EncodingActive(out bOptionNotAvailable))
			{
				// When the option is missing, the message names the minimum compiler version,
				// mapped to its display text by the compiler version manager; when it exists but
				// is off, the plain missing-UTF-8 message is used.
				if(true == bOptionNotAvailable)
				{					
					System.Version v3_5_18_0_Compiler = new System.Version(3, 5, 18, 0);
					string stMinVersionInOemText = APEnvironment.CompilerVersionMgr.MapFromInternalToOEMTextSave(v3_5_18_0_Compiler);//e.g. V3.5 SP18					
					stErrorMsg = string.Format(Strings.TaskUTF8CompileOptionNotAvailable, stMinVersionInOemText);
				}
				else
				{
					stErrorMsg = Strings.TaskMissingUTF8;
				}
			}
			
			return stErrorMsg;		
		}		
		
		/// <summary>
		/// Key handler for Ctrl+A select-all; senders that are not ISingleLineIECTextEditor3 are
		/// ignored.
		/// </summary>
		internal static void TrySelectAll(object sender, KeyEventArgs e)
		{
			if(e.Control && e.KeyCode == Keys.A)
			{
				ISingleLineIECTextEditor3 editor = sender as ISingleLineIECTextEditor3;
				if(null != editor)
				{
					editor.SelectAll();
				}
			}
		}
	}
}
