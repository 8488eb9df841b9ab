/*
 * Stored form of a history entry, keeping a DateTime timestamp plus formatted and nullable numeric
 * error codes that InstallHistoryEntry turns into display text.
 */
using System;
using System.Text.Json.Serialization;

namespace BelleZo.Models
{
    public class PersistentInstallHistoryEntry : InstallHistoryEntryBase
    {
        public string LocalizedReleaseDate { get; set; }

        public DateTime Timestamp { get; set; }
        public string FormattedErrorCode { get; set; }
        public int? ErrorCode { get; set; }
    }
}
