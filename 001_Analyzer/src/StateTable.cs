using System;
using System.Collections.Generic;

namespace Analyzer
{
    /// <summary>
    /// Per day, the Wi-Fi states entered and the time spent in each.
    /// </summary>
    public class StateTable
    {
        public SortedDictionary<DateTime, State_Data> dict = new SortedDictionary<DateTime, State_Data>();

        internal StateData Get(DateTime day, WifiState.Types state)
        {
            if (!dict.ContainsKey(day.Date))
                dict.Add(day.Date, new State_Data());
            State_Data states = dict[day.Date];
            if (!states.dict.ContainsKey(state))
                states.dict.Add(state, new StateData(state.ToString()));
            return states.dict[state];
        }
    }
}
