using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace BelleZo.Models
{
    /// <summary>
    /// A data transfer object representing an SDL device component.
    /// </summary>
    [DataContract]
    public class DeviceComponent : SystemComponent
    {
        #region Public Properties

        /// <summary>
        /// The category of the device component.
        /// </summary>
        [DataMember]
        public string Category { get; private set; }

        /// <summary>
        /// Whether the device component is an Intel device.
        /// </summary>
        [DataMember]
        public bool IsIntelDevice { get; private set; }

        /// <summary>
        /// Gets the device component's update type.
        /// </summary>
        [DataMember]
        public UpdateType UpdateType { get; private set; }

        /// <summary>
        /// Gets the device component's children.
        /// </summary>
        [DataMember]
        public List<DeviceComponent> Children { get; private set; }

        #endregion Public Properties

        #region Constructors

        /// <summary>
        /// Device component copy constructor.
        /// </summary>
        /// <param name="deviceComponent">The device component to copy.</param>
        public DeviceComponent(MutableDeviceComponent deviceComponent) : base(deviceComponent)
        {
            // The base constructor receives deviceComponent before this check runs. Here a null
            // argument ends in NullReferenceException, unlike ComponentAttribute's copy
            // constructor, which returns an empty object.
            if (deviceComponent == null)
            {
                throw new NullReferenceException();
            }

            Category = deviceComponent.Category;
            IsIntelDevice = deviceComponent.IsIntelDevice;
            UpdateType = deviceComponent.UpdateType;
            // Children always starts empty because the source has no children to copy. Anything in
            // this list is added after construction.
            Children = new List<DeviceComponent>();
        }

        #endregion Constructors
    }
}
