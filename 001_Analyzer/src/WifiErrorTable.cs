/*
 * Counts errors in a three-level sorted table keyed by calendar day, then error string, then
 * access point id. StoreError creates each missing level on first use and then increments the
 * innermost count.
 */
using System;
using System.Collections.Generic;

namespace Analyzer
{
    /// <summary>
    /// Per day and error string, how often the error was seen with each access point.
    /// </summary>
    public class WifiErrorTable
    {
        public SortedDictionary<DateTime, SortedDictionary<string, SortedDictionary<string, int>>> errorDict = new SortedDictionary<DateTime, SortedDictionary<string, SortedDictionary<string, int>>>();

        internal void StoreError(DateTime when, string error, string apId)
        {
            // Keys on when.Date, so every time of day falls into one bucket: errors at 09:15 and
            // at 17:40 on the same day share a key.
            if (!errorDict.ContainsKey(when.Date))
                errorDict.Add(when.Date, new SortedDictionary<string, SortedDictionary<string, int>>());
            if (!errorDict[when.Date].ContainsKey(error))
                errorDict[when.Date].Add(error, new SortedDictionary<string, int>());
            SortedDictionary<string, int> aps = errorDict[when.Date][error];
            // A missing access point starts at 0, so the first report stores 1 and a repeat stores
            // 2.
            aps[apId] = (aps.ContainsKey(apId) ? aps[apId] : 0) + 1;
        }
    }
}
