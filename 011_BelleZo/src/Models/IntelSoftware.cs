using System.Collections.Generic; //List

namespace BelleZo.Models
{
    /// <summary>
    /// Represents a DSA client install.
    /// </summary>
    public class IntelSoftware
    {
        /// <summary>
        /// Gets or sets the install name.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets the list of update IDs referenced by this device.
        /// </summary>
        public List<int> UpdateIds { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether there is an update applicable to this device.
        /// </summary>
        public bool UpdateApplicable { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the driver on this device is up to date with the newest driver available.
        /// </summary>
        public bool UpToDate { get; set; }

        /// <summary>
        /// Gets or sets the current version of the software.
        /// </summary>
        public string Version { get; set; }

        /// <summary>
        /// Gets or sets the current file size of the software.
        /// </summary>
        public long Size { get; set; }

        /// <summary>
        /// Gets or sets the install date of the software.
        /// </summary>
        public string InstallDate { get; set; }
        
        /// <summary>
        /// Gets or sets a value indicating whether the software needs to be updated.
        /// </summary>
        public bool NeedsUpdate { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="IntelSoftware"/> class.
        /// </summary>
        public IntelSoftware()
        {
            // Starts empty. UpdateIds has a public setter, so deserialization replaces this list,
            // and a JSON null leaves it null.
            UpdateIds = new List<int>();
        }
    }
}
