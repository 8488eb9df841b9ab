using System;
using System.IO;
using Intel.DSA.CommonCore.Controllers.Computer;
using Intel.DSA.CommonCore.Interfaces;

namespace Intel.DSA.CommonCore.Helpers
{
    /// <summary>
    /// Checks go through FileSystem, which can be replaced. Directory creation in
    /// CreateSafeDirectory does not go through it.
    /// </summary>
    public class FileHelper
    {
        public IFileSystem FileSystem { get; set; } = new FileSystemController();

        /// <summary>
        /// Only SafeDirectory and SafeFile mean the path passed. Every other value names the first
        /// check that failed.
        /// </summary>
        public enum PathSafetyEnum
        {
            JunctionPoint,
            SafeDirectory,
            DirectorySymbolicLink,
            DirectoryReparsePoint,
            DirectoryIsFile,
            SafeFile,
            FileSymbolicLink,
            FileHardLink,
            FileReparsePoint,
            FileIsDirectory
        }

        /// <summary>
        /// Checks run in order: junction, directory, parent chain, then link attributes, and the
        /// first failure returns. A file that does not exist yet is SafeFile when its parents are
        /// safe.
        /// </summary>
        public PathSafetyEnum IsFileSafe(string path)
        {
            // Verify given path
            if (string.IsNullOrEmpty(path))
            {
                throw new ArgumentException();
            }

            // Junction is tested first, so a junction reports JunctionPoint even if it also counts
            // as a directory.
            if (FileSystem.JunctionPointExists(path))
            {
                return PathSafetyEnum.JunctionPoint;
            }

            // If path describes a directory, reject it
            if (FileSystem.DirectoryExists(path))
            {
                return PathSafetyEnum.FileIsDirectory;
            }

            // Verify that parent directory is safe
            var directory_reparse_result = IsDirectorySafe(Path.GetDirectoryName(path));
            // A root path has no parent, so GetDirectoryName returns null and IsDirectorySafe
            // throws ArgumentException.
            if (directory_reparse_result != PathSafetyEnum.SafeDirectory)
            {
                return directory_reparse_result;
            }

            // Link checks need an existing file, so a path not yet created skips them.
            if (FileSystem.FileExists(path))
            {
                // If file is symlink, reject it
                if (FileSystem.FileIsSymbolicLink(path))
                {
                    return PathSafetyEnum.FileSymbolicLink;
                }

                // If file has reparse point, reject it
                if (FileSystem.FileHasReparsePoint(path))
                {
                    return PathSafetyEnum.FileReparsePoint;
                }

                // If file has hard link, reject it
                if (FileSystem.FileHasHardLinks(path))
                {
                    return PathSafetyEnum.FileHardLink;
                }
            }

            return PathSafetyEnum.SafeFile;
        }

        /// <summary>
        /// Checks the path and then each ancestor, returning the first failure. For example, C:\a\b
        /// checks C:\a\b, then C:\a, then C:\. Directories that do not exist yet pass if their
        /// ancestors pass.
        /// </summary>
        public PathSafetyEnum IsDirectorySafe(string path)
        {
            // Verify given path
            if (string.IsNullOrEmpty(path))
            {
                throw new ArgumentException();
            }

            if (FileSystem.JunctionPointExists(path))
            {
                return PathSafetyEnum.JunctionPoint;
            }

            // If path describes a file, reject it
            if (FileSystem.FileExists(path))
            {
                return PathSafetyEnum.DirectoryIsFile;
            }

            if (FileSystem.DirectoryExists(path))
            {
                // If directory is symlink, reject it
                if (FileSystem.DirectoryIsSymbolicLink(path))
                {
                    return PathSafetyEnum.DirectorySymbolicLink;
                }

                // If directory has reparse point, reject it
                if (FileSystem.DirectoryHasReparsePoint(path))
                {
                    return PathSafetyEnum.DirectoryReparsePoint;
                }
            }

            // Verify that parent directories are safe as well
            var parent = Path.GetDirectoryName(path);
            // The recursion stops at the root, where GetDirectoryName returns null.
            if (!string.IsNullOrEmpty(parent))
            {
                return IsDirectorySafe(parent);
            }

            return PathSafetyEnum.SafeDirectory;
        }

        public bool CreateSafeDirectory(string directory)
        {
            if (!FileSystem.DirectoryExists(directory))
            {
                Directory.CreateDirectory(directory);
            }

            // A new directory is created first and then checked. An existing unsafe directory is
            // left in place and false is returned.
            return IsDirectorySafe(directory) == PathSafetyEnum.SafeDirectory;
        }

        /// <summary>
        /// Returns true only for an absolute, safe, writable directory, with the reason in error
        /// otherwise. For UNC paths the share check replaces the handle and permission checks.
        /// </summary>
        public bool IsValidDirectoryWriteAccess(string directory, out string error)
        {
            try
            {
                // If Path is not absolute, return false
                if (FileSystem.DirectoryIsAbsolutePath(directory) == false)
                {
                    error = "not absolute path";

                    return false;
                }

                // Also verify that directory or its parents are not symlinks or reparse points
                var Safety = IsDirectorySafe(directory);
                if (Safety != PathSafetyEnum.SafeDirectory)
                {
                    error = $"not safe ({Safety})";
                    return false;
                }

                // If directory is UNC, check network share for write permission
                if (FileSystem.DirectoryIsUnc(directory))
                {
                    bool Writable = FileSystem.NetworkShareHasWriteAccess(directory, out error);

                    if (Writable == false)
                    {
                        error = "cannot create directory on network share: " + error;
                    }

                    return Writable;
                }

                // This doesn't work for network shares or UNC
                // Verify that directory is valid
                if (FileSystem.DirectoryHasValidHandle(directory) == false)
                {
                    error = "invalid directory handle";
                    return false;
                }

                bool ValidTarget = FileSystem.HasWriteAccess(directory, out error);
                if (ValidTarget == false || error != null)
                {
                    error = "no write or full control permissions: " + error;
                }

                return ValidTarget;
            }
            catch (Exception e)
            {
                // Any exception becomes false with its message, including ArgumentException from
                // IsDirectorySafe on an empty path.
                error = "exception (" + e.Message + ")";
                return false;
            }
        }

        /// <summary>
        /// Same checks as the write variant, except that a UNC path returns true without any access
        /// check.
        /// </summary>
        public bool IsValidDirectoryReadAccess(string directory, out string error)
        {
            // Preset so that the early UNC return still assigns the out parameter.
            error = null;

            try
            {
                // If Path is not absolute, return false
                if (FileSystem.DirectoryIsAbsolutePath(directory) == false)
                {
                    error = "not absolute path";

                    return false;
                }

                // Also verify that directory or its parents are not symlinks or reparse points
                var Safety = IsDirectorySafe(directory);
                if (Safety != PathSafetyEnum.SafeDirectory)
                {
                    error = $"not safe ({Safety})";
                    return false;
                }

                // UNC shares require credentials
                if (FileSystem.DirectoryIsUnc(directory))
                {
                    // We leave the calling code to verify the copied zip file, so just return success
                    return true;
                }

                // This doesn't work for network shares or UNC
                // Verify that directory is valid
                if (FileSystem.DirectoryHasValidHandle(directory) == false)
                {
                    error = "invalid directory handle";
                    return false;
                }

                bool ValidTarget = FileSystem.HasReadAccess(directory, out error);
                if (ValidTarget == false || error != null)
                {
                    error = "no read permission: " + error;
                }

                return ValidTarget;
            }
            catch (Exception e)
            {
                error = "exception (" + e.Message + ")";
                return false;
            }
        }
    }
}
