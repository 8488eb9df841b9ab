using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Runtime.Serialization;

namespace BelleZo.Models
{
    /// <summary>
    /// The Device class is a wrapper around the interop's Device class.
    /// </summary>
    [DataContract]
    public class Device
    {
        #region Public Properties

        /// <summary>
        /// Gets a text string which uniquely identifies the device on the system.
        /// </summary>
        [DataMember]
        public string DeviceId { get; private set; }

        /// <summary>
        /// Gets a read-only list of hardware IDs for the device.
        /// </summary>
        [DataMember]
        public ReadOnlyCollection<string> HardwareIds { get; private set; }

        /// <summary>
        /// Gets a read-only list of compatible IDs for the device.
        /// </summary>
        [DataMember]
        public ReadOnlyCollection<string> CompatibleIds { get; private set; }

        /// <summary>
        /// Gets a ClassGuid string for the device.
        /// </summary>
        [DataMember]
        public string ClassGuid { get; private set; }

        /// <summary>
        /// Gets a name for the device.  This name may be taken from the Friendly Name property, or the Device Description property.
        /// </summary>
        [DataMember]
        public string Name { get; private set; }

        /// <summary>
        /// Gets a device description string.
        /// </summary>
        [DataMember]
        public string Description { get; private set; }

        /// <summary>
        /// Gets a text string indicating the device manufacturer.
        /// </summary>
        [DataMember]
        public string Manufacturer { get; private set; }

        /// <summary>
        /// Gets a uint value indicating whether the device is enabled, how it is loaded,
        /// and what type of device it is.  This is set to the combination of one or more
        /// DeviceType values.  The default value is DeviceType.None.
        /// </summary>
        [DataMember]
        public uint Type { get; private set; }

        /// <summary>
        /// Gets or sets whether the device is present.  For removable devices, this property is only
        /// used for a removable device that is removed. For local devices, Windows Presents will always be set.
        /// </summary>
        [DataMember]
        public bool IsPresent { get; set; }

        /// <summary>
        /// Gets a text string identifying the parent device for this device, if applicable.
        /// </summary>
        [DataMember]
        public string ParentDeviceId { get; private set; }

        /// <summary>
        /// Gets a ReadOnlyCollection of child device text strings for a device that uniquely identify a device, if any.
        /// </summary>
        [DataMember]
        public ReadOnlyCollection<string> ChildrenDeviceIds { get; private set; }

        /// <summary>
        /// Gets or sets whether the device is removable by the user (including devices such as USB keyboards).
        /// This property is only meaningful for a local device that is not a root device, a child device,
        /// or a boot device.
        /// </summary>
        [DataMember]
        public bool IsRemovable { get; set; }

        /// <summary>
        /// Gets a ReadOnlyCollection of drivers associated with a device.
        /// </summary>
        [DataMember]
        public ReadOnlyCollection<Driver> Drivers { get; private set; }

        /// <summary>
        /// Gets the DCA-friendly ClassGuid string for the device.
        /// DCA format: '0123456e-0123-0123-0123-0123456789ab'.
        /// DPInst format: '{0123456E-0123-0123-0123-0123456789AB}'.
        /// </summary>
        [IgnoreDataMember]
        public string DcaClassGuid { get { if (ClassGuid == null) { return null; } string classGuid = ClassGuid; if (classGuid.StartsWith("{") && classGuid.EndsWith("}")) { classGuid = classGuid.Substring(1); classGuid = classGuid.Substring(0, classGuid.Length - 1); } return classGuid.ToLowerInvariant(); } }

        /// <summary>
        /// Gets a ReadOnlyCollection of included hardware IDs. If a device does not have an included
        /// hardware ID, this collection will be empty.
        /// </summary>
        [DataMember]
        public ReadOnlyCollection<string> HardwareIdsForComparison { get; private set; }

        #endregion Public Properties

        #region Constructors

        /// <summary>
        /// Copy constructor.
        /// </summary>
        /// <param name="device">The mutable device to copy from.</param>
        public Device(MutableDevice device)
        {
            // The device must be non-null. Its HardwareIds, CompatibleIds, ChildrenDeviceIds,
            // Drivers and HardwareIdsForComparison must also be non-null, because
            // ReadOnlyCollection throws ArgumentNullException on a null list.
            DeviceId = device.DeviceId;
            // ReadOnlyCollection wraps the list it is given rather than copying it. Later
            // additions to the MutableDevice's HardwareIds, CompatibleIds and ChildrenDeviceIds
            // therefore show up here too.
            HardwareIds = new ReadOnlyCollection<string>(device.HardwareIds);
            CompatibleIds = new ReadOnlyCollection<string>(device.CompatibleIds);
            ClassGuid = device.ClassGuid;
            Name = device.Name;
            Description = device.Description;
            Manufacturer = device.Manufacturer;
            Type = device.Type;
            IsPresent = device.IsPresent;
            ParentDeviceId = device.ParentDeviceId;
            IsRemovable = device.IsRemovable;
            ChildrenDeviceIds = new ReadOnlyCollection<string>(device.ChildrenDeviceIds);
            // Drivers go into a new list, each one built from its MutableDriver. Later additions
            // to the source's driver list do not appear here.
            List<Driver> drivers = new List<Driver>(device.Drivers.Count);
            foreach (var driver in device.Drivers)
            {
                drivers.Add(new Driver(driver));
            }
            Drivers = new ReadOnlyCollection<Driver>(drivers);
            // This wraps the list the source holds at copy time. SetHardwareIdsForComparison
            // assigns a new list to the source, so a later call there is not seen by this Device.
            HardwareIdsForComparison = new ReadOnlyCollection<string>(device.HardwareIdsForComparison);
        }

        #endregion Constructors
    }
}
