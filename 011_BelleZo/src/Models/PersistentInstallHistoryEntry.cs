using System;

namespace BelleZo.Models
{
    /// <summary>
    /// Represents a DSA client install in persistence.
    /// </summary>
    public class PersistentInstallHistoryEntry : InstallHistoryEntryBase
    {
        /// <summary>
        /// Gets or sets the install release date.
        /// </summary>
        public string LocalizedReleaseDate { get; set; }

        /// <summary>
        /// Gets or sets the install start timestamp.
        /// </summary>
        public DateTime Timestamp { get; set; }

        /// <summary>
        /// Gets or sets the formatted error code, if an install failure occurred.
        /// </summary>
        public string FormattedErrorCode { get; set; }

        /// <summary>
        /// Gets or sets the raw error code, if an install failure occurred.
        /// </summary>
        public int? ErrorCode { get; set; }
    }
}
