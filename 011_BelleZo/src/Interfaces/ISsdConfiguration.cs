/*
 * Declares two layers: a source that fetches the drive-detect and firmware-mapping XML documents,
 * and a configuration that returns them as the SsdDriveData and SsdDriveFirmwareData lookup
 * models.
 */
using System.Threading.Tasks;
using System.Xml;
using BelleZo.Models;

namespace BelleZo.Interfaces
{
    public interface ISsdFirmwareConfigurationSource
    {
        Task<XmlDocument> GetDriveDetect(SsdToolboxConfiguration ssdToolboxConfiguration);

        Task<XmlDocument> GetFirmwareMapping(SsdToolboxConfiguration ssdToolboxConfiguration);
    }

    public interface ISsdFirmwareConfiguration
    {
        Task<SsdDriveData> GetDriveData(SsdToolboxConfiguration ssdToolboxConfiguration);

        Task<SsdDriveFirmwareData> GetFirmwareMap(SsdToolboxConfiguration ssdToolboxConfiguration);
    }
}
