using System;
using System.Collections.Generic;
using DtShim;

namespace Analyzer
{
    /// <summary>
    /// The access points of a Wi-Fi summary, by id, with what the scans and connections told of them.
    /// </summary>
    public class ApRegistry
    {
        public SortedDictionary<string, ApData> apDict = new SortedDictionary<string, ApData>();
        private Platformisms fromPlatform;
        private ApHash apHash;

        public ApRegistry(Platformisms fromPlatform, ApHash apHash, string csvFilename)
        {
            this.fromPlatform = fromPlatform;
            this.apHash = apHash;
        }

        internal ApData GetAp(string bssid)
        {
            string apId = apHash.GetApId(bssid);
            if (!apDict.ContainsKey(apId))
                apDict.Add(apId, new ApData(apId, bssid));
            return apDict[apId];
        }

        /// <summary>
        /// An access point read back from the AP file: it joins the locale of prevAp, or starts the locale localeName.
        /// </summary>
        public ApData RestoreAp(string bssid, ApData prevAp, string localeName)
        {
            ApData ap = GetAp(bssid);
            if (ap.locale == null)
                (prevAp != null ? prevAp.locale : new WifiApLocale(localeName)).Join(ap);
            return ap;
        }

        /// <summary>
        /// Stores the scan results of a sample: (bssid, frequency, level) triplets from index first on.
        /// </summary>
        public void StoreScanSample(int first, List<Interval.wifi_ctrSample> wifiSamples, DateTime when)
        {
            List<ApData> scanned = new List<ApData>();
            for (int i = first; i >= 0 && i + 2 < wifiSamples.Count; i += 3)
            {
                if (wifiSamples[i].wifiType != Interval.wifiSampleTypes.wifiApBssid
                    || wifiSamples[i + 1].wifiType != Interval.wifiSampleTypes.wifiApFrequency
                    || wifiSamples[i + 2].wifiType != Interval.wifiSampleTypes.wifiApLevel)
                    break;
                if (string.IsNullOrEmpty(wifiSamples[i].wifiString))
                    continue;
                ApData ap = GetAp(wifiSamples[i].wifiString);
                ap.StoreScan(when, fromPlatform.Channel(wifiSamples[i + 1].val), fromPlatform.RssPercent(wifiSamples[i + 2].val));
                scanned.Add(ap);
            }
            WifiApLocale.StoreScan(scanned, when);
        }
    }
}
