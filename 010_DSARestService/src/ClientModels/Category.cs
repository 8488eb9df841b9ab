using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace DSARestService.ClientModels
{
    /// <summary>
    /// A category of devices.
    /// </summary>
    public class Category
    {
        /// <summary>
        /// Name of the category
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Devices in this category
        /// </summary>
        public List<DeviceDetails> Devices { get; }

        /// <summary>
        /// Default constructor.
        /// </summary>
        public Category()
        {
            Devices = new List<DeviceDetails>();
        }

        /// <summary>
        /// Constructor used for deserialization.
        /// </summary>
        /// <param name="name">Name of the category.</param>
        /// <param name="devices">Devices in this category.</param>
        [JsonConstructor]
        public Category(string name, List<DeviceDetails> devices)
        {
            Name = name;
            // Devices is get-only, so the JSON serializer can set it only through this
            // constructor. A missing or null devices value becomes an empty list, so Devices is
            // never null.
            Devices = devices ?? new List<DeviceDetails>();
        }
    }
}
