/*
 * Named group of devices. Devices has no setter, so both constructors fill it; the JSON
 * constructor turns a null or missing array into an empty list, so Devices is never null.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace DSARestService.ClientModels
{
    public class Category
    {
        public string Name { get; set; }
        public List<DeviceDetails> Devices { get; }

        public Category()
        {
            Devices = new List<DeviceDetails>();
        }

        [JsonConstructor]
        public Category(string name, List<DeviceDetails> devices)
        {
            Name = name;
            Devices = devices ?? new List<DeviceDetails>();
        }
    }
}
