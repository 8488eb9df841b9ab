using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BelleZo.Models;
using Intel.DSA.CommonCore.Controllers;
using Intel.DSA.CommonCore.Helpers;
using Newtonsoft.Json;
using static Intel.DSA.CommonCore.Global;

namespace BelleZo.Controllers.Network
{
    /// <summary>
    /// The support contacts of computer makers (oem-support-list.json: Name, SupportLink, SoftwareLink and the
    /// Patterns their names are recognised by), read from the DataSourceDirectory setting (a folder or a web
    /// address) or downloaded from the support site.
    /// </summary>
    public class OemSupportContactInfoController : LoggingBaseClass
    {
        private const string OEM_SUPPORT_LIST_FILENAME = "oem-support-list.json";

        /// <summary>
        /// The support contact of the computer's maker, found by the system manufacturer, else by the motherboard
        /// manufacturer (the longest pattern that either name contains wins), or null.
        /// </summary>
        public OemSupportContactInfo GetOemContactInfo(string systemManufacturer, string motherboardManufacturer)
        {
            List<OemSupportContactInfo> contacts;
            try
            {
                contacts = GetOemSupportContactInfoList();
            }
            catch (Exception e)
            {
                Logging.TraceError("Failed to get the OEM support list", e, GetType(), nameof(GetOemContactInfo));
                return null;
            }

            return FindByName(contacts, systemManufacturer) ?? FindByName(contacts, motherboardManufacturer);
        }

        private static OemSupportContactInfo FindByName(List<OemSupportContactInfo> contacts, string manufacturer)
        {
            if (string.IsNullOrWhiteSpace(manufacturer))
            {
                return null;
            }

            return contacts.SelectMany(contact => contact.NameMatchPatterns.Select(pattern => new { pattern, contact }))
                .OrderByDescending(match => match.pattern.Length)
                .FirstOrDefault(match => manufacturer.IndexOf(match.pattern, StringComparison.InvariantCultureIgnoreCase) != -1)?.contact;
        }

        private List<OemSupportContactInfo> GetOemSupportContactInfoList()
        {
            string json;
            var dataSource = DsaApp.Settings.GetDataSourceDirectory();
            if (!string.IsNullOrWhiteSpace(dataSource) && Directory.Exists(dataSource))
            {
                json = File.ReadAllText(Path.Combine(dataSource, OEM_SUPPORT_LIST_FILENAME));
            }
            else if (Uri.TryCreate(dataSource, UriKind.Absolute, out Uri dataSourceUri) && !dataSourceUri.IsFile)
            {
                json = Download.Download(new Uri(dataSourceUri, OEM_SUPPORT_LIST_FILENAME)).Result;
            }
            else
            {
                json = Download.Download(new Uri(Common.IsDevBuild()
                    ? "https://dev.vendor-support.example/content/dam/support/us/en/include/dsa/config/oem-support-list-dev.json"
                    : "https://www.vendor-support.example/content/dam/support/us/en/include/dsa/config/oem-support-list.json", UriKind.Absolute)).Result;
            }

            return JsonConvert.DeserializeObject<List<OemSupportContactInfoJson>>(json).Select(contact => new OemSupportContactInfo(contact)).ToList();
        }
    }
}
