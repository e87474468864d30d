// Stand-in for the host IDE's trace configuration utilities: not the real one. It holds only the members the
// Trace plug-in calls: task cycle times, durations and IEC number texts.
using System;
using System.Globalization;
using System.Linq;
using PELTELOR.ElreVia.Core.ComponentModel;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.TaskConfig;

namespace PELTELOR.ElreVia.TraceObject
{
	public class TraceConfigurationUtilities : ITraceConfigurationUtilities2
	{
		private static ILanguageModelManager30 LanguageModelManager
		{
			get { return ComponentModel.Singleton.GetShared<ILanguageModelManager30>(); }
		}

		/// <summary>(uiSamples - 1) sampling periods; 0 for no samples.</summary>
		public double BufferDurationMicros(uint uiSamples, uint uiEveryNCycles, ulong ulTaskIntervalMicros)
		{
			return uiSamples == 0 ? 0 : (uiSamples - 1) * (double)uiEveryNCycles * ulTaskIntervalMicros;
		}

		/// <summary>
		/// The interval of the task (taskObject, or else the task named stTaskName in the
		/// application's task configuration) as its task configuration evaluates it; null for an
		/// unknown task or a task without known interval.
		/// </summary>
		public ulong? TaskCycleTimeMicros2(int nProjectHandle, Guid gdApplication, string stTaskName, ITaskObject taskObject)
		{
			IObjectManager om = ComponentModel.Singleton.GetShared<IObjectManager>();
			if (!om.ExistsObject(nProjectHandle, gdApplication))
			{
				return null;
			}
			foreach (Guid gdChild in om.GetObjectToRead(nProjectHandle, gdApplication).SubObjectGuids)
			{
				var config = om.GetObjectToRead(nProjectHandle, gdChild).Object as ITaskConfigObject;
				if (config == null)
				{
					continue;
				}
				ITaskObject task = config.Tasks.FirstOrDefault(t => t == taskObject || IsSameTask(t, taskObject)
					|| (taskObject == null && string.Equals(t.Name, stTaskName, StringComparison.OrdinalIgnoreCase)));
				var checker = config.Checker as ITaskChecker4;
				if (task == null || checker == null)
				{
					continue;
				}
				TimeSpan interval;
				string stMaxJitter;
				if (checker.HasKnownInterval(task) && checker.EvaluateTaskInterval(task, out interval, out stMaxJitter))
				{
					return (ulong)interval.Ticks / 10;
				}
				return null;
			}
			return null;
		}

		/// <summary>The TIME text without "T#", e.g. "1s500ms"; the tick distance is not used.</summary>
		public string TimeToStr(double dTMicros, double dTickDist)
		{
			var converter = (IConverterToIEC2)LanguageModelManager.GetConverterToIEC(true, true, DisplayMode.Decimal);
			return CutPrefix(converter.GetDuration((long)Math.Round(dTMicros / 1000)));
		}

		/// <summary>The LTIME text without "LTIME#", e.g. "1ms500us"; the tick distance is not used.</summary>
		public string LTimeToStr(double dTMicros, double dTickDist)
		{
			var converter = (IConverterToIEC2)LanguageModelManager.GetConverterToIEC(true, true, DisplayMode.Decimal);
			return CutPrefix(converter.GetLDuration((long)Math.Round(dTMicros * 1000)));
		}

		/// <summary>
		/// A duration with or without prefix ("T#1s500ms", "1s500ms", "-5ms"); a plain number counts in
		/// ms. LTIME# and the units us and ns only with bAllowLTime.
		/// </summary>
		public bool ParseDuration(string stDuration, bool bAllowLTime, out double dDurationMicros)
		{
			dDurationMicros = 0;
			if (stDuration == null)
			{
				return false;
			}
			string st = stDuration.Trim();
			int iHash = st.IndexOf('#');
			if (iHash >= 0)
			{
				string stPrefix = st.Substring(0, iHash).ToUpperInvariant();
				bool bLTime = stPrefix == "LT" || stPrefix == "LTIME";
				if (!(stPrefix == "T" || stPrefix == "TIME" || (bLTime && bAllowLTime)))
				{
					return false;
				}
				st = st.Substring(iHash + 1);
			}
			long lNanos;
			if (!IecLiterals.TryParseDuration(st, bAllowLTime, "ms", out lNanos))
			{
				return false;
			}
			dDurationMicros = lNanos / 1000.0;
			return true;
		}

		/// <summary>The value of a numeric IEC literal; false for other texts.</summary>
		public bool ParseIECToDouble(string stValue, out double dValue)
		{
			dValue = 0;
			object value;
			TypeClass tc;
			LanguageModelManager.GetConverterFromIEC().GetLiteralValue(stValue, out value, out tc);
			if (value == null || value is bool || value is string)
			{
				return false;
			}
			dValue = Convert.ToDouble(value, CultureInfo.InvariantCulture);
			return true;
		}

		public string ConvertToIEC(object value, TypeClass typeClass)
		{
			return LanguageModelManager.GetConverterToIEC(true, true, DisplayMode.Decimal).GetLiteralText(value, typeClass);
		}

		private static bool IsSameTask(ITaskObject task, ITaskObject other)
		{
			return task?.MetaObject != null && other?.MetaObject != null && task.MetaObject.ObjectGuid == other.MetaObject.ObjectGuid;
		}

		private static string CutPrefix(string st)
		{
			int iHash = st.IndexOf('#');
			return iHash >= 0 ? st.Substring(iHash + 1) : st;
		}
	}
}
