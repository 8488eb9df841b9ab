using System;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using DSABridge.Managed.Models;

namespace DSABridge.Managed
{
    /// <summary>
    /// HTTP client for the local service. The port is found once, when the client is built, and is
    /// never probed again.
    /// </summary>
    public class RestClient
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="RestClient"/> class.
        /// </summary>
        public RestClient()
        {
            InitHttpClient();

            // Blocks until the port probe ends. If no port answers, RequestBuilder stays null and
            // ServicePort has no value, so callers must check ServicePort before building
            // requests.
            if (FindServicePort().Result)
            {
                RequestBuilder = new RestClientRequestBuilder(ServicePort.Value);
            }
        }

        #region object

        /// <summary>
        /// Finalizes an instance of the <see cref="RestClient"/> class.
        /// </summary>
        ~RestClient()
        {
            if (_httpClient != null)
            {
                _httpClient.Dispose();
                _httpClient = null;
            }
        }

        #endregion

        #region methods

        /// <summary>
        /// Gets.
        /// </summary>
        /// <param name="uri">The URI.</param>
        public void Get(Uri uri)
        {
            try
            {
                // The token cancels after 10 ms and the cancellation is swallowed, so this returns
                // without waiting for a reply.
                _httpClient.GetAsync(uri, new CancellationTokenSource(10).Token).Wait();
            }
            catch (TaskCanceledException)
            {
            }
            catch (AggregateException e) when (e.InnerException is TaskCanceledException)
            {
            }
        }

        /// <summary>
        /// Gets the response from service.
        /// </summary>
        /// <param name="uri">The URI.</param>
        public string GetResponseFromService(Uri uri)
        {
            // Blocks on the async call. Transport errors and non-success statuses surface as
            // exceptions wrapped by the task.
            return GetUriAsString(uri).Result;
        }

        /// <summary>
        /// Posts the response from service.
        /// </summary>
        /// <param name="uri">The URI.</param>
        /// <param name="requestBody">The request body.</param>
        public string PostResponseFromService(Uri uri, string requestBody)
        {
            return PostUriAsString(uri, requestBody).Result;
        }

        #endregion

        #region attributes

        /// <summary>
        /// The user agent.
        /// </summary>
        private string UserAgent => Assembly.GetExecutingAssembly()?.GetName()?.Name + @" (" +
                                    AppDomain.CurrentDomain?.FriendlyName + @")";

        /// <summary>
        /// Gets the request builder.
        /// </summary>
        /// <value>
        /// The request builder.
        /// </value>
        public RestClientRequestBuilder RequestBuilder { get; private set; }

        /// <summary>
        /// Gets the service port.
        /// </summary>
        /// <value>
        /// The service port.
        /// </value>
        public int? ServicePort { get; private set; }

        #endregion

        #region data

        /// <summary>
        /// The HTTP client.
        /// </summary>
        private HttpClient _httpClient;

        #endregion

        #region private methods

        /// <summary>
        /// Initialises the HTTP client.
        /// </summary>
        void InitHttpClient()
        {
            if (_httpClient == null)
            {
                var httpClientHandler = new HttpClientHandler
                {
                    AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate
                };

                // When a system proxy is present, it is used with the current user's default
                // credentials.
                var defaultProxy = WebRequest.DefaultWebProxy;
                if (defaultProxy != null)
                {
                    defaultProxy.Credentials = CredentialCache.DefaultCredentials;
                    httpClientHandler.Proxy = defaultProxy;
                    httpClientHandler.UseProxy = true;
                }

                // Config.ResponseTimeout is in milliseconds and caps every request made through
                // this client.
                _httpClient = new HttpClient(httpClientHandler)
                {
                    Timeout = TimeSpan.FromMilliseconds(Config.ResponseTimeout),
                };

                // These headers go on every request, including the port probe.
                _httpClient.DefaultRequestHeaders.Add("Origin", "https://www.intel.com/");
                _httpClient.DefaultRequestHeaders.UserAgent.ParseAdd(UserAgent);
                _httpClient.DefaultRequestHeaders.Add("X-Dsa-Identity", "DsaIntegrationBridge");
            }
        }

        /// <summary>
        /// Finds the service port.
        /// </summary>
        /// <returns>true if it succeeds, false if it fails.</returns>
        private async Task<bool> FindServicePort()
        {
             // Ports are tried in configuration order. The first one whose ping reply id equals
             // Config.pingReturnValue wins.
             foreach (var port in Config.HttpBindingPorts)
            {
                var requestBuilder = new RestClientRequestBuilder(port);
                // A refused, failing or unparsable port is skipped so the next one is tried.
                try
                {
                    string response = await GetUriAsString(requestBuilder.GetPingRequest());
                    var pingResponse = PingResponse.FromJson(response);
                    if (pingResponse?.id == Config.pingReturnValue)
                    {
                        ServicePort = port;
                        return true;
                    }
                }
                catch
                {
                    // ignored
                }
            }

            return false;
        }

        /// <summary>
        /// Gets URI as string using the specified parameters.
        /// </summary>
        /// <param name="uri">The URI.</param>
        private async Task<string> GetUriAsString(Uri uri)
        {
            string result;
            using (HttpResponseMessage response = await _httpClient.GetAsync(uri))
            {
                // The body is read before the status check. A non-success status still throws, and
                // the body is then dropped.
                result = await response.Content.ReadAsStringAsync();
                response.EnsureSuccessStatusCode();
            }

            return result;
        }

        /// <summary>
        /// Posts URI as string using the specified parameters.
        /// </summary>
        /// <param name="uri">The URI.</param>
        /// <param name="requestBody">The request body.</param>
        private async Task<string> PostUriAsString(Uri uri, string requestBody)
        {
            // The body is sent as UTF-8 JSON. SelfUpdate passes an empty string here.
            var content = new StringContent(requestBody, Encoding.UTF8, "application/json");

            string result;
            using (HttpResponseMessage response = await _httpClient.PostAsync(uri, content))
            {
                result = await response.Content.ReadAsStringAsync();
                response.EnsureSuccessStatusCode();
            }

            return result;
        }

        #endregion
    }
}
