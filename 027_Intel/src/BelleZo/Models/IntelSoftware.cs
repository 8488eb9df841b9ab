/*
 * Describes one installed software item with its version, size, install date, update flags and
 * applicable update ids.
 */
using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;

#pragma warning disable 1591

namespace BelleZo.Models
{
    public class IntelSoftware
    {
        public string Name { get; set; }

        public List<int> UpdateIds { get; set; }

        public bool UpdateApplicable { get; set; }

        public bool UpToDate { get; set; }

        public string Version { get; set; }

        public long Size { get; set; }

        public string InstallDate { get; set; }

        public bool NeedsUpdate { get; set; }

        /// <summary>
        /// UpdateIds starts empty, but its public setter lets any caller or the deserializer
        /// replace it.
        /// </summary>
        public IntelSoftware()
        {
            UpdateIds = new List<int>();
        }
    }
}
