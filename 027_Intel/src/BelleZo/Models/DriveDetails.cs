/*
 * Describes one drive with a caption and a list of property maps.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

#pragma warning disable 1591

namespace BelleZo.Models
{
    public class DriveDetails
    {
        public string Caption { get; set; }

        /// <summary>
        /// JsonInclude lets the deserializer assign this list despite the private setter.
        /// </summary>
        [JsonInclude]
        public List<Dictionary<string, string>> Properties { get; private set; }

        public DriveDetails()
        {
            Properties = new List<Dictionary<string, string>>();
        }
    }
}
