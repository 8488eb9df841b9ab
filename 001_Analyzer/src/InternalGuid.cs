/*
 * Keeps one persistent GUID in a local-machine registry value in the 64-bit view, reading it back
 * when it is valid and otherwise creating and storing a new one. GetOrSetGUID drives the flow:
 * GetValue reads through RegOpenKeyEx and RegQueryValueEx, TryParseGuid validates the text, and
 * SetValue writes a replacement through RegCreateKeyEx and RegSetValueEx. Both registry helpers
 * report failure through their return value, not by throwing, and log any exception they catch.
 */
using System;
using System.Runtime.InteropServices;
using Analyzer;

namespace Analyzer
{
    public static class InternalGuid
    {


        #region Class Constants
        private static string DefaultInternalSURRegistryKey = @"SOFTWARE\Intel\SUR";
        private static string DefaultGUIDRegistryKeyName = "GUID";
        /// <summary>
        /// Predefined root handle value for HKEY_LOCAL_MACHINE, passed as hKey to the native calls.
        /// </summary>
        public static UIntPtr HKEY_LOCAL_MACHINE = new UIntPtr(0x80000002u);
        #endregion

        #region P/Invokes
        [DllImport("Advapi32.dll", SetLastError = true, EntryPoint = "RegOpenKeyEx", CharSet = CharSet.Unicode)]
        private static extern int RegOpenKeyEx(UIntPtr hKey, string subKey, int ulOptions, int samDesired, out UIntPtr hkResult);

        [DllImport("advapi32.dll", SetLastError = true, EntryPoint = "RegQueryValueExW", CharSet = CharSet.Unicode)]
        private static extern int RegQueryValueEx(UIntPtr hKey, string lpValueName, int lpReserved, out uint lpType, System.Text.StringBuilder lpData, ref uint lpcbData);

        [DllImport("Advapi32.dll", SetLastError = true, EntryPoint = "RegCreateKeyEx", CharSet = CharSet.Unicode)]
        private static extern int RegCreateKeyEx(UIntPtr hKey, string lpSubKey, int Reserved, string lpClass, RegOption dwOptions, RegSAM samDesired, ref SECURITY_ATTRIBUTES lpSecurityAttributes, out UIntPtr phkResult, out RegResult lpdwDisposition);

        [DllImport("advapi32.dll", SetLastError = true, EntryPoint = "RegSetValueEx", CharSet = CharSet.Unicode)]
        private static extern uint RegSetValueEx(UIntPtr hKey, string lpValueName, int Reserved, Microsoft.Win32.RegistryValueKind dwType, IntPtr lpData, int cbData);

        [DllImport("Advapi32.dll", SetLastError = true, EntryPoint = "RegCloseKey", CharSet = CharSet.Unicode)]
        private static extern uint RegCloseKey(UIntPtr hKey);
        #endregion

        public enum RegResult
        {
            CreatedNewKey = 0x00000001,
            OpenedExistingKey = 0x00000002
        }

        /// <summary>
        /// Access-right bits passed as samDesired; WOW64_64Key selects the 64-bit registry view
        /// even from a 32-bit process, and Read and Write are the combined standard masks.
        /// </summary>
        [Flags]
        public enum RegSAM
        {
            QueryValue = 0x00000001,
            SetValue = 0x00000002,
            CreateSubKey = 0x00000004,
            EnumerateSubKeys = 0x00000008,
            Notify = 0x00000010,
            CreateLink = 0x00000020,
            WOW64_32Key = 0x00000200,
            WOW64_64Key = 0x00000100,
            WOW64_Res = 0x00000300,
            Read = 131097,
            Write = 131078,
            Execute = 131097,
            AllAccess = 983103

        }

        [Flags]
        public enum RegOption
        {
            NonVolatile = 0,
            Volatile = 1,
            CreateLink = 2,
            BackupRestore = 4,
            OpenLink = 8
        }

        /// <summary>
        /// Mirrors the Win32 SECURITY_ATTRIBUTES layout; nLength must hold the struct's marshalled
        /// size before it is passed to RegCreateKeyEx.
        /// </summary>
        public struct SECURITY_ATTRIBUTES
        {
            public int nLength;
            public IntPtr lpSecurityDescriptor;
            public bool bInheritHandle;
        }

        #region Class Methods

