using System.Collections.Generic;

namespace DSARestService.ClientModels
{
    /// <summary>
    /// A collection of Devices and Drivers
    /// </summary>
    public class DevicesAndDrivers
    {
        /// <summary>
        /// The categories of Devices
        /// </summary>
        public Dictionary<string, Category> Categories { get; set; }

        /// <summary>
        /// Default constructor.
        /// </summary>
        public DevicesAndDrivers()
        {
            // Starts empty so the object is never sent with a null map. ResponseAdapter replaces
            // it with a map keyed by category name.
            Categories = new Dictionary<string, Category>();
        }
    }
}
