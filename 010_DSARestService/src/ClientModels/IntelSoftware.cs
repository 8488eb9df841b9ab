using System.Collections.Generic;

namespace DSARestService.ClientModels
{
    /// <summary>
    /// A piece of Intel Software on this system, or Intel Software that can be installed on this system.
    /// </summary>
    public class IntelSoftware
    {
        /// <summary>
        /// The name of the Intel Software.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Update IDs that apply to this device
        /// </summary>
        public List<int> UpdateIds { get; set; }

        /// <summary>
        /// Set to false if there is no update available.
        /// </summary>
        public bool UpdateApplicable { get; set; }

        /// <summary>
        /// Set to true if it is up to date.
        /// </summary>
        public bool UpToDate { get; set; }

        /// <summary>
        /// The version of the Intel Software.
        /// </summary>
        public string Version { get; set; }

        /// <summary>
        /// Size, in bytes, if this is an available update instead of something you already have installed.
        /// </summary>
        public long Size { get; set; }

        /// <summary>
        /// Datetime when this update was installed, if this is an Intel Software that you already have installed.
        /// </summary>
        public string InstallDate { get; set; }

        /// <summary>
        /// Default constructor.
        /// </summary>
        public IntelSoftware()
        {
            // Created empty because ResponseAdapter adds to it right after construction. That
            // adapter adds the component's UpdateId without checking its value, so each entry it
            // builds holds exactly one ID, even zero. The setter is public, so deserialized JSON
            // may replace the list, including with null.
            UpdateIds = new List<int>();
        }
    }
}
