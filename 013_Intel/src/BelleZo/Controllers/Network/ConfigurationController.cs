/*
 * Supplies DSA version details through a replaceable delegate. By default the delegate first tries
 * a local version.json in the configured data-source directory and, on any failure there,
 * downloads the version file for the current build type. GetVersionUri picks the dev, beta or
 * release address for that download.
 */
using System;
using Intel.DSA.CommonCore.Helpers;
using BelleZo.Controllers.FileSource;
using BelleZo.Interfaces;
using BelleZo.WcfModels;
using Intel.DSA.CommonCore.Controllers.FileSource;
using Intel.DSA.CommonCore.Interfaces;

namespace BelleZo.Controllers.Network
{
    public class ConfigurationController : IConfiguration
    {
        readonly ISettingsRead _readOnlySettings;
        /// <summary>
        /// Starts as GetVersion_Download in the constructor; SetGetVersion swaps it, and GetVersion
        /// just invokes whatever is stored.
        /// </summary>
        Func<DsaVersionDetails> _getVersion;

        /// <summary>
        /// Parse existing version.json to retrieve version-specific information
        /// </summary>
        /// <returns></returns>
        public DsaVersionDetails GetVersion()
        {
            return _getVersion();
        }

        /// <summary>
        /// Get the DSA version URI for the current build type
        /// </summary>
        /// <returns></returns>
        public Uri GetVersionUri()
        {
            // Release address is the default; the dev check runs first, so a build reporting both
            // dev and beta gets the dev URL.
            var uri_string = "https://www.vendor.example/content/dam/support/us/en/include/dsa/config/version.json";
            if (Common.IsDevBuild())
            {
                // The current UTC tick count is appended as a query, so each call yields a
                // different URL.
                uri_string = $"https://dev.vendor.example/content/dam/support/us/en/include/dsa/config/version-dev.json?{DateTime.UtcNow.Ticks}";
            }
            else if (Common.IsBetaBuild())
            {
                uri_string = $"https://www.vendor.example/content/dam/support/us/en/include/dsa/config/version-beta.json?{DateTime.UtcNow.Ticks}";
            }

            return new Uri(uri_string, UriKind.Absolute);
        }

        /// <summary>
        /// Replaces the version source for every later GetVersion call; a null here makes
        /// GetVersion throw NullReferenceException.
        /// </summary>
        public void SetGetVersion(Func<DsaVersionDetails> getVersion)
        {
            _getVersion = getVersion;
        }

        public ConfigurationController(ISettingsRead readOnlySettings)
        {
            _getVersion = GetVersion_Download;
            _readOnlySettings = readOnlySettings;
        }

        DsaVersionDetails GetVersion_Download()
        {
            string path = _readOnlySettings.GetDataSourceDirectory();
            // With no data-source directory configured, the local attempt is skipped and the
            // version is always downloaded.
            if (path != null)
            {
                // Any exception from the local read, such as a missing file or a parser failure,
                // is swallowed and control falls through to the download.
                try
                {
                    var configurationController = new ConfigurationFromFile(path) { VersionFilename = "version.json" };
                    return configurationController.GetVersion();
                }
                catch
                {
                }
            }

            var versionUri = GetVersionUri();

            // Blocks on the download until its result is available.
            var downloadResult = Intel.DSA.CommonCore.Global.Download.Download(versionUri).Result;
            var details = DsaVersionController.ParseVersionDetails(downloadResult);

            // A null parse result is turned into an exception, so callers never receive null from
            // this path.
            if (details == null)
            {
                throw new Exception("Failed to parse version JSON");
            }

            return details;
        }
    }
}
