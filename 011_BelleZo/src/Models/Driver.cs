using System;
using System.Runtime.Serialization;

namespace BelleZo.Models
{
    /// <summary>
    /// A read-only driver of a device, copied from a mutable driver.
    /// </summary>
    [DataContract]
    public class Driver
    {
        [DataMember]
        public string Description { get; private set; }

        [DataMember]
        public DateTime ReleaseDate { get; private set; }

        [DataMember]
        public string InfFile { get; private set; }

        [DataMember]
        public Version Version { get; private set; }

        [DataMember]
        public string Manufacturer { get; private set; }

        [DataMember]
        public bool IsInstalled { get; private set; }

        [DataMember]
        public bool? IsOemCustomizedNoDetect { get; private set; }

        /// <summary>
        /// Copy constructor.
        /// </summary>
        /// <param name="driver">The mutable driver to copy from.</param>
        public Driver(MutableDriver driver)
        {
            Description = driver.Description;
            ReleaseDate = driver.ReleaseDate;
            InfFile = driver.InfFile;
            Version = driver.Version;
            Manufacturer = driver.Manufacturer;
            IsInstalled = driver.IsInstalled;
            IsOemCustomizedNoDetect = driver.IsOemCustomizedNoDetect;
        }

        /// <summary>
        /// Gets whether this driver is an OEM customized one.
        /// </summary>
        public bool IsOemCustomized()
        {
            return IsOemCustomizedNoDetect == true;
        }
    }
}
