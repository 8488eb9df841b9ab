/*
 * Top-level client model gathering one scan's output: available and hidden updates, install
 * history, download and install progress, messages, PC details, devices and software, plus status
 * flags. ToString and FromJson convert it to and from JSON text with System.Text.Json. The
 * property names therefore set the JSON shape.
 */
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;
using BelleZo.Models;

namespace DSARestService.ClientModels
{
    public class ScanResults
    {
        public bool AutoStartInstall { get; set; }
        public List<int> AutoStartAvailableUpdateIds { get; set; }
        public bool AnyApplicableSoftware { get; set; }        
        public string ManufacturerName { get; set; }
        public string ManufacturerSupportLink { get; set; }
        public string ManufacturerSoftwareLink { get; set; }
        public string LastUpdatedDate { get; set; }
        public List<AvailableUpdate> AvailableUpdates { get; set; }
        public List<AvailableUpdate> HiddenUpdates { get; set; }
        public List<InstallHistoryEntry> InstallHistory { get; set; }
        public List<DownloadStatus> DownloadProgress { get; set; }
        public List<InstallStatus> InstallProgress { get; set; }

        public int TotalInstallHistoryPages { get; set; }
        public List<UiMessage> Messages { get; set; }
        public List<UiMessage> HiddenMessages { get; set; }        
        public ThisPc ThisPc { get; set; }
        public DevicesAndDrivers DevicesAndDrivers { get; set; }
        public List<IntelSoftware> IntelSoftware { get; set; }
        public bool IsSelfUpdating { get; set; }
        public bool IsWaitingForReboot { get; set; }
        public bool IsOutOfDate { get; set; }

        /// <summary>
        /// Serializes with default options, so property names keep their Pascal case; FromJson can
        /// still read the text back because it matches names without regard to case.
        /// </summary>
        public override string ToString()
        {
            return JsonSerializer.Serialize(this);
        }

        /// <summary>
        /// Returns null for null, empty or whitespace-only input instead of throwing. Malformed
        /// JSON still throws a JsonException from the deserializer.
        /// </summary>
        public static ScanResults FromJson(string json)
        {
            ScanResults data = null;
            if (!string.IsNullOrWhiteSpace(json))
            {
                var options = new JsonSerializerOptions
                {
                    PropertyNameCaseInsensitive = true,
                };
                data = JsonSerializer.Deserialize<ScanResults>(json, options);
            }
            return data;
        }
    }
}
