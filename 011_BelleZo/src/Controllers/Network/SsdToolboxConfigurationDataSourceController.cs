/*
 * Provides drive-detection data and firmware maps by trying a file in the settings' data-source
 * folder first and then the two fixed download URIs. A failure reading the folder is swallowed. A
 * failure on the download is logged and answered with an empty data object, so download or parse
 * errors surface as empty results rather than as exceptions.
 */
using System;
using BelleZo.Controllers.FileSource;
using BelleZo.Interfaces;
using BelleZo.Models;
using static Intel.DSA.CommonCore.Global;
using Intel.DSA.CommonCore.Interfaces;

namespace BelleZo.Controllers.Network
{
    public class SsdToolboxConfigurationDataSourceController : ISsdToolboxConfigurationDataSource
    {
        private readonly Uri _driveDetectUri = new Uri("https://downloadmirror.example/28663/eng/drive_detect.xml");
        private readonly Uri _firmwareMappingUri = new Uri("https://downloadmirror.example/28663/eng/firmware_mapping.xml");

        /// <summary>
        /// May be left null; the null-conditional call then skips the folder step and only the
        /// download is tried.
        /// </summary>
        public ISettingsRead ReadOnlySettings { get; set; }

        public SsdDriveData GetSsdDriveData()
        {
            var directory = ReadOnlySettings?.GetDataSourceDirectory();
            if (directory != null)
            {
                try
                {
                    var data = new SsdToolboxConfigurationDataFromFile(directory, $"drive_detect.xml");
                    return data.GetSsdDriveData();
                }
                catch
                {
                    // suppress
                }
            }

            try
            {
                // A new downloader is built per call and given both URIs, though each method uses
                // only one; this class keeps no result, so every call repeats the fetch.
                var data = new SsdToolboxConfigurationDataFromDC(_driveDetectUri, _firmwareMappingUri);
                return data.GetSsdDriveData();
            }
            catch (Exception exception)
            {
                Logging.TraceError("drive detect parse failed", exception, GetType(), "", nameof(GetSsdDriveData));
                // The empty object stands in for the data, so callers cannot tell a failed fetch
                // from a source with no records.
                return new SsdDriveData();
            }
        }

        public SsdDriveFirmwareData GetSsdFirmwareMap()
        {
            var directory = ReadOnlySettings?.GetDataSourceDirectory();
            if (directory != null)
            {
                try
                {
                    var data = new SsdToolboxConfigurationDataFromFile(directory, $"firmware_mapping.xml");
                    return data.GetSsdFirmwareMap();
                }
                catch
                {
                    // suppress
                }
            }

            try
            {
                var data = new SsdToolboxConfigurationDataFromDC(_driveDetectUri, _firmwareMappingUri);
                return data.GetSsdFirmwareMap();
            }
            catch (Exception exception)
            {
                Logging.TraceError("firmware map parse failed", exception, GetType(), "", nameof(GetSsdFirmwareMap));
                return new SsdDriveFirmwareData();
            }
        }
    }
}
