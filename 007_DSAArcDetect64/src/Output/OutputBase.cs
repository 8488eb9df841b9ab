/*
 * Base for the console output modes. It holds the data URI and OEM name from the command line and
 * loads the Rebar configuration for subclasses. LoadConfig prefers the configuration packed in a
 * cached download for DataUri and falls back to Rebar.json in the working directory. Subclasses
 * must call it before they read Config.
 */
using DSAArcDetect64.Models;
using BelleZo;
using BelleZo.Controllers;
using BelleZo.Controllers.Configuration;
using BelleZo.Interfaces;
using System;
using System.IO;
using System.Text;

namespace DSAArcDetect64.Output
{
    public abstract class OutputBase
    {
        private const string REBAR_CONFIG_FILENAME = "Rebar.json";
        /// <summary>
        /// Null until LoadConfig succeeds.
        /// </summary>
        protected Config Config;
        protected Uri DataUri { get; }
        protected string OemName { get; }

        public virtual void RunDetection() { }

        protected OutputBase(Uri dataUri, string oemName)
        {
            DataUri = dataUri;
            OemName = oemName;
        }

        /// <summary>
        /// Throws when neither source yields a Config. A missing file makes File.OpenRead throw its
        /// own exception before this message is reached.
        /// </summary>
        protected void LoadConfig()
        {
            if (!LoadConfigFromCache())
            {
                if (!LoadConfigFromFile())
                {
                    throw new Exception($"Error reading '{REBAR_CONFIG_FILENAME}' configuration file.");
                }
            }
        }

        /// <summary>
        /// Returns false when there is no DataUri or no cached entry. Otherwise it treats the
        /// cached bytes as a zip archive, takes the rebar configuration text from it, and
        /// re-encodes that text as UTF-8 for the deserializer.
        /// </summary>
        protected bool LoadConfigFromCache()
        {
            if (DataUri != null)
            {
                var cacheItem = DsaApp.DownloadCache.GetBytes(DataUri);
                if (cacheItem != null)
                {
                    MemoryStream stream = new MemoryStream(cacheItem.Content);
                    IConfigurationDataSource configurationDataSource = new ConfigurationDataSourceController(new ZipController(stream), DataUri);
                    string rebarConfig = configurationDataSource.GetRebarConfiguration();
                    Config = Config.LoadFromJsonStream(new MemoryStream(Encoding.UTF8.GetBytes(rebarConfig)));

                    return Config != null;
                }
            }

            return false;
        }

        /// <summary>
        /// The path is relative to the current working directory, not to the executable's folder.
        /// </summary>
        protected bool LoadConfigFromFile()
        {
            using (FileStream sr = File.OpenRead(Path.Combine(".", REBAR_CONFIG_FILENAME)))
            {
                Config = Config.LoadFromJsonStream(sr);
            }

            return Config != null;
        }
    }
}
