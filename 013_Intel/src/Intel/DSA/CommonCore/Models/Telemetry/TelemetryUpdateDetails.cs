/*
 * A plain record of settable values: FileSize and Duration are longs whose units the class does
 * not fix, and ComponentType is held as a string.
 */
using System.Collections.Generic;

namespace Intel.DSA.CommonCore.Models.Telemetry
{
    /// <summary>
    /// Telemetry: what is recorded about the download or the install of an update.
    /// </summary>
    public class TelemetryUpdateDetails
    {
        public string SourceId { get; set; }
        public string SourceVersion { get; set; }
        public string SourceDate { get; set; }
        public string ComponentType { get; set; }
        public string FileName { get; set; }
        public long FileSize { get; set; }
        public string PreviousVersion { get; set; }
        public string PreviousDate { get; set; }
        public string Action { get; set; }
        public long Duration { get; set; }
        public string Result { get; set; }
        /// <summary>
        /// The three lists are get-only and created empty, so they are never null and callers add
        /// items rather than assign a new list.
        /// </summary>
        public List<string> MatchingHardware { get; } = new List<string>();
        public List<string> MatchingSoftware { get; } = new List<string>();
        public List<string> AdditionalMatching { get; } = new List<string>();
    }
}
