/*
 * Supplies event log collection settings either from a JSON file or from a policy object. The file
 * form is cached in one shared instance, which keeps the last parsed Configuration together with
 * its path and write time. It rereads the file only when the path changes or, with update set,
 * when the timestamp changes.
 */
namespace Intel.DCA.EventLogCollection
{
    using Intel.SUR.Common;
    using Intel.SUR.Common.EventLogCollection;
    using System;
    using System.IO;
    using System.Runtime.Serialization.Json;

    public class ConfigurationProvider
    {
        public static readonly string EventLogCollectionTaskName = "event_log_colleciton";

        private static ConfigurationProvider s_Instance;
        private DateTime m_LastChageTime;
        private Configuration m_LastConfig;
        private string m_LastPath;

        /// <summary>
        /// Wraps any failure to open or deserialize the file in an IOException that names the path.
        /// </summary>
        private static Configuration ReadConfig(string path)
        {
            try
            {
                using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read))
                {
                    var serializer = new DataContractJsonSerializer(typeof(Configuration));
                    return (Configuration)serializer.ReadObject(stream);
                }
            }
            catch (Exception ex)
            {
                throw new IOException("Unable to read configuration from " + path, ex);
            }
        }

        public static ConfigurationProvider Instance
        {
            get
            {
                return s_Instance ?? (s_Instance = new ConfigurationProvider());
            }
        }

        private ConfigurationProvider() { }

        public Configuration GetConfig(string path, bool update = true)
        {
            var fileInfo = new FileInfo(path);
            if (!fileInfo.Exists)
                throw new IOException("Configuration file not found at " + path);

            var date = fileInfo.LastWriteTime;

            // m_LastConfig is tested first, so m_LastPath, which is null before the first read, is
            // not dereferenced. If ReadConfig throws, the cached fields keep their earlier values.
            if (m_LastConfig == null || !m_LastPath.Equals(path) || (update && !date.Equals(m_LastChageTime)))
            {
                m_LastConfig = ReadConfig(path);
                m_LastPath = path;
                m_LastChageTime = date;
            }

            return m_LastConfig;
        }

        public Configuration GetConfig(PolicyContent policy)
        {
            // A missing policy or section yields a default Configuration rather than null, and
            // nothing from this overload is cached.
            if (policy == null || policy.EventLogCollection == null)
                return new Configuration();
            return new Configuration(policy.EventLogCollection);
        }
    }
}
