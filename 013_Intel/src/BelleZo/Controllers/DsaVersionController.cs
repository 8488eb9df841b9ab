using System;
using System.Net.Http;
using Intel.DSA.CommonCore.Controllers;
using static Intel.DSA.CommonCore.Global;
using Newtonsoft.Json;

using BelleZo.WcfModels;

namespace BelleZo.Controllers
{
    public class DsaVersionController : LoggingBaseClass
    {
        /// <summary>
        /// Parses the details of the latest version from a manifest
        /// </summary>
        /// <param name="json">Json content of the manifest</param>
        /// <returns>Details about the latest version</returns>
        public static DsaVersionDetails ParseVersionDetails(string json)
        {
            // Members absent from the json keep their defaults: null for LatestVersion,
            // DownloadUrl and DownloadHash, 0 for DownloadSize and DateTime.MinValue for
            // ReleaseDate. The checks below use those defaults to detect a missing field.
            DsaVersion latestVersion = JsonConvert.DeserializeObject<DsaVersion>(json);

            if (latestVersion.LatestVersion == null)
            {
                throw new ArgumentNullException();
            }
            if (latestVersion.DownloadUrl == null)
            {
                throw new ArgumentNullException();
            }
            if (latestVersion.DownloadSize == 0)
            {
                throw new ArgumentOutOfRangeException();
            }
            if (latestVersion.DownloadHash == null)
            {
                throw new ArgumentNullException();
            }
            // A missing release date shows up as DateTime.MinValue, so that value counts as
            // absent.
            if (latestVersion.ReleaseDate == DateTime.MinValue)
            {
                throw new ArgumentNullException();
            }

            return latestVersion.ToDsaVersionDetails();
        }

        /// <summary>
        /// Check to see if the current version is up-to-date
        /// </summary>
        /// <param name="latestVersion">Latest version details</param>
        /// <param name="currentVersion">The version potentially being updated</param>
        /// <returns>True if the version in local storage is the latest version or newer</returns>
        public static bool IsUpToDate(Version latestVersion, Version currentVersion)
        {
            TraceMethodStart(typeof(DsaVersionController));

            bool retVal = false;

            try
            {
                // A negative result means the current version is ahead, zero means equal, and
                // positive means behind. Unset components count as lower, so latest 1.2 against
                // current 1.2.0 is negative and returns true. A null currentVersion compares lower
                // than any version, which gives false.
                int versionCompared = latestVersion.CompareTo(currentVersion);
                if (versionCompared < 0)
                {
                    Logging.TraceWarning("This version is newer then the latest released version.", typeof(DsaVersionController));
                    retVal = true;
                }
                else if (versionCompared == 0)
                {
                    retVal = true;
                }
                else
                {
                    // local file is lower version
                }
            }
            catch (Exception ex)
            {
                // Any failure here, such as a null latestVersion, resolves to true, so an error
                // never reports that an update is needed.
                Logging.TraceWarning("Error determining if IDSA is up-to-date. Defaulting to yes.", ex, typeof(DsaVersionController));
                retVal = true;
            }
            TraceMethodEnd(typeof(DsaVersionController), retVal);
            return retVal;
        }
    }

    /// <summary>
    /// Defines the json object layout of a Dsa version for parsing purposes
    /// </summary>
    internal class DsaVersion
    {
        /// <summary>
        /// The most recent version of the Dsa
        /// </summary>
        public Version LatestVersion { get; set; }
        
        /// <summary>
        /// Location to download the update
        /// </summary>
        public string DownloadUrl { get; set; }

        /// <summary>
        /// Size of the update in bytes
        /// </summary>
        public int DownloadSize { get; set; }

        /// <summary>
        /// Hash of the downloadable update
        /// </summary>
        public string DownloadHash { get; set; }
        
        /// <summary>
        /// When the version was released
        /// </summary>
        public DateTime ReleaseDate { get; set; }

        public DsaVersionDetails ToDsaVersionDetails()
        {
            return new DsaVersionDetails
            {
                VersionNumber = LatestVersion,
                DownloadUrl = DownloadUrl,
                DownloadSize = DownloadSize,
                DownloadHash = DownloadHash,
                ReleaseDate = ReleaseDate
            };
        }
    }
}
