using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace DSARestService.ClientModels
{
    /// <summary>
    /// Details about a device on this system.
    /// </summary>
    public class DeviceDetails
    {
        /// <summary>
        /// The name of the device.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Update IDs that apply to this device
        /// </summary>
        public List<int> UpdateIds { get; }

        /// <summary>
        /// If the update status is OSUpdateAvailable, these are the update types it affects.
        /// </summary>
        public int UpdateType { get; set; }

        /// <summary>
        /// Set to false if there is no update available.
        /// </summary>
        public bool UpdateApplicable { get; set; }

        /// <summary>
        /// Set to true if it is up to date.
        /// </summary>
        public bool UpToDate { get; set; }

        /// <summary>
        /// True if the message string entry should be shown below the Component Properties.
        /// </summary>
        public bool ShowMessage { get; set; }

        /// <summary>
        /// Message attached to this device
        /// </summary>
        public string Message { get; set; }

        /// <summary>
        /// Driver properties, if this is a device component
        /// </summary>
        public List<Dictionary<string, string>> DriverProperties { get; }

        /// <summary>
        /// Firmware properties, if this is a device component
        /// </summary>
        public List<Dictionary<string, string>> FirmwareProperties { get; }

        /// <summary>
        /// Properties for the device, if this is a device component.
        /// </summary>
        public List<Dictionary<string, string>> Properties { get; }

        /// <summary>
        /// Drives attached to the device, if this is a device component
        /// </summary>
        public List<DriveDetails> Drives { get; }

        /// <summary>
        /// Children of the device
        /// </summary>
        public List<DeviceDetails> Children { get; }

        /// <summary>
        /// Default constructor.
        /// </summary>
        public DeviceDetails()
        {
            // All collections are get-only, and ResponseAdapter adds to them right after
            // construction, so each must start here as an empty list.
            UpdateIds = new List<int>();
            DriverProperties = new List<Dictionary<string, string>>();
            FirmwareProperties = new List<Dictionary<string, string>>();
            Properties = new List<Dictionary<string, string>>();
            Drives = new List<DriveDetails>();
            Children = new List<DeviceDetails>();
        }

        /// <summary>
        /// Constructor used for reserialization.
        /// </summary>
        /// <param name="name">The name of the device</param>
        /// <param name="updateIds">Update IDs that apply to this device.</param>
        /// <param name="updateType">The update types this device is affected by.</param>
        /// <param name="updateApplicable">Set to false if there is no update available.</param>
        /// <param name="upToDate">If it is up to date.</param>
        /// <param name="showMessage">True if the message string entry should be shown below the Component Properties.</param>
        /// <param name="message">Message attached to this device</param>
        /// <param name="driverProperties">Driver properties</param>
        /// <param name="firmwareProperties">Firmware properties</param>
        /// <param name="properties">Properties</param>
        /// <param name="drives">Drives attached to the device</param>
        /// <param name="children">Children of the device</param>
        [JsonConstructor]
        public DeviceDetails(
            string name,
            List<int> updateIds, 
            int updateType, 
            bool updateApplicable, 
            bool upToDate,
            bool showMessage,
            string message,
            List<Dictionary<string, string>> driverProperties, 
            List<Dictionary<string, string>> firmwareProperties,
            List<Dictionary<string, string>> properties, 
            List<DriveDetails> drives, 
            List<DeviceDetails> children)
        {
            Name = name;
            // Collections absent from the JSON arrive as null. Each is replaced with an empty
            // list, so the get-only properties are never null after deserialization.
            UpdateIds = updateIds ?? new List<int>();
            // UpdateType is the integer value of the component's update type enum, as cast by
            // ResponseAdapter.
            UpdateType = updateType;
            UpdateApplicable = updateApplicable;
            UpToDate = upToDate;
            ShowMessage = showMessage;
            Message = message;
            // Each entry in the three property lists is a dictionary with exactly the keys "Name"
            // and "Value", as built by ResponseAdapter.CreateNameValuePair.
            DriverProperties = driverProperties ?? new List<Dictionary<string, string>>();
            FirmwareProperties = firmwareProperties ?? new List<Dictionary<string, string>>();
            Properties = properties ?? new List<Dictionary<string, string>>();
            // Each drive groups the attributes of one category that is not DriverDetails,
            // FirmwareDetails or DeviceDetails, and is captioned with that category name.
            Drives = drives ?? new List<DriveDetails>();
            // Children are DeviceDetails too, so nested devices deserialize through this same
            // constructor at every level.
            Children = children ?? new List<DeviceDetails>();
        }
    }
}
