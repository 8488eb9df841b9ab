/*
 * Supplies the operating-system list and the version details, each through a replaceable delegate.
 * By default each delegate first tries a file in the data-source folder from the settings.
 * Otherwise it downloads a JSON file whose name depends on whether this is a dev, beta or release
 * build. GetVersionUri and CreateOsListUrl choose that URL, and FromDataSource redirects it to the
 * settings' data source when that is an absolute non-file URI. Failures reading the folder are
 * swallowed and fall through to the download, while a download that parses to nothing throws.
 */
using System;
using System.Collections.Generic;
using BelleZo.Controllers.FileSource;
using BelleZo.Interfaces;
using BelleZo.Models;
using BelleZo.WcfModels;
using static Intel.DSA.CommonCore.Global;
using Intel.DSA.CommonCore.Helpers;
using Intel.DSA.CommonCore.Interfaces;

namespace BelleZo.Controllers.Network
{
    public class ConfigurationController : IConfiguration
    {
        public ConfigurationController(ISettingsRead readOnlySettings)
        {
            // The defaults point at the private download routines, and the Set methods can swap
            // them; GetOperatingSystems and GetVersion only ever invoke whichever delegate is
            // current.
            _getOperatingSystems = GetOperatingSystems_Download;
            _getVersion = GetVersion_Download;
            _readOnlySettings = readOnlySettings;
        }

        private Func<List<DownloadCenterOperatingSystem>> _getOperatingSystems;

        private readonly ISettingsRead _readOnlySettings;
        private Func<DsaVersionDetails> _getVersion;

        public List<DownloadCenterOperatingSystem> GetOperatingSystems()
        {
            return _getOperatingSystems();
        }

        public void SetGetOperatingSystems(Func<List<DownloadCenterOperatingSystem>> getOperatingSystems)
        {
            // Once replaced, later calls no longer reach the folder or download path, so a
            // substitute must supply its own data.
            _getOperatingSystems = getOperatingSystems;
        }

        public DsaVersionDetails GetVersion()
        {
            return _getVersion();
        }

        public Uri GetVersionUri()
        {
            Uri url;
            // Dev and beta URLs append the current UTC tick count as a query, so each call gets a
            // distinct URL; the release URL has no query.
            if (Common.IsDevBuild())
            {
                url = new Uri($"https://dev.support.example/content/dam/support/us/en/include/dsa/config/version-dev.json?{DateTime.UtcNow.Ticks}", UriKind.Absolute);
            }
            else if (Common.IsBetaBuild())
            {
                url = new Uri($"https://www.support.example/content/dam/support/us/en/include/dsa/config/version-beta.json?{DateTime.UtcNow.Ticks}", UriKind.Absolute);
            }
            else
            {
                url = new Uri("https://www.support.example/content/dam/support/us/en/include/dsa/config/version.json", UriKind.Absolute);
            }

            return FromDataSource(url);
        }

        public void SetGetVersion(Func<DsaVersionDetails> getVersion)
        {
            _getVersion = getVersion;
        }

        private List<DownloadCenterOperatingSystem> GetOperatingSystems_Download()
        {
            var directory = _readOnlySettings.GetDataSourceDirectory();
            if (directory != null)
            {
                try
                {
                    var data = new ConfigurationFromFile(directory)
                    {
                        OperatingSystemsFilename = "os-list.json",
                    };

                    // Any exception while reading the folder file is swallowed below, so a missing
                    // or unreadable file falls through to the download.
                    return data.GetOperatingSystems();
                }
                catch
                {
                    // supress
                }
            }

            var url = CreateOsListUrl();
            // The download is awaited synchronously through Result, and each U+FFFD replacement
            // character in the text is turned into ® before parsing.
            var downloadCenterOperatingSystems = DownloadCenterOperatingSystemController
                .ParseOperatingSystems(Download.Download(url).Result.Replace("�", "®"));

            // A null or empty list from the download branch is treated as a failure and thrown
            // rather than returned.
            if (downloadCenterOperatingSystems == null || downloadCenterOperatingSystems.Count == 0)
            {
                throw new Exception("Failed to parse OS list JSON");
            }

            return downloadCenterOperatingSystems;
        }

        private DsaVersionDetails GetVersion_Download()
        {
            var directory = _readOnlySettings.GetDataSourceDirectory();
            if (directory != null)
            {
                try
                {
                    var data = new ConfigurationFromFile(directory)
                    {
                        VersionFilename = "version.json",
                    };

                    return data.GetVersion();
                }
                catch
                {
                    // suppress
                }
            }

            var url = GetVersionUri();
            var dsaVersionDetails = DsaVersionController.ParseVersionDetails(Download.Download(url).Result);
            // Unlike the OS list, only null counts as a parse failure here.
            if (dsaVersionDetails == null)
            {
                throw new Exception("Failed to parse version JSON");
            }

            return dsaVersionDetails;
        }

        private Uri CreateOsListUrl()
        {
            Uri url;
            if (Common.IsDevBuild())
            {
                url = new Uri($"https://dev.support.example/content/dam/support/us/en/include/dsa/config/os-list-dev.json?{DateTime.UtcNow.Ticks}", UriKind.Absolute);
            }
            else if (Common.IsBetaBuild())
            {
                url = new Uri($"https://www.support.example/content/dam/support/us/en/include/dsa/config/os-list-beta.json?{DateTime.UtcNow.Ticks}", UriKind.Absolute);
            }
            else
            {
                url = new Uri("https://www.support.example/content/dam/support/us/en/include/dsa/config/os-list.json", UriKind.Absolute);
            }

            return FromDataSource(url);
        }

        /// <summary>
        /// When the data source setting is a web address rather than a folder, the configuration files are
        /// downloaded from there instead of the support site.
        /// </summary>
        private Uri FromDataSource(Uri url)
        {
            // When the setting parses as an absolute non-file URI, only the last segment of the
            // support URL plus its query is kept and resolved against the setting. Standard
            // relative resolution replaces the setting's own last segment unless it ends in a
            // slash. A plain folder path either fails TryCreate or yields a file URI, so the
            // support URL is returned unchanged.
            if (Uri.TryCreate(_readOnlySettings.GetDataSourceDirectory(), UriKind.Absolute, out Uri dataSource) && !dataSource.IsFile)
            {
                return new Uri(dataSource, url.Segments[url.Segments.Length - 1] + url.Query);
            }

            return url;
        }
    }
}
