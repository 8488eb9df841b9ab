/*
 * Builds download center query addresses under one base address and turns their JSON replies into
 * records or a product id. The constructor picks the base by source environment, then moves it
 * onto the host of the DataSourceDirectory setting when that is an absolute, non-file address.
 * GetRecords and GetIntelSystemRecords differ only in the product parameter and both go through
 * DownloadRecords, which turns a null reply into an exception.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using BelleZo.Interfaces;
using BelleZo.Models;
using Intel.DSA.CommonCore.Controllers;
using Intel.DSA.CommonCore.Enums;
using Intel.DSA.CrossCommonCore.Rules.Enums;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using static Intel.DSA.CommonCore.Global;

namespace BelleZo.Controllers.Network
{
    /// <summary>
    /// Intel's download center: its records for an operating system and language (records?os=&amp;lang=, and
    /// &amp;product= for an Intel system), and the product id of a board model (products?model=). When the
    /// DataSourceDirectory setting is a web address, the look-ups go to that server instead.
    /// </summary>
    public class DownloadCenterSourceController : LoggingBaseClass, IDownloadCenterRecordSource, IProductLookupSource
    {
        /// <summary>
        /// Both built-in bases end in a slash, so new Uri(_baseUri, query) appends the query after
        /// the last path segment instead of replacing it.
        /// </summary>
        private readonly Uri _baseUri;

        public DownloadCenterSourceController(SourceEnvironment sourceEnvironment)
        {
            _baseUri = sourceEnvironment == SourceEnvironment.Production
                ? new Uri("https://www.downloadcenter.example/api/dsa/", UriKind.Absolute)
                : new Uri("https://dev.downloadcenter.example/api/dsa/", UriKind.Absolute);

            if (Uri.TryCreate(DsaApp.Settings.GetDataSourceDirectory(), UriKind.Absolute, out Uri dataSource) && !dataSource.IsFile)
            {
                // AbsolutePath is rooted, so it replaces any path the setting had: only the
                // setting's scheme, host and port are kept, with the environment's path under
                // them.
                _baseUri = new Uri(dataSource, _baseUri.AbsolutePath);
            }
        }

        public async Task<List<SoftwareConfiguration>> GetRecords(uint operatingSystemId, UserLanguage userLanguage)
        {
            // The language is sent as its enum name in lower case.
            return await DownloadRecords($"records?os={operatingSystemId}&lang={userLanguage.ToString().ToLowerInvariant()}");
        }

        public async Task<List<SoftwareConfiguration>> GetIntelSystemRecords(uint intelSystemId, uint operatingSystemId, UserLanguage userLanguage)
        {
            return await DownloadRecords($"records?os={operatingSystemId}&lang={userLanguage.ToString().ToLowerInvariant()}&product={intelSystemId}");
        }

        public async Task<uint?> GetProductId(string model)
        {
            var json = await Download.Download(new Uri(_baseUri, "products?model=" + Uri.EscapeDataString(model)));
            // Gives null when the reply has no ProductId; JObject.Parse throws when the reply is
            // not a JSON object.
            return JObject.Parse(json)["ProductId"]?.ToObject<uint?>();
        }

        private async Task<List<SoftwareConfiguration>> DownloadRecords(string query)
        {
            var uri = new Uri(_baseUri, query);
            var records = JsonConvert.DeserializeObject<List<SoftwareConfiguration>>(await Download.Download(uri));
            // Json.NET gives null for an empty or "null" reply, so callers never receive a null
            // list; an empty array still passes as an empty list.
            if (records == null)
            {
                throw new Exception($"No download center records from {uri}");
            }

            Logging.TraceInformation($"{records.Count} download center records from {uri}", GetType(), nameof(DownloadRecords));
            return records;
        }
    }
}
