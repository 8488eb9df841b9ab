using Intel.DSA.CommonCore.Models;

namespace Intel.DSA.CommonCore.Interfaces
{
    /// <summary>
    /// Decides whether DSA may use a file or a directory.
    /// </summary>
    public interface IFileSystemSafety
    {
        PathSafetyEnum IsFileSafe(string path);
        PathSafetyEnum IsDirectorySafe(string path);
        bool SafeFileDelete(string path);
        bool IsValidDirectoryWriteAccess(string directory, out string error);
        bool CreateOrVerifyDsaDirectoriesAndFiles(ISettingsRead readOnlySettings, bool promptForTrayInput = true);
    }
}
