/*
 * Exposes a static, status-code API over one Intel.Telemetry instance. Initialize copies a flat
 * Config into a TelemetryConfig, blocks on InitializeAsync and stores the result in a shared field
 * that every other call reads. Sessions are given out as IntPtr handles from a counter and mapped
 * to TelemetrySession objects in a dictionary guarded by one lock, while a zero handle sends
 * events and attachments to the app-level telemetry object. Segment lists are collapsed
 * case-insensitively, with the last value winning, before they are forwarded. Attach and
 * AttachFile turn the string id returned by the underlying call into a Guid, and AttachFile also
 * parses a JSON options string into extra segments and an optional Unix timestamp.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO.Compression;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Runtime.Serialization;

namespace Intel.Legacy
{
    /// <summary>
    /// OBSOLETE - Provided for backwards compatibility
    /// </summary>
    [Obsolete("Provided for backwards compatibility, please use the 'Intel' namespace")]
    public static class Telemetry
    {
        /// <summary>
        /// Return codes use COM HRESULT values: S_OK is zero, and E_FAIL and E_UNEXPECTED are the
        /// signed forms of the hex values shown. Some methods return 1 instead for a plain false
        /// result.
        /// </summary>
        public const int S_OK = 0;
        public const int E_FAIL = -2147467259; // 0x80004005
        public const int E_UNEXPECTED = -2147418113; // 0x8000FFFF

        /// <summary>
        /// Flat settings bag that Initialize copies field by field into a TelemetryConfig. Segments
        /// may be null and may hold keys that differ only by case.
        /// </summary>
        public class Config
        {
            public string AppName;
            public string AppVersion;
            public string TelemetryId;
            public string Options;
            public string StoreFolder;
            public string CollectorUrl;
            public IEnumerable<KeyValuePair<string, string>> Segments;
        }

        /// <summary>
        /// Null until Initialize runs. It is assigned even when InitializeAsync yields null, and
        /// every other public method dereferences it.
        /// </summary>
        private static Intel.Telemetry telemetry;

        public static bool HasSystemConsentFeature()
        {
            return Intel.Telemetry.HasSystemConsentFeature();
        }

        /// <summary>
        /// Always returns S_OK. The two version parts are cast to uint and written through the ref
        /// parameters.
        /// </summary>
        public static int GetApiVersion(ref uint major, ref uint minor)
        {
            (var maj, var min) = Intel.Telemetry.GetApiVersion();
            major = ((uint)maj);
            minor = ((uint)min);
            return S_OK;
        }

        public static int Initialize(Config cfg)
        {
            if (cfg == null)
            {
                return E_FAIL;
            }

            // Keys are grouped ignoring case and the last value wins, so ("Os","a") and ("OS","b")
            // become one entry keyed "Os" with value "b". Null Segments stay null.
            var segments = cfg.Segments?.GroupBy(s => s.Key, StringComparer.OrdinalIgnoreCase).ToDictionary(g => g.Key, g => g.Last().Value, StringComparer.OrdinalIgnoreCase);
            TelemetryConfig localConfig = new TelemetryConfig()
            {
                AppName = cfg.AppName,
                AppVersion = cfg.AppVersion,
                TelemetryId = cfg.TelemetryId,
                Options = cfg.Options,
                StoreFolder = cfg.StoreFolder,
                CollectorUrl = cfg.CollectorUrl,
                Segments = segments
            };
            // Initialize returns E_UNEXPECTED and logs when InitializeAsync throws, E_FAIL when it
            // returns null, and S_OK otherwise.
            try
            {
                // most APIs have to be deliberately synchronous because using async various deadlocks occur
                telemetry = Intel.Telemetry.InitializeAsync(localConfig).GetAwaiter().GetResult();
                if (telemetry != null)
                {
                    return S_OK;
                }
            }
            catch (Exception ex)
            {
                Trace.TraceError("Caught exception: " + ex);
                return E_UNEXPECTED; // something bad might be happening
            }
            return E_FAIL;
        }

        // keep track of sessions
        readonly static object sessionsLock = new object();
        /// <summary>
        /// Last handle given out. It starts at zero, so the first session gets 1, and zero is left
        /// free to mean the app session. Deinitialize does not reset it, so numbering continues
        /// after a later Initialize.
        /// </summary>
        static IntPtr sessionHandle = IntPtr.Zero;
        /// <summary>
        /// Maps each live handle to its session. Read and written only under sessionsLock.
        /// </summary>
        static Dictionary<IntPtr, TelemetrySession> sessions = new Dictionary<IntPtr, TelemetrySession>();

        /// <summary>
        /// Returns 1 rather than E_FAIL when DeinitializeAsync reports false. The session map is
        /// cleared on both true and false results, but not when an exception returns early.
        /// </summary>
        public static int Deinitialize()
        {
            bool res;
            try
            {
                // most APIs have to be deliberately synchronous because using async various deadlocks occur
                res = telemetry.DeinitializeAsync().GetAwaiter().GetResult();
            }
            catch (Exception ex)
            {
                Trace.TraceError("Caught exception: " + ex);
                return E_UNEXPECTED; // something bad might be happening
            }
            lock (sessionsLock)
            {
                sessions.Clear();    // clear the session list just in case
            }
            if (!res)
            {
                return 1;
            }
            return S_OK;
        }

        /// <summary>
        /// Sessions are pruned only after FlushAsync(false) succeeds. A false result or an
        /// exception returns before the map is touched.
        /// </summary>
        public static int Flush()
        {
            try
            {
                if (!telemetry.FlushAsync(false).GetAwaiter().GetResult())
                {
                    return E_FAIL;
                }
            }
            catch (Exception ex)
            {
                Trace.TraceError("Caught exception: " + ex);
                return E_UNEXPECTED; // something bad might be happening
            }
            // remove any sessions already flushed
            lock (sessionsLock)
            {
                // Keys and values are copied from the same enumeration of the unchanged
                // dictionary, so index i in both lists names one entry. The copies let Remove run
                // without breaking an enumeration in progress.
                List<IntPtr> handles = sessions.Select(s => s.Key).ToList();
                List<TelemetrySession> ss = sessions.Select(s => s.Value).ToList();
                for (int i = ss.Count - 1; i >= 0; i--)
                {
                    // Sessions that are no longer active are dropped. Their handles then behave as
                    // unknown: events fail and EndSession ignores them.
                    if (!ss[i].sessionActive)
                    {
                        sessions.Remove(handles[i]);
                    }
                }
            }
            return S_OK;
        }

        // BeginSession
        public static int BeginSession(ref IntPtr handle)
        {
            return BeginSession(ref handle, null, null);
        }
        public static int BeginSession(ref IntPtr handle, string name)
        {
            return BeginSession(ref handle, name, null);
        }
        public static int BeginSession(ref IntPtr handle, IEnumerable<KeyValuePair<string, string>> segments)
        {
            return BeginSession(ref handle, null, segments);
        }
        /// <summary>
        /// On failure the caller's handle is overwritten with zero and 1 is returned.
        /// </summary>
        public static int BeginSession(ref IntPtr handle, string name, IEnumerable<KeyValuePair<string, string>> segments)
        {
            handle = createSession(name, segments);
            if (handle != IntPtr.Zero)
            {
                return S_OK;
            }
            return 1;
        }

        // EndSession
        public static int EndSession(IntPtr handle)
        {
            TelemetrySession session;
            lock (sessionsLock)
            {
                // FirstOrDefault on a dictionary yields a default pair whose Value is null, so an
                // unknown handle gives a null session here.
                session = sessions.FirstOrDefault(s => s.Key == handle).Value; // find the handle in the list
            }
            // An unknown handle is ignored and S_OK is still returned. The ended session stays in
            // the map until a successful Flush removes it.
            session?.EndSession();
            return S_OK;
        }

        // RecordEvent
        public static int RecordEvent(IntPtr handle, string name)
        {
            // The shorter overloads default count to 1, sum to 0 and segments to null.
            return RecordEvent(handle, name, 1, 0, null);
        }
        public static int RecordEvent(IntPtr handle, string name, uint count)
        {
            return RecordEvent(handle, name, count, 0, null);
        }
        public static int RecordEvent(IntPtr handle, string name, uint count, double sum)
        {
            return RecordEvent(handle, name, count, sum, null);
        }
        public static int RecordEvent(IntPtr handle, string name, IEnumerable<KeyValuePair<string, string>> segments)
        {
            return RecordEvent(handle, name, 1, 0, segments);
        }
        public static int RecordEvent(IntPtr handle, string name, uint count, IEnumerable<KeyValuePair<string, string>> segments)
        {
            return RecordEvent(handle, name, count, 0, segments);
        }
        public static int RecordEvent(IntPtr handle, string name, uint count, double sum, IEnumerable<KeyValuePair<string, string>> segments)
        {
            // Same case-insensitive, last-value-wins collapse as in Initialize.
            var seg = segments?.GroupBy(s => s.Key, StringComparer.OrdinalIgnoreCase).ToDictionary(g => g.Key, g => g.Last().Value, StringComparer.OrdinalIgnoreCase);
            if (!recordEvent(name, count, sum, seg, handle))
            {
                return E_FAIL;
            }
            return S_OK;
        }

        // Attach
        public static int Attach(IntPtr handle, string name, Byte[] payload)
        {
            return Attach(handle, name, payload, null);
        }
        public static int Attach(IntPtr handle, string name, Byte[] payload, ref Guid guid)
        {
            return Attach(handle, name, payload, null, ref guid);
        }
        public static int Attach(IntPtr handle, string name, Byte[] payload, IEnumerable<KeyValuePair<string, string>> segments)
        {
            // Throwaway Guid for callers that do not want the attachment id.
            Guid g = Guid.Empty;
            return Attach(handle, name, payload, segments, ref g);
        }
        public static int Attach(IntPtr handle, string name, Byte[] payload, IEnumerable<KeyValuePair<string, string>> segments, ref Guid guid)
        {
            var seg = segments?.GroupBy(s => s.Key, StringComparer.OrdinalIgnoreCase).ToDictionary(g => g.Key, g => g.Last().Value, StringComparer.OrdinalIgnoreCase);
            // If the underlying attach returns false, guid is left as the caller passed it.
            if (!attach(ref guid, name, payload, seg, handle))
            {
                return E_FAIL;
            }
            return S_OK;
        }

        public static int AttachFile(IntPtr handle, string name, string filepath, string options)
        {
            return AttachFile(handle, name, filepath, options, null);
        }

        public static int AttachFile(IntPtr handle, string name, string filepath, string options, ref Guid guid)
        {
            return AttachFile(handle, name, filepath, options, null, ref guid);
        }

        public static int AttachFile(IntPtr handle, string name, string filepath, string options, IEnumerable<KeyValuePair<string, string>> segments)
        {
            Guid g = Guid.Empty;
            return AttachFile(handle, name, filepath, options, segments, ref g);
        }

        public static int AttachFile(IntPtr handle, string name, string filepath, string options, IEnumerable<KeyValuePair<string, string>> segments, ref Guid guid)
        {
            var seg = segments?.GroupBy(s => s.Key, StringComparer.OrdinalIgnoreCase).ToDictionary(g => g.Key, g => g.Last().Value, StringComparer.OrdinalIgnoreCase);
            if (!attachFile(ref guid, name, filepath, options, seg, handle))
            {
                return E_FAIL;
            }
            return S_OK;
        }

        /// <summary>
        /// The whole body runs under the lock, so incrementing the counter and inserting into the
        /// map happen as one step. A null session leaves the counter unchanged and returns zero.
        /// </summary>
        private static IntPtr createSession(string name, IEnumerable<KeyValuePair<string, string>> segments)
        {
            lock (sessionsLock)
            {
                var seg = segments?.GroupBy(s => s.Key, StringComparer.OrdinalIgnoreCase).ToDictionary(g => g.Key, g => g.Last().Value, StringComparer.OrdinalIgnoreCase);
                var session = telemetry.CreateSession(name, seg);
                if (session == null)
                {
                    return IntPtr.Zero;
                }
                sessionHandle = IntPtr.Add(sessionHandle, 1);
                sessions.Add(sessionHandle, session);
                return sessionHandle;
            }
        }

        /// <summary>
        /// A zero handle records on the app-level object. Any other handle is looked up, and an
        /// unknown handle returns false without recording.
        /// </summary>
        private static bool recordEvent(string name, uint count = 1, double sum = 0, Dictionary<string, string> segments = null, IntPtr handle = default(IntPtr))
        {
            if (handle == IntPtr.Zero)
            {
                // no handle implies the app session
                return telemetry.RecordEvent(name, count, sum, segments);
            }

            // find session
            TelemetrySession session;
            lock (sessionsLock)
            {
                session = sessions.FirstOrDefault(s => s.Key == handle).Value; // find the handle in the list
            }
            if (session == null)
            {
                return false;
            }
            return session.RecordEvent(name, count, sum, segments);
        }

        /// <summary>
        /// Routes like recordEvent: zero means the app session and an unknown handle fails. The id
        /// comes back as a string and is parsed into guid.
        /// </summary>
        private static bool attach(ref Guid guid, string name, byte[] payload, Dictionary<string, string> segments = null, IntPtr handle = default(IntPtr))
        {
            if (handle == IntPtr.Zero)
            {
                // no handle implies the app session
                string g = string.Empty;
                bool ret = telemetry.Attach(ref g, name, payload, segments);
                if (ret)
                {
                    // Returns the parse result, so an id string that is not a GUID counts as
                    // failure and sets guid to Guid.Empty.
                    return Guid.TryParse(g, out guid);
                }
            }
            else
            {
                // find session
                TelemetrySession session;
                lock (sessionsLock)
                {
                    session = sessions.FirstOrDefault(s => s.Key == handle).Value; // find the handle in the list
                }
                if (session == null)
                {
                    return false;
                }
                string g = string.Empty;
                bool ret = session.Attach(ref g, name, payload, segments);
                if (ret)
                {
                    return Guid.TryParse(g, out guid);
                }
            }
            return false;
        }

        /// <summary>
        /// Unix epoch in UTC, used by FromUnixTime to turn the ts option into a DateTime.
        /// </summary>
        private static readonly DateTime epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        /// <summary>
        /// Options are JSON with the keys compress, extension, mode, async and ts. An empty string
        /// keeps the defaults, and unparsable JSON, async true, or any mode other than "copy" fails
        /// before anything is attached.
        /// </summary>
        private static bool attachFile(ref Guid guid, string name, string filepath, string jsonOptions, Dictionary<string, string> segments = null, IntPtr handle = default(IntPtr))
        {
            var options = new AttachFileOptions();
            // deserialize options
            if (!string.IsNullOrEmpty(jsonOptions))
            {
                if (!Utils.DeserializeJsonToObject<AttachFileOptions>(jsonOptions, ref options))
                {
                    Trace.TraceError("failed to parse AttachFile options");
                    return false;
                }
            }
            if (options.Async)
            {
                Trace.TraceError("AttachFile option 'async' not supported");
                return false;
            }
            if (!string.IsNullOrEmpty(options.AttachMode))
            {
                if (options.AttachMode != "copy")
                {
                    Trace.TraceError("AttachFile option 'mode' not supported");
                    return false;
                }
            }
            // build segments
            Dictionary<string,string> segs;
            if (segments == null)
            {
                segs = new Dictionary<string,string>();
            }
            else
            {
                // The copy uses the default case-sensitive comparer, so a caller segment named "E"
                // stays beside the "e" added below.
                segs = new Dictionary<string,string>(segments);
            }
            if (!string.IsNullOrEmpty(options.FileExtension))
            {
                // Option-derived segments overwrite caller segments with the same key.
                segs["e"] = options.FileExtension;
            }
            if (options.IsCompressed)
            {
                // Only marks the encoding in a segment. Nothing in this method compresses the
                // file.
                segs["ce"] = "zlib";
            }
            // A zero or negative ts means no timestamp: no segment is added and the untimestamped
            // overload is used.
            if (options.Timestamp > 0)
            {
                segs["ts"] = options.Timestamp.ToString();
            }
            if (handle == IntPtr.Zero)
            {
                // no handle implies the app session
                string g = string.Empty;
                // The ts value is used twice, once as a segment string and once as a DateTime. For
                // example, 86400 gives the segment "86400" and a time one day after the epoch.
                bool ret = options.Timestamp > 0 ? telemetry.AttachFile(ref g, FromUnixTime(options.Timestamp), name, filepath, segs) : telemetry.AttachFile(ref g, name, filepath, segs);
                if (ret)
                {
                    return Guid.TryParse(g, out guid);
                }
            }
            else
            {
                // find session
                TelemetrySession session;
                lock (sessionsLock)
                {
                    session = sessions.FirstOrDefault(s => s.Key == handle).Value; // find the handle in the list
                }
                if (session == null)
                {
                    return false;
                }
                string g = string.Empty;
                // Same overload choice as the app-session branch, applied to the looked-up
                // session.
                bool ret = options.Timestamp > 0 ? session.AttachFile(ref g, FromUnixTime(options.Timestamp), name, filepath, segs) : session.AttachFile(ref g, name, filepath, segs);
                if (ret)
                {
                    return Guid.TryParse(g, out guid);
                }
            }
            return false;
        }

        /// <summary>
        /// Treats the value as whole seconds since the epoch in UTC.
        /// </summary>
        private static DateTime FromUnixTime(long unixTime)
        {
            return epoch.AddSeconds(unixTime);
        }
    }

    /// <summary>
    /// The DataMember names give the JSON keys. Keys missing from the JSON keep their defaults of
    /// false, null and 0, which attachFile reads as not set.
    /// </summary>
    [DataContract]
    internal class AttachFileOptions
    {
        [DataMember(Name = "compress")]
        internal bool IsCompressed {get;set;}
        [DataMember(Name = "extension")]
        internal string FileExtension {get;set;}
        [DataMember(Name = "mode")]
        internal string AttachMode {get;set;}
        [DataMember(Name = "async")]
        internal bool Async {get;set;}
        [DataMember(Name = "ts")]
        internal Int64 Timestamp {get;set;}
    }
}
