using Intel.DSA.CommonCore.Interfaces;
using Microsoft.Win32;
using System;
using System.Collections.Generic;

namespace Intel.DSA.CommonCore.Controllers.Computer
{
    public class BaseRegistryController
    {
        //NET
        public const string DOT_NET_FRAMEWORK_VERSIONS_SUBKEY = @"SOFTWARE\Microsoft\NET Framework Setup\NDP\";

        //BROWSER
        public const string INTERNET_BROWSERS_SUBKEY = @"SOFTWARE\Clients\StartMenuInternet\";

        //IE
        public const string INTERNET_EXPLORE_VERSION_SUBKEY = @"SOFTWARE\Microsoft\Internet Explorer";

        /// <summary>
        /// Shared by every instance and keyed by hive. Each base key is opened once and kept for
        /// the life of the process; nothing here disposes it.
        /// </summary>
        private static readonly Dictionary<RegistryHive, RegistryKey> _baseKeys = new Dictionary<RegistryHive, RegistryKey>();

        public void SetStringValue(RegistryHive hive, string subkey, string valueName, string valueData)
        {
            // The using block disposes only the subkey, never the cached base key. A missing
            // subkey makes the call a silent no-op; the subkey is not created.
            using (var key = OpenBaseKey(hive)?.OpenSubKey(subkey, true))
            {
                if (key == null)
                {
                    return;
                }

                key.SetValue(valueName, valueData);
            }
        }

        /// <summary>
        /// Passing an int makes SetValue store a DWORD. As with the string setter, a missing subkey
        /// means nothing is written.
        /// </summary>
        public void SetIntvalue(RegistryHive hive, string subkey, string valueName, int valueData)
        {
            using (var key = OpenBaseKey(hive)?.OpenSubKey(subkey, true))
            {
                if (key == null)
                {
                    return;
                }

                key.SetValue(valueName, valueData);
            }
        }

        /// <summary>
        /// Returns null when the subkey or the value is missing. Throws InvalidCastException when
        /// the value exists with another kind, for example a DWORD.
        /// </summary>
        public string GetStringValue(RegistryHive hive, string subkey, string valueName)
        {
            using (var key = OpenBaseKey(hive).OpenSubKey(subkey))
            {
                var value = key?.GetValue(valueName);
                if (value == null)
                {
                    return null;
                }

                // The kind is read only after GetValue has shown the value exists, because
                // GetValueKind throws IOException for a missing value.
                var valueKind = key.GetValueKind(valueName);
                if (valueKind != RegistryValueKind.String)
                {
                    // The key's ToString gives its full path, so the message names the exact
                    // location, for example "HKEY_LOCAL_MACHINE\...\Name is DWord not String".
                    throw new InvalidCastException(string.Format("{0}\\{1} is {2} not String", key, valueName, valueKind));
                }

                return value as string;
            }
        }



        /// <summary>
        /// Gets the string version of registry value
        /// </summary>
        /// <param name="key">Registry key</param>
        /// <param name="valueName">Value name</param>
        /// <returns>String value of registry value</returns>
        public string GetStringValue(RegistryKey key, string valueName)
        {
            // The key must not be null. Unlike the hive overload, a null key is not tolerated here
            // and the call fails.
            var value = key.GetValue(valueName);
            if (value == null)
            {
                return null;
            }

            var valueKind = key.GetValueKind(valueName);
            if (valueKind != RegistryValueKind.String)
            {
                throw new InvalidCastException(string.Format("{0}\\{1} is {2} not String", key, valueName, valueKind));
            }

            return value as string;
        }

        /// <summary>
        /// Gets the multi-string version of registry value
        /// </summary>
        /// <param name="key">Registry key</param>
        /// <param name="valueName">Value name</param>
        /// <returns>String array of all values under specified registry key</returns>
        public string[] GetMultiStringValue(RegistryKey key, string valueName)
        {
            // A missing value returns null. A present value of any other kind, including a plain
            // String, throws InvalidCastException.
            var value = key.GetValue(valueName);
            if (value == null)
            {
                return null;
            }

            var valueKind = key.GetValueKind(valueName);
            if (valueKind != RegistryValueKind.MultiString)
            {
                throw new InvalidCastException(string.Format("{0}\\{1} is {2} not MultiString", key, valueName, valueKind));
            }

            return value as string[];
        }

        /// <summary>
        /// Gets the specified registry key from the given hive and will not redirect to the Wow6432Node on a 64-bit operating system
        /// </summary>
        /// <param name="hive">Registry Hive</param>
        /// <param name="subkey">Registry subkey</param>
        /// <returns>If the specified key doesn't exist, returns null</returns>
        public RegistryKey GetRegistryKeyNo32BitOn64Bit(RegistryHive hive, string subkey)
        {
            // The view is fixed by OpenBaseKey: 64-bit on a 64-bit OS and 32-bit otherwise. The
            // caller owns and must dispose the returned subkey, but not the cached base key.
            return OpenBaseKey(hive).OpenSubKey(subkey);
        }

        /// <summary>
        /// Gets the specified registry key
        /// </summary>
        /// <param name="hive">Registry Hive</param>
        /// <param name="key">Registry key</param>
        /// <param name="force32Bit">If set to true, will only open the 32-bit registry hive on a 64-bit OS</param>
        /// <param name="writeAccess">If set to true, open key for write</param>
        /// <returns>Returns the first instance of the registry key, if it exists</returns>
        public RegistryKey GetRegistryKey(RegistryHive hive, string key, bool force32Bit = false, bool writeAccess = false)
        {
            // The list order sets precedence, and the first view holding the key wins. A key
            // present in both views is read from the 64-bit one unless force32Bit is set.
            foreach (var baseKey in OpenBaseKeyList(hive, force32Bit))
            {
                var subKey = baseKey.OpenSubKey(key, writeAccess);
                if (subKey != null)
                {
                    return subKey;
                }
            }
            return null;
        }

        /// <summary>
        /// Open the base key on the local machine if not already open
        /// If 64-bit os, opens the 64-bit registry view
        /// </summary>
        /// <param name="hive">Registry hive</param>
        /// <returns>RegistryKey containing base key</returns>
        public RegistryKey OpenBaseKey(RegistryHive hive)
        {
            if (_baseKeys.ContainsKey(hive))
            {
                return _baseKeys[hive];
            }

            RegistryKey baseKey;
            // Asking for Registry64 explicitly stops a 32-bit process from being redirected to
            // Wow6432Node.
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
        /// Open the base keys on the local machine
        /// If 64-bit os, the 64-bit view comes first, followed by the 32-bit view
        /// </summary>
        /// <param name="hive">Registry hive</param>
        /// <param name="force32Bit">Will only open the 32-bit hive on a 64-bit os</param>
        /// <returns>List of RegistryKey containing base keys</returns>
        private List<RegistryKey> OpenBaseKeyList(RegistryHive hive, bool force32Bit = false)
        {
            var baseKeys = new List<RegistryKey>();


            RegistryKey baseKey64;
            if (Environment.Is64BitOperatingSystem && !force32Bit)
            {
                baseKey64 = RegistryKey.OpenBaseKey(hive, RegistryView.Registry64);
                baseKeys.Add(baseKey64);

            }

            // The 32-bit view is always added last. On a 64-bit OS it acts as the fallback; on a
            // 32-bit OS, or with force32Bit set, it is the only view.
            var baseKey32 = RegistryKey.OpenBaseKey(hive, RegistryView.Registry32);
            baseKeys.Add(baseKey32);

            return baseKeys;
        }
    }
}
