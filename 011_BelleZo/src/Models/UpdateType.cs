namespace BelleZo.Models
{
    /// <summary>
    /// The update type
    /// </summary>
    public enum UpdateType
    {
        /// <summary>
        /// It's a driver
        /// </summary>
        Driver = 0,

        /// <summary>
        /// It's firmware
        /// </summary>
        Firmware = 1
    }
}
