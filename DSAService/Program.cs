/*
 * Startup runs in a fixed order: the logging globals, version and telemetry are set up first, then
 * the persistent session starts, and only then do the WCF hosts and the REST service open. One
 * host serves both IDsa and IDownload, and a second host serves IExternal. The main thread then
 * blocks until a stop signal arrives. Shutdown stops REST, shuts down the session and closes the
 * hosts, all before logging is disposed.
 */
using System;
using System.Reflection;
using System.ServiceModel;
using System.Threading;
using BelleZo;
using BelleZo.Controllers.Session;
using DSACommunicationService;
using DSACommunicationServiceProxy;
using DSAExternalService;
using DSARestService;
using Intel.DSA.CommonCore.Controllers;
using Intel.DSA.CommonCore.Controllers.Telemetry;
using Intel.DSA.CommonCore.Helpers;
using Mono.Unix;
using Mono.Unix.Native;
using static Intel.DSA.CommonCore.Global;

namespace DSAService
{
    /// <summary>
    /// The DSA service's start: sets up the globals, starts the persistent session and serves the REST API and the
    /// WCF endpoints until it is stopped (Ctrl+C or SIGTERM), then shuts the session down.
    /// </summary>
    internal class Program
    {
        private const string SERVICE_LOG = "DSAService.log";

        private static int Main(string[] args)
        {
            Logging = new LoggingController(true);
            // Production builds send network logging to NoLogging; other builds write it to the
            // main log.
            NetworkLogging = Common.IsProdBuild() ? new NoLogging() : Logging;
            Logging.Initialize(DsaApp.Settings.GetDsaServiceLogDirectory(), SERVICE_LOG, false, true);
            // The version is read before telemetry and the session are created, because both take
            // it.
            Common.DsaVersion = Assembly.GetExecutingAssembly().GetName().Version;
            Common.DsaVersionString = Common.DsaVersion.ToString();
            Telemetry = new TelemetryController(new DcaTelemetry(), Common.DsaVersionString);
            Logging.TraceInformation("Started version " + Common.DsaVersionString, typeof(Program));

            // Start is waited on synchronously, so the session is ready before any endpoint opens.
            PersistentSession.GetInstance().OnStart(DsaApp.Settings, Common.DsaVersion, Localization, Logging, 0).Wait();

            var restService = new RestService(new ClientSettingsController(DsaApp.Settings));
            using (var dsaHost = new ServiceHost(typeof(DsaService)))
            using (var externalHost = new ServiceHost(typeof(External)))
            {
                // Each endpoint gets its own binding from CreateBinding.
                dsaHost.AddServiceEndpoint(typeof(DSACommunicationService.IDsa), ServiceEndpoints.CreateBinding(), ServiceEndpoints.DsaAddress.Uri);
                dsaHost.AddServiceEndpoint(typeof(DSACommunicationService.IDownload), ServiceEndpoints.CreateBinding(), ServiceEndpoints.DownloadAddress.Uri);
                externalHost.AddServiceEndpoint(typeof(IExternal), ServiceEndpoints.CreateBinding(), ServiceEndpoints.ExternalAddress.Uri);
                dsaHost.Open();
                externalHost.Open();
                var restAddress = restService.Start();

                var serving = $"DSAService serving {restAddress}, {ServiceEndpoints.DsaAddress}, {ServiceEndpoints.ExternalAddress}";
                Logging.TraceInformation(serving, typeof(Program));
                Console.WriteLine(serving);
                // Blocks until SIGINT or SIGTERM arrives, whichever comes first.
                UnixSignal.WaitAny(new[] { new UnixSignal(Signum.SIGINT), new UnixSignal(Signum.SIGTERM) });

                Logging.TraceInformation("Stopping", typeof(Program));
                // The REST service stops before the session shuts down, and the hosts close last,
                // still inside their using blocks.
                restService.Stop();
                PersistentSession.GetInstance().OnShutdown();
                externalHost.Close();
                dsaHost.Close();
            }

            Logging.TraceInformation("Stopped", typeof(Program));
            // Disposed after the final trace; the normal path returns 0.
            Logging.Dispose();
            return 0;
        }
    }
}
