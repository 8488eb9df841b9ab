/*
 * Wraps Windows registry access one hive and subkey path at a time, building existence checks,
 * DWORD reads, key creation and value deletion on the inherited OpenBaseKey. Each method opens its
 * own subkey in a using block, so no subkey stays open between calls. The existence checks swallow
 * every exception and report false, while the int read, key creation and deletion let errors
 * propagate.
 */
using System;
using System.Collections.Generic;
using Intel.DSA.CommonCore.Interfaces;
using Microsoft.Win32;

namespace Intel.DSA.CommonCore.Controllers.Computer
{
    public class RegistryController : BaseRegistryController, IRegistry
    {
        /// <summary>
        /// Maps full hive names, as written at the start of a registry path, to their enum values;
        /// lookups use the default comparer, so they are case-sensitive.
        /// </summary>
        public static readonly Dictionary<string, RegistryHive> RegistryHives = new Dictionary<string, RegistryHive>()
        {
            {"HKEY_CLASSES_ROOT", RegistryHive.ClassesRoot },
            {"HKEY_CURRENT_USER", RegistryHive.CurrentUser },
            {"HKEY_LOCAL_MACHINE", RegistryHive.LocalMachine},
            {"HKEY_USERS", RegistryHive.Users},
            {"HKEY_CURRENT_CONFIG", RegistryHive.CurrentConfig }
        };

        /// <summary>
        /// Returns true only when the value is read and is non-null; a missing hive, subkey or
        /// value, or any exception such as denied access, gives false with value left null.
        /// </summary>
        public bool DoesValueExist(RegistryHive hive, string subkey, string valueName, out object value)
        {
            bool exists = false;
            value = null;

            try
            {
                using (var key = OpenBaseKey(hive)?.OpenSubKey(subkey))
                {
                    value = key?.GetValue(valueName);
                    exists = value != null;
                }
            }
            catch
            {
            }
            return exists;
        }

        public bool DoesKeyExist(RegistryHive hive, string key)
        {
            bool found = false;
            try
            {
                using (var subKey = OpenBaseKey(hive)?.OpenSubKey(key))
                {
                    found = subKey != null;
                }
            }
            catch
            {
            }
            return found;
        }

        public int? GetIntValue(RegistryKey key, string valueName)
        {
            object dword = key?.GetValue(valueName);
            if (dword == null)
                return null;

            // A present value of any kind other than DWord throws instead of being converted, so a
            // REG_SZ "5" fails rather than reading as 5.
            RegistryValueKind valueKind = key.GetValueKind(valueName);
            if (valueKind != RegistryValueKind.DWord)
                throw new InvalidCastException($"{key}\\{valueName} is {valueKind} not DWord");

            return dword as int?;
        }

        public int? GetIntValue(RegistryHive hive, string subkey, string valueName)
        {
            using (RegistryKey key = OpenBaseKey(hive)?.OpenSubKey(subkey))
            {
                return GetIntValue(key, valueName);
            }
        }

        public void CreateKeyIfNotExist(RegistryHive hive, string registrySubKey)
        {
            // Opens the hive directly in the OS-native view, not through the inherited
            // OpenBaseKey, so on 64-bit Windows the key is not redirected to WOW6432Node.
            var rView = Environment.Is64BitOperatingSystem ? RegistryView.Registry64 : RegistryView.Registry32;
            using (var regKey = RegistryKey.OpenBaseKey(hive, rView))
            {
                var subKey = regKey.OpenSubKey(registrySubKey);
                if (subKey == null)
                    regKey.CreateSubKey(registrySubKey);
            }
        }

        public void DeleteValue(RegistryHive hive, string subkey, string valueName)
        {
            using (RegistryKey key = OpenBaseKey(hive)?.OpenSubKey(subkey, true))
            {
                if (key == null) return;

                // Passing false makes a missing value a silent no-op instead of an exception.
                key.DeleteValue(valueName, false);
            }
        }
    }
}
