using BelleZo.Controllers.CustomDetection;
using BelleZo.Models.CustomDetection;
using BelleZo.Providers.CustomDetection;
using System.Collections.Generic;

namespace BelleZo.Interfaces
{
    /// <summary>
    /// Parsed SSD configuration, made up of supported drives, firmware upgrade maps and firmware
    /// tools. The controller implementation throws when a source document has no root element.
    /// </summary>
    public interface ISsdFirmwareAdditionalConfiguration
    {
        /// <summary>
        /// Retrieves the info on all supported drives (ssds)
        /// </summary>
        /// <returns></returns>
        SsdDriveData GetDriveData();

        /// <summary>
        /// Retrieves the firmware map info for all firmware packages
        /// </summary>
        /// <returns></returns>
        SsdDriveFirmwareData GetFirmwareMap();

        /// <summary>
        /// Retrieves the firmware tools Info
        /// </summary>
        /// <returns></returns>
        List<SsdFirmwareTool> GetFirmwareTools();
    }
}
