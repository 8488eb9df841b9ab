using System.Collections.Generic;
using System.Linq;

namespace Intel.SUR.Common
{
    /// <summary>
    /// How often each distinct value occurs.
    /// </summary>
    public class Frequency<T>
    {
        public Frequency(IEnumerable<T> values)
        {
            Results = values.GroupBy(v => v).ToDictionary(g => g.Key, g => g.Count());
        }

        /// <summary>
        /// The number of occurrences of each value.
        /// </summary>
        public Dictionary<T, int> Results { get; private set; }
    }
}
