using DSACoreInterop;
using static Intel.DSA.CommonCore.Global;
using Intel.DSA.CommonCore.Helpers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace BelleZo.Models
{
    /// <summary>
    /// A mutable device.
    /// </summary>
    public class MutableDevice
    {
        /// <summary>
        /// Gets or sets a text string which uniquely identifies the device on the system.
        /// </summary>
        public string DeviceId { get; set; }

        /// <summary>
        /// Gets a list of hardware IDs.
        /// </summary>
        public List<string> HardwareIds { get; private set; }

        /// <summary>
        /// Gets a list of compatible IDs.
        /// </summary>
        public List<string> CompatibleIds { get; private set; }

        /// <summary>
        /// Gets or sets a ClassGuid string for the device.
        /// </summary>
        public string ClassGuid { get; set; }

        /// <summary>
        /// Gets or sets a name for the device.  This name may be taken from the Friendly Name property, or the Device Description property.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets a device description string.
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Gets or sets a text string indicating the device manufacturer.
        /// </summary>
        public string Manufacturer { get; set; }

        /// <summary>
        /// Gets or sets a uint value indicating whether the device is enabled, how it is loaded,
        /// and what type of device it is.  This is set to the combination of one or more
        /// DeviceType values.  The default value is DeviceType.None.
        /// </summary>
        public uint Type { get; set; }

        /// <summary>
        /// Gets or sets whether the device is present.  For removable devices, this property is only
        /// used for a removable device that is removed. For local devices, Windows Presents will always be set.
        /// </summary>
        public bool IsPresent { get; set; }

        /// <summary>
        /// Gets or sets a text string identifying the parent device for this device, if applicable.
        /// </summary>
        public string ParentDeviceId { get; set; }

        /// <summary>
        /// Gets or sets a List of child device text strings for a device that uniquely identify a device, if any.
        /// </summary>
        public List<string> ChildrenDeviceIds { get; set; }

        /// <summary>
        /// Gets or sets whether the device is removable by the user (including devices such as USB keyboards).
        /// This property is only meaningful for a local device that is not a root device, a child device,
        /// or a boot device.
        /// </summary>
        public bool IsRemovable { get; set; }

        /// <summary>
        /// Gets a List of drivers associated with a device.
        /// </summary>
        public List<MutableDriver> Drivers { get; private set; }

        /// <summary>
        /// Gets or sets the interop's Device object.
        /// </summary>
        internal DSACoreInterop.Device InteropDevice { get; set; }

        /// <summary>
        /// Gets a List of included hardware IDs. If a device does not have an included
        /// hardware ID, this List will be empty.
        /// </summary>
        internal List<string> HardwareIdsForComparison { get; private set; }

        /// <summary>
        /// Default Ctor.
        /// </summary>
        public MutableDevice()
        {
            // The lists are created first so every constructor starts with empty, non-null
            // collections.
            CommonConstructor();
        }

        /// <summary>
        /// Constructs a MutableDevice from an InteropDevice.
        /// </summary>
        /// <param name="interopDevice">The interop device to copy from.</param>
        public MutableDevice(DSACoreInterop.Device interopDevice)
        {
            // Order matters: the lists must exist before LoadRequiredFields adds to HardwareIds.
            // This path loads only the required fields. Name, description and the rest, along with
            // HardwareIdsForComparison, stay empty until FinishLoadingInteropData is called.
            CommonConstructor();
            InteropDevice = interopDevice;
            LoadRequiredFields();
        }

        /// <summary>
        /// Constructs a MutableDevice from a device ID.
        /// </summary>
        /// <param name="deviceId">The device ID to copy from.</param>
        public MutableDevice(string deviceId)
        {
            CommonConstructor();
            // Loading by device ID reads everything at once, including the comparison list.
            InteropDevice = new DSACoreInterop.Device(deviceId);
            LoadRequiredFields();
            FinishLoadingInteropData();
        }

        /// <summary>
        /// Complete loading of interop device data.
        /// </summary>
        internal void FinishLoadingInteropData()
        {
            // With no interop device, only the comparison list is rebuilt, from whatever
            // HardwareIds already holds.
            if (InteropDevice != null)
            {
                Name = CrossSolutionCommon.FixSymbols(InteropDevice?.Name);

                // This appends rather than replaces, so a second call duplicates the entries in
                // CompatibleIds and ChildrenDeviceIds.
                foreach (string compatibleId in InteropDevice.CompatibleIds)
                {
                    CompatibleIds.Add(string.Copy(compatibleId));
                }

                Description = InteropDevice.Description != null ? string.Copy(InteropDevice.Description) : null;
                Manufacturer = InteropDevice.Manufacturer != null ? string.Copy(InteropDevice.Manufacturer) : null;
                Type = InteropDevice.Type;
                IsPresent = InteropDevice.IsPresent;
                ParentDeviceId = InteropDevice.Parent;

                foreach (string childDeviceId in InteropDevice.Children)
                {
                    ChildrenDeviceIds.Add(string.Copy(childDeviceId));
                }

                IsRemovable = InteropDevice.IsRemovable;
            }

            // This must follow LoadRequiredFields, because it reads HardwareIds.
            SetHardwareIdsForComparison();
        }

        private void CommonConstructor()
        {
            HardwareIds = new List<string>();
            CompatibleIds = new List<string>();
            ChildrenDeviceIds = new List<string>();
            Drivers = new List<MutableDriver>();
            HardwareIdsForComparison = new List<string>();
        }

        private void LoadRequiredFields()
        {
            // Earlier exceptions are cleared so that only those raised while reading these fields
            // are logged below. They are traced, not rethrown.
            InteropDevice.ClearExceptions();
            // string.Copy throws ArgumentNullException on null, so a null DeviceId is not
            // tolerated, unlike ClassGuid on the next line.
            DeviceId = string.Copy(InteropDevice.DeviceId);
            ClassGuid = InteropDevice.ClassGuidString != null ? string.Copy(InteropDevice.ClassGuidString) : null;
            foreach (string hardwareId in InteropDevice.HardwareIds)
            {
                HardwareIds.Add(string.Copy(hardwareId));
            }
            if (InteropDevice.Exceptions.Count > 0)
            {
                foreach (Exception e in InteropDevice.Exceptions)
                {
                    Logging.TraceError(string.Format("{0}", e), GetType(), "LoadRequiredFields");
                }
            }
        }

        /// <summary>
        /// Determines whether a device contains a hardware ID that matches a supported hardware ID.
        /// </summary>
        /// <returns>True if the device contains a hardware ID that matches a supported hardware ID,
        /// otherwise false.</returns>
        public bool IncludeDevice()
        {
            // Returns true on the first pattern that matches any hardware ID. Empty HardwareIds or
            // an empty pattern list gives false.
            foreach (Regex includedHardwareIdPattern in CrossSolutionCommon.IncludedHardwareIdPatterns)
            {
                foreach (string hardwareId in HardwareIds)
                {
                    if (includedHardwareIdPattern.IsMatch(hardwareId))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Determines whether or not a device is a SCSI Device.
        /// </summary>
        /// <returns>True if device is a SCSI Device, otherwise false.</returns>
        public bool IsScsiDevice()
        {
            foreach (string hardwareId in HardwareIds)
            {
                // This is a case-insensitive prefix test, so a lowercase "scsi\" prefix also
                // counts.
                if (hardwareId.StartsWith("SCSI\\", StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Determines whether or not a device is an IDE Device.
        /// </summary>
        /// <returns>True if device is an IDE Device, otherwise false.</returns>
        public bool IsIdeDevice()
        {
            foreach (string hardwareId in HardwareIds)
            {
                if (hardwareId.StartsWith("IDE\\", StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Set the list of hardware IDs for comparison.
        /// </summary>
        public void SetHardwareIdsForComparison()
        {
            // Only the matched part of each hardware ID is kept, not the whole ID. Duplicates are
            // dropped using case-sensitive equality.
            List<string> hardwareIdsForComparison = new List<string>();
            foreach (Regex includedHardwareIdPattern in CrossSolutionCommon.IncludedHardwareIdPatterns)
            {
                foreach (string hardwareId in HardwareIds)
                {
                    Match m = includedHardwareIdPattern.Match(hardwareId);
                    if (m.Success)
                    {
                        if (!hardwareIdsForComparison.Contains(m.Value))
                        {
                            hardwareIdsForComparison.Add(m.Value);
                        }
                    }
                }
            }
            // Entries are sorted by their number of '&' characters, most first: "A&B&C" (2) comes
            // ahead of "A&B" (1). OrderByDescending is stable, so ties keep pattern order, then
            // hardware-ID order. A new list replaces the old one.
            HardwareIdsForComparison = hardwareIdsForComparison.OrderByDescending(hardwareId => hardwareId.Length - hardwareId.Replace("&", "").Length).ToList();
        }
    }
}
