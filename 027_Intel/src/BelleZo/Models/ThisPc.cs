/*
 * Describes the machine by name and by key-value maps for BIOS, motherboard and operating system.
 */
using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;

#pragma warning disable 1591

namespace BelleZo.Models
{
    public class ThisPc
    {
        /// <summary>
        /// Each map starts empty, while the setters still let a caller or the deserializer replace
        /// it.
        /// </summary>
        public ThisPc()
        {
            Bios = new Dictionary<string, string>();
            Motherboard = new Dictionary<string, string>();
            OperatingSystem = new Dictionary<string, string>();
        }

        public string Name { get; set; }

        public Dictionary<string, string> Bios { get; set; }

        public Dictionary<string, string> Motherboard { get; set; }

        public Dictionary<string, string> OperatingSystem { get; set; }
    }
}
