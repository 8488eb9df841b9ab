/*
 * Supplies the raw XML for SSD firmware detection by downloading the drive-detect and
 * firmware-mapping files whose URLs come from an SsdToolboxConfiguration. Both methods follow the
 * same pattern and share no state.
 */
using System.Xml;

using Intel.DSA.CommonCore.Controllers;
using static Intel.DSA.CommonCore.Global;
using System;
using BelleZo.Interfaces;
using BelleZo.Helpers;
using BelleZo.Models;

namespace BelleZo.Controllers.Network
{
    public class SsdFirmwareConfigurationSourceController : ISsdFirmwareConfigurationSource
    {
        public System.Threading.Tasks.Task<System.Xml.XmlDocument> GetDriveDetect(SsdToolboxConfiguration ssdToolboxConfiguration)
        {
            // Only errors thrown while building the Uri or starting DownloadXml reach this catch.
            // They are logged, and the caller then gets null instead of a Task, so it must check
            // for null before awaiting.
            try
            {
                var uri = new Uri(ssdToolboxConfiguration.DriveDetectFile.Url);

                return Download.DownloadXml(uri);
            }
            catch (Exception e)
            {
                Logging.TraceError("Failed to get drive detect data", e, this.GetType(), nameof(this.GetDriveDetect));
                return null;
            }
        }

        public System.Threading.Tasks.Task<System.Xml.XmlDocument> GetFirmwareMapping(SsdToolboxConfiguration ssdToolboxConfiguration)
        {
            try
            {
                var uri = new Uri(ssdToolboxConfiguration.FirmwareMappingFile.Url);

                return Download.DownloadXml(uri);
            }
            catch (Exception e)
            {
                Logging.TraceError("Failed to get firmware mapping data", e, this.GetType(), nameof(this.GetFirmwareMapping));
                return null;
            }
        }
    }
}
