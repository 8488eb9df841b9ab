using Intel.DSA.CommonCore.Interfaces;
using Intel.DSA.CommonCore.Models.Exceptions;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Security.Principal;

namespace Intel.DSA.CommonCore.Controllers.Computer
{
    public class BaseRegistryController : IBaseRegistry
    {

        /// <summary>
        /// https://msdn.microsoft.com/en-us/library/Hh925568.aspx#net_b
        /// </summary>
        public const string DOT_NET_FRAMEWORK_VERSIONS_SUBKEY = @"SOFTWARE\Microsoft\NET Framework Setup\NDP\";

        /// <summary>
        /// internet browsers registry subkey
        /// </summary>
        public const string INTERNET_BROWSERS_SUBKEY = @"SOFTWARE\Clients\StartMenuInternet\";

        /// <summary>
        /// internet explorer version 
        /// </summary>
        public const string INTERNET_EXPLORE_VERSION_SUBKEY = @"SOFTWARE\Microsoft\Internet Explorer";

        /// <summary>
        /// Set the registry key value
        /// </summary>
        /// <param name="hive">The Current User or Local Machine hive</param>
        /// <param name="key">The subkey under the hive in which to set the value.</param>
        /// <param name="name">The suvkey value name</param>
        /// <param name="valueKind">The registry kind type to set the value as (Ex: Dword, string) </param>
        /// <param name="value">The value to set the subkey value name to</param>
        public void SetValue(RegistryHive hive, string key, string name, 
                RegistryValueKind valueKind, object value)
        {
            // The base key is cached and shared, so only the subkey is disposed. The subkey is
            // opened writable and never created; a missing one throws OpenSubKeyFailedException.
            var baseKey = OpenBaseKey(hive);
            using (var subKey = baseKey.OpenSubKey(key, true))
            {
                if (subKey == null)
                {
                    throw new OpenSubKeyFailedException($@"{hive}\{key}");
                }

                subKey.SetValue(name, value, valueKind);
            }
        }

        public void SetStringValue(RegistryHive hive, string subkey,
                string valueName, string valueData)
        {
            SetValue(hive, subkey, valueName, RegistryValueKind.String, valueData);
        }

        public void SetIntvalue(RegistryHive hive, string subkey,
                string valueName, int valueData)
        {
            SetValue(hive, subkey, valueName, RegistryValueKind.DWord, valueData);
        }

        /// <summary>
        /// Returns null when the subkey or value is missing. An existing value of any other kind,
        /// including REG_EXPAND_SZ, throws InvalidCastException.
        /// </summary>
        public string GetStringValue(RegistryHive hive, string subkey, string valueName)
        {
            var baseKey = OpenBaseKey(hive);
            using (var key = baseKey.OpenSubKey(subkey))
            {
                var value = key?.GetValue(valueName);
                if (value == null)
                {
                    return null;
                }

                var kind = key.GetValueKind(valueName);
                if (kind != RegistryValueKind.String)
                {
                    throw new InvalidCastException($@"{key}\{valueName} is {kind} not REG_SZ");
                }

                return value as string;
            }
        }

        /// <summary>
        /// The caller owns key, which must not be null, and it is not disposed here. The null and
        /// kind rules are the same as in the hive overload.
        /// </summary>
        public string GetStringValue(RegistryKey key, string valueName)
        {
            var value = key.GetValue(valueName);
            if (value == null)
            {
                return null;
            }

            var kind = key.GetValueKind(valueName);
            if (kind != RegistryValueKind.String)
            {
                throw new InvalidCastException($@"{key}\{valueName} is {kind} not REG_SZ");
            }

            return value as string;
        }

        /// <summary>
        /// Get a REG_MULTI_SZ as a managed string.
        /// </summary>
        /// <returns></returns>
        /// <exception cref="InvalidCastException">System does not support a REG_MULTI_SZ</exception>
        public string[] GetMultiStringValue(RegistryKey key, string valueName)
        {
            // Returns null when the value is missing. Any kind other than REG_MULTI_SZ throws.
            var value = key.GetValue(valueName);
            if (value == null)
            {
                return null;
            }

            var kind = key.GetValueKind(valueName);
            if (kind != RegistryValueKind.MultiString)
            {
                throw new InvalidCastException($@"ValueKind is {kind} not REG_MULTI_SZ for: {key}\{valueName}");
            }

            return value as string[];
        }

        /// <summary>
        /// open the subkey by getting the key from the reserved hkey
        /// </summary>
        /// <param name="hive"></param>
        /// <param name="subkey"></param>
        /// <returns></returns>
        public RegistryKey GetRegistryKeyNo32BitOn64Bit(RegistryHive hive, string subkey)
        {
            // Reads through the cached base key, so the view follows OS bitness. Returns null when
            // the subkey is missing; the caller disposes the returned key.
            var baseKey = OpenBaseKey(hive);
            return baseKey.OpenSubKey(subkey);
        }

        /// <summary>
        /// Opens the registry key
        /// </summary>
        /// <param name="hive"></param>
        /// <param name="key"></param>
        /// <param name="force32Bit"></param>
        /// <param name="writeAccess"> true if you need opened key for write action otherwise false</param>
        /// <returns></returns>
        public RegistryKey GetRegistryKey(RegistryHive hive, string key, bool force32Bit = false, bool writeAccess = false)
        {            
            // On a 64-bit OS the 64-bit view is tried before the 32-bit one, and the first hit
            // wins. force32Bit skips the 64-bit view. Returns null if neither view has the key.
            var registryKeys = OpenBaseKeyList(hive, force32Bit);
            foreach (var registryKey in registryKeys)
            {
                var subkey = registryKey.OpenSubKey(key, writeAccess);
                if (subkey != null)
                {
                    return subkey;
                }
            }
            return null;
        }

