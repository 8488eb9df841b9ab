using System;

namespace Analyzer
{
    /// <summary>
    /// How often a Wi-Fi state was entered on a day and the time spent in it.
    /// </summary>
    public class StateData
    {
        public string name;
        public int occurred;
        public TimeSpan timeInState = TimeSpan.Zero;

        public StateData(string name)
        {
            this.name = name;
        }
    }
}
