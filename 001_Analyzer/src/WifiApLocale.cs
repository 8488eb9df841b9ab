using System;
using System.Collections.Generic;

namespace Analyzer
{
    /// <summary>
    /// A place, known by the access points seen together in scans. Its access points form a ring
    /// through ApData.anotherApInLocale; it keeps its first and last contact and a histogram of the
    /// lengths of its visits (seconds, exponential bins).
    /// </summary>
    public class WifiApLocale
    {
        /// <summary>
        /// The locale of the latest scan.
        /// </summary>
        public static WifiApLocale currLocale = new WifiApLocale(WifiConnectedTable.unkAp);

        public string name;
        public string visit = "";
        public DateTime intervalStart = DateTime.MinValue;
        public DateTime intervalEnd = DateTime.MinValue;
        public SortedDictionary<double, int> localeTimeDict = new SortedDictionary<double, int>();

        private ApData anyAp;
        private DateTime visitStart = DateTime.MinValue;

        public WifiApLocale(string name)
        {
            this.name = name;
        }

        /// <summary>
        /// Puts an access point of no locale into this locale's ring.
        /// </summary>
        internal void Join(ApData ap)
        {
            if (anyAp == null)
            {
                anyAp = ap;
                ap.anotherApInLocale = ap;
            }
            else
            {
                ap.anotherApInLocale = anyAp.anotherApInLocale;
                anyAp.anotherApInLocale = ap;
            }
            ap.locale = this;
        }

        /// <summary>
        /// The access points of one scan: they join the locale of the first of them that has one (or a new
        /// locale named after it), and a visit to that locale starts or goes on.
        /// </summary>
        internal static void StoreScan(List<ApData> aps, DateTime when)
        {
            if (aps.Count == 0)
                return;
            ApData known = aps.Find(ap => ap.locale != null);
            WifiApLocale locale = known != null ? known.locale : new WifiApLocale("L" + aps[0].apId);
            foreach (ApData ap in aps)
            {
                if (ap.locale == null)
                    locale.Join(ap);
            }
            if (locale != currLocale)
            {
                currLocale.StoreFinalInterval();
                currLocale = locale;
                locale.visitStart = when;
            }
            if (locale.intervalStart == DateTime.MinValue)
                locale.intervalStart = when;
            locale.intervalEnd = when;
        }

        /// <summary>
        /// Ends the current visit at the last contact and counts its length.
        /// </summary>
        public void StoreFinalInterval()
        {
            if (visitStart == DateTime.MinValue)
                return;
            double visitBin = WifiConnectedTable.ExpBin((intervalEnd - visitStart).TotalSeconds);
            localeTimeDict[visitBin] = (localeTimeDict.ContainsKey(visitBin) ? localeTimeDict[visitBin] : 0) + 1;
            visitStart = DateTime.MinValue;
        }
    }
}
