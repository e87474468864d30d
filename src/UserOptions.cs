using PELTELOR.ElreVia.Core.Options;

namespace PELTELOR.ElreVia.Trace
{
    /// <summary>
    /// Per-user trace settings, stored under a fixed subkey of the user option root, so they apply
    /// across all projects.
    /// </summary>
    internal static class UserOptions
    {
        private const string TRACE_DIRECTORY = "LastTraceDirectory";
        private const string TRACE_CONFIG_DIRECTORY = "LastTraceConfigDirectory";
        private const string SNAP_CURSORS_TO_VALUES = "SnapCursorsToValues";
        private const string SUB_KEY = "{6B0C73FC-7731-43e1-BDAA-9FD6A99900A5}";

        /// <summary>
        /// User option for to remember the last trace file path.
        /// </summary>
        public static string LastTraceFilePath
        {
            // Falls back to an empty string when the value is missing or was stored with a type
            // other than string.
            get { return OptionKey.HasValue(TRACE_DIRECTORY, typeof(string)) ? (string)OptionKey[TRACE_DIRECTORY] : string.Empty; }
            set { OptionKey[TRACE_DIRECTORY] = value; }
        }

        /// <summary>
        /// User option for to remember the last trace config file path.
        /// </summary>
        public static string LastTraceConfigFilePath
        {
            get { return OptionKey.HasValue(TRACE_CONFIG_DIRECTORY, typeof(string)) ? (string)OptionKey[TRACE_CONFIG_DIRECTORY] : string.Empty; }
            set { OptionKey[TRACE_CONFIG_DIRECTORY] = value; }
        }

        /// <summary>
        /// User option if cursors should be snapped to the actual data.
        /// </summary>
        internal static bool SnapCursorsToValues
        {
            // Defaults to true when the value is missing or not stored as a bool, so snapping is
            // on until the user turns it off.
            get { return OptionKey.HasValue(SNAP_CURSORS_TO_VALUES, typeof(bool)) ? (bool)OptionKey[SNAP_CURSORS_TO_VALUES] : true   ; }
            set { OptionKey[SNAP_CURSORS_TO_VALUES] = value; }
        }

        /// <summary>
        /// Resolved again on every access; CreateSubKey is used so the subkey exists even before
        /// the first write.
        /// </summary>
        private static IOptionKey OptionKey { get { return APEnvironment.OptionStorage.GetRootKey(OptionRoot.User).CreateSubKey(SUB_KEY); } }
    }
}
