using Intel.DSA.CommonCore.Enums;       //InstallationStatus

namespace BelleZo.Models
{
    /// <summary>
    /// Represents an install that is in progress.
    /// </summary>
    public class InstallStatus
    {
        /// <summary>
        /// Gets or sets the update ID.
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// Gets or sets the overall status of the install.
        /// </summary>
        public InstallationStatus Status { get; set; }
        
        /// <summary>
        /// Gets or sets the error code, if any.
        /// </summary>
        public string ErrorCode { get; set; }
    }
}
