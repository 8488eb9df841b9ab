using System.Collections.Generic;

namespace DSARestService.ClientModels
{
    /// <summary>
    /// The PC that DSA is installed on.
    /// </summary>
    public class ThisPc
    {
        /// <summary>
        /// Default constructor.
        /// </summary>
        public ThisPc()
        {
            // All three start empty so ResponseAdapter can add to them directly. It uses Add,
            // which throws on a duplicate key, so each attribute name may appear only once per
            // dictionary.
            Bios = new Dictionary<string, string>();
            Motherboard = new Dictionary<string, string>();
            OperatingSystem = new Dictionary<string, string>();
        }

        /// <summary>
        /// The name of this PC.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// A value/pair dictionary containing key attributes about the BIOS.
        /// </summary>
        public Dictionary<string, string> Bios { get; set; }

        /// <summary>
        /// A value/pair dictionary containing key attributes about the motherboard.
        /// </summary>
        public Dictionary<string, string> Motherboard { get; set; }

        /// <summary>
        /// A value/pair dictionary containing key attributes about the operating system.
        /// </summary>
        public Dictionary<string, string> OperatingSystem { get; set; }
    }
}
