using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;

namespace Intel
{
    /// <summary>
    /// Internal enum which controls how GUIDs are generated within the telemetry events
    /// </summary>
    internal enum IdType
    {
        /// <summary>
        /// Unknown
        /// </summary>
        Unknown = 0,
        /// <summary>
        /// Use the default (null) GUID
        /// </summary>
        Default,
        /// <summary>
        /// Explicitly use the zero GUID
        /// </summary>
        Zero,
        /// <summary>
        /// Generate a new GUID
        /// </summary>
        Generate
    }

    /// <summary>
    /// Interface for recording telemetry (for unit test mocking)
    /// </summary>
    internal interface ITelemetry
    {
        /// <summary>
        /// Record an event
        /// </summary>
        /// <param name="name">name of the event</param>
        /// <param name="count">the count (0 to 65535)</param>
        /// <param name="sum">the sum</param>
        /// <param name="segments">optional segments</param>
        /// <returns></returns>
        bool RecordEvent(string name, uint count = 1, double sum = 0, Dictionary<string, string> segments = null);

        /// <summary>
        /// Record an event with a timestamp
        /// </summary>
        /// <param name="timestamp">the timestamp of the event</param>
        /// <param name="name">name of the event</param>
        /// <param name="count">the count (0 to 65535)</param>
        /// <param name="sum">the sum</param>
        /// <param name="segments">optional segments</param>
        /// <returns></returns>
        bool RecordEvent(DateTime timestamp, string name, uint count = 1, double sum = 0, Dictionary<string, string> segments = null);

        /// <summary>
        /// Attach a binary data object
        /// </summary>
        /// <param name="guid">the returned unique ID of the attachment</param>
        /// <param name="name">name of the attachment</param>
        /// <param name="payload">payload data</param>
        /// <param name="segments">optional segments</param>
        /// <returns></returns>
        bool Attach(ref string guid, string name, byte[] payload, Dictionary<string,string> segments = null);

        /// <summary>
        /// Attach a binary data object, specifying a timestamp (optional)
        /// </summary>
        /// <param name="timestamp">the timestamp</param>
        /// <param name="guid">the returned unique ID of the attachment</param>
        /// <param name="name">name of the attachment</param>
        /// <param name="payload">payload data</param>
        /// <param name="segments">optional segments</param>
        /// <returns></returns>
        bool Attach(ref string guid, DateTime timestamp, string name, byte[] payload, Dictionary<string,string> segments = null);

        /// <summary>
        /// Attach a file, specificing segments.  Note the blob is not compressed by default as a
        /// configuration option enables this instead.  
        /// Pass the MIME file extension as a segment
        /// so the file can be successfully decoded.
        /// </summary>
        /// <param name="guid">the returned unique ID of the attachment</param>
        /// <param name="name">the attachment name</param>
        /// <param name="file">the path to the file being attached</param>
        /// <param name="segments">optional segments</param>
        /// <returns></returns>
        bool AttachFile(ref string guid, string name, string file, Dictionary<string,string> segments = null);

        /// <summary>
        /// Attach a file, specificing a timestamp and segments.  Note the blob is not
        /// compressed by default as a configuration option enables this instead.  
        /// Pass the MIME file extension as a segment
        /// so the file can be successfully decoded.
        /// </summary>
        /// <param name="timestamp">the timestamp</param>
        /// <param name="guid">the returned unique ID of the attachment</param>
        /// <param name="name">the attachment name</param>
        /// <param name="file">the path to the file</param>
        /// <param name="segments">optional segments</param>
        /// <returns></returns>
        bool AttachFile(ref string guid, DateTime timestamp, string name, string file, Dictionary<string,string> segments = null);
    }

    // Note: the "guid" output type is a string to workaround types that cannot be
    // marshalled across the language barrier.  Apps and wrappers have to convert strings
    // to whatever type the language wants

    internal interface IHTTPRestClient
    {
        /// <summary>
        /// Allows each wrapper to write/set the whitelist of allowed collector servers
        /// </summary>
        IEnumerable<string> Whitelist {
            // The list is read-write so each wrapper can replace the whole set of allowed
            // collector servers. The interface fixes neither the entry format nor how a uri passed
            // to HttpSendAsync is matched against it.
            get;set;
        }

        /// <summary>
        /// Perform a HTTP REST API
        /// </summary>
        /// <param name="method">HTTP method</param>
        /// <param name="uri">the address</param>
        /// <param name="content">the data to write to the server</param>
        /// <param name="contentType">the type of data (e.g. "application/json")</param>
        /// <param name="compressed">whether the content is compressed</param>
        /// <param name="headers">headers to set</param>
        /// <returns>
        /// A task containing a Tuple consisting of the following:
        ///     status code - means success (info header present), failure (error header present),
        ///                   or corruption (response could not be parsed)
        ///     reason - a sigificance for the request being a success or failure
        ///     headers - the headers of the respose
        /// </returns>
        Task<(bool okay, string reason, HttpResponseHeaders headers)> HttpSendAsync(HttpMethod method, string uri, IEnumerable<byte> content = null,
                                                                 string contentType = null, bool compressed = false,
                                                                 IDictionary<string, string> headers = null);
    }
}
