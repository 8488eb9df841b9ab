using System;
using System.IO;
using Intel.DSA.CommonCore.Helpers;
using Intel.DSA.CommonCore.Interfaces;
using Intel.DSA.CommonCore.Models;

namespace Intel.DSA.CommonCore.Controllers.Computer
{
    /// <summary>
    /// Decides whether DSA may use a file or a directory: the checks of <see cref="FileHelper"/>, given as
    /// <see cref="PathSafetyEnum"/> verdicts, and the DSA directories created only where they are safe.
    /// </summary>
    public class FileSystemSafetyController : IFileSystemSafety
    {
        private readonly FileHelper _fileHelper;

        public FileSystemSafetyController(IFileSystem fileSystem)
        {
            _fileHelper = new FileHelper { FileSystem = fileSystem };
        }

        public PathSafetyEnum IsFileSafe(string path)
        {
            return ToPathSafety(() => _fileHelper.IsFileSafe(path), PathSafetyEnum.FileReparsePoint);
        }

        public PathSafetyEnum IsDirectorySafe(string path)
        {
            return ToPathSafety(() => _fileHelper.IsDirectorySafe(path), PathSafetyEnum.DirectoryReparsePoint);
        }

        /// <summary>
        /// Deletes a file if it exists and is safe.
        /// </summary>
        /// <returns>True if the file was deleted.</returns>
        public bool SafeFileDelete(string path)
        {
            if (!_fileHelper.FileSystem.FileExists(path) || IsFileSafe(path) != PathSafetyEnum.SafeFile)
            {
                return false;
            }

            File.Delete(path);
            return true;
        }

        public bool IsValidDirectoryWriteAccess(string directory, out string error)
        {
            return _fileHelper.IsValidDirectoryWriteAccess(directory, out error);
        }

        /// <summary>
        /// Creates the DSA, data, log and downloads directories where they are missing, and verifies that each is safe.
        /// </summary>
        /// <param name="readOnlySettings">Where the directories are.</param>
        /// <param name="promptForTrayInput">Whether the user may be asked for another downloads directory; the asking is the tray's.</param>
        /// <returns>True if every directory exists and is safe.</returns>
        public bool CreateOrVerifyDsaDirectoriesAndFiles(ISettingsRead readOnlySettings, bool promptForTrayInput = true)
        {
            var directories = new[]
            {
                readOnlySettings.GetDsaDirectory(),
                readOnlySettings.GetDsaDataDirectory(),
                readOnlySettings.GetDsaLogDirectory(),
                readOnlySettings.GetDsaServiceLogDirectory(),
                readOnlySettings.GetDsaInstallsLogDirectory(),
                readOnlySettings.GetDownloadsDirectory()
            };

            foreach (var directory in directories)
            {
                try
                {
                    if (!_fileHelper.CreateSafeDirectory(directory))
                    {
                        Global.Logging?.TraceError($"{directory} is not safe: {IsDirectorySafe(directory)}", GetType());
                        return false;
                    }
                }
                catch (Exception ex)
                {
                    Global.Logging?.TraceError($"Failed to create {directory}", ex, GetType());
                    return false;
                }
            }

            return true;
        }

        private static PathSafetyEnum ToPathSafety(Func<FileHelper.PathSafetyEnum> check, PathSafetyEnum junctionPoint)
        {
            try
            {
                var safety = check();
                return safety == FileHelper.PathSafetyEnum.JunctionPoint
                    ? junctionPoint
                    : (PathSafetyEnum)Enum.Parse(typeof(PathSafetyEnum), safety.ToString());
            }
            catch (Exception)
            {
                return PathSafetyEnum.Exception;
            }
        }
    }
}
