using System;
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
            if (!DoesValueExist(hive, subkey, valueName, valueKind, out object keyValue))
            {
                return false;
            }

            switch (valueKind)
            {
                case RegistryValueKind.String:
                case RegistryValueKind.ExpandString:
                    return (value as string) == (keyValue as string);

                case RegistryValueKind.DWord:
                    return ((int)value) == ((int)keyValue);

                case RegistryValueKind.QWord:
                    return ((long)value) == ((long)keyValue);

                case RegistryValueKind.MultiString:
                    {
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
