/*
 * Reads DSA version details and the operating-system list from files in one directory, serving the
 * configuration interface from local data rather than the network. The caller sets the filename
 * property for a value before asking for it. Each getter joins that name to the directory, throws
 * FileNotFoundException if the file is absent, and passes the whole file text to a parser. The
 * version URI is not supported.
 */
using System;
using System.Collections.Generic;
using System.IO;
using BelleZo.Models;
using BelleZo.Interfaces;
using BelleZo.WcfModels;

namespace BelleZo.Controllers.FileSource
{
    public class ConfigurationFromFile : IConfiguration
    {
        readonly string _directory;

        /// <summary>
        /// Write-only from outside; it must be set before GetOperatingSystems, because a null name
        /// makes Path.Combine throw ArgumentNullException.
        /// </summary>
        public string OperatingSystemsFilename { private get; set; }
        public string VersionFilename { private get; set; }

        public ConfigurationFromFile(string directory) 
        {
            _directory = directory;
        }

        public DsaVersionDetails GetVersion()
        {
            return GetVersionFromFile();
        }

        public Uri GetVersionUri()
        {
            throw new NotSupportedException();
        }

        public List<DownloadCenterOperatingSystem> GetOperatingSystems()
        {
            string operatingSystemsFile = Path.Combine(_directory, OperatingSystemsFilename);
            if (!File.Exists(operatingSystemsFile))
            {
                throw new FileNotFoundException();
            }

            return DownloadCenterOperatingSystemController.ParseOperatingSystems(File.ReadAllText(operatingSystemsFile));
        }

        DsaVersionDetails GetVersionFromFile()
        {
            string versionFile = Path.Combine(_directory, VersionFilename);
            if (!File.Exists(versionFile))
            {
                throw new FileNotFoundException();
            }

            var versionJson = File.ReadAllText(versionFile);
            // The parser's result is returned unchecked, so a null from it reaches the caller.
            return DsaVersionController.ParseVersionDetails(versionJson);
        }
    }
}
