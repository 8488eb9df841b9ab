namespace BelleZo.Models
{
    /// <summary>
    /// The update status
    /// </summary>
    public enum UpdateStatus
    {
        /// <summary>
        /// Not applicable
        /// </summary>
        NotApplicable = 0,
        /// <summary>
        /// Already Up To Date
        /// </summary>
        UpToDate = 1,
        /// <summary>
        /// Driver Update Available
        /// </summary>
        NeedsUpdate = 2,
        /// <summary>
        /// Driver Update Blocked
        /// </summary>
        NeedsUpdateBlocked = 3

    }
}
