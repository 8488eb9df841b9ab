namespace BelleZo.Models
{
    /// <summary>
    /// Priority level of the download
    /// </summary>
    public enum DownloadPriorityLevel
    {
        /// <summary>
        /// Automatic is 0, the default; UserInitiated is 1.
        /// </summary>
        Automatic, UserInitiated
    }
}
