/*
 * Adds key and value deletion and a value comparison to the IBaseRegistry contract, each addressed
 * by hive and subkey.
 */
using Microsoft.Win32;

namespace Intel.DSA.CommonCore.Interfaces
{
    /// <summary>
    /// Interface for registry.
    /// </summary>
    public interface IRegistry : IBaseRegistry
    {
        void DeleteValue(RegistryHive hive, string subkey, string valueName);
        void DeleteKey(RegistryHive hive, string subkey);
        /// <summary>
        /// Takes the expected registry value kind together with the value to compare.
        /// </summary>
        bool DoesValueMatch(RegistryHive hive, string subkey, string valueName, Microsoft.Win32.RegistryValueKind valueKind, object value);
    }
}
