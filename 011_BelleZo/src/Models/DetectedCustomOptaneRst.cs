/*
 * Holds the result of matching a program against a device and a software configuration component,
 * plus extra detection values. Type and MajorVersion are visible only inside the assembly.
 */
using System;

namespace BelleZo.Models
{
    public class DetectedCustomOptaneRst : DetectedProgram
    {
        public uint LearnMoreRecordId { get; set; }

        public bool RunDism { get; set; }

        public Device MatchedDevice { get; set; }

        public SoftwareConfiguration Configuration { get; set; }

        public SoftwareConfigurationComponent MatchedComponent { get; set; }

        internal string Type { get; set; }

        internal int MajorVersion { get; set; }
    }
}
