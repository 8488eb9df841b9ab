/*
 * Declares registry access through Microsoft.Win32: opening keys by hive and subkey, reading int,
 * string and multi-string values, writing values, and checking for or creating keys. Int reads
 * return a nullable int, so a caller can tell a missing value from a zero. The force32Bit and
 * writeAccess parameters default to false, so a caller must opt in to either.
 */
using Microsoft.Win32;

namespace Intel.DSA.CommonCore.Interfaces
{
    public interface IBaseRegistry
    {
        RegistryKey GetRegistryKey(RegistryHive hive, string key, bool force32Bit = false, bool writeAccess = false);
        RegistryKey GetRegistryKeyNo32BitOn64Bit(RegistryHive hive, string subkey);
        int? GetIntValue(RegistryKey key, string valueName);
        int? GetIntValue(RegistryHive hive, string subkey, string valueName);
        string GetStringValue(RegistryKey key, string valueName);
        string GetStringValue(RegistryHive hive, string subkey, string valueName);
        string[] GetMultiStringValue(RegistryKey key, string valueName);
        RegistryKey OpenBaseKey(RegistryHive hive);
        void SetValue(RegistryHive hive, string key, string name, RegistryValueKind valueKind, object value);
        void SetStringValue(RegistryHive hive, string subkey, string valueName, string valueData);
        void SetIntvalue(RegistryHive hive, string subkey, string valueName, int valueData);
        bool DoesKeyExist(RegistryHive hive, string key);
        /// <summary>
        /// Returns a bool and hands any data found back through value, so a caller can test and
        /// read in a single call.
        /// </summary>
        bool DoesValueExist(RegistryHive hive, string subkey, string valueName, RegistryValueKind valueKind, out object value);
        void CreateKeyIfNotExist(RegistryHive hive, string registrySubKey);
    }
}
