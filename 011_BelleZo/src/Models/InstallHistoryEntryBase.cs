namespace BelleZo.Models
{
    /// <summary>
    /// Represents a DSA client install.
    /// </summary>
    public class InstallHistoryEntryBase
    {
        /// <summary>
        /// Gets or sets the AD (or DSA) ID of the client.
        /// </summary>
        public uint Id { get; set; }

        /// <summary>
        /// Gets or sets the install name.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the install version.
        /// </summary>
        public string Version { get; set; }

        /// <summary>
        /// Gets or sets the formatted install release date.  Local to where the scan is being done.
        /// </summary>
        public string ReleaseDate { get; set; }

        /// <summary>
        /// Gets or sets the install file size (in KB).
        /// </summary>
        public long Size { get; set; }

        /// <summary>
        /// Gets or sets the install description.
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Gets or sets the link to more information about the install.
        /// </summary>
        public string Link { get; set; }

        /// <summary>
        /// Gets or sets the link to the error code info.
        /// </summary>
        public string ErrorCodeLink { get; set; }

        /// <summary>
        /// Gets or sets the install status.  This will be "Installed" for success (even if reboot is needed), "Failed", or "Unknown".
        /// </summary>
        public string Status { get; set; }
    }
}
