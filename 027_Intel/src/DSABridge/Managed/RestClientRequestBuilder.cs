/*
 * Builds loopback URIs for the local service's endpoints on one port, which is fixed at
 * construction. Every URI ends with a bridgeVer query parameter carrying this assembly's version.
 * Methods whose call needs a body return it as JSON through an out parameter, for RestClient to
 * post. RestClient creates one builder per candidate port while pinging, then keeps a builder for
 * the port that answered.
 */
using System;
using System.Reflection;
using DSABridge.Managed.Models;
using Intel.DSA.CommonCore.Enums;

namespace DSABridge.Managed
{
    public class RestClientRequestBuilder
    {
        public RestClientRequestBuilder(int port)
        {
            Port = port;
        }

        /// <summary>
        /// The ping carries id=100 in its query. RestClient accepts the port only when the id
        /// parsed from the reply equals Config.pingReturnValue.
        /// </summary>
        public Uri GetPingRequest()
        {
            string address = $@"http://127.0.0.1:{Port}/intel/v1.0/ping?id=100&" +
                             $"{GetSourceParameter()}";
            return new Uri(address);
        }

        /// <summary>
        /// Language and country are placed into the query as given by the caller.
        /// </summary>
        public Uri GetScanRequest(string language, string country)
        {
            string address = $@"http://127.0.0.1:{Port}/intel/v1.0/detect/getproductsanddownloads?" +
                             $"language={language}&country={country}&{GetSourceParameter()}";
            return new Uri(address);
        }

        /// <summary>
        /// Same query as the scan request but on the refresh endpoint. Session uses it when a
        /// caller asks to bypass the cached scan.
        /// </summary>
        public Uri GetScanRefreshRequest(string language, string country)
        {
            string address = $@"http://127.0.0.1:{Port}/intel/v1.0/detect/getproductsanddownloadsrefresh?" +
                             $"language={language}&country={country}&{GetSourceParameter()}";
            return new Uri(address);
        }

        /// <summary>
        /// The after-install scan takes no language or country parameters.
        /// </summary>
        public Uri GetAfterInstallScanRequest()
        {
            string address = $@"http://127.0.0.1:{Port}/intel/v1.0/" +
                             $"detect/getproductsanddownloadsafterinstall?{GetSourceParameter()}";
            return new Uri(address);
        }

        /// <summary>
        /// The download body uses the ids-list form with mode left at its default, while the cancel
        /// request sends a single id field instead.
        /// </summary>
        public Uri GetDownloadRequest(uint updateId, out string requestBody)
        {
            requestBody = new UpdateIdsRequest(updateId).ToJson();

            string address = $@"http://127.0.0.1:{Port}/intel/v1.0/download?{GetSourceParameter()}";
            return new Uri(address);
        }

        public Uri GetDownloadProgressRequest()
        {
            string address = $@"http://127.0.0.1:{Port}/intel/v1.0/download/progress?" +
                             $"{GetSourceParameter()}";
            return new Uri(address);
        }

        public Uri GetCancelDownloadRequest(uint updateId, out string requestBody)
        {
            requestBody = new UpdateIdRequest(updateId).ToJson();

            string address = $@"http://127.0.0.1:{Port}/intel/v1.0/download/cancel?" +
                             GetSourceParameter();
            return new Uri(address);
        }

        /// <summary>
        /// The install body holds the id in a one-element list plus the chosen mode.
        /// </summary>
        public Uri GetInstallRequest(uint updateId, InstallMode installMode, out string requestBody)
        {
            requestBody = new UpdateIdsRequest(updateId, installMode).ToJson();

            string address = $@"http://127.0.0.1:{Port}/intel/v1.0/install?{GetSourceParameter()}";
            return new Uri(address);
        }

        public Uri GetInstallProgressRequest()
        {
            string address = $@"http://127.0.0.1:{Port}/intel/v1.0/install/progress?{GetSourceParameter()}";
            return new Uri(address);
        }

        public Uri GetSelfUpdateRequest()
        {
            string address = $@"http://127.0.0.1:{Port}/intel/v1.0/selfupdate/update?{GetSourceParameter()}";
            return new Uri(address);
        }


        private static string GetSourceParameter()
        {
            return $@"bridgeVer={Assembly.GetExecutingAssembly().GetName().Version}";
        }

        public int Port { get; private set; }
    }
}
