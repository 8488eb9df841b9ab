using System;

namespace Analyzer
{
    /// <summary>
    /// How often a transition between two Wi-Fi states happened on a day, and when it last did.
    /// </summary>
    public class StateTransitData
    {
        public int occurred;
        public DateTime enteredTime;
    }
}
