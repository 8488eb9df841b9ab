using System;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using Intel.DSA.CommonCore.Controllers.Computer;
using Intel.DSA.CommonCore.Enums;
using Intel.DSA.CommonCore.Helpers;

namespace Intel.DSA.CommonCore.Controllers.Network
{
    /// <summary>
    /// Checks what DSA downloads: where from, and what arrived.
    /// </summary>
    public static class SecurityController
    {
        private const string DownloadMirrorHost = "downloadmirror.example";

        /// <summary>
        /// An address DSA may download from: absolute and HTTPS; plain HTTP only in a dev or beta build.
        /// </summary>
        public static bool ValidateUri(Uri uri)
        {
            return uri != null && uri.IsAbsoluteUri &&
                   (uri.Scheme == Uri.UriSchemeHttps || (uri.Scheme == Uri.UriSchemeHttp && !Common.IsProdBuild()));
        }

        public static bool ValidateHttpWebRequest(HttpWebRequest request)
        {
            return request != null && ValidateUri(request.RequestUri);
        }

        /// <summary>
        /// A download address from the configuration data of the given source environment: on Intel's download mirror
        /// (one for every environment), or on the server that the DataSourceDirectory setting names in place of Intel's.
        /// </summary>
        public static bool VerifyDownloadUrl(string url, SourceEnvironment sourceEnvironment)
        {
            return Uri.TryCreate(url, UriKind.Absolute, out Uri uri) && ValidateUri(uri) &&
                   (uri.Host.Equals(DownloadMirrorHost, StringComparison.OrdinalIgnoreCase) ||
                    (Uri.TryCreate(new SettingsReadController().GetDataSourceDirectory(), UriKind.Absolute, out Uri dataSource) && !dataSource.IsFile &&
                     uri.Host.Equals(dataSource.Host, StringComparison.OrdinalIgnoreCase)));
        }

        /// <summary>
        /// The hash that version.json gives for a DSA installer: SHA-256, lower-case hex.
        /// </summary>
        public static string CalculateSelfUpdateFileHash(string fileName)
        {
            using (var sha256 = SHA256.Create())
            {
                return CalculateFileHash(sha256, fileName);
            }
        }

        /// <summary>
        /// The hash that the download center gives for a file: SHA-1, lower-case hex.
        /// </summary>
        public static string CalculateDownloadCenterFileHash(string fileName)
        {
            using (var sha1 = SHA1.Create())
            {
                return CalculateFileHash(sha1, fileName);
            }
        }

        private static string CalculateFileHash(HashAlgorithm algorithm, string fileName)
        {
            using (var stream = File.OpenRead(fileName))
            {
                return BitConverter.ToString(algorithm.ComputeHash(stream)).Replace("-", string.Empty).ToLowerInvariant();
            }
        }
    }
}
