using Intel.DSA.CrossCommonCore.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;

namespace Intel.DSA.CrossCommonCore.Helpers
{
    public static class NetworkHelpers
    {
        /// <summary>
        /// Returns the first value of the header. An absent header makes GetValues throw
        /// InvalidOperationException, which is rethrown as MissingHeaderException carrying the
        /// header name. Other exceptions propagate unchanged.
        /// </summary>
        public static string GetCustomResponseHeader(HttpResponseHeaders headers, string headerName)
        {
            List<string> values;

            try
            {
                values = headers.GetValues(headerName).ToList();
            }
            catch (System.InvalidOperationException e)
            {
                throw new MissingHeaderException(headerName, e);
            }
            catch
            {
                throw;
            }

            // Covers a header that is present but has no values.
            if (values.Count == 0)
            {
                throw new MissingHeaderException(headerName);
            }
            
            return values.First();
        }

        /// <summary>
        /// Swallows every exception, including argument errors, and returns null.
        /// </summary>
        public static string GetCustomResponseHeaderNoExceptions(HttpResponseHeaders headers, string headerName)
        {
            try
            {
                return GetCustomResponseHeader(headers, headerName);
            }
            catch
            {
                return null;
            }
            
        }

        // exceptions encountered via testing
        //   System.Net.Http.HttpRequestException: Error while copying content to a stream
        //    |--->  System.IO.IOException: Unable to read data from the transport connection: An existing connection was forcibly closed by the remote host.
        //         |--->  System.Net.Sockets.SocketException: An existing connection was forcibly closed by the remote host
        // taken from Windows 11 and Windows 10, visual studio 2022 and 2019, website/srv deployment image and staging deployment image,
        // on non-intel network
        // during website/proxy reboots, Intel network, website/srv deployment image, shows same exceptions sometimes 
        // System.TimeoutException

        // https://learn.microsoft.com/en-us/dotnet/api/system.net.webexception.status
        // https://learn.microsoft.com/en-us/dotnet/api/system.net.sockets.socketerror

        public static bool IsNoInternetException (Exception ex)
        {
            // Only an inner WebException is examined, so an HttpRequestException that wraps a
            // SocketException or IOException directly returns false. Statuses outside these six,
            // such as ProtocolError, also return false.
            if (ex is HttpRequestException && ex.InnerException is WebException)
            {
                WebException webEx = (WebException)ex.InnerException;

                if (webEx.Status == WebExceptionStatus.ConnectFailure || 
                    webEx.Status == WebExceptionStatus.NameResolutionFailure ||
                    webEx.Status == WebExceptionStatus.Timeout || 
                    webEx.Status == WebExceptionStatus.SendFailure || 
                    webEx.Status == WebExceptionStatus.ConnectionClosed ||
                    webEx.Status == WebExceptionStatus.ReceiveFailure)
                { return true;  }
            }
            return false;
        }

        /// <summary>
        /// Determines if an exception is likely a proxy-related error (server-side or network issue).
        /// HTTP 500-599 range indicates server-side errors, which in DSA context typically means
        /// the website/proxy failed to connect to the RSS cloud.
        /// </summary>
        /// <param name="ex">The HttpRequestException to check</param>
        /// <returns>True if the exception suggests a proxy connection issue</returns>
        public static bool IsPossibleProxyError(HttpRequestException ex)
        {
            // Check if exception has status code information stored in Data
            // This allows us to determine if it was a server error (5xx) vs client error (4xx)
            // when reading response headers (e.g., panic headers from Error 500 responses)
            if (ex.Data.Contains("StatusCode"))
            {
                // The cast needs an int boxed under this key, which AddStatusCode guarantees. A
                // value of another type would throw InvalidCastException. Example: 503 gives true
                // and 404 gives false.
                int statusCode = (int)ex.Data["StatusCode"];
                // HTTP 5xx = Server-side errors (500-599)
                // For DSA, 5xx errors typically mean the proxy failed to connect to RSS cloud
                return statusCode >= 500 && statusCode < 600;
            }

            // If we don't have status code info, default to treating network exceptions as proxy errors
            // This maintains backward compatibility with existing network failures
            return true;
        }

        /// <summary>
        /// Stores HTTP status code in exception Data for inspection when reading response headers.
        /// This allows IsPossibleProxyError to determine if an exception was caused by a server error (5xx)
        /// even when the exception is thrown later when reading headers.
        /// </summary>
        /// <param name="ex">The HttpRequestException to annotate</param>
        /// <param name="statusCode">The HTTP status code to store</param>
        public static void AddStatusCode(HttpRequestException ex, int statusCode)
        {
            // Overwrites any code stored earlier on the same exception. The key must match the one
            // read by IsPossibleProxyError.
            ex.Data["StatusCode"] = statusCode;
        }
    }
}
