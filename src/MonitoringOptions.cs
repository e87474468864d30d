/*
 * Reads the monitoring decimal-places setting from a subkey of the project option root.
 */
using PELTELOR.ElreVia.Core.Options;

namespace PELTELOR.ElreVia.Trace
{
    internal static class MonitoringOptions
    {
        private const string DECIMAL_PLACES = "DecimalPlaces";
        /// <summary>
        /// Returned when no int value is stored under the key, including when a value of another
        /// type is stored there.
        /// </summary>
        internal const int DECIMAL_PLACES_VARIABLE = -1;
        private const string SUB_KEY = "{EFD5A0D8-B437-41b2-87B6-1D745A74AD55}";

        internal static int DecimalPlaces
        {
            get { return OptionKey.HasValue(DECIMAL_PLACES, typeof(int)) ? (int)OptionKey[DECIMAL_PLACES] : DECIMAL_PLACES_VARIABLE; }
        }

        private static IOptionKey OptionKey { get { return APEnvironment.OptionStorage.GetRootKey(OptionRoot.Project).CreateSubKey(SUB_KEY); } }
    }
}
