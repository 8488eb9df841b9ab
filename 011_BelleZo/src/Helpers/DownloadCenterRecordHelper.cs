using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace BelleZo.Helpers
{
    public static class DownloadCenterRecordHelper
    {
        /// <summary>
        /// Whether a component's hardware id is a pattern (with the wildcards * or ?) rather than an id.
        /// </summary>
        public static bool IsComponentHardwareIdRegex(string hardwareId)
        {
            return hardwareId.IndexOfAny(new[] { '*', '?' }) >= 0;
        }

        /// <summary>
        /// The first of a device's hardware ids that a component's hardware id pattern matches (case-insensitive), or null.
        /// </summary>
        public static string GetHardwareIdRegexMatch(IEnumerable<string> deviceHardwareIds, string hardwareIdPattern)
        {
            var regex = new Regex("^" + Regex.Escape(hardwareIdPattern).Replace(@"\*", ".*").Replace(@"\?", ".") + "$", RegexOptions.IgnoreCase);
            return deviceHardwareIds.FirstOrDefault(id => regex.IsMatch(id));
        }
    }
}
