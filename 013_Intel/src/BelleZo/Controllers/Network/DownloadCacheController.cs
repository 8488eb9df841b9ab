using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;
using BelleZo.Models;
using Intel.DSA.CommonCore.Controllers.Computer;
using Intel.DSA.CommonCore.Enums;
using static Intel.DSA.CommonCore.Global;
using Intel.DSA.CommonCore.Helpers;
using Intel.DSA.CommonCore.Interfaces;
using Intel.DSA.CommonCore.Models.Telemetry;
using Intel.DSA.CommonCore.Remoting.Inspection;
using PathSafetyEnum = Intel.DSA.CommonCore.Models.PathSafetyEnum;

namespace BelleZo.Controllers.Network
{
    /// <summary>
    /// Controller that keeps data where uri is the key and payload content is the value.
    /// The persistent download cache file and cached downloads are in the DSA data directory. The persistent
    /// download cache file is a list of uris, file names, last modified and last retrieved dates.
    /// The persistent cache is loaded into the in-memory cache when the class is constructed.
    /// </summary>
#pragma warning disable CRR0047 // Implement 'IDisposable' method
    public class DownloadCacheController
#pragma warning restore CRR0047 // Implement 'IDisposable' method
    {
        /// <summary>
        /// Both the index and the content files sit directly in the data directory returned by
        /// settings.
        /// </summary>
        private const string _cacheFileName = "download-cache.json";
        private const double CUTOFF_THRESHOLD = -7;
        private ConcurrentDictionary<string, DownloadCache> _downloadCache;
        private readonly ISettingsRead _readOnlySettings;

        /// <summary>
        /// The whole persistent cache, including every content file, is read here before the
        /// instance can be used.
        /// </summary>
        public DownloadCacheController()
        {
            _readOnlySettings = new SettingsReadController();
            _downloadCache = LoadFromPersistentDownloadCache();
            Time = new Time();
        }

        /// <summary>
        /// This constructor lets the settings source and clock be supplied, and the clock is what
        /// IsEntryStale uses.
        /// </summary>
        internal DownloadCacheController(ISettingsRead readOnlySettings, ITime time) {
            _readOnlySettings = readOnlySettings;
            _downloadCache = LoadFromPersistentDownloadCache();
            Time = time;
        }

        #region Helper Methods

        private DownloadCache GetDownloadFromCache(Uri uri)
        {
            try {
                string uriString = uri.ToString();
                if (_downloadCache.ContainsKey(uriString)) {
                    return _downloadCache[uriString];
                }
            } catch (Exception e) {
                Logging.TraceError(e, GetType(), "GetDownloadFromCache");
            }
            return null;
        }

        /// <summary>
        /// During initial construction of the class, load all persistent entries into memory.
        /// </summary>
        /// <returns></returns>
        private ConcurrentDictionary<string, DownloadCache> LoadFromPersistentDownloadCache() {
            var persistentDownloadCacheItems = GetPersistentDownloadCacheFromFile();
            var cache = new ConcurrentDictionary<string, DownloadCache>();

            foreach (var item in persistentDownloadCacheItems) {
                // Content comes from each entry's own file. Entries without a uri or content are
                // left out of memory but stay in the file until a later save rewrites it.
                if (string.IsNullOrEmpty(item.Uri) || item.Content == null) {
                    // Invalid entry until uri is fixed
                    continue;
                }
                try {
                    var persistenDownloadCache = new DownloadCache() {
                        PayloadId = item.PayloadId,
                        FileName = item.FileName,
                        LastModified = item.LastModified,
                        LastRetrieved = item.LastRetrieved,
                        Content = item.Content
                    };
                    cache[item.Uri] = persistenDownloadCache;
                } catch (Exception e) {
                    // a single bad item in the file should not make us miss out on the other items
                    CrossSolutionCommon.SafeLogError(e, GetType(), "LoadFromPersistentDownloadCache");
                    continue;
                }
            }
            return cache;
        }

        /// <summary>
        /// Reads the persistent cache from download-cache.json in the DSA data directory.
        /// any file operations that could fail are in a try catch since cache is best effort.
        /// </summary>
        /// <returns></returns>
        private List<PersistentDownloadCacheItem> GetPersistentDownloadCacheFromFile() {
            try {
                var directoryPath = _readOnlySettings.GetDsaDataDirectory();
                string cacheFilePath = Path.Combine(directoryPath, _cacheFileName);
                // A missing index is normal on first run and gives an empty cache.
                if (!File.Exists(cacheFilePath)) {
                    CrossSolutionCommon.SafeLogError($"{_cacheFileName} does not exist", GetType(), "GetPersistentDownloadCacheFromFile");
                    return new List<PersistentDownloadCacheItem>();  // Return an empty list if the file does not exist
                }


                var fileSystemSafetyController = new FileSystemSafetyController(new FileSystemController());
                // The index is only read when it passes the safety check. Otherwise the cache
                // starts empty.
                PathSafetyEnum fileSafety = fileSystemSafetyController.IsFileSafe(cacheFilePath);
                if (fileSafety != PathSafetyEnum.SafeFile) {
                    CrossSolutionCommon.SafeLogError($"{_cacheFileName} is not safe {fileSafety}", GetType(), "GetPersistentDownloadCacheFromFile");
                    return new List<PersistentDownloadCacheItem>();
                }

                List<PersistentDownloadCacheInfo> persistentDownloadCacheInfoList = new List<PersistentDownloadCacheInfo>();
                // Use StreamReader to read the JSON file
                using (StreamReader reader = new StreamReader(cacheFilePath)) {
                    string jsonString = reader.ReadToEnd();
                    // Ensure that the JSON string isn't null or empty before deserializing
                    if (string.IsNullOrEmpty(jsonString)) {
                        CrossSolutionCommon.SafeLogError($"{_cacheFileName} is empty", GetType(), "GetPersistentDownloadCacheFromFile");
                        Telemetry.RecordException(new DownloadCacheEmptyException(), GetType(), false, "GetPersistentDownloadCacheFromFile");
                        persistentDownloadCacheInfoList = new List<PersistentDownloadCacheInfo>(); // It is ok to continue if there is nothing to load.
                    }
                    // Deserialize the JSON string to a list of cache entries
                    persistentDownloadCacheInfoList = JsonSerializer.Deserialize<List<PersistentDownloadCacheInfo>>(jsonString);
                }
                var items = new List<PersistentDownloadCacheItem>();
                // Get each cached file, calculate a payload id and return the list.
                var controller = new PayloadUpdateController(Logging, Telemetry);
                foreach (var persistentDownloadCacheInfo in persistentDownloadCacheInfoList) {
                    string cacheFile = Path.Combine(directoryPath, persistentDownloadCacheInfo.FileName);
                    fileSafety = fileSystemSafetyController.IsFileSafe(cacheFile);
                    if (fileSafety != PathSafetyEnum.SafeFile) {
                        CrossSolutionCommon.SafeLogError($"{persistentDownloadCacheInfo.FileName} is not safe {fileSafety}", GetType(), "GetPersistentDownloadCacheFromFile");
                        // A single unsafe entry file makes the whole load return empty, not just
                        // skip that entry.
                        return new List<PersistentDownloadCacheItem>();
                    }
                    var data = File.ReadAllBytes(cacheFile);
#pragma warning disable CRR0029
                    // The payload id is not stored in the index. It is recomputed from the file
                    // bytes on every load.
                    var payloadId = controller.GetPayloadId(data);
#pragma warning restore CRR0029
                    items.Add(new PersistentDownloadCacheItem(persistentDownloadCacheInfo, payloadId, data));
                }
                return items;
            } catch (Exception e) {
                CrossSolutionCommon.SafeLogError(e, GetType(), "GetPersistentDownloadCacheFromFile");
            }
            return new List<PersistentDownloadCacheItem>();
        }

        private void SavePersistentDownloadCacheToFile(List<PersistentDownloadCacheItem> persistentDownloadCache) {
            try {
                var fileSystemSafetyController = new FileSystemSafetyController(new FileSystemController());
                string directoryPath = _readOnlySettings.GetDsaDataDirectory();
                // The directory is checked for safety before any existence check or creation, so
                // an unsafe path is never created.
                PathSafetyEnum dirSafety = fileSystemSafetyController.IsDirectorySafe(directoryPath);
                if (dirSafety != PathSafetyEnum.SafeDirectory) {
                    Logging.TraceError($"Failed to save download cache because data directory is not safe {dirSafety}", GetType(), "SavePersistentDownloadCacheToFile");
                    return;
                }
                // Directory creation is only attempted when the directory is missing. If it fails,
                // nothing is written.
                if (!Directory.Exists(directoryPath) && !fileSystemSafetyController.CreateOrVerifyDsaDirectoriesAndFiles(_readOnlySettings)) {
                    Logging.TraceError($"Failed to save download cache because data directory does not exist and cannot be created", GetType(), "SavePersistentDownloadCacheToFile");
                    return;
                }

                string cacheFilePath = Path.Combine(directoryPath, _cacheFileName);
                // The index file itself must pass the safety check before any content file is
                // touched.
                PathSafetyEnum fileSafety = fileSystemSafetyController.IsFileSafe(cacheFilePath);
                if (fileSafety != PathSafetyEnum.SafeFile) {
                    Logging.TraceError($"Failed to save download cache because file is not safe {fileSafety}", GetType(), "SavePersistentDownloadCacheToFile");
                    return;
                }

                // Every entry's file is written before the index. An unsafe path returns before
                // the index is rewritten, so download-cache.json keeps its previous list.
                foreach (PersistentDownloadCacheItem persistentDownloadCacheItem in persistentDownloadCache) {
                    var cachePath = Path.Combine(directoryPath, persistentDownloadCacheItem.FileName);
                    fileSafety = fileSystemSafetyController.IsFileSafe(cachePath);
                    if (fileSafety != PathSafetyEnum.SafeFile) {
                        Logging.TraceError($"Failed to save download cache because file is not safe {fileSafety}", GetType(), "SavePersistentDownloadCacheToFile");
                        return;
                    }
                    AddOrUpdateCachedFile(cachePath, persistentDownloadCacheItem.Content);
                }

                // StreamWriter opens the file without append, so the previous index is replaced in
                // full.
                using (StreamWriter writer = new StreamWriter(cacheFilePath)) {
                    // Customize the JSON serialization options
                    var options = new JsonSerializerOptions {
                        WriteIndented = true, // Pretty print JSON output
                    };
                    // Serialize the list to JSON
                    string jsonArray = JsonSerializer.Serialize(
                        persistentDownloadCache.Select(x => x as PersistentDownloadCacheInfo), // send only the info and get rid of payloadid and contents
                        options);
                    // Write the JSON string to StreamWriter
                    writer.Write(jsonArray);
                }
            } catch (Exception e) {
                Logging.TraceError(e, GetType(), "SavePersistentDownloadCacheToFile");
            }
        }

        private void UpdatePersistentCacheEntry(string uri, string payloadId, byte[] content, DateTimeOffset lastModified, DateTimeOffset lastRetrieved) 
        {
            try {
                var newCachedItem = new PersistentDownloadCacheItem() {
                    Uri = uri,
                    PayloadId = payloadId,
                    FileName = GetFileName(uri),
                    Content = content,
                    LastModified = lastModified,
                    LastRetrieved = lastRetrieved
                };
                // this is a centralized file so we get the file, update it and save it.  Remove old entries and only handle the uri we  are adding/updating.

                var persistentDownloadCache = GetPersistentDownloadCacheFromFile();

                RemoveOldEntries(persistentDownloadCache);

                // Remove any existing entry for this uri so that there are no conflicts.
                for (int i = persistentDownloadCache.Count - 1; i >= 0; i--) {
                    if (persistentDownloadCache[i].Uri == uri) {
                        persistentDownloadCache.RemoveAt(i);
                    }
                }

                persistentDownloadCache.Add(newCachedItem);
                SavePersistentDownloadCacheToFile(persistentDownloadCache);
            }
            catch (Exception e) {
                Logging.TraceError(e, GetType(), "UpdatePersistentCacheEntry");
            }
        }

        private void AddOrUpdateCachedFile(string cacheContentPath, byte[] cacheContent)
        {
            byte[] existingContent = null;
            if (File.Exists(cacheContentPath))
            {
                existingContent = File.ReadAllBytes(cacheContentPath);
            }
            // The save loop rewrites every listed entry on each update. Comparing bytes first
            // means only new or changed content files are written.
            if(existingContent == null || !cacheContent.SequenceEqual(existingContent)) { 
                File.WriteAllBytes(cacheContentPath, cacheContent);
            }
        }

        #endregion Helper Methods

        /// <summary>
        /// Only IsEntryStale reads this clock. The UpdateCache methods stamp LastRetrieved with
        /// DateTimeOffset.UtcNow directly.
        /// </summary>
        internal ITime Time
        {
            private get; set;
        }

        internal void RemoveOldEntries(List<PersistentDownloadCacheItem> persistentDownloadCacheItems) {
            // Iterate from the end so that removing an item does not skip the next one.
            for (int i = persistentDownloadCacheItems.Count - 1; i >= 0; i--) {
                if (IsEntryStale(persistentDownloadCacheItems[i].Uri, persistentDownloadCacheItems[i].LastRetrieved)) {
                    persistentDownloadCacheItems.RemoveAt(i);
                }
            }
        }

        internal void RemoveEntry(Uri uri) {
            if(uri == null) {
                return; // null is not valid immediately return
            }
            // The key must be formed the same way as in UpdateCache, which also uses
            // Uri.ToString(), or nothing will match.
            RemoveEntry(uri.ToString());
        }

        internal void RemoveEntry(string uriString) {
            try {
                // this is a centralized file so we get the file, remove the uri and save it.
                List<PersistentDownloadCacheItem> persistentDownloadCache = GetPersistentDownloadCacheFromFile();
                // RemoveAll drops every entry with this uri, including duplicates.
                persistentDownloadCache.RemoveAll(x => x.Uri == uriString);
                SavePersistentDownloadCacheToFile(persistentDownloadCache);
                // Use TryRemove to remove the entry. This method is thread-safe.
#pragma warning disable CS0168
                if (!_downloadCache.TryRemove(uriString, out var _))
#pragma warning restore CS0168
                {                    
                    // The entry has already been removed from the file at this point. When the key
                    // was not in memory, this throw only reaches the catch below and gets logged.
                    throw new Exception("Failed to remove from in-memory cache");
                }
                Logging.TraceInformation("Removed " + uriString + " from cache", GetType(), "RemoveEntry");
            } catch (Exception e) {
                Logging.TraceError(e, GetType(), "RemoveEntry");
            }
        }

        public bool IsEntryStale(string uri, DateTimeOffset lastRetrieved)
        {
            try {
                // CUTOFF_THRESHOLD is negative, so this moves back seven days. If now is day 10 at
                // noon, the cutoff is day 3 at noon. An entry last retrieved on day 3 at 11:59 is
                // stale, and one retrieved at 12:00 is not. If this throws, the entry counts as
                // fresh and is kept.
                DateTimeOffset cutOff = new DateTimeOffset(Time.UtcNow.AddDays(CUTOFF_THRESHOLD));
                if (lastRetrieved < cutOff) {
                    Logging.TraceInformation($"{uri} is stale. {lastRetrieved} < {cutOff}", GetType(), "IsEntryStale");
                    return true;
                }
            } catch (Exception e) {
                Logging.TraceError(e, GetType(), "IsEntryStale");
            }

            return false;
        }

        /// <summary>
        /// The cache has been loaded during initialization so we just look up the value in cache.
        /// </summary>
        /// <param name="uri"></param>
        /// <returns></returns>
        public DownloadCache GetBytes(Uri uri)
        {
            try {
                var cachedEntry = GetDownloadFromCache(uri);
                return cachedEntry;
            } catch (Exception e) {
                Logging.TraceError(e, GetType(), "GetBytes");
            }
            return null;
        }

        public void UpdateCache(Uri uri, string payloadId, byte[] content, DateTimeOffset lastModified)
        {
            try {
                string uriString = uri.ToString();
                // LastRetrieved is taken once, so memory and disk store the same instant.
                var cache = new DownloadCache() { PayloadId = payloadId, LastModified = lastModified, LastRetrieved = DateTimeOffset.UtcNow, Content = content };
                _downloadCache.AddOrUpdate(uriString, cache, (k, v) => cache);
                // Memory is updated first. A failed disk write is logged only, and the in-memory
                // entry keeps the new values.
                UpdatePersistentCacheEntry(uriString, payloadId, content, lastModified, cache.LastRetrieved);
                Logging.TraceInformation($"Cached item: {uriString}, LastModified: {lastModified}", GetType(), "UpdateCache");
            } catch (Exception e) {
                Logging.TraceError(e, GetType(), "UpdateCache");
            }
        }

        public void UpdateCacheLastRetrieved(Uri uri)
        {
            try {
                string uriString = uri.ToString();
                if (_downloadCache.TryGetValue(uriString, out var cache)) {
                    // The dictionary holds this same instance, so the change is already visible to
                    // any caller that got it from GetBytes. AddOrUpdate just stores the same
                    // object again.
                    cache.LastRetrieved = DateTimeOffset.UtcNow;
                    _downloadCache.AddOrUpdate(uriString, cache, (k, v) => cache);
                    UpdatePersistentCacheEntry(uriString, cache.PayloadId, cache.Content, cache.LastModified, cache.LastRetrieved);
                    Logging.TraceInformation($"Cached item: {uriString}, LastRetrieved: {cache.LastRetrieved}", GetType(), "UpdateCacheLastRetrieved");
                }
            } catch (Exception e) {
                Logging.TraceError(e, GetType(), "UpdateCacheLastRetrieved");
            }
        }

        public void UpdateCacheLastModifiedAndRetrieved(Uri uri, DateTimeOffset lastModified)
        {
            try {
                string uriString = uri.ToString();
                // An unknown uri is ignored here, and nothing is added to the cache.
                if (_downloadCache.TryGetValue(uriString, out var cache)) {
                    cache.LastModified = lastModified;
                    cache.LastRetrieved = DateTimeOffset.UtcNow;
                    _downloadCache.AddOrUpdate(uriString, cache, (k, v) => cache);
                    UpdatePersistentCacheEntry(uriString, cache.PayloadId, cache.Content, cache.LastModified, cache.LastRetrieved);
                    Logging.TraceInformation($"Cached item: {uriString}, LastModified: {lastModified}, LastRetrieved: {cache.LastRetrieved}", GetType(), "UpdateCacheLastModifiedAndRetrieved");
                }
            } catch (Exception e) {
                Logging.TraceError(e, GetType(), "UpdateCacheLastModifiedAndRetrieved");
            }
        }

        /// <summary>
        /// Converts a download uri into a flat file name for the persistent cache in the DSA data directory.
        /// The scheme and host are stripped, a trailing segment is dropped from longer uris,
        /// invalid file name characters are replaced with '-' and ".zip" is appended.
        /// </summary>
        /// <param name="uriString"></param>
        /// <returns></returns>
        internal static string GetFileName(string uriString) {
            string fileName = uriString.Replace("https://", "").Replace("dsadata-", "").Replace("dsadata", "").Replace(".intel.com", "");
            // check for longer URIs with query strings
            if(fileName.Split('/').Length > 3) {
                fileName = fileName.Substring(0, fileName.LastIndexOf('/'));
            }
            fileName = fileName.TrimStart('/');
            // Get invalid characters for file names and replace them with '-'
            foreach (char c in Path.GetInvalidFileNameChars())
            {
                fileName = fileName.Replace(c, '-');
            }
            return fileName + ".zip";
        }
    }


