/*
 * Holds the Arc detection result and writes it out as JSON with Newtonsoft's default settings,
 * using property names as declared.
 */
using Intel.DSA.CommonCore.Rules.Enums;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Intel.DSA.CommonCore.Rules.Models
{
    /// <summary>
    /// Result of the Intel Arc / Resizable BAR detection (DSAArcDetect64 json output).
    /// </summary>
    public class ArcOutput
    {
        public bool ArcPresent { get; set; }

        /// <summary>
        /// FoundDeviceIds starts as an empty list; ChipsetDevices has no initializer, so it stays
        /// null and serializes as null until set.
        /// </summary>
        public List<string> FoundDeviceIds { get; set; } = new List<string>();

        public bool IsMobileFormFactor { get; set; }

        public string ProcessorVendor { get; set; }

        public List<string> ChipsetDevices { get; set; }

        public bool ShowMessage { get; set; }

        public MessageIds MessageId { get; set; }

        public string SerializeToJson()
        {
            return JsonConvert.SerializeObject(this);
        }
    }
}
