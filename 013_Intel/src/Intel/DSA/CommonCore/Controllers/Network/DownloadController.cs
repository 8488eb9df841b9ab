using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using Intel.DSA.CommonCore.Controllers.Computer;
using Intel.DSA.CommonCore.Helpers;
using Intel.DSA.CommonCore.Models;
using Intel.DSA.CrossCommonCore.Models;
using static Intel.DSA.CommonCore.Controllers.Network.DownloadCacheController;

namespace Intel.DSA.CommonCore.Controllers.Network
{
    /// <summary>
    /// Downloads over a short list of HttpClients, trying each in turn until one succeeds.
    /// Disposing releases every client.
    /// </summary>
    public class DownloadController : IDisposable
    {
        /// <summary>
        /// Milliseconds: 100000 ms is a 100-second per-request timeout on every client.
        /// </summary>
        public const int RESPONSE_TIMEOUT = 100000;

        private string _dsaUserAgent;

        public string DsaUserAgent
        {
            get
            {
                return _dsaUserAgent;
            }
            set
            {
                // The stored string has a space ("DSA 1.0"), while each client gets a product
                // token rendered as "DSA/1.0".
                _dsaUserAgent = "DSA " + value;
                foreach (var httpClient in HttpClients)
                {
                    httpClient.DefaultRequestHeaders.UserAgent.Add(new ProductInfoHeaderValue("DSA", value));
                }
            }
        }

        private Intel.DSA.CommonCore.Interfaces.IFileSystemSafety FileSystemSafety { get; } = new FileSystemSafetyController(new FileSystemController());

        private DownloadCacheController DownloadCache { get; set; } = new DownloadCacheController();

        private List<HttpClient> HttpClients { get; } = new List<HttpClient>();

        /// <summary>
        /// The process-wide ServicePointManager settings are applied before any client is built or
        /// any request is made.
        /// </summary>
        public DownloadController()
        {
            InitializeSecurity();
            InitializeHttpClients();
        }

        /// <summary>
        /// DsaUserAgent is null until it has been assigned.
        /// </summary>
        public void AddUserAgentToHttpWebRequest(HttpWebRequest httpWebRequest)
        {
            httpWebRequest.UserAgent = DsaUserAgent;
        }

        public void SetDownloadCache(DownloadCacheController downloadCache)
        {
            DownloadCache = downloadCache;
        }

        public async Task<string> Download(Uri contentUri)
        {
            return (await DownloadAsString(contentUri)).Contents;
        }

        /// <summary>
        /// When a cached copy exists, its LastModified goes out as If-Modified-Since and a 304
        /// returns the cached document. Any other success re-parses the body and refreshes the
        /// cache with the server's Last-Modified.
        /// </summary>
        public async Task<XmlDocument> DownloadXml(Uri contentUri)
        {
            DownloadCacheXml cache = DownloadCache.GetXmlDownloadFromCache(contentUri);
            try
            {
                // If cache is available, send the LastModified time to the server so that the server only returns
                // a file when there's something new in it
                DownloadWrapper download = (cache != null) ? (await this.DownloadAsString(contentUri, cache.LastModified)) :
                                                          (await this.DownloadAsString(contentUri));
                // If the server return a NotModified status, then it means the cached xml file is valid and there's no need to return a new
                // one. 
                if (cache != null && download.Status == HttpStatusCode.NotModified)
                {
                    return cache.XmlDocument;
                }

                string filename = LocalXmlFilenameFromUri(contentUri);
                try
                {
                    // Saving a copy through logging is best-effort; failing to save only warns and
                    // does not stop the download.
                    Global.Logging.SaveLogFile(download.Contents, filename);
                }
                catch (Exception ex)
                {
                    Global.Logging.TraceWarning($"Failed to save {filename}", ex, GetType(), nameof(DownloadXml));
                }

                var doc = new XmlDocument();
                doc.LoadXml(download.Contents);

                DownloadCache.UpdateDownloadCacheWithXml(contentUri, doc, download.LastModified);
                return doc;
            }
            catch (Exception ex)
            {
                // NoInternetException passes through unwrapped so callers can tell "offline" apart
                // from other failures. Everything else is wrapped with the URI.
                if (ex is NoInternetException)
                {
                    throw;
                }
                else
                {
                    throw new Exception($"Failed to load {contentUri}", ex);
                }
            }
        }

