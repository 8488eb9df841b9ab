namespace DSARestService
{
    /// <summary>
    /// The result of a settings call: success, else an error code of the call.
    /// </summary>
    public class SettingsResult
    {
        public bool Success { get; set; }

        public int ErrorCode { get; set; }

        /// <summary>
        /// The DSA web page in the language just set.
        /// </summary>
        public string DsaUrl { get; set; }
    }
}
