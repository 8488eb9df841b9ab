// Stand-in for the look-ups of Intel's download center (the server DSA's DownloadCenterSourceController asks),
// answered from the data folder: api/dsa/records[-<lang>].json holds the records (as DSA reads them: Id, Name,
// Version, DisplayReleaseDate, Files {Url, Hash, Size, OperatingSystems}, Components {Category, DetectionType,
// DetectionValues, Version ...}, IntelSystemOnly, BoardNumbers ...) and api/dsa/products.json maps board models
// to product ids.
using System;
using System.IO;
using System.Linq;
using System.Net;
using Newtonsoft.Json.Linq;

namespace DsaWebServer
{
    /// <summary>
    /// Answers api/dsa/records?os=&amp;lang=[&amp;product=] and api/dsa/products?model=.
    /// </summary>
    public static class DownloadCenterLookups
    {
        private const string ApiPath = "/api/dsa/";

        /// <summary>
        /// The JSON answer to a download center look-up, or null if the request is not one.
        /// </summary>
        public static string Answer(HttpListenerRequest request, string dataFolder)
        {
            string path = request.Url.AbsolutePath;
            string folder = Path.Combine(dataFolder, "api", "dsa");
            if (path == ApiPath + "records")
            {
                return Records(folder, request.QueryString["os"], request.QueryString["lang"], request.QueryString["product"]);
            }
            if (path == ApiPath + "products")
            {
                var products = JObject.Parse(File.ReadAllText(Path.Combine(folder, "products.json")));
                return new JObject { ["ProductId"] = products[request.QueryString["model"] ?? string.Empty] }.ToString();
            }
            return null;
        }

        /// <summary>
        /// The records with a file for the operating system (a file that names none serves all); records for Intel
        /// systems only are given when a product is asked for and the record lists it among its board numbers.
        /// </summary>
        private static string Records(string folder, string os, string language, string product)
        {
            string file = Path.Combine(folder, $"records-{language}.json");
            var records = JArray.Parse(File.ReadAllText(File.Exists(file) ? file : Path.Combine(folder, "records.json")));
            var answer = new JArray(records.Where(record =>
                record["Files"].Any(f => f["OperatingSystems"] == null || !f["OperatingSystems"].Any() || f["OperatingSystems"].Any(o => (string)o == os)) &&
                (((bool?)record["IntelSystemOnly"] ?? false) == false || (product != null && (record["BoardNumbers"]?.Any(b => (string)b == product) ?? false)))));
            return answer.ToString();
        }
    }
}
