/*
 * Counts Wi-Fi state transitions per calendar day under a string key. Store creates the day and
 * the transition entry when they are missing, then adds one to the count and records when the
 * transition happened.
 */
using System;
using System.Collections.Generic;

namespace Analyzer
{
    /// <summary>
    /// Per day, the transitions between Wi-Fi states ("from-&gt;to").
    /// </summary>
    public class WifiTransitTable
    {
        public SortedDictionary<DateTime, SortedDictionary<string, StateTransitData>> dict = new SortedDictionary<DateTime, SortedDictionary<string, StateTransitData>>();

        internal void Store(WifiState.Types from, WifiState.Types to, DateTime when)
        {
            if (!dict.ContainsKey(when.Date))
                dict.Add(when.Date, new SortedDictionary<string, StateTransitData>());
            // The key joins the two enum names with "->", so disconnected to connected gives
            // "disconnected->connected".
            string transit = from.ToString() + "->" + to.ToString();
            if (!dict[when.Date].ContainsKey(transit))
                dict[when.Date].Add(transit, new StateTransitData());
            dict[when.Date][transit].occurred++;
            // Overwritten on each call, so it holds the day's latest transition, not the first.
            dict[when.Date][transit].enteredTime = when;
        }
    }
}