        /// <summary>
        /// Same flow as DownloadXml, except the body is cached and returned as raw text without any
        /// parsing.
        /// </summary>
        public async Task<string> DownloadJson(Uri contentUri)
        {
            DownloadCacheJson cache = DownloadCache.GetJsonDownloadFromCache(contentUri);
            try
            {
                // If cache is available, send the LastModified time to the server so that the server only returns
                // a file when there's something new in it
                DownloadWrapper download = (cache != null) ? (await this.DownloadAsString(contentUri, cache.LastModified)) :
                                                          (await this.DownloadAsString(contentUri));

                // If the server return a NotModified status, then it means the cached xml file is valid and there's no need to return a new
                // one. 
                if (cache != null && download.Status == HttpStatusCode.NotModified)
                {
                    return cache.JsonContents;
                }

                string filename = LocalJsonFilenameFromUri(contentUri);
                try
                {
                    Global.Logging.SaveLogFile(download.Contents, filename);
                }
                catch (Exception ex)
                {
                    Global.Logging.TraceWarning($"Failed to save {filename}", ex, GetType(), nameof(DownloadJson));
                }

                DownloadCache.UpdateDownloadCacheWithJson(contentUri, download.Contents, download.LastModified);
                return download.Contents;
            }
            catch (Exception ex)
            {
                if (ex is NoInternetException)
                {
                    throw;
                }
                else
                {
                    throw new Exception($"Failed to load {contentUri}", ex);
                }
            }
        }

        /// <summary>
        /// Sends a HEAD request. The first client that gets any response decides the result, even a
        /// non-success status; only exceptions move on to the next client.
        /// </summary>
        public async Task<bool> IsUriAvailable(Uri uri)
        {
            if (!SecurityController.ValidateUri(uri))
            {
                return false;
            }

            // Run over the list of HTTP clients until one of them gets an answer
            foreach (HttpClient httpClient in HttpClients)
            {
                try
                {
                    using (var request = new HttpRequestMessage(HttpMethod.Head, uri))
                    using (var response = await httpClient.SendAsync(request))
                    {
                        return response.IsSuccessStatusCode;
                    }
                }
                catch (Exception ex)
                {
                    Global.NetworkLogging.TraceWarning($"{uri} is not available", ex, GetType(), nameof(IsUriAvailable));
                }
            }

            return false;
        }

        /// <summary>
        /// An expectedSize of 0 skips the size check, and a blank expectedHash skips the hash
        /// check. Cancellation deletes the partial file and returns normally rather than throwing.
        /// </summary>
        public async Task DownloadToFile(Uri uri, string filename, long expectedSize, string expectedHash, CancellationToken cancellationToken)
        {
            if (!SecurityController.ValidateUri(uri))
            {
                throw new Exception($"Invalid URL: {uri}");
            }

            if (FileSystemSafety.IsFileSafe(filename) != PathSafetyEnum.SafeFile)
            {
                throw new Exception($"{filename} is not safe");
            }

            Exception ex = null;

            // Run over the list of HTTP clients until one of them succeeds
            foreach (HttpClient httpClient in HttpClients)
            {
                try
                {
                    await SaveUriContentsToFile(httpClient, uri, filename, expectedSize, expectedHash, cancellationToken);
                    return;
                }
                catch (Exception exception)
                {
                    ex = exception;
                }
            }

            // None of the HTTP calls succeeded
            if (IsNoInternetException(ex))
            {
                throw new NoInternetException(uri.ToString());
            }

            throw ex;
        }

