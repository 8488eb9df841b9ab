/*
 * Carries the full scan outcome as JSON: cache and auto-install flags, manufacturer links,
 * available and hidden updates, install history with its page count, download and install
 * progress, messages, and machine, device and software details. It also holds self-update and
 * reboot-wait flags. ToString and FromJson give the JSON form, and FromJson reads property names
 * case-insensitively.
 */
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;

#pragma warning disable 1591

namespace BelleZo.Models
{
    public class ScanResults
    {
        public bool FromCache { get; set; }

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

        public bool IsSelfUpdating { get; set; } = false;

        public bool IsWaitingForReboot { get; set; } = false;

        /// <summary>
        /// Uses default options, so property names are written as declared; FromJson reads them
        /// back because its matching ignores case.
        /// </summary>
        public override string ToString()
        {
            return JsonSerializer.Serialize(this);
        }

        public static ScanResults FromJson(string json)
        {
            ScanResults result = null;

            // Blank input yields null, and so does the JSON literal null; malformed JSON throws
            // JsonException from the serializer.
            if (!string.IsNullOrWhiteSpace(json))
            {
                JsonSerializerOptions options = new JsonSerializerOptions
                {
                    PropertyNameCaseInsensitive = true
                };

                result = JsonSerializer.Deserialize<ScanResults>(json, options);
            }

            return result;
        }
    }
}
