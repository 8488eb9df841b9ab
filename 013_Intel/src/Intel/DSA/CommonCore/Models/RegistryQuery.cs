/*
 * Bundles a registry hive, key path and value name into one object, set through the constructor or
 * the settable properties.
 */
using Microsoft.Win32;

namespace Intel.DSA.CommonCore.Models
{
    public class RegistryQuery
    {
        public RegistryQuery(RegistryHive hive, string key, string valueName)
        {
            Hive = hive;
            Key = key;
            ValueName = valueName;
        }

        public RegistryHive Hive { get; set; }

        public string Key { get; set; }

        public string ValueName { get; set; }
    }
}