    /// <summary>
    /// Syntax sugar to make it easier to spread content to the file system.
    /// </summary>
    public class PersistentDownloadCacheItem : PersistentDownloadCacheInfo {
        /// <summary>
        /// These two members are filled only in memory. They are never written to the index, since
        /// Content lives in the entry's own file.
        /// </summary>
        public string PayloadId
        {
            get; set;
        }
        public byte[] Content
        {
            get; set;
        }

        public PersistentDownloadCacheItem() {}

        public PersistentDownloadCacheItem(PersistentDownloadCacheInfo info, string payloadId, byte[] content) {
            Uri = info.Uri;
            FileName = info.FileName;
            PayloadId = payloadId;
            LastModified = info.LastModified;
            LastRetrieved = info.LastRetrieved;
            Content = content;
        }
    }

    /// <summary>
    /// Represents the downloads that are saved on the file system.
    /// Uri: used to lookup persistent entry, null means this is invalid.
    /// FileName: used to copy the cached web result to the file system, still requires DSAData directory concatenation.
    /// LastModified: Part of the header returned in the web response; if the value is retained, we can quickly get
    /// the response on subsequent retrievals for the same uri.
    /// LastRetrived: As downloads occur, this datetime gets updated if it already exists
    /// and added if it doesn't.  Entries older than a week are removed.
    /// </summary>
    public class PersistentDownloadCacheInfo {
        /// <summary>
        /// The uri string is the lookup key, and it must match Uri.ToString() of the requested uri.
        /// </summary>
        public string Uri
        {
            get; set;
        }
        /// <summary>
        /// This is a bare file name, which is joined with the data directory before use.
        /// </summary>
        public string FileName
        {
            get; set;
        }
        public DateTimeOffset LastModified
        {
            get; set;
        }
        public DateTimeOffset LastRetrieved
        {
            get; set;
        }
        public PersistentDownloadCacheInfo () { }
    }
}
