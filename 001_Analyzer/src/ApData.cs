using System;
using System.Collections.Generic;

namespace Analyzer
{
    /// <summary>
    /// What is known of one access point: its signal levels and channels per day, its security when
    /// connected, and the locale (ring of access points seen together) it belongs to.
    /// </summary>
    public class ApData
    {
        public static readonly string[] AuthAlgoStrings = { "None", "Open", "SharedKey", "WPA", "WPA-PSK", "WPA-None", "RSNA", "RSNA-PSK", "Other" };
        public static readonly string[] CipherAlgoStrings = { "None", "WEP40", "TKIP", "Reserved", "CCMP", "WEP104", "Other" };

        public string apId;
        public string apBSSID;

        /// <summary>
        /// Per day, samples per signal level decile (0..90 percent).
        /// </summary>
        public SortedDictionary<DateTime, SortedDictionary<int, int>> rssDict = new SortedDictionary<DateTime, SortedDictionary<int, int>>();

        /// <summary>
        /// Per day, samples per channel.
        /// </summary>
        public SortedDictionary<DateTime, SortedDictionary<int, int>> chanDict = new SortedDictionary<DateTime, SortedDictionary<int, int>>();

        public WifiApLocale locale;
        public ApData anotherApInLocale;

        // security of the last connection; authAlgo stays 0 when never connected
        public int authAlgo;
        public int cipherAlgo;
        public bool securityEnabled;
        public DateTime connectEnd = DateTime.MinValue;

        public ApData(string apId, string bssid)
        {
            this.apId = apId;
            apBSSID = bssid;
        }

        internal void StoreScan(DateTime when, int channel, int rssPercent)
        {
            StoreRss(when, rssPercent);
            Count(chanDict, when, channel);
        }

        internal void StoreConnected(WifiSampleState sample, DateTime when, int rssPercent)
        {
            securityEnabled = sample.Security > 0;
            authAlgo = AlgoIndex(sample.Authentication, AuthAlgoStrings);
            cipherAlgo = AlgoIndex(sample.Cypher, CipherAlgoStrings);
            connectEnd = when;
            StoreRss(when, rssPercent);
        }

        private void StoreRss(DateTime when, int rssPercent)
        {
            Count(rssDict, when, Math.Min(90, Math.Max(0, rssPercent / 10 * 10)));
        }

        // an algorithm's entry in its strings, or the last one ("Other")
        private static int AlgoIndex(int algo, string[] strings)
        {
            return (algo >= 0 && algo < strings.Length) ? algo : strings.Length - 1;
        }

        private static void Count(SortedDictionary<DateTime, SortedDictionary<int, int>> histo, DateTime when, int bin)
        {
            if (!histo.ContainsKey(when.Date))
                histo.Add(when.Date, new SortedDictionary<int, int>());
            histo[when.Date][bin] = (histo[when.Date].ContainsKey(bin) ? histo[when.Date][bin] : 0) + 1;
        }
    }
}
