/*
 * Converts between this module's time units and those of the shared trace configuration utilities
 * by a factor of 1000.
 */
using PELTELOR.ElreVia.TraceObject;

namespace PELTELOR.ElreVia.Trace.Configuration.Common
{
	internal static class TraceConfigurationUtilitiesWrapper
	{
		/// <summary>
		/// The input is multiplied by 1000 before formatting; 0.5 becomes 500.
		/// </summary>
		internal static string TimeToStr(double dTimeInMillis, double dTickDist)
		{
			double dNanoIsOne = (dTimeInMillis * 1000);
			string stTimeInNanos = APEnvironment.TraceConfigurationUtilities.TimeToStr(dNanoIsOne, dTickDist);
			return stTimeInNanos;
		}

		/// <summary>
		/// The utility is always called with true. With bMicroSeconds set, its result is returned
		/// unchanged; otherwise it is divided by 1000, so 2000 becomes 2. The success flag is
		/// passed through in both cases.
		/// </summary>
		internal static bool ParseDuration(string stDuration, bool bMicroSeconds, out double dDurationInMillisOrMicros)
		{
			double dDurationInNanos;
			bool bSuccess = APEnvironment.TraceConfigurationUtilities.ParseDuration(stDuration, true, out dDurationInNanos);

			if (bMicroSeconds)
			{
				dDurationInMillisOrMicros = dDurationInNanos;
				return bSuccess;
			}
			else
			{
				dDurationInMillisOrMicros = dDurationInNanos / 1000d;
				return bSuccess;
			}
		}
	}
}
