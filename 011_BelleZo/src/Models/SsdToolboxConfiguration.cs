using Intel.DSA.CommonCore.Controllers;
using Newtonsoft.Json;
using System;
using System.Linq;
using System.Runtime.Serialization;

using Intel.DSA.CommonCore.Models;
using static Intel.DSA.CommonCore.Global;

namespace BelleZo.Models
{
    [DataContract]
    public class SsdToolboxConfiguration : SoftwareConfiguration
    {
        [DataMember]
        public DownloadCenterFile DriveDetectFile { get; private set; }

        [DataMember]
        public DownloadCenterFile FirmwareMappingFile { get; private set; }

        public SsdToolboxConfiguration(DownloadCenterRecord record, Manifest manifest, uint osId) 
            : base(record, manifest, osId)
        {
            this.DriveDetectFile = record.Files.FirstOrDefault(f =>
                f.Name.Equals("drive_detect.xml", StringComparison.OrdinalIgnoreCase));

            this.FirmwareMappingFile = record.Files.FirstOrDefault(f =>
                f.Name.Equals("firmware_mapping.xml", StringComparison.OrdinalIgnoreCase));
        }
    }
}
