using System;
using System.Collections.Generic;

namespace Analyzer
{
    /// <summary>
    /// Per access point, the connections to it: how long each lasted and the last signal level (percent)
    /// before it ended, in exponential bins [k, 2k).
    /// </summary>
    public class WifiConnectedTable
    {
        /// <summary>
        /// Stands for "no access point".
        /// </summary>
        public static string unkAp = "None";

        public SortedDictionary<string, SortedDictionary<double, int>> connectedDict = new SortedDictionary<string, SortedDictionary<double, int>>();
        public Dictionary<string, SortedDictionary<int, int>> lastRssDict = new Dictionary<string, SortedDictionary<int, int>>();

        /// <summary>
        /// The exponential bin of a value: the power of two at or below it, 0 below 1.
        /// </summary>
        internal static double ExpBin(double value)
        {
            if (value < 1.0)
                return 0.0;
            return Math.Pow(2.0, Math.Floor(Math.Log(value, 2.0)));
        }

        internal void StoreConnection(string apId, TimeSpan connected, int lastRss)
        {
            if (!connectedDict.ContainsKey(apId))
            {
                connectedDict.Add(apId, new SortedDictionary<double, int>());
                lastRssDict.Add(apId, new SortedDictionary<int, int>());
            }
            double timeBin = ExpBin(connected.TotalSeconds);
            int rssBin = (int)ExpBin(lastRss);
            connectedDict[apId][timeBin] = (connectedDict[apId].ContainsKey(timeBin) ? connectedDict[apId][timeBin] : 0) + 1;
            lastRssDict[apId][rssBin] = (lastRssDict[apId].ContainsKey(rssBin) ? lastRssDict[apId][rssBin] : 0) + 1;
        }
    }
}
