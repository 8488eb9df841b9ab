/*
 * Turns a stored install history record into a display entry, copying its fields and replacing the
 * UTC timestamp with a formatted local date and time. The conversion goes through a static
 * delegate that each constructor sets before formatting. GetDisplayTimestamp therefore needs some
 * instance to have been created first, and the most recently constructed entry decides the
 * conversion for every later call.
 */
using System;
using System.Text.Json.Serialization;
using Intel.DSA.CrossCommonCore.Rules.Enums;

#pragma warning disable 1591

namespace BelleZo.Models
{
    public class InstallHistoryEntry : InstallHistoryEntryBase
    {
        private static Func<DateTime, DateTime> _getLocalTime;

        public string Timestamp { get; set; }

        public string ErrorCode { get; set; }

        [JsonConstructor]
        public InstallHistoryEntry() : base()
        {
            _getLocalTime = GetLocalTime;
        }

        public InstallHistoryEntry(PersistentInstallHistoryEntry persistentEntry, UserLanguage userLanguage, System.Globalization.CultureInfo cultureInfo) : base()
        {
            _getLocalTime = GetLocalTime;
            this.Id = persistentEntry.Id;
            this.Name = persistentEntry.Name;
            this.Version = persistentEntry.Version;
            this.ReleaseDate = persistentEntry.LocalizedReleaseDate;
            this.Size = persistentEntry.Size;
            this.Description = persistentEntry.Description;
            this.Link = persistentEntry.Link;

            // Must follow the delegate assignment above, since formatting reads it.
            this.Timestamp = GetDisplayTimestamp(persistentEntry.Timestamp, userLanguage, cultureInfo);

            this.ErrorCode = persistentEntry.FormattedErrorCode;
            this.ErrorCodeLink = persistentEntry.ErrorCodeLink;
            this.Status = persistentEntry.Status;
        }

        /// <summary>
        /// Does the same copying as the public constructor, but the caller supplies the
        /// UTC-to-local conversion in place of the system time zone.
        /// </summary>
        internal InstallHistoryEntry(PersistentInstallHistoryEntry persistentEntry, UserLanguage userLanguage, System.Globalization.CultureInfo cultureInfo, Func<DateTime, DateTime> getLocalTime) : base()
        {
            _getLocalTime = getLocalTime;
            this.Id = persistentEntry.Id;
            this.Name = persistentEntry.Name;
            this.Version = persistentEntry.Version;
            this.ReleaseDate = persistentEntry.LocalizedReleaseDate;
            this.Size = persistentEntry.Size;
            this.Description = persistentEntry.Description;
            this.Link = persistentEntry.Link;

            this.Timestamp = GetDisplayTimestamp(persistentEntry.Timestamp, userLanguage, cultureInfo);

            this.ErrorCode = persistentEntry.FormattedErrorCode;
            this.ErrorCodeLink = persistentEntry.ErrorCodeLink;
            this.Status = persistentEntry.Status;
        }

        internal static string GetDisplayTimestamp(DateTime utcDateTime, UserLanguage userLanguage, System.Globalization.CultureInfo cultureInfo)
        {
            DateTime localTime = _getLocalTime(utcDateTime);
            // The date part is always year, month and day joined by hyphens in the invariant
            // culture; only the time part depends on the language.
            var date = localTime.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);

            // The default is the culture's short time pattern. For Vi and Id the AM/PM designator
            // comes before a 12-hour time, and for Th a 24-hour time takes a fixed suffix, so
            // 14:05 becomes "14:05" followed by a space and that suffix.
            string time = localTime.ToString("t", cultureInfo);
            switch (userLanguage)
            {
                case UserLanguage.Vi:
                case UserLanguage.Id:
                    time = localTime.ToString("tt h:mm", cultureInfo);
                    break;
                case UserLanguage.Th:
                    time = $"{localTime:H:mm} น";
                    break;
                default:
                    //No overrides needed for the default
                    break;
            }
            return date + " " + time;
        }

        /// <summary>
        /// DateTime.ToLocalTime treats an Unspecified kind as UTC and returns a Local kind
        /// unchanged.
        /// </summary>
        private DateTime GetLocalTime(DateTime dateTime)
        {
            return dateTime.ToLocalTime();
        }
    }
}
