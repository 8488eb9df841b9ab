using System.Collections.Generic;

namespace Analyzer
{
    /// <summary>
    /// The Wi-Fi states of one day.
    /// </summary>
    public class State_Data
    {
        public SortedDictionary<WifiState.Types, StateData> dict = new SortedDictionary<WifiState.Types, StateData>();
    }
}
