/*
 * Extends a software configuration record with two firmware data files, picked from its file list
 * by exact name while ignoring case. A file that is missing leaves its property null. The source
 * controller reads each file's Url.
 */
using Intel.DSA.CommonCore.Controllers;
using Newtonsoft.Json;
using System;
using System.Linq;
using System.Runtime.Serialization;

using Intel.DSA.CommonCore.Models;
using static Intel.DSA.CommonCore.Global;
using DownloadCenterFile = BelleZo.Models.SoftwareConfigurationFile;

namespace BelleZo.Models
{
    [DataContract]
    public class SsdToolboxConfiguration : SoftwareConfiguration
    {
        [DataMember]
        public DownloadCenterFile DriveDetectFile { get; private set; }

        [DataMember]
        public DownloadCenterFile FirmwareMappingFile { get; private set; }

        public SsdToolboxConfiguration(SoftwareConfiguration record, uint osId) 
            : base(record, osId)
        {
            // If several files share the name, FirstOrDefault keeps the first one.
            this.DriveDetectFile = record.Files.FirstOrDefault(f =>
                f.Name.Equals("drive_detect.xml", StringComparison.OrdinalIgnoreCase));

            this.FirmwareMappingFile = record.Files.FirstOrDefault(f =>
                f.Name.Equals("firmware_mapping.xml", StringComparison.OrdinalIgnoreCase));
        }
    }
}
