namespace Analyzer
{
    /// <summary>
    /// Names and formats of the DPTF and HOTPROCESS files written from the .da5 sample files.
    /// </summary>
    internal static class dptf_hotprocess_constants
    {
        internal const string DPTF_FILE_BASE_NAME_STRING = "DPTF_";
        internal const string HOTPROCESS_FILE_BASE_NAME_STRING = "HOTPROCESS_";
        internal const string DPTF_FILE_EXTENSION_STRING = ".csv";
        internal const string HOTPROCESS_FILE_EXTENSION_STRING = ".csv";
        internal const string DPTF_HOTPROCESS_FILE_NAME_TIMESTAMP_FORMAT_STRING = "yyyyMMdd";
        internal const string DPTF_HOTPROCESS_NULL_GUID_STRING = "00000000000000000000000000000000";
        internal const string DPTF_HEADER_TIME_STAMP_STRING = "Time stamp";
        internal const string DPTF_FILE_HEADER_STRING = DPTF_HEADER_TIME_STAMP_STRING + ", Input name, Value";
        /// <summary>
        /// Counter paths of the DPTF inputs start with this prefix.
        /// </summary>
        internal const string DPTF_INPUT_NAME_PREFIX_STRING = "DPTF";
        internal const ulong DPTF_HOTPROCESS_NEGATIVE_ONE_AS_ULL = ulong.MaxValue;
        internal const string DPTF_HOTPROCESS_NEGATIVE_ONE_AS_ULL_STRING = "-1";
    }
}
