using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Intel.DSA.CommonCore.Helpers
{
    public static class Extensions
    {
        /// <summary>
        /// this will "flatten" a colllection of unit32 into a comma seperated string
        /// </summary>
        /// <param name="value">collection to convert</param>
        /// <returns>comma seperated string</returns>
        public static string FlattenList(this IReadOnlyCollection<uint> value)
        {
            // The empty check is required because Remove on an empty builder would get a start
            // index of -2 and throw. A null collection skips this check and fails in Aggregate.
            if (value != null && value.Count() == 0)
            {
                return string.Empty;
            }

            // Each element gets ", " appended and the final ", " is then cut off, so {1, 20, 3}
            // becomes "1, 20, 3".
            return value.Aggregate(
    new StringBuilder(),
    (sb, element) => sb.AppendFormat("{0}, ", element),
    sb => sb.Remove(sb.Length - 2, 2).ToString());
        }

        /// <summary>
        /// convert an array of integer into string seperated by decimal points
        /// </summary>
        /// <param name="value">array of integer</param>
        /// <returns>string of numbers seperated by .</returns>
        public static string ToVersionString(this int[] value)
        {
            if (value != null && value.Length == 0)
            {
                return string.Empty;
            }

            // Same pattern with a one-character separator, so {10, 0, 19041} becomes "10.0.19041".
            // The empty check above keeps Remove from receiving index -1.
            return value.Aggregate(
                new StringBuilder(),
                (sb, element) => sb.AppendFormat("{0}.", element),
                sb => sb.Remove(sb.Length - 1, 1).ToString());
        }

        /// <summary>
        /// Trucate a string to a certain length
        /// </summary>
        /// <param name="value">string to truncate</param>
        /// <param name="length">length to truncate</param>
        /// <returns>truncated string</returns>
        public static string Truncate(this string value, int length)
        {
            if(value == null)
            {
                return null;
            }
            // A string that already fits is returned as the same instance. A negative length
            // reaches Substring and throws; ("abcdef", 3) gives "abc".
            if (value.Length <= length)
            {
                return value;
            }
            return value.Substring(0, length);
        }

        /// <summary>
        /// remove new line characters from a string
        /// </summary>
        /// <param name="value">string to remove new line character from</param>
        /// <returns>string with no new line character</returns>
        public static string RemoveNewLines(this string value)
        {
            // Environment.NewLine is removed first, then any stray CR or LF. Nothing is put in
            // their place, so "line1\nline2" becomes "line1line2". A null input returns null.
            return value?.Replace(System.Environment.NewLine, string.Empty)
                         .Replace("\r", string.Empty)
                         .Replace("\n", string.Empty);
        }
    }
}
