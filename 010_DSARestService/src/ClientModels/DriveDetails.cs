using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace DSARestService.ClientModels
{
    /// <summary>
    /// Details about a drive (hard drive, SDHC card, etc...) on this system.
    /// </summary>
    public class DriveDetails
    {
        /// <summary>
        /// Name of the drive.
        /// </summary>
        public string Caption { get; set; }

        /// <summary>
        /// Properties about this drive.
        /// </summary>
        [JsonInclude]
        public List<Dictionary<string, string>> Properties { get; private set; }

        /// <summary>
        /// Default constructor.
        /// </summary>
        public DriveDetails()
        {
            // The serializer can reach the private setter only because of [JsonInclude]. This
            // default keeps Properties non-null when the object is built in code.
            Properties = new List<Dictionary<string, string>>();
        }
    }
}
