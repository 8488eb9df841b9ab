/*
 * Supplies the OEM support list, preferring a JSON file in the settings' data source directory. If
 * there is no directory, or reading the file fails for any reason, it calls a replaceable
 * delegate. By default that delegate downloads and parses the list from a URL chosen by build
 * type. ReadOnlySettings must be set before GetManufacturerList is called. Download or parse
 * errors are logged and produce an empty list.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization.Json;
using BelleZo.Controllers.FileSource;
using BelleZo.Interfaces;
using BelleZo.Models;
using DSASharedCore;
using DSASharedCore.Helpers;
using DSASharedCore.Interfaces;
using Newtonsoft.Json;

namespace BelleZo.Controllers.Network
{
    public class OemSupportSourceController : IOemSupportSource
    {
        /// <summary>
        /// Fallback used when the local file is unavailable; the constructor sets it to the network
        /// download, and SetGetManufacturerList can swap in another source.
        /// </summary>
        private Func<List<OemSupport>> _getManufacturerList;

        public void SetGetManufacturerList(Func<List<OemSupport>> getManufacturerList)
        {
            _getManufacturerList = getManufacturerList;
        }

        /// <summary>
        /// Write-only from outside; GetManufacturerList dereferences it without a null check.
        /// </summary>
        public ISettingsRead ReadOnlySettings { private get; set; }

        /// <summary>
        ///     Create the object
        /// </summary>
        public OemSupportSourceController()
        {
            _getManufacturerList = GetManufacturerList_Network;
        }

        /// <summary>
        ///     Get the manufacturer list, preferring local files to network.
        /// </summary>
        /// <returns></returns>
        public List<OemSupport> GetManufacturerList()
        {
            var dataDirectory = ReadOnlySettings.GetDataSourceDirectory();
            // Every exception from the file controller is swallowed, so a malformed local file
            // silently falls back to the network.
            if (dataDirectory != null)
                try
                {
                    var fileController = new OemSupportFromFile(dataDirectory, "oem-support-list.json");
                    return fileController.GetManufacturerList();
                }
                catch
                {
                    // Contain errors, use the network.
                }

            return _getManufacturerList();
        }

        public static List<OemSupport> ParseManufacturers(string manufacturersJson)
        {
            var result = new List<OemSupport>();
            // For the JSON text "null" this yields null and the loop below throws; inside the
            // network path that exception is caught and logged.
            var manufacturerList = JsonConvert.DeserializeObject<List<OemSupport>>(manufacturersJson);
            foreach (var support in manufacturerList) result.Add(support);

            return result;
        }

        private List<OemSupport> GetManufacturerList_Network()
        {
            try
            {
                // Download from the network
                var urlToDownload = CreateOemSupportListUrl();
                // .Result blocks until the download finishes; a failed task surfaces as an
                // AggregateException, which the catch below handles.
                return ParseManufacturers(DsaSharedCore.Download.Download(urlToDownload).Result);
            }
            catch (Exception ex)
            {
                DsaSharedCore.Logging.TraceError(ex, GetType(), "", nameof(GetManufacturerList_Network));
            }

            // An empty list makes every manufacturer lookup return null.
            return new List<OemSupport>();
        }

        private static Uri CreateOemSupportListUrl()
        {
            Uri urlToDownload;
            // Dev and beta URLs append the current UTC tick count as a query string, so each
            // request URL differs; the release URL has no query.
            if (Common.IsDevBuild())
            {
                urlToDownload = new Uri($"https://dev.vendor-support.example/content/dam/support/us/en/include/dsa/config/oem-support-list-dev.json?{DateTime.UtcNow.Ticks}", UriKind.Absolute);
            }
            else if (Common.IsBetaBuild())
            {
                urlToDownload = new Uri($"https://www.vendor-support.example/content/dam/support/us/en/include/dsa/config/oem-support-list-beta.json?{DateTime.UtcNow.Ticks}", UriKind.Absolute);
            }
            else
            {
                urlToDownload = new Uri($"https://www.vendor-support.example/content/dam/support/us/en/include/dsa/config/oem-support-list.json", UriKind.Absolute);
            }

            return urlToDownload;
        }
    }
}
