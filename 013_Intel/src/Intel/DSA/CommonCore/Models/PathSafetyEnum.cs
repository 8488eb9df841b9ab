/*
 * Path check results, where 1 to 4 describe directories, 5 to 9 describe files and 10 an
 * exception; no member is 0.
 */
namespace Intel.DSA.CommonCore.Models
{
    public enum PathSafetyEnum
    {
        SafeDirectory = 1,
        DirectorySymbolicLink = 2,
        DirectoryReparsePoint = 3,
        DirectoryIsFile = 4,
        SafeFile = 5,
        FileSymbolicLink = 6,
        FileHardLink = 7,
        FileReparsePoint = 8,
        FileIsDirectory = 9,
        Exception = 10
    }
}
