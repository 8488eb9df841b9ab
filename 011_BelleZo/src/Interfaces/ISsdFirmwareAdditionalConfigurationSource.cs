using System.Xml;

namespace BelleZo.Interfaces
{
    /// <summary>
    /// Supplies the raw XML documents that the configuration controller parses. A null document or
    /// one without a root element makes the controller throw.
    /// </summary>
    public interface ISsdFirmwareAdditionalConfigurationSource
    {
        /// <summary>
        /// Retrieve the supported ssds
        /// </summary>
        /// <returns></returns>
        XmlDocument GetDriveDetect();

        /// <summary>
        /// Retrieve the supported firmware mappings
        /// </summary>
        /// <returns></returns>
        XmlDocument GetFirmwareMapping();

        /// <summary>
        /// Retrieve the supported firmware tools
        /// </summary>
        /// <returns></returns>
        XmlDocument GetFirmwareTools();
    }
}
