using System.Collections.Generic; 	//List


namespace BelleZo.Models
{
    /// <summary>
    /// Contains a device category and its devices.
    /// </summary>
    public class Category
    {
        /// <summary>
        /// Gets or sets the device category value.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets the list of devices and all their properties.
        /// </summary>
        public List<DeviceDetails> Devices { get;}

        /// <summary>
        /// Initializes a new instance of the <see cref="Category"/> class.
        /// </summary>
        public Category()
        {
            // Devices has no setter, so it starts empty here and callers can add to it without a
            // null check.
            Devices = new List<DeviceDetails>();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Category"/> class.
        /// </summary>
        /// <param name="name">The device category value.</param>
        /// <param name="devices">The list of devices and all their properties.</param>
        [System.Text.Json.Serialization.JsonConstructor]
        public Category(string name, List<DeviceDetails> devices)
        {
            this.Name = name;
            // JSON deserialization binds through this constructor. A missing or null devices value
            // becomes an empty list, so Devices is never null.
            this.Devices = devices ?? new List<DeviceDetails>();
        }

    }
}
