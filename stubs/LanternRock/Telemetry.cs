// Stand-in for Intel's LanternRock telemetry SDK (class Intel.Telemetry), which is not served and whose
// collector servers cannot be reached. Instead of uploading, it appends every session and event to the local
// file <StoreFolder>/<AppName>/<TelemetryId>/telemetry/events.log. Only the members 013 LanternRockTelemetry calls.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;

namespace Intel
{
    /// <summary>
    /// An initialized telemetry store that sessions record into.
    /// </summary>
    public class Telemetry : IDisposable
    {
        private readonly object _fileLock = new object();

        private Telemetry(TelemetryConfig config)
        {
            var storeFolder = config.StoreFolder ?? Path.GetDirectoryName(Assembly.GetEntryAssembly()?.Location ?? ".");
            var folder = Path.Combine(storeFolder, config.AppName ?? "app", config.TelemetryId ?? Guid.Empty.ToString("D"));
            EventsFile = Path.Combine(folder, "telemetry", "events.log");
            AttachmentsFolder = Path.Combine(folder, "attachments");
            Directory.CreateDirectory(Path.GetDirectoryName(EventsFile));
            Directory.CreateDirectory(AttachmentsFolder);
            Config = config;
        }

        public TelemetryConfig Config { get; }

        /// <summary>
        /// The file the events are appended to.
        /// </summary>
        public string EventsFile { get; }

        internal string AttachmentsFolder { get; }

        public bool IsInitialized { get; private set; }

        public static Task<Telemetry> InitializeAsync(TelemetryConfig config)
        {
            var telemetry = new Telemetry(config);
            telemetry.IsInitialized = true;
            telemetry.Append(DateTime.UtcNow, "Initialize", config.AppName + " " + config.AppVersion, null);
            return Task.FromResult(telemetry);
        }

        public TelemetrySession CreateSession(string name, Dictionary<string, string> segments)
        {
            return CreateSession(DateTime.UtcNow, name, segments);
        }

        public TelemetrySession CreateSession(DateTime timestamp, string name, Dictionary<string, string> segments)
        {
            if (!IsInitialized)
            {
                throw new InvalidOperationException("Telemetry is not initialized");
            }

            var session = new TelemetrySession(this, name);
            Append(timestamp, "BeginSession " + session.Id, name, segments);
            return session;
        }

        /// <summary>
        /// Events are written as they are recorded; there is no collector to send them to.
        /// </summary>
        public Task<bool> FlushAsync(bool waitForCompletion)
        {
            return Task.FromResult(IsInitialized && File.Exists(EventsFile));
        }

        public Task<bool> DeinitializeAsync()
        {
            if (!IsInitialized)
            {
                return Task.FromResult(false);
            }

            Append(DateTime.UtcNow, "Deinitialize", Config.AppName, null);
            IsInitialized = false;
            return Task.FromResult(true);
        }

        public void Dispose()
        {
            IsInitialized = false;
        }

        internal void Append(DateTime timestamp, string kind, string name, Dictionary<string, string> segments)
        {
            var line = timestamp.ToString("o") + "\t" + kind + "\t" + name;
            if (segments != null)
            {
                foreach (var segment in segments)
                {
                    line += "\t" + segment.Key + "=" + segment.Value;
                }
            }

            lock (_fileLock)
            {
                File.AppendAllText(EventsFile, line + Environment.NewLine);
            }
        }
    }
}
