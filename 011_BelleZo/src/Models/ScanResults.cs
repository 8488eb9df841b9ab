using System.Collections.Generic; //List
using System.Diagnostics.CodeAnalysis;
using System.Text.Json;

namespace BelleZo.Models
{
    /// <summary>
    /// Everything one scan reports to the UI, passed as JSON through ToString and FromJson. There
    /// is no constructor, so every list and object property stays null until it is set or
    /// deserialized.
    /// </summary>
    public class ScanResults
    {
        /// <summary>
        /// Gets or sets a value indicating whether the current results are from cache versus live.
        /// </summary>
        public bool FromCache { get; set; }
        
        /// <summary>
        /// Gets or sets a value indicating whether installs should start automatically.
        /// </summary>
        public bool AutoStartInstall { get; set; }
        
        /// <summary>
        /// Gets or sets the IDs of the available updates to install automatically.
        /// </summary>
        public List<int> AutoStartAvailableUpdateIds { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether there is at least one available software update applicable to this PC.
        /// </summary>
        public bool AnyApplicableSoftware { get; set; }

        /// <summary>
        /// Gets or sets the name of the PC manufacturer based on data in SMBIOS.
        /// </summary>
        public string ManufacturerName { get; set; }

        /// <summary>
        /// Gets or sets the manufacturer support link of the PC manufacturer.
        /// </summary>
        public string ManufacturerSupportLink { get; set; }

        /// <summary>
        /// Gets or sets the manufacturer software link of the PC manufacturer.
        /// </summary>
        public string ManufacturerSoftwareLink { get; set; }

        /// <summary>
        /// Gets or sets the last updated date string.
        /// </summary>
        public string LastUpdatedDate { get; set; }

        /// <summary>
        /// Gets or sets the list of available updates/installs, if any.
        /// </summary>
        public List<AvailableUpdate> AvailableUpdates { get; set; }

        /// <summary>
        /// Gets or sets the list of hidden updates, if any.
        /// </summary>
        public List<AvailableUpdate> HiddenUpdates { get; set; }

        /// <summary>
        /// Gets or sets the scan "install history" data, which is actually all currently installed Intel software, if any.
        /// </summary>
        public List<InstallHistoryEntry> InstallHistory { get; set; }

        /// <summary>
        /// Gets or sets any pending downloads.
        /// </summary>
        public List<DownloadStatus> DownloadProgress { get; set; }

        /// <summary>
        /// Gets or sets any in progress installs.
        /// </summary>
        public List<InstallStatus> InstallProgress { get; set; }

        /// <summary>
        /// Gets or sets the total number of install history pages there are to display.
        /// </summary>
        public int TotalInstallHistoryPages { get; set; }

        /// <summary>
        /// Gets or sets the list of messages, if any.
        /// </summary>
        public List<UiMessage> Messages { get; set; }

        /// <summary>
        /// Gets or sets the list of hidden messages, if any. Hidden messages will not be shown for the specified hidden duration, from the time the user selects the hide option.
        /// </summary>
        public List<UiMessage> HiddenMessages { get; set; }

        /// <summary>
        /// Gets or sets "This PC" data.
        /// </summary>
        public ThisPc ThisPc { get; set; }

        /// <summary>
        /// Gets or sets the scan "Devices and Drivers" data.
        /// </summary>
        public DevicesAndDrivers DevicesAndDrivers { get; set; }

        /// <summary>
        /// Gets or sets the list of installed software.
        /// </summary>
        public List<IntelSoftware> IntelSoftware { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether DSA is currently self-updating and the UI should not attempt to do anything until we're done.
        /// </summary>
        public bool IsSelfUpdating { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether a reboot is needed but we couldn't reboot automatically (e.g. predownload)
        /// </summary>
        public bool IsWaitingForReboot { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this DSA is older than the latest released version.
        /// </summary>
        public bool IsOutOfDate { get; set; }

        /// <summary>
        /// Returns the serialized/raw JSON of this class.
        /// </summary>
        /// <returns>The serialized/raw JSON of this class.</returns>
        public override string ToString()
        {
            // Uses default serializer options, so property names keep their declared casing.
            // Dictionary keys in Categories, ThisPc and the property lists are written unchanged.
            return JsonSerializer.Serialize(this);
        }

        /// <summary>
        /// Converts the serialized/raw JSON string into an instance of this class.
        /// </summary>
        /// <param name="json">The serialized/raw JSON.</param>
        /// <returns>An instance of this class with all properties filled.</returns>
        [SuppressMessage("Microsoft.Usage", "CA2201:DoNotRaiseReservedExceptionTypes", Justification = "I need an instance of this parent class, not the Systems or base class. " +
            "Unit testing has been looked at for the parent class, I don't know how can test for all the exceptions that are thrown here.")]
        public static ScanResults FromJson(string json)
        {
            ScanResults results = null;

            // Null, empty or whitespace input returns null without calling the deserializer.
            // Malformed JSON still throws JsonException, and the literal null also yields null.
            if (!string.IsNullOrWhiteSpace(json))
            {
                // Case-insensitive matching lets camelCase names bind as well as the casing
                // ToString writes. Options are built per call.
                var options = new JsonSerializerOptions
                {
                    PropertyNameCaseInsensitive = true
                };
                // Each InstallHistory item is built through its parameterless constructor. That
                // resets the shared static time conversion of InstallHistoryEntry to local time.
                results = JsonSerializer.Deserialize<ScanResults>(json, options);
            }
                
            return results;
        }
    }
}
