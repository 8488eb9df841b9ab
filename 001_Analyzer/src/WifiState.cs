using System;

namespace Analyzer
{
    /// <summary>
    /// The state of a Wi-Fi interface, parsed from the collector's state string.
    /// </summary>
    public class WifiState
    {
        public enum Types { unknown, disconnected, connected, scanning, associating, authenticating, disconnecting, discovering, not_ready, ad_hoc }

        public Types state = Types.unknown;

        /// <summary>
        /// The first state named in the string (disconnected is tried before connected); unknown when none is.
        /// </summary>
        public WifiState(string stateString)
        {
            if (stateString == null)
                return;
            string lower = stateString.ToLowerInvariant();
            foreach (Types t in Enum.GetValues(typeof(Types)))
            {
                if (t != Types.unknown && lower.Contains(t.ToString()))
                {
                    state = t;
                    return;
                }
            }
        }
    }
}
