/*
 * Describes the shape of Rebar.json and deserializes it. It holds Arc device ID fragments, Intel
 * chipset series with their device lists, and resizable BAR support per OEM and chipset series.
 */
using Intel.DSA.CommonCore.Rules.Models;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace DSAArcDetect64.Models
{
    public class Config
    {
        public List<string> ArcDevices { get; set; }
        public List<ChipsetConfig> IntelChipsets { get; set; }
        public List<OemCompatibilityConfig> OemCompatibility { get; set; }

        public class OemCompatibilityConfig
        {
            public string Name { get; set; }
            public List<OemChipsetCompatibilityConfig> ChipsetCompatibility { get; set; }
        }

        public class OemChipsetCompatibilityConfig
        {
            public string Series { get; set; }
            public ReBarSupported ReBarSupported { get; set; }
        }
        /// <summary>
        /// Without a JSON enum converter, System.Text.Json reads these as numbers in declaration
        /// order: 0 Never, 1 No, 2 Partial, 3 Yes.
        /// </summary>
        public enum ReBarSupported
        {
            Never,
            No,
            Partial,
            Yes
        }
        /// <summary>
        /// Blocks on the async deserializer. Property names match case-insensitively.
        /// </summary>
        public static Config LoadFromJsonStream(Stream utf8Stream)
        {
            JsonSerializerOptions options = new JsonSerializerOptions
            {
                PropertyNameCaseInsensitive = true,
            };
            return JsonSerializer.DeserializeAsync<Config>(utf8Stream, options).GetAwaiter().GetResult();
        }
    }
}
