using System.Collections.Generic; 	//List


namespace BelleZo.Models
{
    /// <summary>
    /// Contains a list of all device details broken into categories that are currently displayed in the tool.
    /// </summary>
    public class DevicesAndDrivers
    {
        /// <summary>
        /// Gets or sets the details of all devices. Categories are added as the key in a dictionary.
        /// </summary>
        public Dictionary<string, Category> Categories { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="DevicesAndDrivers"/> class.
        /// </summary>
        public DevicesAndDrivers()
        {
            // Starts empty rather than null. The public setter still allows replacing it,
            // including with null.
            Categories = new Dictionary<string, Category>();
        }
    }
}
