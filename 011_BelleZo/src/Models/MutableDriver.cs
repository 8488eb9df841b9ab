using System;

namespace BelleZo.Models
{
    /// <summary>
    /// A mutable device driver.
    /// </summary>
    public class MutableDriver
    {
        /// <summary>
        /// Gets or sets the driver description.
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Gets the driver release date.
        /// </summary>
        public DateTime ReleaseDate { get; set; }

        /// <summary>
        /// Gets the driver inf file.
        /// </summary>
        public string InfFile { get; set; }

        /// <summary>
        /// Gets the driver version.
        /// </summary>
        public Version Version { get; set; }

        /// <summary>
        /// Gets the driver manufacturer.
        /// </summary>
        public string Manufacturer { get; set; }

        /// <summary>
        /// Gets or sets whether this driver is installed.
        /// </summary>
        public bool IsInstalled { get; set; }

        /// <summary>
        /// Gets or sets whether this driver is OEM customized and should not
        /// appear for detection by DSA.
        /// </summary>
        public bool? IsOemCustomizedNoDetect { get; set; }

        /// <summary>
        /// Default ctor.
        /// </summary>
        public MutableDriver()
        {

        }
    }
}
