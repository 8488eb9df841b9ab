// Stand-in for Intel's LanternRock telemetry SDK (class Intel.TelemetrySession): a session's events are
// appended to the events file of its Intel.Telemetry store. Only the members 013 LanternRockTelemetry calls.
using System;
using System.Collections.Generic;
using System.IO;

namespace Intel
{
    /// <summary>
    /// A group of telemetry events.
    /// </summary>
    public class TelemetrySession
    {
        private readonly Telemetry _telemetry;
        private bool _ended;

        internal TelemetrySession(Telemetry telemetry, string name)
        {
            _telemetry = telemetry;
            Name = name;
            Id = Guid.NewGuid().ToString("D");
        }

        public string Id { get; }

        public string Name { get; }

        public bool RecordEvent(string name, uint count = 1, double sum = 0, Dictionary<string, string> segments = null)
        {
            if (_ended || !_telemetry.IsInitialized)
            {
                return false;
            }

            _telemetry.Append(DateTime.UtcNow, "Event " + Id, name + "\tcount=" + count + "\tsum=" + sum, segments);
            return true;
        }

        public bool Attach(ref string guid, string name, byte[] payload, Dictionary<string, string> segments = null)
        {
            if (_ended || !_telemetry.IsInitialized)
            {
                return false;
            }

            guid = Guid.NewGuid().ToString("D");
            File.WriteAllBytes(Path.Combine(_telemetry.AttachmentsFolder, guid), payload ?? new byte[0]);
            _telemetry.Append(DateTime.UtcNow, "Attach " + Id, name + "\tattachment=" + guid, segments);
            return true;
        }

        public void EndSession()
        {
            if (!_ended)
            {
                _telemetry.Append(DateTime.UtcNow, "EndSession " + Id, Name, null);
                _ended = true;
            }
        }
    }
}
