using System.Collections.Generic;   // Dictionary

namespace BelleZo.Models
{
    /// <summary>
    /// Contains scan "This PC" data.
    /// </summary>
    public class ThisPc
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ThisPc"/> class.
        /// </summary>
        public ThisPc()
        {
            // Each section starts empty, so a PC with no data for it serializes as an empty object
            // rather than null. The setters still allow replacement, including with null.
            Bios = new Dictionary<string, string>();
            Motherboard = new Dictionary<string, string>();
            OperatingSystem = new Dictionary<string, string>();
        }

        /// <summary>
        /// Gets or sets the system name.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the BIOS data.
        /// </summary>
        public Dictionary<string, string> Bios { get; set; }

        /// <summary>
        /// Gets or sets the motherboard data.
        /// </summary>
        public Dictionary<string, string> Motherboard { get; set; }

        /// <summary>
        /// Gets or sets the operating system data.
        /// </summary>
        public Dictionary<string, string> OperatingSystem { get; set; }
    }
}
