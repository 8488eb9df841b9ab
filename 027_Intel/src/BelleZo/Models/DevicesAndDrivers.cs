/*
 * Maps category keys to categories of devices; the constructor starts with an empty map, which a
 * caller or the deserializer may replace.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

#pragma warning disable 1591

namespace BelleZo.Models
{
    public class DevicesAndDrivers
    {
        public Dictionary<string, Category> Categories { get; set; }

        public DevicesAndDrivers()
        {
            Categories = new Dictionary<string, Category>();
        }
    }
}
