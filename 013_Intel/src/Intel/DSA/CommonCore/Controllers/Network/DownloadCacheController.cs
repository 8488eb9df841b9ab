/*
 * Keeps downloaded XML and JSON payloads, keyed by URI string and stamped with a last-modified
 * time, both in an in-memory dictionary and in a JSON file in the data directory. Each constructor
 * fills the dictionary once from that file, and after that, lookups read only the dictionary. Each
 * update first rewrites the file entry for that URI and then replaces the dictionary entry. On
 * disk every payload is text plus a type tag, so XML is turned into a string on save and parsed
 * again on load. Errors are logged and swallowed: lookups return null and failed saves are only
 * logged.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using Intel.DSA.CommonCore.Controllers.Computer;
using Intel.DSA.CommonCore.Models;
using Newtonsoft.Json;

namespace Intel.DSA.CommonCore.Controllers.Network
{
    public class DownloadCacheController
    {
        /// <summary>
        /// Shared base type. The typed getters use `as` casts, so an entry of the other type reads
        /// as null.
        /// </summary>
        public class DownloadCache
        {
            public DateTimeOffset LastModified { get; set; }
        }

        public class DownloadCacheXml : DownloadCache
        {
            public XmlDocument XmlDocument { get; set; }
        }

        public class DownloadCacheJson : DownloadCache
        {
            public string JsonContents { get; set; }
        }

        /// <summary>
        /// Shape of each element of the JSON array on disk. Entries whose ContentType matches
        /// neither tag are skipped on load.
        /// </summary>
        private class PersistentDownloadCacheItem
        {
            public string Uri { get; set; }
            public string ContentType { get; set; }
            public DateTimeOffset LastModified { get; set; }
            public string Content { get; set; }
        }

        /// <summary>
        /// The tags written by the update methods must equal the ones compared when loading, or
        /// stored entries would be ignored.
        /// </summary>
        private const string _jsonType = "JSON";
        private const string _xmlType = "XML";
        private const string _cacheFileName = "download-cache.json";

        private readonly Interfaces.ISettingsRead _readOnlySettings;
        /// <summary>
        /// The initializer is discarded, because both constructors assign the dictionary loaded
        /// from disk.
        /// </summary>
        private readonly Dictionary<string, DownloadCache> _downloadCache = new Dictionary<string, DownloadCache>();

        /// <summary>
        /// Uses a SettingsReadController to locate the data directory.
        /// </summary>
        public DownloadCacheController()
        {
            _readOnlySettings = new SettingsReadController();
            // Must run after the settings assignment, because loading reads the data directory
            // from _readOnlySettings.
            _downloadCache = LoadFromPersistentDownloadCache();
        }

        public DownloadCacheController(Interfaces.ISettingsRead readOnlySettings)
        {
            _readOnlySettings = readOnlySettings;
            _downloadCache = LoadFromPersistentDownloadCache();
        }

        /// <summary>
        /// Uses uri.ToString() as the key, the same form the update methods store under. A null uri
        /// throws inside the try, is logged, and returns null.
        /// </summary>
        private DownloadCache GetDownloadFromCache(Uri uri)
        {
            try
            {
                var uriStr = uri.ToString();
                if (_downloadCache.ContainsKey(uriStr))
                {
                    return _downloadCache[uriStr];
                }
            }
            catch (Exception e)
            {
                Global.Logging.TraceError(e, GetType(), nameof(GetDownloadFromCache));
            }

            return null;
        }

        /// <summary>
        /// An entry is skipped if its Uri, type or content is empty. An XML entry that fails to
        /// parse is logged and skipped while the rest still load. If the file repeats a URI, the
        /// later entry overwrites the earlier one through the indexer.
        /// </summary>
        private Dictionary<string, DownloadCache> LoadFromPersistentDownloadCache()
        {
            var persistentCache = GetPersistentDownloadCache();
            var result = new Dictionary<string, DownloadCache>();
            foreach (var item in persistentCache)
            {
                if (!string.IsNullOrEmpty(item.Uri) && !string.IsNullOrEmpty(item.ContentType) && !string.IsNullOrEmpty(item.Content))
                {
                    try
                    {
                        if (item.ContentType == _xmlType)
                        {
                            DownloadCacheXml cacheItem = new DownloadCacheXml();
                            var xmlDoc = new XmlDocument();
                            xmlDoc.LoadXml(item.Content);
                            cacheItem.XmlDocument = xmlDoc;
                            cacheItem.LastModified = item.LastModified;
                            result[item.Uri] = cacheItem;
                        }
                        else if (item.ContentType == _jsonType)
                        {
                            DownloadCacheJson cacheItem = new DownloadCacheJson();
                            cacheItem.JsonContents = item.Content;
                            cacheItem.LastModified = item.LastModified;
                            result[item.Uri] = cacheItem;
                        }
                    }
                    catch (Exception e)
                    {
                        Global.Logging.TraceError(e, GetType(), nameof(LoadFromPersistentDownloadCache));
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Returns an empty list when the file is missing, when the safety check does not report
        /// SafeFile, or when reading or deserializing throws.
        /// </summary>
        private List<PersistentDownloadCacheItem> GetPersistentDownloadCache()
        {
            try
            {
                var file = Path.Combine(_readOnlySettings.GetDsaDataDirectory(), _cacheFileName);
                var safety = new FileSystemSafetyController(new FileSystemController());
                if (File.Exists(file) && (safety.IsFileSafe(file) == PathSafetyEnum.SafeFile))
                {
                    using (StreamReader reader = new StreamReader(file))
                    {
                        return JsonConvert.DeserializeObject<List<PersistentDownloadCacheItem>>(reader.ReadToEnd());
                    }
                }
                else
                {
                    return new List<PersistentDownloadCacheItem>();
                }
            }
            catch (Exception e)
            {
                Global.Logging.TraceError(e, GetType(), nameof(GetPersistentDownloadCache));
                return new List<PersistentDownloadCacheItem>();
            }
        }

        /// <summary>
        /// Runs three checks in order: the directory must be safe, a missing directory must be
        /// creatable, and the file must be safe. Any failed check logs and returns without writing.
        /// When all pass, the whole list is serialized as indented JSON.
        /// </summary>
        private void SetPersistentDownloadCache(List<PersistentDownloadCacheItem> persistentDownloadCache)
        {
            try
            {
                var safety = new FileSystemSafetyController(new FileSystemController());
                var dsaDataDirectory = _readOnlySettings.GetDsaDataDirectory();
                if (safety.IsDirectorySafe(dsaDataDirectory) != PathSafetyEnum.SafeDirectory)
                {
                    // Something's wrong with the DSA data directory
                    Global.Logging.TraceError("Failed to save download cache because data directory is not safe", GetType(), nameof(SetPersistentDownloadCache));
                    return;
                }

                // If it doesn't exist and couldn't be created, something's wrong
                // Note: only create if it doesn't exist - don't want to create directories unnecessarily
                if (!Directory.Exists(dsaDataDirectory) && !safety.CreateOrVerifyDsaDirectoriesAndFiles(_readOnlySettings))
                {
                    Global.Logging.TraceError("Failed to save download cache because data directory does not exist and cannot be created", GetType(), nameof(SetPersistentDownloadCache));
                    return;
                }

                var file = Path.Combine(dsaDataDirectory, _cacheFileName);
                if (safety.IsFileSafe(file) != PathSafetyEnum.SafeFile)
                {
                    Global.Logging.TraceError("Failed to save download cache because file is not safe", GetType(), nameof(SetPersistentDownloadCache));
                    return;
                }

                // StreamWriter on a path overwrites the file, so the list passed in fully replaces
                // the previous contents.
                using (StreamWriter writer = new StreamWriter(file))
                {
                    var jsonStr = JsonConvert.SerializeObject(persistentDownloadCache, Newtonsoft.Json.Formatting.Indented);
                    writer.Write(jsonStr);
                }
            }
            catch (Exception e)
            {
                Global.Logging.TraceError(e, GetType(), nameof(SetPersistentDownloadCache));
            }
        }

        /// <summary>
        /// A read-modify-write of the entire file. It reloads the list from disk rather than from
        /// the dictionary, drops every entry with the same URI, and appends the new one. Example:
        /// stored entries A, B, A become B, A(new). All exceptions are caught here, so callers go
        /// on to update memory either way.
        /// </summary>
        private void UpdatePersistentDownloadCache(string uri, string contentType, string content, DateTimeOffset lastModified)
        {
            try
            {
                PersistentDownloadCacheItem newItem = new PersistentDownloadCacheItem();
                newItem.Uri = uri;
                newItem.ContentType = contentType;
                newItem.Content = content;
                newItem.LastModified = lastModified;
                Global.Logging.TraceInformation($"Cached item: {newItem.Uri}, type: {newItem.ContentType}", GetType(), nameof(UpdatePersistentDownloadCache));

                // Remove any duplicates, then add the new cache item
                var persistentDownloadCache = GetPersistentDownloadCache();
                // Walks backwards so that RemoveAt does not shift the indexes still to be visited.
                for (var i = persistentDownloadCache.Count - 1; i >= 0; --i)
                {
                    if (persistentDownloadCache[i].Uri == uri)
                    {
                        persistentDownloadCache.RemoveAt(i);
                    }
                }

                persistentDownloadCache.Add(newItem);

                SetPersistentDownloadCache(persistentDownloadCache);
            }
            catch (Exception e)
            {
                Global.Logging.TraceError(e, GetType(), nameof(UpdatePersistentDownloadCache));
            }
        }

        /// <summary>
        /// Returns null when there is no entry for the URI or when the entry holds JSON.
        /// </summary>
        public DownloadCacheXml GetXmlDownloadFromCache(Uri uri)
        {
            try
            {
                var cacheItem = GetDownloadFromCache(uri) as DownloadCacheXml;
                return cacheItem;
            }
            catch (Exception e)
            {
                Global.Logging.TraceError(e, GetType(), nameof(GetXmlDownloadFromCache));
            }

            return null;
        }

        /// <summary>
        /// Returns null when there is no entry for the URI or when the entry holds XML.
        /// </summary>
        public DownloadCacheJson GetJsonDownloadFromCache(Uri uri)
        {
            try
            {
                var cacheItem = GetDownloadFromCache(uri) as DownloadCacheJson;
                return cacheItem;
            }
            catch (Exception e)
            {
                Global.Logging.TraceError(e, GetType(), nameof(GetJsonDownloadFromCache));
            }

            return null;
        }

        /// <summary>
        /// Serializes the document to a string for the file, then stores the document itself in
        /// memory. If serialization throws, neither the file nor the dictionary changes.
        /// </summary>
        public void UpdateDownloadCacheWithXml(Uri uri, XmlDocument xmlDocument, DateTimeOffset lastModified)
        {
            try
            {
                var uriStr = uri.ToString();
                DownloadCacheXml cacheItem = new DownloadCacheXml();
                cacheItem.LastModified = lastModified;
                cacheItem.XmlDocument = xmlDocument;
                string xml = null;
                using (var sw = new StringWriter())
                {
                    using (var xw = System.Xml.XmlWriter.Create(sw))
                    {
                        xmlDocument.WriteTo(xw);
                        xw.Flush();
                        // Read after Flush so that output buffered in the XmlWriter has reached
                        // the StringWriter.
                        xml = sw.GetStringBuilder().ToString();
                    }
                }

                UpdatePersistentDownloadCache(uriStr, _xmlType, xml, lastModified);
                // Stores the caller's XmlDocument instance, so later changes the caller makes to
                // it show up in cache reads.
                _downloadCache[uriStr] = cacheItem;
            }
            catch (Exception e)
            {
                Global.Logging.TraceError(e, GetType(), nameof(UpdateDownloadCacheWithXml));
            }
        }

        /// <summary>
        /// The JSON text is stored as given, with no parsing or validation.
        /// </summary>
        public void UpdateDownloadCacheWithJson(Uri uri, string jsonContents, DateTimeOffset lastModified)
        {
            try
            {
                var uriStr = uri.ToString();
                DownloadCacheJson cacheItem = new DownloadCacheJson();
                cacheItem.LastModified = lastModified;
                cacheItem.JsonContents = jsonContents;

                UpdatePersistentDownloadCache(uriStr, _jsonType, jsonContents, lastModified);
                // Runs even when persistence was skipped or failed, because
                // UpdatePersistentDownloadCache swallows its errors, so memory and disk can
                // disagree until the next successful save.
                _downloadCache[uriStr] = cacheItem;
            }
            catch (Exception e)
            {
                Global.Logging.TraceError(e, GetType(), nameof(UpdateDownloadCacheWithJson));
            }
        }
    }
}
