using Intel.DSA.CommonCore.Controllers;
using Intel.DSA.CommonCore.Controllers.Computer;
using Intel.DSA.CommonCore.Controllers.Network;
using Intel.DSA.CommonCore.Controllers.Telemetry;
using Intel.DSA.CommonCore.Interfaces;

namespace Intel.DSA.CommonCore
{
    /// <summary>
    /// Static class containing global objects.
    /// </summary>
    public static class Global
    {
        /// <summary>
        /// Initialized base registry object.
        /// </summary>
        public static RegistryController Registry { get; private set; }

        /// <summary>
        /// Controls the loading and maintenance of language settings and values.
        /// </summary>
        public static LocalizationController Localization { get; private set; }

        /// <summary>
        /// The program's log.
        /// </summary>
        public static ILogging Logging { get; set; } = new NoLogging();

        /// <summary>
        /// The log of network requests.
        /// </summary>
        public static ILogging NetworkLogging { get; set; } = new NoLogging();

        /// <summary>
        /// The program's telemetry.
        /// </summary>
        public static TelemetryController Telemetry { get; set; }

        /// <summary>
        /// Downloads from Intel's servers, made when first used.
        /// </summary>
        public static DownloadController Download
        {
            // Built on first read and kept. Assigning null makes the next read build a fresh one.
            get { return _download ?? (_download = new DownloadController()); }
            set { _download = value; }
        }

        private static DownloadController _download;

        /// <summary>
        /// Static class constructor
        /// </summary>
        static Global()
        {
            // Runs once, before the first use of any Global member. Registry and Localization are
            // set only here, since their setters are private. If it throws, every later access to
            // Global throws TypeInitializationException.
            Registry = RegistryController.GetInstance();
            Localization = new LocalizationController();
        }
    }
}
