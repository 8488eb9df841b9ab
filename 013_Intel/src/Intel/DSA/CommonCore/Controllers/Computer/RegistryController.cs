using System;
using System.Collections.Generic;
using Intel.DSA.CommonCore.Interfaces;
using Intel.DSA.CommonCore.Models.Exceptions;
using Microsoft.Win32;


namespace Intel.DSA.CommonCore.Controllers.Computer
{
    /// <summary>
    /// Class for handling calls to manipulate registry
    /// </summary>
    public class RegistryController : BaseRegistryController, IRegistry
    {
        /// <summary>
        /// Keys must match the hive names exactly, because the dictionary uses the default
        /// case-sensitive comparer.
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
        /// Display adapters' driver keys
        /// </summary>
        public const string DISPLAY_ADAPTER_CLASS_SUBKEY = @"SYSTEM\CurrentControlSet\Control\Class\{4d36e968-e325-11ce-bfc1-08002be10318}";

        /// <summary>
        /// Created once when the type is initialised; GetInstance always returns this same object.
        /// </summary>
        private static readonly RegistryController _instance = new RegistryController();

        /// <summary>
        /// The registry controller that the program shares
        /// </summary>
        public static RegistryController GetInstance()
        {
            return _instance;
        }

        /// <summary>
        /// Any failure (a missing subkey, a missing value or an exception) yields false with value
        /// set to null. A value that exists is never reported as missing.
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

        /// <summary>
        /// Checks if an installed display driver is a DCH driver (its key has the value DCHUVen)
        /// </summary>
        /// <returns>True if a DCH display driver is installed</returns>
        public bool IsGraphicsDch()
        {
            using (var classKey = GetRegistryKeyNo32BitOn64Bit(RegistryHive.LocalMachine, DISPLAY_ADAPTER_CLASS_SUBKEY))
            {
                // If the class key cannot be opened, the loop sees no adapters and the method
                // returns false.
                foreach (var adapterName in classKey?.GetSubKeyNames() ?? new string[0])
                {
                    // Only the presence of DCHUVen counts, not its contents, and the first adapter
                    // that has it ends the search.
                    if (DoesValueExist(RegistryHive.LocalMachine, DISPLAY_ADAPTER_CLASS_SUBKEY + "\\" + adapterName, "DCHUVen", out _))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Deletes the part of registry
        /// </summary>
        /// <param name="hive">HKLM or HKCU</param>
        /// <param name="subkey">subkey under the hive</param>
        /// <param name="valueName">the KV name to delete</param>
        public void DeleteValue(RegistryHive hive, string subkey, string valueName)
        {
            var rootKey = OpenBaseKey(hive);
            using (var key = rootKey.OpenSubKey(subkey, true))
            {
                // A missing value does not throw, and a missing subkey makes this a no-op.
                key?.DeleteValue(valueName, false);
            }
        }

        /// <summary>
        /// Deletes a subkey
        /// </summary>
        /// <param name="hive">HKLM or HKCU</param>
        /// <param name="subkey">subkey that to be deleted</param>
        public void DeleteKey(RegistryHive hive, string subkey)
        {
            var rootKey = OpenBaseKey(hive);
            // DeleteSubKey throws if the subkey does not exist or still has child subkeys.
            rootKey.DeleteSubKey(subkey);
        }

        /// <summary>
        /// Checks if the KV match on registry with the specified value and type
        /// </summary>
        /// <param name="hive">HKLM or HKCU</param>
        /// <param name="subkey">subkey under the hive</param>
        /// <param name="valueName">KV name to query</param>
        /// <param name="valueKind">What kind of the value stored in KV</param>
        /// <param name="value">Value</param>
        /// <returns>True if matched, false otherwise</returns>
        /// <remarks>Throws exception when the passed value type is not supported</remarks>
        public bool DoesValueMatch(RegistryHive hive, string subkey, string valueName, RegistryValueKind valueKind, object value)
        {
            // If no value is found, the result is false before any cast runs, so a missing value
            // never throws.
            if (!DoesValueExist(hive, subkey, valueName, valueKind, out object keyValue))
            {
                return false;
            }

            switch (valueKind)
            {
                case RegistryValueKind.String:
                case RegistryValueKind.ExpandString:
                    // A non-string argument becomes null here and fails the comparison instead of
                    // throwing.
                    return (value as string) == (keyValue as string);

                case RegistryValueKind.DWord:
                    // value must be a boxed int; a uint or long throws InvalidCastException.
                    return ((int)value) == ((int)keyValue);

                case RegistryValueKind.QWord:
                    return ((long)value) == ((long)keyValue);

                case RegistryValueKind.MultiString:
                    {
                        // Elements are compared in order with case-sensitive string equality.
                        var firstValue = (string[])value;
                        var secondValue = (string[])keyValue;
                        if (firstValue.Length != secondValue.Length)
                        {
                            return false;
                        }

                        for (int index = 0; index < firstValue.Length; index++)
                        {
                            if (firstValue[index] != secondValue[index])
                            {
                                return false;
                            }
                        }
                        return true;
                    }

                case RegistryValueKind.None:
                case RegistryValueKind.Binary:
                    {
                        // Both arrays must hold the same bytes in the same order.
                        var firstValue = (byte[])value;
                        var secondValue = (byte[])keyValue;
                        if (firstValue.Length != secondValue.Length)
                        {
                            return false;
                        }

                        for (int index = 0; index < firstValue.Length; index++)
                        {
                            if (firstValue[index] != secondValue[index])
                            {
                                return false;
                            }
                        }

                        return true;
                    }

                default:
                    throw new UnsupportedRegistryValueKindException(valueKind.ToString());
            }
        }
    }
}
