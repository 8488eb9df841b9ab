using System;

namespace Intel.DSA.CommonCore.Interfaces
{
    /// <summary>
    /// Interface ITime
    /// </summary>
    public interface ITime
    {
        /// <summary>
        /// Gets the UTC now.
        /// </summary>
        /// <value>The UTC now.</value>
        DateTime UtcNow { get; }
    }
}
