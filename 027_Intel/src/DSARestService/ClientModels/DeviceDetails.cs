/*
 * Describes one device as a node in a tree, since Children holds sub-devices of the same type.
 * Each node carries update state, an optional message, and lists of key/value property sets for
 * driver, firmware, general data and drives. Every collection property is get-only, so the
 * constructors must fill them: the parameterless one creates empty lists, and the JSON constructor
 * keeps the supplied lists or uses empty ones when they are null.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace DSARestService.ClientModels
{
    public class DeviceDetails
    {
        public string Name { get; set; }
        public List<int> UpdateIds { get; }

        public int UpdateType { get; set; }

        public bool UpdateApplicable { get; set; }
        public bool UpToDate { get; set; }
        public bool ShowMessage { get; set; }
        public string Message { get; set; }
        /// <summary>
        /// Each list entry is its own dictionary, so one device can hold several separate property
        /// sets.
        /// </summary>
        public List<Dictionary<string, string>> DriverProperties { get; }
        public List<Dictionary<string, string>> FirmwareProperties { get; }
        public List<Dictionary<string, string>> Properties { get; }
        public List<DriveDetails> Drives { get; }
        public List<DeviceDetails> Children { get; }

        public DeviceDetails()
        {
            UpdateIds = new List<int>();
            DriverProperties = new List<Dictionary<string, string>>();
            FirmwareProperties = new List<Dictionary<string, string>>();
            Properties = new List<Dictionary<string, string>>();
            Drives = new List<DriveDetails>();
            Children = new List<DeviceDetails>();
        }

        /// <summary>
        /// System.Text.Json needs this constructor because the collections have no setters. It
        /// matches parameters to properties by name, so renaming one without the other breaks
        /// deserialization of that field.
        /// </summary>
        [JsonConstructor]
        public DeviceDetails(string name, List<int> updateIds, int updateType, bool updateApplicable, bool upToDate, bool showMessage, string message,
            List<Dictionary<string, string>> driverProperties, List<Dictionary<string, string>> firmwareProperties, List<Dictionary<string, string>> properties, List<DriveDetails> drives, List<DeviceDetails> children)
        {
            Name = name;
            UpdateIds = updateIds ?? new List<int>();
            UpdateType = updateType;
            UpdateApplicable = updateApplicable;
            UpToDate = upToDate;
            ShowMessage = showMessage;
            Message = message;
            DriverProperties = driverProperties ?? new List<Dictionary<string, string>>();
            FirmwareProperties = firmwareProperties ?? new List<Dictionary<string, string>>();
            Properties = properties ?? new List<Dictionary<string, string>>();
            Drives = drives ?? new List<DriveDetails>();
            Children = children ?? new List<DeviceDetails>();
        }
    }
}
