using System;
using Intel.DSA.CrossCommonCore.Controllers;
using Intel.DSA.CrossCommonCore.Rules.Enums;
using BelleZo.Models;

namespace DSABridge.Managed
{
    /// <summary>
    /// Holds the latest scan and the time it succeeded. Session uses LastScan to decide when its
    /// cache is stale.
    /// </summary>
    public class Scan
    {
#pragma warning disable 0649
        /// <summary>
        /// Gets or sets the date of the last scan.
        /// </summary>
        /// <value>
        /// The last scan.
        /// </value>
        public DateTime? LastScan { get; private set; } = null;
#pragma warning restore 0649

        /// <summary>
        /// Gets the scan results.
        /// </summary>
        /// <value>
        /// The scan results.
        /// </value>
        public ScanResults ScanResults { get; private set; } = null;

        /// <summary>
        /// Gets the products and downloads.
        /// </summary>
        /// <param name="restClient">The RESTful client.</param>
        /// <param name="userLanguage"></param>
        /// <returns>The products and downloads.</returns>
        public bool GetProductsAndDownloads(RestClient restClient, UserLanguage userLanguage)
        {
            // Cleared first, so a failed request leaves null instead of stale results.
            ScanResults = null;

            try
            {
                BaseLocalizationController.GetUriPathFromUserLanguage(userLanguage, out var language, out var country);

                var request = restClient.RequestBuilder.GetScanRequest(language, country);
                var response = restClient.GetResponseFromService(request);

                // ScanResults here names the type, so this calls its static FromJson and not a
                // member of the property.
                ScanResults = ScanResults.FromJson(response);
                // Set only when the request and FromJson did not throw.
                LastScan = DateTime.Now;
            }
            catch
            {
                // Any failure clears both, so GetScan sees no LastScan and rescans on its next
                // call.
                ScanResults = null;
                LastScan = null;
            }

            // False when the request or parse threw, or when FromJson gave null.
            return ScanResults != null;
        }
        public bool GetProductsAndDownloadsRefresh(RestClient restClient, UserLanguage userLanguage)
        {
            ScanResults = null;

            try
            {
                BaseLocalizationController.GetUriPathFromUserLanguage(userLanguage, out var language, out var country);

                var request = restClient.RequestBuilder.GetScanRefreshRequest(language, country);
                var response = restClient.GetResponseFromService(request);

                ScanResults = ScanResults.FromJson(response);
                LastScan = DateTime.Now;
            }
            catch
            {
                ScanResults = null;
                LastScan = null;
            }

            return ScanResults != null;
        }

        /// <summary>
        /// Gets the scan after install.
        /// </summary>
        /// <param name="restClient">The rest client.</param>
        /// <returns>True if successful, false otherwise.</returns>
        public bool GetProductsAndDownloadsAfterInstall(RestClient restClient)
        {
            // Uses the after-install endpoint, which takes no language or country.
            ScanResults = null;

            try
            {
                var request = restClient.RequestBuilder.GetAfterInstallScanRequest();
                var response = restClient.GetResponseFromService(request);

                ScanResults = ScanResults.FromJson(response);
                LastScan = DateTime.Now;
            }
            catch
            {
                ScanResults = null;
                LastScan = null;
            }

            return ScanResults != null;
        }
    }
}
