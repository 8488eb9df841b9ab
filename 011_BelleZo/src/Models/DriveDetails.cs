using System.Collections.Generic; 	//List

namespace BelleZo.Models
{
    /// <summary>
    /// Contains storage drive details.
    /// </summary>
    public class DriveDetails
    {
        /// <summary>
        /// Gets or sets the drive description.
        /// </summary>
        public string Caption { get; set; }

        /// <summary>
        /// Gets detailed properties of the drive.
        /// </summary>
        [System.Text.Json.Serialization.JsonInclude]
        public List<Dictionary<string, string>> Properties { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="DriveDetails"/> class.
        /// </summary>
        public DriveDetails()
        {
            // JsonInclude lets the deserializer use the private setter. Without it, Properties
            // would keep this empty list after deserializing.
            Properties = new List<Dictionary<string, string>>();
        }
    }
}
