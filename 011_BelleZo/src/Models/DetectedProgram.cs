namespace BelleZo.Models
{
    /// <summary>
    /// A program found installed on this computer.
    /// </summary>
    public class DetectedProgram
    {
        /// <summary>
        /// Gets or sets the installed version.
        /// </summary>
        public string Version { get; set; }
    }
}
