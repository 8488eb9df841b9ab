/*
 * Contract for a configuration data source. It covers client and data version checks,
 * configuration metadata (through both an async and a synchronous getter), operating systems, OEM
 * support contacts, software configurations, rules and their translations, registry files,
 * system-gather XML and its translations, install-history error links, and the system report
 * template. SourceUri exposes the source's URI.
 */
using Intel.DSA.CommonCore.Models;
using Intel.DSA.CommonCore.Rules.Models;
using Intel.DSA.CrossCommonCore.Models;
using BelleZo.Models;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Xml;

namespace BelleZo.Interfaces
{
    public interface IConfigurationDataSource
    {
        Task<bool> DoesClientSupportDataVersion();

        Task<Version> GetCurrentDsaClientVersion();

        Task<ConfigurationMetadata> GetConfigurationMetadataAsync();

        ConfigurationMetadata GetConfigurationMetadata();

        string GetRebarConfiguration();

        Task<OsDetailsCollection> GetOperatingSystems();

        Task<List<OemSupportContactInfo>> GetOemSupportContactInfo();

        /// <summary>
        /// synchronous version; returns whatever is stored in memory currently.
        /// </summary>
        List<SoftwareConfiguration> GetSoftwareConfigurations();

        byte[] GetRules();

        Task<Dictionary<string, string>> GetRulesTranslations();

        Dictionary<string, byte[]> GetRulesConfigurationFiles();

        Dictionary<string, string> GetRegistryFiles();

        XmlDocument GetSystemGather();

        Task<Dictionary<string, string>> GetSystemGatherTranslations();

        Task<Dictionary<string, string>> GetInstallHistoryErrorCodeLinks();

        string GetSystemReportTemplate();

        Uri SourceUri { get; }
    }
}
