/*
 * Open-folder result codes: zero for success, then missing directory, then open failure.
 */
namespace BelleZo.Models
{
    public enum OpenFolderErrorCodes
    {
        NoError = 0,
        DirectoryNotFound = 1,
        OpenFailed = 2
    }
}
