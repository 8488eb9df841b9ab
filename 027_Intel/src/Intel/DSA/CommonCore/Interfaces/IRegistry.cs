/*
 * Declares key opening, string-value reads and base-hive access for registry implementations such
 * as RegistryController.
 */
using Microsoft.Win32;

namespace Intel.DSA.CommonCore.Interfaces
{
    public interface IRegistry
    {
        RegistryKey GetRegistryKey(RegistryHive hive, string key, bool force32Bit = false, bool writeAccess = false);
        string GetStringValue(RegistryKey key, string valueName);

        RegistryKey OpenBaseKey(RegistryHive hive);
    }
}
