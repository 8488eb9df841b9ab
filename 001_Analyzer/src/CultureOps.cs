using System.Globalization;
using System.Threading;

namespace Analyzer
{
    /// <summary>
    /// Switches the analyzer thread between the invariant culture, used to write the report files,
    /// and the culture installed on the machine.
    /// </summary>
    internal static class CultureOps
    {
        internal static readonly CultureInfo InstalledLocalCulture = Thread.CurrentThread.CurrentCulture;

        internal static void SwitchToInvariantCulture()
        {
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
        }

        internal static void SwitchToLocalCulture()
        {
            Thread.CurrentThread.CurrentCulture = InstalledLocalCulture;
        }
    }
}
