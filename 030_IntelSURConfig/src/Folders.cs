/*
 * Resolves the per-user local app data directory and the system drive when the type initializes,
 * then builds the default data, upload and install paths from them and from the install string in
 * ID. Static fields initialize in textual order, so each path field must stay below the fields it
 * reads.
 */
using System;
using System.IO;

namespace Intel.SUR.Config
{
    //
    // Use this object to know where is the Intel SUR Core installation directory.
    // Also, there is a default path for scan events data.
    //
    public class Folders
    {
        public static readonly string LocalAppDataRelPath = "AppData\\Local";
        public static readonly string IntelSurRelPath = "Intel\\SUR";
        /// <summary>
        /// When the UserProfile variable differs from the resolved profile folder, sets UserProfile
        /// and LocalAppData for this process and returns the profile plus AppData\Local. Otherwise
        /// it returns LocalAppData unchanged, which may be null.
        /// </summary>
        private static string GetSurLocalAppDataDir()
        {
            var userProf = Environment.GetEnvironmentVariable("UserProfile");
            var fullProf = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
            if ((!String.IsNullOrWhiteSpace(userProf))
                && !String.IsNullOrWhiteSpace(fullProf)
                && !fullProf.Equals(userProf))
            {
                var appDataDir = Path.Combine(fullProf, LocalAppDataRelPath);
                if (!String.IsNullOrWhiteSpace(appDataDir))
                {
                    Environment.SetEnvironmentVariable("UserProfile", fullProf);
                    Environment.SetEnvironmentVariable("LocalAppData", appDataDir);
                    return appDataDir;
                }
            }
            return Environment.GetEnvironmentVariable("LocalAppData");
        }
        public static string SURLocalAppDatDirStr = GetSurLocalAppDataDir();
        public static string SystemDriveDirStr = Environment.GetEnvironmentVariable("SystemDrive");

        public static string DefaultBinaryRelativeFolder = @"SUR\";
        public static string DefaultDataPathStrBase = Path.Combine(SURLocalAppDatDirStr, IntelSurRelPath, ID.CUSTOM_INSTALL_STRING);
        public static string DefaultDataPathStr = DefaultDataPathStrBase + @"\intermediate_data\";
        /// <summary>
        /// With SystemDrive set to C: this yields C:\Program Files\Intel\SUR\QUEENCREEK\.
        /// </summary>
        public static string DefaultInstallPathStr = SystemDriveDirStr + @"\Program Files\Intel\SUR\" + ID.CUSTOM_INSTALL_STRING + @"\";
        public static string DefaultRelativeUploadFolderStr = "\\collected_data\\";
        public static string DefaultUploadFolderStr = DefaultDataPathStrBase + DefaultRelativeUploadFolderStr;
    }
}