        /// <summary>
        /// Open the base key for a given hive. Use Registry64View or Registry32View depending on
        /// the OS type. 
        /// Key are cached in memory. OpenBaseKey is very expensive and would otherwise happen with
        /// most every registry call.
        /// </summary>
        /// <param name="hive">LocalMachine or CurrentUser typically.</param>
        /// <returns></returns>
        public RegistryKey OpenBaseKey(RegistryHive hive)
        {
            // Cached per hive in a static dictionary shared by every instance. These keys live for
            // the process and must not be disposed by callers.
            if (_baseKeys.ContainsKey(hive))
            {
                return _baseKeys[hive];
            }

            RegistryKey baseKey;
            if (Environment.Is64BitOperatingSystem)
            {
                baseKey = RegistryKey.OpenBaseKey(hive, RegistryView.Registry64);
            }
            else
            {
                baseKey = RegistryKey.OpenBaseKey(hive, RegistryView.Registry32);
            }

            _baseKeys.Add(hive, baseKey);
            return baseKey;
        }

        /// <summary>
        /// Convenience method to check if the value exists and is a certain type. ValueKind
        /// should be a passage of time thing, as in, the OS does not support it, we cannot 
        /// create a REG_MULTI_SZ or REG_QWORD.
        /// 
        /// Failure is a non-throwing non-error event. It may be reported as risk regardless; 
        /// as in, we could not detect something important that is reported in the same fail 
        /// message. 
        /// </summary>
        /// <param name="hive">registry hive</param>
        /// <param name="subkey">Subkey should not contain the base key.</param>
        /// <param name="valueName">registry value name</param>
        /// <param name="valueKind">registry value type</param>
        /// <param name="value">the object that was retrieved</param>
        /// <returns></returns>
        public bool DoesValueExist(RegistryHive hive, string subkey, string valueName, RegistryValueKind valueKind, out object value)
        {
            // value is set whenever the value exists, even when the kind differs and false is
            // returned. Any exception also yields false.
            value = null;
            try
            {
                var baseKey = OpenBaseKey(hive);
                using (var key = baseKey.OpenSubKey(subkey))
                {
                    value = key?.GetValue(valueName);
                    if (value == null)
                    {
                        return false;
                    }

                    var kind = key.GetValueKind(valueName);
                    return kind == valueKind;
                }
            }
            catch
            {
                // no logging is needed here.
            }

            return false;
        }

        public bool DoesKeyExist(RegistryHive hive, string key)
        {
            // A missing subkey and any exception both give false.
            var result = false;
            try
            {
                var baseKey = OpenBaseKey(hive);
                using (var subKey = baseKey.OpenSubKey(key))
                {
                    result = subKey != null;
                }
            }
            catch
            {
                // no logging is needed here.
            }
            return result;
        }

        public int? GetIntValue(RegistryKey key, string valueName)
        {
            // Only REG_DWORD is accepted, so REG_QWORD throws. A DWORD reads back as a boxed int,
            // so the cast keeps it.
            var value = key.GetValue(valueName);
            if (value == null)
            {
                return null;
            }

            var kind = key.GetValueKind(valueName);
            if (kind != RegistryValueKind.DWord)
            {
                throw new InvalidCastException($@"{key}\{valueName} is {kind} not REG_DWORD");
            }

            return value as int?;
        }
            
        public int? GetIntValue(RegistryHive hive, string subkey, 
            string valueName)
        {
            // A missing subkey gives null, as does a missing value.
            var baseKey = OpenBaseKey(hive);
            using (var key = baseKey.OpenSubKey(subkey))
            {
                if (key == null)
                {
                    return null;
                }

                return GetIntValue(key, valueName);
            }
        }

        public void CreateKeyIfNotExist(RegistryHive hive, string registrySubKey)
        {
            // Opens its own base key instead of the cached one, so disposing it here leaves the
            // cache intact. CreateSubKey also creates any missing intermediate keys.
            using (var baseKey = RegistryKey.OpenBaseKey(hive, Environment.Is64BitOperatingSystem ? RegistryView.Registry64 : RegistryView.Registry32))
            {
                if (baseKey.OpenSubKey(registrySubKey) != null)
                {
                    return;
                }

                baseKey.CreateSubKey(registrySubKey);
            }
        }

        ///////////////////////////// Supporting methods not public inside here on down

        private static readonly Dictionary<RegistryHive, RegistryKey> _baseKeys = new Dictionary<RegistryHive, RegistryKey>();

        /// <summary>
        /// open the subkey by getting the key from the reserved hkey
        /// </summary>
        /// <param name="hive"></param>
        /// <param name="force32Bit">Enforced opening from wow6432node on 64 bit systems if true</param>
        /// <returns></returns>
        private static List<RegistryKey> OpenBaseKeyList(RegistryHive hive, bool force32Bit = false)
        {
            var registryKeys = new List<RegistryKey>();
            // Order matters to GetRegistryKey, because the 64-bit view comes first. A 32-bit OS
            // gets only the 32-bit view. These base keys are not cached.
            if (Environment.Is64BitOperatingSystem && !force32Bit)
            {
                var baseKey64 = RegistryKey.OpenBaseKey(hive, RegistryView.Registry64);
                registryKeys.Add(baseKey64);
            }

            var baseKey32 = RegistryKey.OpenBaseKey(hive, RegistryView.Registry32);
            registryKeys.Add(baseKey32);

            return registryKeys;
        }
    }
}
