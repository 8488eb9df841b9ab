namespace BelleZo.Controllers
{
    /// <summary>
    /// The result of one task of a session populate (devices, system inventory, download center data ...).
    /// </summary>
    public class PopulateSessionSubtaskResult
    {
        /// <summary>
        /// Gets or sets whether the task succeeded.
        /// </summary>
        public bool Success { get; set; }

        /// <summary>
        /// Gets or sets whether the task was skipped because the session's data is recent enough.
        /// </summary>
        public bool Skipped { get; set; }

        /// <summary>
        /// Gets or sets the data the task found, or null if it found nothing new.
        /// </summary>
        public object Data { get; set; }

        /// <summary>
        /// Whether the task brought new data for the session.
        /// </summary>
        public bool IsChanged()
        {
            return Success && !Skipped && Data != null;
        }
    }
}