        /// <summary>
        /// Returns the GUID as 32 hex digits without hyphens ("N" format), or an empty string when
        /// the stored value is unusable and a new one cannot be written, or when an exception is
        /// caught.
        /// </summary>
        public static string GetOrSetGUID()
        {
            Guid guid = Guid.Empty;
            string guidString = string.Empty;
            bool createNewGuid = true;
            try
            {
                string guidStringReg = GetValue(DefaultInternalSURRegistryKey, DefaultGUIDRegistryKeyName);

                if (!string.IsNullOrEmpty(guidStringReg))
                {

                    InternalGuid.TryParseGuid(guidStringReg, out guid);

                    // A parse failure leaves guid as Empty, so an unreadable stored value falls
                    // through to creating a new GUID.
                    if (guid != Guid.Empty)
                    {
                        guidString = guid.ToString("N");
                        createNewGuid = false;
                    }
                }
                if (createNewGuid == true)
                {
                    const int retryCount = 5;
                    int currentRetryCount = 0;
                    // Loops only while guid is still Guid.Empty, drawing at most five times.
                    while (guid == Guid.Empty && currentRetryCount < retryCount)
                    {
                        guid = Guid.NewGuid();
                        currentRetryCount++;
                    }

                    // The value is stored in the default hyphenated format while the return uses
                    // "N"; both parse back through TryParseGuid. A nonzero result from SetValue
                    // leaves guidString empty.
                    if (InternalGuid.SetValue(DefaultInternalSURRegistryKey, DefaultGUIDRegistryKeyName, guid.ToString()) == 0)
                    {
                        guidString = guid.ToString("N");
                    }
                }
            }
            catch (Exception e)
            {
                globalData.addmsg("Warning: Exception in GetOrSetGUID with " + e.Message);
            }
            return guidString;
        }

        /// <summary>
        /// The Guid constructor throws on null or malformed input; catching it turns that into
        /// false with guid set to Empty.
        /// </summary>
        public static bool TryParseGuid(string s, out Guid guid)
        {
            try
            {
                guid = new Guid(s);
                return true;
            }
            catch
            {
                guid = Guid.Empty;
                return false;
            }
        }

        public static string GetValue(string keyPath, string valueName)
        {
            System.Text.StringBuilder buf = null;
            uint error = 0;

            UIntPtr reg_key = UIntPtr.Zero; ;
            try
            {


                // 0x00000001 | 0x00000100 is QueryValue plus WOW64_64Key from RegSAM: read-only
                // access in the 64-bit view.
                int result = RegOpenKeyEx(HKEY_LOCAL_MACHINE, keyPath, 0, 0x00000001 | 0x00000100, out reg_key);

                if (result != 0)
                {
                    error = 1;
                }
                else
                {
                    // cRead passes the buffer size in bytes and is updated by the call with the
                    // number of bytes copied.
                    uint cRead = 1024;
                    buf = new System.Text.StringBuilder(1024);
                    uint lpType = (uint)Microsoft.Win32.RegistryValueKind.String;
                    if (InternalGuid.RegQueryValueEx(reg_key, valueName,
                                             0, out lpType, buf, ref cRead) != 0)
                        error = 1;
                }

                RegCloseKey(reg_key);

            }
            catch (Exception e)
            {
                globalData.addmsg("Warning: Exception in GetValue with " + e.Message);
                RegCloseKey(reg_key);
            }
            // Any open or query failure discards the buffer so the caller gets null, not a partial
            // string.
            if (error != 0)
            {
                buf = null;
            }

            if (buf != null)
                return buf.ToString();
            else
                return null;
        }

        /// <summary>
        /// Creates the key if absent or opens it, writes Data as a string value, and returns 0 on
        /// success or 1 if the create or set call returns nonzero.
        /// </summary>
        public static uint SetValue(string keyPath, string valueName, string Data)
        {
            uint error = 0;
            UIntPtr reg_key = UIntPtr.Zero; ;
            try
            {


                InternalGuid.SECURITY_ATTRIBUTES securityAttributes = new InternalGuid.SECURITY_ATTRIBUTES();
                securityAttributes.nLength = Marshal.SizeOf(securityAttributes);
                securityAttributes.bInheritHandle = true;

                InternalGuid.RegResult result = InternalGuid.RegResult.OpenedExistingKey;

                int openOrCreatResult = RegCreateKeyEx(HKEY_LOCAL_MACHINE, keyPath,
                                        0,
                                        "",
                                        InternalGuid.RegOption.NonVolatile,
                                        InternalGuid.RegSAM.Write | InternalGuid.RegSAM.WOW64_64Key,
                                            ref securityAttributes,
                                        out reg_key,
                                        out result);              

                if (openOrCreatResult != 0)
                {
                    error = 1;
                }
                else
                {
                    // The byte count includes the terminating null: for "abc" with 2-byte
                    // characters this is (3 + 1) * 2 = 8.
                    int lpcbData = (Data.Length + 1) * Marshal.SystemDefaultCharSize;//converts to bytes
                    // StringToHGlobalAuto copies Data with a trailing null into unmanaged memory;
                    // the finally frees it whether or not the set call succeeds.
                    IntPtr ptr_to_name = Marshal.StringToHGlobalAuto(Data);
                    try
                    {
                        if (InternalGuid.RegSetValueEx(reg_key, valueName, 0, Microsoft.Win32.RegistryValueKind.String, ptr_to_name, lpcbData) != 0)
                        {
                            error = 1;
                        }
                    }
                    finally
                    {
                        Marshal.FreeHGlobal(ptr_to_name);
                    }
                }

                // Closed after either branch of the create result; the catch closes it when an
                // exception skips this line.
                RegCloseKey(reg_key);


            }
            catch (Exception e)
            {
                globalData.addmsg("Warning: Exception in SetValue with " + e.Message);
                RegCloseKey(reg_key);
            }



            return error;
        }
        #endregion
       
    }
}
