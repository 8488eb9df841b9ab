using System;
using System.Globalization;
using Intel.DSA.CrossCommonCore.Rules.Enums;

namespace BelleZo.Models
{
    /// <summary>
    /// Represents a DSA client install in the UI install history.
    /// </summary>
    public class InstallHistoryEntry : InstallHistoryEntryBase
    {
        /// <summary>
        /// Static field: every constructor overwrites it for all instances, and GetDisplayTimestamp
        /// uses whichever function was assigned last.
        /// </summary>
        private static Func<DateTime, DateTime> _getLocalTime;

        /// <summary>
        /// Gets or sets the install start timestamp.  This is for display in the UI, which means it's localized.
        /// </summary>
        public string Timestamp { get; set; }

        /// <summary>
        /// Gets or sets the display version of the install error code.  For MSI errors this will include a text description.
        /// </summary>
        public string ErrorCode { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="InstallHistoryEntry"/> class.
        /// </summary>
        [System.Text.Json.Serialization.JsonConstructor]
        public InstallHistoryEntry()
        {
            // Used by JSON deserialization. It resets the shared conversion to the system local
            // time zone.
            _getLocalTime = GetLocalTime;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="InstallHistoryEntry"/> class.
        /// </summary>
        /// <param name="persistentEntry">The persistent install history entry.</param>
        /// <param name="userLanguage">The UI language that should be used for display.</param>
        /// <param name="cultureInfo">The CultureInfo to use for culture-sensitive timestamp formatting.</param>
        public InstallHistoryEntry(PersistentInstallHistoryEntry persistentEntry, UserLanguage userLanguage, CultureInfo cultureInfo)
        {
            // Must run before Timestamp is computed below, because GetDisplayTimestamp calls this
            // delegate.
            _getLocalTime = GetLocalTime;

            this.Id = persistentEntry.Id;
            this.Name = persistentEntry.Name;
            this.Version = persistentEntry.Version;
            // ReleaseDate takes the localized string, not the base ReleaseDate of the persistent
            // entry. ErrorCode likewise takes the formatted text, not the numeric code.
            this.ReleaseDate = persistentEntry.LocalizedReleaseDate;
            this.Size = persistentEntry.Size;
            this.Description = persistentEntry.Description;
            this.Link = persistentEntry.Link;
            this.Timestamp = GetDisplayTimestamp(persistentEntry.Timestamp, userLanguage, cultureInfo);
            this.ErrorCode = persistentEntry.FormattedErrorCode;
            this.ErrorCodeLink = persistentEntry.ErrorCodeLink;
            this.Status = persistentEntry.Status;
        }

        /// <summary>
        /// Lets a caller supply the UTC-to-local conversion, so the output does not depend on the
        /// machine's time zone.
        /// </summary>
        internal InstallHistoryEntry(PersistentInstallHistoryEntry persistentEntry, UserLanguage userLanguage, CultureInfo cultureInfo, Func<DateTime, DateTime> getLocalTime)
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

        /// <summary>
        /// Formats a UTC date/time as a display timestamp (local time) according to the language requested by the user.
        /// </summary>
        /// <param name="utcDateTime">The timestamp in UTC.</param>
        /// <param name="userLanguage">The UI language to format as.</param>
        /// <param name="cultureInfo">The CultureInfo to use for culture-sensitive date/time formatting.</param>
        /// <returns>A display timestamp for the user requested language.</returns>
        internal static string GetDisplayTimestamp(DateTime utcDateTime, UserLanguage userLanguage, CultureInfo cultureInfo)
        {
            // ToLocalTime treats Unspecified kind as UTC and returns Local kind unchanged.
            DateTime localDateTime = _getLocalTime(utcDateTime);

            // Short date ("d") and short time ("t") patterns of cultureInfo. These are kept for
            // every language except Ko, Ja and Th.
            string dateComponent = localDateTime.ToString("d", cultureInfo);
            string timeComponent = localDateTime.ToString("t", cultureInfo);

            switch (userLanguage)
            {
                case UserLanguage.Ko:
                // InvariantCulture keeps "/" as a literal slash. A culture would replace it with
                // its own date separator.
                case UserLanguage.Ja: dateComponent = localDateTime.ToString("yyyy/MM/dd", CultureInfo.InvariantCulture);
                                            // Puts the AM/PM designator of cultureInfo before a
                                            // 12-hour time.
                                            timeComponent = localDateTime.ToString("tt h:mm", cultureInfo);
                                            break;
                
                // https://en.wikipedia.org/wiki/Thai_calendar
                // Old date format (MM/dd/yyyy) to Thai date format (dd/M/yyyy)
                case UserLanguage.Th: dateComponent = localDateTime.ToString("dd/M/yyyy", CultureInfo.InvariantCulture);
                                        // 24-hour time followed by a fixed suffix. This uses the
                                        // current thread culture, not cultureInfo.
                                        timeComponent = string.Format("{0:H:mm} น", localDateTime);
                                        break;
            }
            
            // Date and time are joined by a single space in every branch.
            return dateComponent + " " + timeComponent;
        }

        private DateTime GetLocalTime(DateTime dateTime)
        {
            return dateTime.ToLocalTime();
        }
    }
}
