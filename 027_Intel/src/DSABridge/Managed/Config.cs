/*
 * Holds the constants and shared read-only settings used to reach a local HTTP service. These
 * cover its name, loopback host, API base path, command route segments, polling and cache values,
 * and one JSON options instance.
 */
using System.Text.Json;

namespace DSABridge.Managed
{
    public static class Config
    {
        public const string ServiceName = "DSAService";
        public const string BaseApiPath = "/intel/v1.0/";
        public const string ServiceHttpHost = "http://127.0.0.1";
        public const int ResponseTimeout = 100000;
        public const string PingCommand = "ping";
        public const int PingSendValue = 100;
        public const int pingReturnValue = 200;
        /// <summary>
        /// The three scan routes share the detect/ prefix and differ only in their suffix.
        /// </summary>
        public const string ScanCommand = "detect/getproductsanddownloads";
        public const string ScanRefreshCommand = "detect/getproductsanddownloadsrefresh";
        public const string AfterInstallScanCommand = "detect/getproductsanddownloadsafterinstall";
        public const string DownloadCommand = "download";
        public const string DownloadProgressCommand = "download/progress";
        public const string CancelDownloadCommand = "download/cancel";
        public const string InstallCommand = "install";
        public const string InstallProgressCommand = "install/progress";
        public const string SelfUpdateCommand = "selfupdate/update";
        public const string SourceParameter = "bridgeVer";
        public const int ScanCacheSeconds = 300;

        public static readonly int[] HttpBindingPorts = new int[] { 28385, 28386, 28387, 28388, 28389 };
        public static readonly int CallbackInterval = 250;
        /// <summary>
        /// A single shared options instance with case-insensitive property matching, so a JSON key
        /// "status" fills a property named Status.
        /// </summary>
        public static readonly JsonSerializerOptions JsonSerializerOptions = new JsonSerializerOptions()
        {
            PropertyNameCaseInsensitive = true,
        };
    }
}
