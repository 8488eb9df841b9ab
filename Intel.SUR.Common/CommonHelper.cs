/*
 * Shared helpers for time formatting, report file names, file operations, user data folders and
 * path resolution; every member is static and keeps no state between calls. File helpers catch
 * their own errors, log them when a logger is given and report failure by return value, so callers
 * can go on after a failed delete, copy or zip. Folder lookups build on GetAllUserDataFolders, and
 * configured paths pass through ProcessPath and then ToLocalPath so that Windows-style paths also
 * work where the separator is '/'.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using Intel.SUR.Config;

namespace Intel.SUR.Common
{
    /// <summary>
    /// Helpers shared by the SUR service and its analyzer tasks: report formats, file handling and SUR folders.
    /// </summary>
    public static class CommonHelper
    {
        /// <summary>
        /// Column delimiter of the V8 report rows.
        /// </summary>
        public const string Delimiter = "\u0001";

        /// <summary>
        /// SQLite strftime format that gives the same text as <see cref="ToDCAReportString"/>.
        /// </summary>
        public const string SqlQueryTimestampFormat = "%Y-%m-%d %H:%M:%S";

        /// <summary>
        /// Seconds precision, the same text that SqlQueryTimestampFormat gives in SQLite; the Ms
        /// variant below adds three digits of milliseconds.
        /// </summary>
        private const string DCAReportTimestampFormat = "yyyy-MM-dd HH:mm:ss";
        private const string DCAReportTimestampFormatMs = "yyyy-MM-dd HH:mm:ss.fff";
        /// <summary>
        /// Placeholder in configured paths that ProcessPath replaces, in any letter case, with the
        /// service's base folder.
        /// </summary>
        private const string SurBinVariable = "${sur_bin}";
        /// <summary>
        /// Subfolder of each user data folder that GetAllUserIntermediateDataFolders looks for.
        /// </summary>
        private const string IntermediateDataFolderName = "intermediate_data";

        public static string ToDCAReportString(this DateTime time)
        {
            return time.ToString(DCAReportTimestampFormat);
        }

        public static string ToDCAReportStringMs(this DateTime time)
        {
            return time.ToString(DCAReportTimestampFormatMs);
        }

        /// <summary>
        /// Null-tolerant Any: a null sequence gives false instead of an exception.
        /// </summary>
        public static bool IsAny<T>(this IEnumerable<T> items)
        {
            return items != null && items.Any();
        }

        /// <summary>
        /// Builds a report file name: prefix, start time and a unique part, joined by the separator.
        /// </summary>
        public static string GenerateDCAStandardFilename(string prefix, string extension, string separator)
        {
            // Local time to the second plus a GUID in "N" form (32 hex digits, no hyphens), so two
            // calls in the same second still give different names, e.g. prefix_yyyyMMddHHmmss_<32
            // hex>.V8 for separator "_" and extension ".V8".
            return prefix + separator + DateTime.Now.ToString("yyyyMMddHHmmss") + separator + Guid.NewGuid().ToString("N") + extension;
        }

        public static bool SafeDeleteFile(string path, SvcLogger logger = null)
        {
            try
            {
                if (!string.IsNullOrWhiteSpace(path) && File.Exists(path))
                {
                    File.Delete(path);
                }
                // Also true when there was nothing to delete (blank path or missing file), so
                // false means only that a delete threw.
                return true;
            }
            catch (Exception ex)
            {
                if (logger != null)
                {
                    logger.Log(SvcLogger.LogLevel.Warning, "Failed to delete " + path + ": " + ex.Message);
                }
                return false;
            }
        }

        public static bool IsFileInUse(string path)
        {
            try
            {
                // Opening for read and write with FileShare.None fails with an IOException while
                // another handle holds the file; the stream is closed again at once.
                using (new FileStream(path, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
                {
                    return false;
                }
            }
            catch (FileNotFoundException)
            {
                // A missing file counts as not in use.
                return false;
            }
            catch (IOException)
            {
                return true;
            }
        }

        /// <summary>
        /// Copies the files of the source folder that match the pattern into the target folder.
        /// </summary>
        public static void CopyFilesFromSourceToTarget(string sourceFolder, string targetFolder, string pattern, bool overwrite, SvcLogger logger)
        {
            try
            {
                // A blank or missing source folder is not an error: nothing is copied and nothing
                // is logged.
                if (string.IsNullOrWhiteSpace(sourceFolder) || !Directory.Exists(sourceFolder))
                {
                    return;
                }

                Directory.CreateDirectory(targetFolder);
                foreach (var file in Directory.GetFiles(sourceFolder, pattern))
                {
                    string target = Path.Combine(targetFolder, Path.GetFileName(file));
                    // Without overwrite, existing targets are skipped here, so File.Copy never
                    // meets an existing target in that case.
                    if (overwrite || !File.Exists(target))
                    {
                        File.Copy(file, target, overwrite);
                    }
                }
            }
            catch (Exception ex)
            {
                if (logger != null)
                {
                    logger.Log(SvcLogger.LogLevel.Warning, "Failed to copy " + pattern + " from " + sourceFolder + " to " + targetFolder + ": " + ex.Message);
                }
            }
        }

        public static bool CreateZipFile(string sourceFolder, string zipFile, SvcLogger logger)
        {
            try
            {
                // ZipFile.CreateFromDirectory throws when the zip already exists, so the old one
                // is removed first; if that removal fails, the create throws and the method
                // returns false.
                SafeDeleteFile(zipFile, logger);
                ZipFile.CreateFromDirectory(sourceFolder, zipFile);
                return true;
            }
            catch (Exception ex)
            {
                if (logger != null)
                {
                    logger.Log(SvcLogger.LogLevel.Error, "Failed to create " + zipFile + " from " + sourceFolder + ": " + ex.Message);
                }
                return false;
            }
        }

        /// <summary>
        /// The SUR data folders of every user profile (beside the current user's profile) that has one,
        /// and the service's own data folder when asked.
        /// </summary>
        public static string[] GetAllUserDataFolders(SvcLogger logger, bool includeServiceFolder)
        {
            var folders = new List<string>();
            try
            {
                string profile = Environment.GetEnvironmentVariable("UserProfile");
                if (string.IsNullOrWhiteSpace(profile))
                {
                    profile = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
                }

                // The parent of the current profile is taken as the folder that holds every user's
                // profile, e.g. C:\Users for C:\Users\name; the trim makes a trailing separator
                // not count as a level.
                string profilesRoot = Path.GetDirectoryName(profile.TrimEnd(Path.DirectorySeparatorChar));
                // Same relative data path under each profile, converted to the local separator
                // before it is combined.
                string relativePath = ToLocalPath(Path.Combine(Folders.LocalAppDataRelPath, Folders.IntelSurRelPath, ID.CUSTOM_INSTALL_STRING));
                foreach (var userFolder in Directory.GetDirectories(profilesRoot))
                {
                    string dataFolder = Path.Combine(userFolder, relativePath);
                    if (Directory.Exists(dataFolder))
                    {
                        folders.Add(dataFolder);
                    }
                }

                if (includeServiceFolder && Directory.Exists(ToLocalPath(Folders.DefaultDataPathStrBase)))
                {
                    folders.Add(ToLocalPath(Folders.DefaultDataPathStrBase));
                }
            }
            catch (Exception ex)
            {
                if (logger != null)
                {
                    logger.Log(SvcLogger.LogLevel.Warning, "Failed to list the user data folders: " + ex.Message);
                }
            }
            // Distinct drops a duplicate when the service folder is also one of the profile
            // folders.
            return folders.Distinct().ToArray();
        }

        public static string[] GetAllUserIntermediateDataFolders(SvcLogger logger, bool includeServiceFolder)
        {
            // Only intermediate_data folders that exist are returned.
            return GetAllUserDataFolders(logger, includeServiceFolder)
                .Select(f => Path.Combine(f, IntermediateDataFolderName))
                .Where(Directory.Exists)
                .ToArray();
        }

        /// <summary>
        /// Resolves ${sur_bin} (the folder of the running service) and the Windows separators of a configured path.
        /// </summary>
        public static string ProcessPath(string path)
        {
            if (string.IsNullOrWhiteSpace(path))
            {
                return path;
            }

            // The trailing separator is trimmed because configured paths put their own separator
            // after ${sur_bin}.
            string binFolder = AppDomain.CurrentDomain.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar);
            // In a Regex replacement "$" starts a substitution, so a "$" in the folder name is
            // doubled to be inserted literally.
            string resolved = Regex.Replace(path, Regex.Escape(SurBinVariable), binFolder.Replace("$", "$$"), RegexOptions.IgnoreCase);
            return ToLocalPath(resolved);
        }

        public static bool IsIntelProcessor()
        {
            // Windows sets PROCESSOR_IDENTIFIER; elsewhere the vendor string is looked for in
            // /proc/cpuinfo.
            string identifier = Environment.GetEnvironmentVariable("PROCESSOR_IDENTIFIER");
            if (string.IsNullOrWhiteSpace(identifier) && File.Exists("/proc/cpuinfo"))
            {
                identifier = File.ReadAllText("/proc/cpuinfo");
            }
            return identifier != null && identifier.Contains("GenuineIntel");
        }

        public static string GetSHA256Hash(string text)
        {
            using (var sha = SHA256.Create())
            {
                // A null text is hashed as the empty string; the result is 64 lowercase hex
                // digits.
                byte[] hash = sha.ComputeHash(Encoding.UTF8.GetBytes(text ?? string.Empty));
                return string.Concat(hash.Select(b => b.ToString("x2")));
            }
        }

        /// <summary>
        /// Drops the default namespace of an XML file, so that plain XPath expressions find its elements.
        /// </summary>
        public static void RenameNameSpaceInXmlFile(string path)
        {
            string xml = File.ReadAllText(path);
            // Only xmlns="..." attributes without a prefix are removed; prefixed declarations such
            // as xmlns:x stay, and the file is rewritten in place.
            File.WriteAllText(path, Regex.Replace(xml, "\\sxmlns=\"[^\"]*\"", string.Empty));
        }

        private static string ToLocalPath(string path)
        {
            // On Windows the path is returned as is; elsewhere each backslash becomes the platform
            // separator.
            return Path.DirectorySeparatorChar == '\\' ? path : path.Replace('\\', Path.DirectorySeparatorChar);
        }
    }
}
