using System;

namespace DtShim
{
    /// <summary>
    /// How the collector of a platform reports Wi-Fi values. By default: frequencies in MHz and
    /// signal levels in percent.
    /// </summary>
    public class Platformisms
    {
        /// <summary>
        /// The 802.11 channel of a frequency (MHz); 0 when it is not a Wi-Fi channel.
        /// </summary>
        internal virtual int Channel(int frequency)
        {
            if (frequency == 2484)
                return 14;
            if (frequency >= 2412 && frequency <= 2472)
                return (frequency - 2407) / 5;
            if (frequency >= 5000 && frequency <= 5895)
                return (frequency - 5000) / 5;
            return 0;
        }

        /// <summary>
        /// The signal level in percent, 0 to 100.
        /// </summary>
        internal virtual int RssPercent(int level)
        {
            return Math.Min(100, Math.Max(0, level));
        }
    }
}
