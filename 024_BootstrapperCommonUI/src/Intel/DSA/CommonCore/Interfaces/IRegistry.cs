using Microsoft.Win32;

namespace Intel.DSA.CommonCore.Interfaces
{
    /// <summary>
    /// common registry interface
    /// </summary>
    public interface IRegistry
    {
        /// <summary>
        /// Get registry key
        /// </summary>
        /// <param name="hive">RegistryHive</param>
        /// <param name="key">Registry key</param>
        /// <param name="force32Bit">If true, only open on the 32-bit hive</param>
        /// <param name="writeAccess">If true, open the key for write</param>
        /// <returns>Return registry key</returns>
        RegistryKey GetRegistryKey(RegistryHive hive, string key, bool force32Bit = false, bool writeAccess = false);

        /// <summary>
        /// Gets the string version of registry value
        /// </summary>
        /// <param name="key">Registry key</param>
        /// <param name="valueName">Value name</param>
        /// <returns>String value of registry value</returns>
        string GetStringValue(RegistryKey key, string valueName);

        /// <summary>
        /// Open the base key on the local machine if not already open
        /// </summary>
        /// <param name="hive">Registry hive</param>
        /// <returns>RegistryKey containing base key</returns>
        RegistryKey OpenBaseKey(RegistryHive hive);
    }
}