        public void Dispose()
        {
            // https://stackoverflow.com/a/22561368
            foreach (var httpClient in HttpClients)
            {
                try
                {
                    httpClient.Dispose();
                }
                catch (Exception e)
                {
                    Global.Logging.TraceError(e, GetType(), nameof(Dispose));
                }
            }

            HttpClients.Clear();
        }

        /// <summary>
        /// When lastModified is given, it is sent as If-Modified-Since. Callers then must check
        /// Status for NotModified, because Contents may be empty.
        /// </summary>
        private async Task<DownloadWrapper> DownloadAsString(Uri uri, DateTimeOffset? lastModified = null)
        {
            if (!SecurityController.ValidateUri(uri))
            {
                throw new Exception($"Invalid URL: {uri}");
            }

            Exception ex = null;

            // Run over the list of HTTP clients until one of them succeeds
            foreach (HttpClient httpClient in HttpClients)
            {
                try
                {
                    return await ReadUriAsString(httpClient, uri, lastModified);
                }
                catch (Exception exception)
                {
                    ex = exception;
                }
            }

            // None of the HTTP calls succeeded
            if (IsNoInternetException(ex))
            {
                throw new NoInternetException(uri.ToString());
            }

            throw ex;
        }

        private void InitializeSecurity()
        {
            // Verify certificates of hosts we connect to with a callback that uses the currently-installed certificates
            ServicePointManager.ServerCertificateValidationCallback = RemoteServerCertificateValidationCallback;

            // See https://docs.microsoft.com/en-us/dotnet/api/system.net.securityprotocoltype
            // Note: Try to hard code this since for non 4th-gen Core PCs, the DSA will inherit false security protocols from the CLR, probably in an environment-specific way

            // Decided to put it here unlike `InitializeHttpClients`, because we have to set this value before using `HttpWebRequest`,
            // otherwise it will maintain the default value
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
        }

        /// <summary>
        /// Order matters: the client without explicit credentials is tried first, and the one with
        /// default network credentials second.
        /// </summary>
        private void InitializeHttpClients()
        {
            CreateAndAddHttpClient(null);
            CreateAndAddHttpClient(CredentialCache.DefaultNetworkCredentials);
        }

        /// <summary>
        /// Any failure is logged and the client is left out, so the list can end up with fewer than
        /// two clients.
        /// </summary>
        private void CreateAndAddHttpClient(ICredentials credentials)
        {
            try
            {
                var httpClientHander = new HttpClientHandler
                {
                    // This is for handling gzip and deflate responses from the server.
                    AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate
                };
                var proxy = WebRequest.DefaultWebProxy;

                if (proxy != null)
                {
                    // https://github.com/dotnet/corefx/issues/22143
                    // Proxy default value is a NetworkCredential with empty username, password, and
                    // domain.
                    proxy.Credentials = CredentialCache.DefaultCredentials;
                    httpClientHander.Proxy = proxy;
                    httpClientHander.UseProxy = true;

                    // Explicit credentials are only set when a system proxy exists. Without a
                    // proxy, both clients are configured the same.
                    if (credentials != null)
                    {
                        httpClientHander.Credentials = credentials;
                    }
                }

                HttpClient httpClient = new HttpClient(httpClientHander)
                {
                    Timeout = TimeSpan.FromMilliseconds(RESPONSE_TIMEOUT)
                };

                HttpClients.Add(httpClient);
            }
            catch (Exception e)
            {
                Global.Logging.TraceError(e, GetType(), nameof(CreateAndAddHttpClient));
            }
        }

