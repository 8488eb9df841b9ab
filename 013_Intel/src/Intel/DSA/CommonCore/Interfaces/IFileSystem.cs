/*
 * Declares the file system queries that DSA's path checks are written against: existence, links
 * and reparse points, path form and access rights.
 */
namespace Intel.DSA.CommonCore.Interfaces
{
    /// <summary>
    /// File system queries that the path safety checks rest on.
    /// </summary>
    public interface IFileSystem
    {
        bool JunctionPointExists(string path);
        bool FileExists(string path);
        bool DirectoryExists(string path);
        bool FileIsSymbolicLink(string path);
        bool FileHasReparsePoint(string path);
        bool FileHasHardLinks(string path);
        bool DirectoryIsSymbolicLink(string path);
        bool DirectoryHasReparsePoint(string path);
        bool DirectoryIsAbsolutePath(string path);
        bool DirectoryIsUnc(string path);
        bool DirectoryHasValidHandle(string path);
        /// <summary>
        /// The three access checks also return an error text through an out parameter alongside
        /// their answer.
        /// </summary>
        bool NetworkShareHasWriteAccess(string path, out string error);
        bool HasWriteAccess(string path, out string error);
        bool HasReadAccess(string path, out string error);
    }
}
