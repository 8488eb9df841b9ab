using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;

namespace Analyzer
{
    /// <summary>
    /// Maps access point BSSIDs to short ids (a hash of the BSSID, unique among the ids given so far)
    /// so that reports name access points without their MAC address.
    /// </summary>
    public class ApHash
    {
        public SortedDictionary<string, string> apHashDict = new SortedDictionary<string, string>();
        private Dictionary<string, string> bssidDict = new Dictionary<string, string>();

        public void RestoreApHash(string bssid, string apId)
        {
            apHashDict[bssid] = apId;
            bssidDict[apId] = bssid;
        }

        /// <summary>
        /// The BSSID of an id, empty when the id is unknown.
        /// </summary>
        public string GetBssid(string apId)
        {
            return bssidDict.ContainsKey(apId) ? bssidDict[apId] : "";
        }

        internal string GetApId(string bssid)
        {
            if (apHashDict.ContainsKey(bssid))
                return apHashDict[bssid];
            uint hash;
            using (SHA256 sha = SHA256.Create())
            {
                hash = BitConverter.ToUInt32(sha.ComputeHash(Encoding.UTF8.GetBytes(bssid.ToLowerInvariant())), 0);
            }
            while (bssidDict.ContainsKey(hash.ToString("X8")))
                hash++;
            RestoreApHash(bssid, hash.ToString("X8"));
            return apHashDict[bssid];
        }
    }
}
