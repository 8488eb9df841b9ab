/*
 * One upgrade rule: a drive of this module and config id that runs any version in FromVersions can
 * move to ToVersion. FromVersions starts as an empty list.
 */
using System.Collections.Generic;

namespace BelleZo.Models
{
    public class FirmwareMap
    {
        public List<string> FromVersions { get; set; }

        public string ToVersion { get; set; }

        public string ModuleName { get; set; }

        public string ConfigId { get; set; }

        public FirmwareMap()
        {
            this.FromVersions = new List<string>();
        }
    }
}
