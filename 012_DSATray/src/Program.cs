using System;
using System.ServiceModel;
using System.Threading;
using DSACommunicationServiceProxy;
using Intel.DSA.CommonCore.Controllers;
using Intel.DSA.CommonCore.Controllers.Computer;
using static Intel.DSA.CommonCore.Global;

namespace DSATray
{
    /// <summary>
    /// The tray's start: serves <see cref="ITray"/> until the DSA service helper stops it.
    /// </summary>
    internal class Program
    {
        private const string TRAY_LOG = "DSATray.log";

        private static readonly ManualResetEvent StopRequested = new ManualResetEvent(false);

        [STAThread]
        private static int Main(string[] args)
        {
            Logging = new LoggingController(false);
            InitializeLogging();

            using (var host = new ServiceHost(typeof(TrayService)))
            {
                host.AddServiceEndpoint(typeof(ITray), ServiceEndpoints.CreateBinding(), ServiceEndpoints.TrayAddress.Uri);
                host.Open();
                Logging.TraceInformation("Serving " + ServiceEndpoints.TrayAddress, typeof(Program));
                Console.WriteLine("DSATray serving " + ServiceEndpoints.TrayAddress);

                StopRequested.WaitOne();
                host.Close();
            }

            Logging.TraceInformation("Stopped", typeof(Program));
            Logging.Dispose();
            return 0;
        }

        /// <summary>
        /// Opens the tray's log in the user's DSA log folder.
        /// </summary>
        internal static void InitializeLogging()
        {
            Logging.Initialize(new SettingsReadController().GetDsaLocalLogDirectory(), TRAY_LOG, true, true);
        }

        internal static void Stop()
        {
            StopRequested.Set();
        }
    }
}
