/*
 * Serves configuration data from a downloaded zip bundle. Only GetRebarConfiguration reads
 * anything: it pulls Rebar.json as text through the ZipController. SourceUri is kept only so
 * callers can read it. Every other member of IConfigurationDataSource throws
 * NotSupportedException, so this source is only usable for the Resizable BAR configuration.
 */
using BelleZo.Interfaces;
using BelleZo.Models;
using Intel.DSA.CrossCommonCore.Models;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Xml;

namespace BelleZo.Controllers.Configuration
{
    /// <summary>
    /// Configuration data read from a downloaded data bundle (a zip from <see cref="SourceUri"/>).
    /// Only the Resizable BAR configuration (Rebar.json) is read from it; the bundle's other parts have no reader yet.
    /// </summary>
    public class ConfigurationDataSourceController : IConfigurationDataSource
    {
        /// <summary>
        /// This is the name of the entry that ZipController reads from the bundle.
        /// </summary>
        private const string REBAR_CONFIG_FILENAME = "Rebar.json";
        private readonly ZipController _zip;

        public ConfigurationDataSourceController(ZipController zip, Uri sourceUri)
        {
            _zip = zip;
            SourceUri = sourceUri;
        }

        public Uri SourceUri { get; }

        public string GetRebarConfiguration()
        {
            // The whole entry comes back as one string; what a missing entry does is up to
            // ZipController.ReadAllText.
            return _zip.ReadAllText(REBAR_CONFIG_FILENAME);
        }

        /// <summary>
        /// The Task-returning members throw at the call itself, not through a faulted task, because
        /// the expression body throws before any Task exists.
        /// </summary>
        public Task<bool> DoesClientSupportDataVersion() => throw new NotSupportedException();

        public Task<Version> GetCurrentDsaClientVersion() => throw new NotSupportedException();

        public Task<ConfigurationMetadata> GetConfigurationMetadataAsync() => throw new NotSupportedException();

        public ConfigurationMetadata GetConfigurationMetadata() => throw new NotSupportedException();

        public Task<OsDetailsCollection> GetOperatingSystems() => throw new NotSupportedException();

        public Task<List<OemSupportContactInfo>> GetOemSupportContactInfo() => throw new NotSupportedException();

        public List<SoftwareConfiguration> GetSoftwareConfigurations() => throw new NotSupportedException();

        public byte[] GetRules() => throw new NotSupportedException();

        public Task<Dictionary<string, string>> GetRulesTranslations() => throw new NotSupportedException();

        public Dictionary<string, byte[]> GetRulesConfigurationFiles() => throw new NotSupportedException();

        public Dictionary<string, string> GetRegistryFiles() => throw new NotSupportedException();

        public XmlDocument GetSystemGather() => throw new NotSupportedException();

        public Task<Dictionary<string, string>> GetSystemGatherTranslations() => throw new NotSupportedException();

        public Task<Dictionary<string, string>> GetInstallHistoryErrorCodeLinks() => throw new NotSupportedException();

        public string GetSystemReportTemplate() => throw new NotSupportedException();
    }
}
