/*
 * Extends the read-only system component with a category and an Intel-device flag copied from a
 * DeviceComponent, after the base constructor has copied the shared fields.
 */
namespace BelleZo.Models
{
    using System;

    public class ReadOnlyDeviceComponent : ReadOnlySystemComponent
    {
        #region Properties

        public string Category { get; }

        public bool IsIntelDevice { get; }

        #endregion Properties

        #region Constructor

        public ReadOnlyDeviceComponent(DeviceComponent deviceComponent) : base(deviceComponent)
        {
            // Null input ends in a NullReferenceException.
            if (deviceComponent is null)
            {
                throw new NullReferenceException();
            }

            this.Category = deviceComponent.Category;
            this.IsIntelDevice = deviceComponent.IsIntelDevice;
        }

        #endregion Constructor
    }
}
