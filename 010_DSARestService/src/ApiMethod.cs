/*
 * Turns an incoming HttpListener request into the parts of an API call: the HTTP verb, a version
 * taken from the path, a lower-cased method name, the query parameters and, for PATCH, POST and
 * PUT, the raw request body. All parsing happens in the constructor, which fills the properties
 * inherited from BaseApiMethod. Any failure is rethrown as one "Invalid API call" exception, with
 * the original error as its inner exception.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;

namespace DSARestService
{
    public class ApiMethod : BaseApiMethod
    {
        public const string REQUEST_BODY_KEY = "__requestbody";
        public const string HTTP_METHOD_GET = "GET";
        public const string HTTP_METHOD_PATCH = "PATCH";
        public const string HTTP_METHOD_POST = "POST";
        public const string HTTP_METHOD_PUT = "PUT";
        public const string DSA_IDENTITY_HEADER = "X-Dsa-Identity";
        public const string DSA_IDENTITY_VALUE = "DsaIntegrationBridge";
        private readonly string[] _bodyVerbs = new string[] { HTTP_METHOD_PATCH, HTTP_METHOD_POST, HTTP_METHOD_PUT };

        /// <summary>
        /// apiPath is one leading character, then a version, a slash and the method. For
        /// "v1.5/Scan" the slash is at index 4, the version text is "1.5" and Method becomes
        /// "scan".
        /// </summary>
        public ApiMethod(string apiPath, HttpListenerRequest request)
        {
            HttpMethod = request.HttpMethod;

            try
            {
                // A string shorter than four characters cannot hold the leading character, a
                // version digit, a slash and a method name.
                if (apiPath.Length < 4)
                {
                    throw new Exception("Unexpected format");
                }
                var p = apiPath.IndexOf(@"/", StringComparison.Ordinal);
                // The slash must be at index 2 or later so that at least one version character
                // lies between the skipped first character and the slash; "/2/x" finds the slash
                // at 0 and is rejected.
                if (p < 2)
                {
                    throw new Exception("Unexpected format");
                }
                var s = apiPath.Substring(1, p - 1);
                if (!s.Contains("."))
                {
                    // System.Version needs at least a major and a minor part, so "2" becomes
                    // "2.0"; text that is not numeric still throws here.
                    s += ".0";
                }
                Version = new Version(s);
                Method = apiPath.Remove(0, p + 1).ToLowerInvariant();
                if (Method == "")
                {
                    throw new Exception("No method found");
                }

                if (request.QueryString.HasKeys())
                {
                    foreach (var key in request.QueryString.AllKeys)
                    {
                        // Keys are lower-cased so that lookups ignore case, which means "Id" and
                        // "id" in one query collide and Dictionary.Add throws, failing the whole
                        // call.
                        Parameters.Add(key.ToLowerInvariant(), request.QueryString[key]);
                    }
                }

                // The header value must match exactly, including case.
                if (request.Headers[DSA_IDENTITY_HEADER] != null && request.Headers[DSA_IDENTITY_HEADER] == DSA_IDENTITY_VALUE)
                {
                    FromIntegrationBridge = true;
                }
                else
                {
                    FromIntegrationBridge = false;
                }
                // no point trying to get body when verb cannot have one anyway
                if (_bodyVerbs.All(v => v != HttpMethod)) {
                    return;
                }
                if (!request.HasEntityBody)
                {
                    return;
                }
                string body;
                using (var bodyContentStream = new StreamReader(request.InputStream, request.ContentEncoding))
                {
                    body = bodyContentStream.ReadToEnd();
                }
                request.InputStream.Close();
                // The body shares the dictionary with the query values under a reserved key, so a
                // query parameter with that name makes this Add throw.
                Parameters.Add(REQUEST_BODY_KEY, body);
            }
            catch (Exception ex)
            {
                throw new Exception("Invalid API call", ex);
            }
        }
    }
}
