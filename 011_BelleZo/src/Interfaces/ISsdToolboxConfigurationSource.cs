namespace BelleZo.Interfaces
{
    using BelleZo.Models;

    /// <summary>
    /// Supplies SSD drive data and SSD firmware information to callers that depend only on this
    /// interface.
    /// </summary>
    public interface ISsdToolboxConfigurationSource
    {
        /// <summary>
        /// Return the available <see cref="SsdDriveData"/>.
        /// </summary>
        SsdDriveData GetSsdDriveData();

        /// <summary>
        /// Return the information about available SSD firmware.
        /// </summary>
        SsdDriveFirmwareData GetSsdFirmwareMap();
    }
}
