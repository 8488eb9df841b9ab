using System;
using System.Drawing;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.ServiceModel;
using System.Threading;
using System.Windows.Forms;
using DSACommunicationServiceProxy;
using Intel.DSA.CommonCore.Controllers;
using Intel.DSA.CommonCore.Controllers.Computer;
using Intel.DSA.CommonCore.Controllers.Telemetry;
using Intel.DSA.CommonCore.Helpers;
using static Intel.DSA.CommonCore.Global;

namespace DSATray
{
    /// <summary>
    /// The tray's start: shows the notification-area icon, whose context menu opens the settings, and serves
    /// <see cref="ITray"/> until the DSA service helper stops it.
    /// </summary>
    internal class Program
    {
        private const string TRAY_LOG = "DSATray.log";

        private static SynchronizationContext _messageLoop;

        [STAThread]
        private static int Main(string[] args)
        {
            Logging = new LoggingController(false);
            InitializeLogging();
            Common.DsaVersionString = Assembly.GetExecutingAssembly().GetName().Version.ToString();
            Telemetry = new TelemetryController(new DcaTelemetry(), Common.DsaVersionString);

            using (var host = new ServiceHost(typeof(TrayService)))
            using (var icon = new NotifyIcon { Icon = Icon.FromHandle(new Bitmap(16, 16).GetHicon()), Visible = true })
            {
                icon.ContextMenu = new ContextMenu(new[] { new MenuItem("Settings", OpenSettings) });
                _messageLoop = new WindowsFormsSynchronizationContext();
                host.AddServiceEndpoint(typeof(ITray), ServiceEndpoints.CreateBinding(), ServiceEndpoints.TrayAddress.Uri);
                host.Open();
                Logging.TraceInformation("Serving " + ServiceEndpoints.TrayAddress, typeof(Program));
                Console.WriteLine("DSATray serving " + ServiceEndpoints.TrayAddress);

                Application.Run();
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

        /// <summary>
        /// Ends the message loop from its own thread (under Mono, <see cref="Application.Exit()"/> from the caller's
        /// thread would also close an open folder dialog's window across threads and hang).
        /// </summary>
        internal static void Stop()
        {
            _messageLoop.Post(state => Application.ExitThread(), null);
        }

        private static void OpenSettings(object sender, EventArgs e)
        {
            try
            {
                ShowSettings();
            }
            catch (Exception ex)
            {
                Logging.TraceError("Failed to open the settings", ex, typeof(Program));
            }
        }

        /// <summary>
        /// Apart from <see cref="OpenSettings"/>: where WPF does not load (Mono), a method that names the WPF window
        /// fails before it runs.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void ShowSettings()
        {
            new SettingsScreen().Show();
        }
    }
}
