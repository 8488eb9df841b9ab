
namespace BelleZo.Models
{
    /// <summary>
    /// A mutable device component.
    /// </summary>
    public class MutableDeviceComponent : MutableSystemComponent
    {
        #region Public Properties

        /// <summary>
        /// Gets or sets the device component's category.
        /// </summary>
        public string Category { get; set; }

        /// <summary>
        /// Gets or sets whether this component is an Intel device.
        /// </summary>
        public bool IsIntelDevice { get; set; }

        /// <summary>
        /// Gets or sets the device component's update type.
        /// </summary>
        public UpdateType UpdateType { get; set; }

        #endregion Public Properties

        #region Constructors

        /// <summary>
        /// Device component default constructor.
        /// </summary>
        public MutableDeviceComponent() : base() { }

        #endregion Constructors
    }
}
