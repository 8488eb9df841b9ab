using System.Collections.Generic; //List

namespace BelleZo.Models
{
    /// <summary>
    /// Contains details of a device.
    /// </summary>
    public class DeviceDetails
    {
        /// <summary>
        /// Gets or sets the device name.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets the IDs of all updates that apply to the device.
        /// </summary>
        public List<int> UpdateIds { get;}

        /// <summary>
        /// Gets or sets the type of update available for the device.
        /// </summary>
        public int UpdateType { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether any updates apply for the device.
        /// </summary>
        public bool UpdateApplicable { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the device driver is up to date.
        /// </summary>
        public bool UpToDate { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the user needs to install the driver.
        /// </summary>
        public bool NeedsUpdate { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the installed driver message needs to be displayed.
        /// </summary>
        public bool ShowMessage { get; set; }

        /// <summary>
        /// Gets or sets the installed driver message.
        /// </summary>
        public string Message { get; set; }

        /// <summary>
        /// Gets or sets the current driver version.
        /// </summary>
        public string CurrentDriverVersion { get; set; }

        /// <summary>
        /// Gets the driver properties of the device.
        /// </summary>
        public List<Dictionary<string, string>> DriverProperties { get; }

        /// <summary>
        /// Gets the firmware properties of the device.
        /// </summary>
        public List<Dictionary<string, string>> FirmwareProperties { get; }

        /// <summary>
        /// Gets additional properties of the device.
        /// </summary>
        public List<Dictionary<string, string>> Properties { get; }

        /// <summary>
        /// Gets additional details about storage drives.
        /// </summary>
        public List<DriveDetails> Drives { get; }

        /// <summary>
        /// Gets child devices connected to the device.
        /// </summary>
        public List<DeviceDetails> Children { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="DeviceDetails"/> class.
        /// </summary>
        public DeviceDetails()
        {
            // The collections are get-only: they can be filled but not replaced. Starting them
            // empty means readers never meet null.
            UpdateIds = new List<int>();
            DriverProperties = new List<Dictionary<string, string>>();
            FirmwareProperties = new List<Dictionary<string, string>>();
            Properties = new List<Dictionary<string, string>>();
            Drives = new List<DriveDetails>();
            Children = new List<DeviceDetails>();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DeviceDetails"/> class.
        /// </summary>
        /// <param name="name">The device name.</param>
        /// <param name="updateIds">The IDs of all updates that apply to the device.</param>
        /// <param name="updateType">The type of update available for the device.</param>
        /// <param name="updateApplicable">A value indicating whether any updates apply for the device.</param>
        /// <param name="upToDate">A value indicating whether the device driver is up to date.</param>
        /// <param name="needsUpdate">A value indicating whether the user needs to install the driver.</param>
        /// <param name="showMessage">A value indicating whether the installed driver message needs to be displayed.</param>
        /// <param name="message">The installed driver message.</param>
        /// <param name="driverProperties">The driver properties of the device.</param>
        /// <param name="firmwareProperties">The firmware properties of the device.</param>
        /// <param name="properties">Additional properties of the device.</param>
        /// <param name="drives">Additional details about storage drives.</param>
        /// <param name="children">Child devices connected to the device.</param>
        [System.Text.Json.Serialization.JsonConstructor]
        public DeviceDetails(string name, List<int> updateIds, int updateType, bool updateApplicable, bool upToDate, bool needsUpdate, bool showMessage, string message, List<Dictionary<string, string>> driverProperties, List<Dictionary<string, string>> firmwareProperties, List<Dictionary<string, string>> properties, List<DriveDetails> drives, List<DeviceDetails> children)
        {
            // The deserializer must bind through this constructor because the collection
            // properties have no setters. Parameters match properties by name.
            // CurrentDriverVersion is not a parameter, so it is set through its setter after
            // construction.
            Name = name;
            // Lists passed in are stored as given, so later changes by the caller show through
            // here. A missing or null list becomes an empty one, keeping the same non-null rule as
            // the parameterless constructor.
            UpdateIds = updateIds ?? new List<int>();
            UpdateType = updateType;
            UpdateApplicable = updateApplicable;
            UpToDate = upToDate;
            NeedsUpdate = needsUpdate;
            ShowMessage = showMessage;
            Message = message;
            DriverProperties = driverProperties ?? new List<Dictionary<string, string>>();
            FirmwareProperties = firmwareProperties ?? new List<Dictionary<string, string>>();
            Properties = properties ?? new List<Dictionary<string, string>>();
            Drives = drives ?? new List<DriveDetails>();
            // Children nests DeviceDetails within itself. When reading JSON, nesting depth is
            // bounded only by the serializer's maximum depth, which defaults to 64.
            Children = children ?? new List<DeviceDetails>();
        }
    }
}