        private static async Task SaveUriContentsToFile(HttpClient httpClient, Uri uri, string filename, long expectedSize, string expectedHash, CancellationToken cancellationToken)
        {
            Global.NetworkLogging.TraceInformation($"Url: {uri} Verb: GET", typeof(DownloadController), nameof(SaveUriContentsToFile));
            using (var request = new HttpRequestMessage(HttpMethod.Get, uri))
            {
                using (var response = await httpClient.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, cancellationToken))
                {
                    if (!response.IsSuccessStatusCode)
                    {
                        throw new Exception($"Request failed: {response.StatusCode} {response.ReasonPhrase}");
                    }

                    if (!response.Content.Headers.ContentLength.HasValue)
                    {
                        throw new Exception("Request doesn't have content length");
                    }

                    long actualFileSize = response.Content.Headers.ContentLength.Value;

                    // This will force the process to download the full file. Needed for proper hash check
                    if (expectedSize != 0 && expectedSize != actualFileSize)
                    {
                        throw new Exception($"Sizes don't match: expected size {expectedSize} != Content-Length {actualFileSize}");
                    }
                    // check if file name is within installation directory
                    FileSystemSafetyController fileSafety = new FileSystemSafetyController(new FileSystemController());
                    // Checked again right before the file is opened, in addition to the check in
                    // DownloadToFile.
                    if (fileSafety.IsFileSafe(filename) != PathSafetyEnum.SafeFile)
                    {
                        throw new Exception($"{filename} is not safe");
                    }

                    bool isCancelled = false;
                    // Bytes are collected in an 8 MiB memory buffer and written to disk in large
                    // chunks. The buffer is flushed before it would overflow, so its capacity
                    // never grows.
                    using (var fileCache = new MemoryStream(8 * 1024 * 1024))
                    {
                        using (var responseStream = await response.Content.ReadAsStreamAsync())
                        {
                            using (var fileStream = new FileStream(filename, FileMode.Create, FileAccess.Write, FileShare.None))
                            {
                                int cl = 0;
                                var buffer = new byte[4096];
                                long bytesRead = 0;
                                do
                                {
                                    var length = responseStream.Read(buffer, 0, buffer.Length);
                                    if (length == 0)
                                    {
                                        break;
                                    }

                                    // Example: with 8 388 000 bytes buffered and a 4096-byte read,
                                    // 8 392 096 exceeds 8 388 608. The buffered bytes are written
                                    // first, and the buffer restarts at position 0.
                                    if (fileCache.Capacity < cl + length)
                                    {
                                        fileStream.Write(fileCache.ToArray(), 0, cl);
                                        // Rewinding lets the next writes overwrite old bytes in
                                        // place; cl tracks how many bytes are valid.
                                        fileCache.Seek(0, SeekOrigin.Begin);
                                        cl = 0;
                                    }

                                    fileCache.Write(buffer, 0, length);
                                    cl += length;
                                    bytesRead += length;

                                    Array.Clear(buffer, 0, buffer.Length);

                                    if (cancellationToken.IsCancellationRequested)
                                    {
                                        isCancelled = true;
                                        break;
                                    }
                                } while (actualFileSize > bytesRead);

                                // Writes whatever is left in the buffer, which also covers
                                // downloads smaller than one buffer.
                                if (cl != 0) // There are cache items waiting to be written
                                {
                                    fileStream.Write(fileCache.ToArray(), 0, cl);
                                    fileCache.Seek(0, SeekOrigin.Begin);
                                }

                                // The file is closed before any delete or hash step, because it is
                                // opened with FileShare.None.
                                fileStream.Close();

                                if (isCancelled)
                                {
                                    try
                                    {
                                        fileSafety.SafeFileDelete(filename);
                                    }
                                    catch
                                    {
                                    }

                                    return;
                                }

                                // A stream that ended early leaves fewer bytes than
                                // Content-Length, so the partial file is removed.
                                if (actualFileSize != bytesRead)
                                {
                                    try
                                    {
                                        fileSafety.SafeFileDelete(filename);
                                    }
                                    catch
                                    {
                                    }

                                    throw new Exception($"Sizes don't match: Content-Length {actualFileSize} != bytes downloaded {bytesRead}");
                                }

                                if (!string.IsNullOrWhiteSpace(expectedHash))
                                {
                                    string currentFileHash = SecurityController.CalculateSelfUpdateFileHash(filename);
                                    // The hash is compared as an exact, case-sensitive string.
                                    if (currentFileHash != expectedHash)
                                    {
                                        try
                                        {
                                            fileSafety.SafeFileDelete(filename);
                                        }
                                        catch
                                        {
                                        }

                                        throw new Exception("Hashes don't match: expected hash " + expectedHash + " != downloaded hash " + currentFileHash + ".");
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Result of one GET: the body, the stored Last-Modified stamp, and the status, so callers
        /// can detect 304.
        /// </summary>
        private class DownloadWrapper
        {
            public string Contents { get; set; }
            public DateTimeOffset LastModified { get; set; }
            public HttpStatusCode Status { get; set; }
        }

        private async Task<DownloadWrapper> ReadUriAsString(HttpClient httpClient, Uri uri, DateTimeOffset? lastModified)
        {
            var download = new DownloadWrapper();
            /* Note that we don't log 'Bearer' type Headers. */
            Global.NetworkLogging.TraceInformation($"Url: {uri} Verb: GET", typeof(DownloadController), nameof(ReadUriAsString));
            using (var request = new HttpRequestMessage(HttpMethod.Get, uri))
            {
                request.Headers.IfModifiedSince = lastModified;
                using (var response = await httpClient.SendAsync(request, HttpCompletionOption.ResponseContentRead))
                {
                    // A 304 reply to a conditional request is not a success code, so the status
                    // and content checks apply only when there is no validator or the reply is not
                    // 304.
                    if (!lastModified.HasValue || (lastModified.HasValue && response.StatusCode != HttpStatusCode.NotModified))
                    {
                        if (!response.IsSuccessStatusCode)
                        {
                            throw new Exception($"Request failed: {response.StatusCode} {response.ReasonPhrase}");
                        }

                        if (response?.Content == null)
                        {
                            throw new Exception($"Failed to read contents of {uri}.");
                        }
                    }

                    // If the server sends no Last-Modified, the local download time is stored.
                    // That time becomes the next If-Modified-Since.
                    download.LastModified = response?.Content?.Headers?.LastModified ?? DateTimeOffset.Now;
                    download.Contents = await response?.Content?.ReadAsStringAsync() ?? string.Empty;
                    download.Status = response.StatusCode;
                }
            }

            return download;
        }

        /// <summary>
        /// Builds the file name used when saving a copy of a downloaded XML. Example: path
        /// "/product/dptf/" has an empty file name, so the last segment "dptf/" gives "dptf", and
        /// then "dptf.xml".
        /// </summary>
        private string LocalXmlFilenameFromUri(Uri uri)
        {
            // Path.GetFileName returns the text of the URI after the last '/'.

            // E.g. a URI whose path ends in "/product/discrete-gpus-files" will yield "discrete-gpus-files".

            // However, the URI can end in a '/' (e.g. a path ending in "/product/dptf/") but there's no
            // generic way to determine that the next-to-the-last element was what we want (e.g. "dptf"
            // in this example). Some URIs may have a '#', but just strip that out... it's not useful.
            string result = Path.GetFileName(uri.AbsolutePath);
            if (string.IsNullOrWhiteSpace(result))
            {
                result = uri.Segments[uri.Segments.Length - 1]?.Replace("/", "").Replace("\\", "");
            }

            if (string.IsNullOrWhiteSpace(result))
            {
                // A name from GetRandomFileName already has an extension, so ".xml" is not
                // appended to it.
                result = Path.GetRandomFileName();
            }

            if (!Path.HasExtension(result))
            {
                result += ".xml";
            }

            // Manifest includes the product ID in the query - e.g. "?productid=under_driver";
            // append the product ID to the filename, too.
            if (uri.Query != null)
            {
                // Example: "discrete-gpus-files?productid=abc" gives
                // "discrete-gpus-files-abc.xml". Any existing extension is replaced with ".xml".
                var productIndex = uri.Query.IndexOf("productid=", System.StringComparison.OrdinalIgnoreCase);
                if (productIndex != -1)
                {
                    string productString = uri.Query.Substring(productIndex + "productid=".Length);
                    result = Path.GetFileNameWithoutExtension(result) + "-" + productString + ".xml";
                }
            }

            return result;
        }

        /// <summary>
        /// Same naming as the XML version, but with a ".json" default extension and no product-ID
        /// suffix.
        /// </summary>
        private string LocalJsonFilenameFromUri(Uri uri)
        {
            // Path.GetFileName returns the text of the URI after the last '/'.

            // E.g. a URI whose path ends in "/product/discrete-gpus-files" will yield "discrete-gpus-files".

            // However, the URI can end in a '/' (e.g. a path ending in "/product/dptf/") but there's no
            // generic way to determine that the next-to-the-last element was what we want (e.g. "dptf"
            // in this example). Some URIs may have a '#', but just strip that out... it's not useful.
            string result = Path.GetFileName(uri.AbsolutePath);
            if (string.IsNullOrWhiteSpace(result))
            {
                result = uri.Segments[uri.Segments.Length - 1]?.Replace("/", "").Replace("\\", "");
            }

            if (string.IsNullOrWhiteSpace(result))
            {
                result = Path.GetRandomFileName();
            }

            if (!Path.HasExtension(result))
            {
                result += ".json";
            }

            return result;
        }

        /// <summary>
        /// Installed process-wide by InitializeSecurity, so it applies to every HttpWebRequest in
        /// the process.
        /// </summary>
        private static bool RemoteServerCertificateValidationCallback(Object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            bool isOk = false;
            switch (sslPolicyErrors)
            {
                // Certificate name validated OR rarely policy duplicates the checks that the certificate authority is
                // trusted and that the certificate being presented by the server hasn't expired or been revoked.
                case SslPolicyErrors.None:
                    isOk = true;
                    break;
                // rarely occurs (if we get this, check Windows certificate store internal policies)
                case SslPolicyErrors.RemoteCertificateNotAvailable:
                // This is what the corporate proxies invariably produce, although QA may install a test cert like Localhost
                case SslPolicyErrors.RemoteCertificateNameMismatch:
                // Name and cert chain are correct, but CA is not trusted or certificate is invalid or revoked
                case SslPolicyErrors.RemoteCertificateChainErrors:
                    // In test/stage, we want to be able to validate a staging certificate (which has a bad name), and in
                    // integ we want to be able to validate certs signed by RCA. We'll allow these 3 errors in test/stage.
                    // All others indicates intrinsically bad things... please do not try to patch around them in client code.

                    // It should be safe to ignore certificate errors for non-prod builds to allow us to run tests against
                    // local HTTPS servers.
                    isOk = !Common.IsProdBuild();
                    break;
            }

            if (!isOk)
            {
                var hostname = string.Empty;
                // The sender can be a host string or an HttpWebRequest; any other sender is logged
                // with an empty host name.
                if (sender is string == true)
                {
                    hostname = (string)sender;
                }
                else if (sender is HttpWebRequest == true)
                {
                    hostname = ((HttpWebRequest)sender).RequestUri.Host;
                }

                // Not translating this message... it won't be visible to an end user and doesn't contain any
                // data that end users care about. It's purely diagnostic.
                Global.Logging.TraceWarning($"Server certificate validation failed for {hostname}", typeof(DownloadController), nameof(RemoteServerCertificateValidationCallback));
            }

            return isOk;
        }

        /// <summary>
        /// Treats an HttpRequestException wrapping a WebException as "no internet". Any other shape
        /// is rethrown as it is.
        /// </summary>
        private static bool IsNoInternetException(Exception ex)
        {
            return (ex is HttpRequestException) && (ex.InnerException is WebException);
        }
    }
}
